/*
 * Invokes onStart once, when Unity calls Start on this component.
 */
using UnityEngine;
using UnityEngine.Events;

public class UEventOnStart : MonoBehaviour
{
    public UnityEvent onStart;

    void Start()
    {
        onStart.Invoke();
    }
}
