/*
 * Memberless ScriptableObject that can be created as an asset from Unity's Create menu.
 */
using UnityEngine;

[CreateAssetMenu()]
public class Tag : ScriptableObject { }
