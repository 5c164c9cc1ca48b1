/*
 * Forwards the arrival callback of the Location on the same GameObject to a serialized
 * CharacterEvent, for every character that arrives.
 */
using UnityEngine;
using UnityEngine.Events;

public class UEventOnCharArrivedAtLoc : MonoBehaviour
{
    public CharacterEvent onArrived;
    Location location;

    public void OnEnable()
    {
        // Requires a Location on the same GameObject.
        location = GetComponent<Location>();
        location.onCharacterArrived += OnCharacterArrived;
    }

    void OnCharacterArrived(Character arrival)
    {
        onArrived.Invoke(arrival);
    }

    public void OnDisable()
    {
        location.onCharacterArrived -= OnCharacterArrived;
    }
}
