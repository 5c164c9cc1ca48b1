/*
 * Raises onPointerTapEvt on every pointer tap it receives.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EventOnPointerTap : MonoBehaviour, IPointerTap, IInputReceiver
{
    /// <summary>
    /// IInputReceiver's enabled maps to the component's enabled flag, so toggling either toggles
    /// both.
    /// </summary>
    bool IInputReceiver.enabled
    {
        get => enabled;
        set => enabled = value;
    }

    public Event onPointerTapEvt;
    
    public void OnPointerTap(PointerData data)
    {
        onPointerTapEvt.Raise();
    }
}
