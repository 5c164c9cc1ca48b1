/*
 * Forwards the sibling Location's arrival callback to onArrived, but only when the arriving
 * character is the player's character.
 */
using UnityEngine;
using UnityEngine.Events;

public class UEventOnPlayerArrivedAtLoc : MonoBehaviour
{
    public CharacterEvent onArrived;
    private Event onPlayerCharInit;
    Location location;

    public void OnEnable()
    {
        location = GetComponent<Location>();
        location.onCharacterArrived += OnCharacterArrived;
        onPlayerCharInit = location.playerCharInitDependency;
    }

    void OnCharacterArrived(Character arrival)
    {
        // The comparison waits until the player-character event has raised, or runs at once if
        // that event is clamped.
        onPlayerCharInit.AddTemporaryObserver(() =>
        {
            if (arrival == Player.current.character)
            {
                onArrived.Invoke(arrival);
            }
        });
    }

    public void OnDisable()
    {
        location.onCharacterArrived -= OnCharacterArrived;
    }
}
