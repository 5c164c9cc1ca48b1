/*
 * When OnPointerTap is called, logs a message, then invokes onTapped.
 */
using UnityEngine;
using UnityEngine.Events;

public class UEventOnPointerTap : MonoBehaviour, IPointerTap
{
    public UnityEvent onTapped;


    public void OnPointerTap(PointerData data)
    {
        Debug.Log("Tapped!");
        onTapped.Invoke();
    }
}
