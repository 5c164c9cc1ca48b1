/*
 * Moves this object to the scene root when Start runs.
 */
using UnityEngine;

public class UnparentOnStart : MonoBehaviour
{
    void Start()
    {
        transform.parent = null;
    }
}
