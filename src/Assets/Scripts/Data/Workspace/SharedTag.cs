/*
 * Memberless component; SaveGroupProxy.category holds a reference to one.
 */
using UnityEngine;

public class SharedTag : MonoBehaviour {}
