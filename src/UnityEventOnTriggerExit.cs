/*
 * Invokes onTriggerExit whenever a collider leaves this trigger, ignoring which one.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventOnTriggerExit : MonoBehaviour
{
    public UnityEvent onTriggerExit;
    public void OnTriggerExit(Collider other)
    {
        onTriggerExit.Invoke();
    }
}
