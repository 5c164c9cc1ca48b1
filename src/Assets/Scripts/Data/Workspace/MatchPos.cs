/*
 * Copies target's world position each frame and does nothing while target is null or destroyed.
 */
using UnityEngine;

public class MatchPos : MonoBehaviour
{
    public Transform target;

    void Update()
    {
        if (target)
        {
            transform.position = target.position;
        }
    }
}
