/*
 * Forwards the sibling Location's departure callback to onDeparted, but only when the departing
 * character is the player's character.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class UEventOnPlayerDepartedLoc : MonoBehaviour
{
    /// <summary>
    /// The attribute keeps values that were serialized under the field name "onArrived".
    /// </summary>
    [FormerlySerializedAs("onArrived")] public CharacterEvent onDeparted;
    private Event onPlayerCharInit;
    Location location;

    public void OnEnable()
    {
        location = GetComponent<Location>();
        location.onCharacterDeparted += OnCharacterDeparted;
        onPlayerCharInit = location.playerCharInitDependency;
    }

    void OnCharacterDeparted(Character character)
    {
        // The comparison waits until the player-character event has raised, or runs at once if
        // that event is clamped.
        onPlayerCharInit.AddTemporaryObserver(() =>
        {
            if (character == Player.current.character)
            {
                onDeparted.Invoke(character);
            }
        });
    }

    public void OnDisable()
    {
        location.onCharacterDeparted -= OnCharacterDeparted;
    }
}
