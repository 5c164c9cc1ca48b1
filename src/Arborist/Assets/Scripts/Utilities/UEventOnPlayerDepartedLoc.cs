using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class UEventOnPlayerDepartedLoc : MonoBehaviour
{
    [FormerlySerializedAs("onArrived")] public CharacterEvent onDeparted;
    private Event onPlayerCharInit;
    Location location;

    public void OnEnable()
    {
        location = GetComponent<Location>();
        location.onCharacterDeparted += OnCharacterDeparted;
        onPlayerCharInit = location.playerCharInitDependency;
    }

    void OnCharacterDeparted(Character arrival)
    {
        onPlayerCharInit.AddTemporaryObserver(() =>
        {
            if (arrival == Player.current.character)
            {
                onDeparted.Invoke(arrival);
            }
        });
    }

    public void OnDisable()
    {
        location.onCharacterDeparted -= OnCharacterDeparted;
    }
}
