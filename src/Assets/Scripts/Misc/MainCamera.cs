/*
 * Publishes the Camera on this object through a static field when it wakes.
 */
using UnityEngine;

public class MainCamera : MonoBehaviour
{
    public static Camera current;

    void Awake()
    {
        current = GetComponent<Camera>();
    }
}
