/*
 * Invokes onTriggerEnter whenever a collider enters this trigger, ignoring which one.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventOnTriggerEnter : MonoBehaviour
{
    public UnityEvent onTriggerEnter;
    public void OnTriggerEnter(Collider other)
    {
        onTriggerEnter.Invoke();
    }
}
