/*
 * Tracks which characters occupy a scene point and switches dialogues on or off as the player
 * arrives or leaves. Each enabled Location registers in a static dictionary keyed by its world
 * position. AddOccupant and RemoveOccupant update the occupants list and the character's location,
 * then fire the arrival or departure callbacks and save. Work that involves the player is deferred
 * through playerCharInitDependency temporary observers, so it runs at once if that Event is
 * clamped, otherwise on its next Raise. The player's arrival raises playerLocInitDependency, which
 * gates linked-location activation. Load restores occupants from saved identifiers through the
 * same deferral.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Pairs a string identifier with a Location so the pair can be serialized.
/// </summary>
[System.Serializable]
public class LocationById
{
    public string identifier;
    public Location location;
}

public class Location : MonoBehaviour, ISaveable
{
    public Transform forceLookDir;

    public System.Action<Character> onCharacterArrived;
    public System.Action<Character> onCharacterDeparted;
    
    private Dialogue _dialogue;
    public Event playerCharInitDependency;
    public Event playerLocInitDependency;
    public Event cameraRigInitDependency;

    /// <summary>
    /// Resets the registry before any scene loads, so entries from an earlier play session do not
    /// carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void InitStatics()
    {
        list = new Dictionary<Vector3, Location>();
    }

    /// <summary>
    /// Looks up the Dialogue in the parents on first use and caches it. If none is found, the field
    /// stays null and the search repeats on every access.
    /// </summary>
    public Dialogue dialogue
    {
        get
        {
            if (_dialogue == null)
            {
                _dialogue = GetComponentInParent<Dialogue>();
            }
            return _dialogue;
        }
    }

    /// <summary>
    /// Not serialized; it is rebuilt from save data and from arrivals at runtime.
    /// </summary>
    [System.NonSerialized] public List<Character> occupants = new List<Character>();
    public List<Location> linkedLocations = new List<Location>();
    /// <summary>
    /// Keys are Vector3 positions, so a lookup must use the position the Location had when it was
    /// enabled.
    /// </summary>
    public static Dictionary<Vector3, Location> list = new Dictionary<Vector3, Location>();

    private void OnEnable()
    {
        //Add self to location list
        if (!list.ContainsKey(transform.position))
        {
            list.Add(transform.position, this);
        }
        else
        {
            list[transform.position] = this;
        }

        //In case player arrived before this event was raised, or we didn't know the Dialogue object was here
        if (playerLocInitDependency.clamped && Player.current.character.transform.position == transform.position)
        {
            Debug.Log($"Player is located at {name} {Time.time}");
            AddOccupant(Player.current.character);
        }
    }

    /// <summary>
    /// Empty or unknown identifiers are skipped. Lookups wait until the player-character event has
    /// raised, or run at once if it is clamped.
    /// </summary>
    private void Init(string[] occupantIds)
    {
        //Add occupants from save data
        playerCharInitDependency.AddTemporaryObserver(() =>
        {
            foreach (string id in occupantIds)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (Character.list.TryGetValue(id, out Character character))
                    {
                        AddOccupant(character);
                    }
                }
            }
        });
    }

    private void OnDisable()
    {
        //Remove self from location list
        list.Remove(transform.position);
    }

    /// <summary>
    /// A character already in the list is not added twice. Leaving the previous location runs
    /// before occupant.location is reassigned, so that location's departure callbacks and save see
    /// the old value.
    /// </summary>
    public void AddOccupant(Character occupant)
    {
        if (!occupants.Contains(occupant))
        {
            occupants.Add(occupant);
        }

        if (occupant.location && occupant.location != this)
        {
            occupant.location.RemoveOccupant(occupant);
        }

        occupant.location = this;
        // Writes the lowercased GameObject name, so "Garden" is stored as "garden".
        occupant.variables.runtimeInstance.SetString("location", name.ToLower());

        playerCharInitDependency.AddTemporaryObserver(() =>
        {
            if (Player.current.character == occupant)
            {
                OnPlayerArrived();
                // Raised after OnPlayerArrived, so the observer queued by ActivateLinkedLocations
                // can run.
                playerLocInitDependency.Raise();
            }
            else if (Player.current.character.location == this)
            {
                // A non-player arriving where the player already stands has its dialogues enabled
                // directly.
                occupant.ActivateDialogues(true);
            }
        });

        onCharacterArrived?.Invoke(occupant);

        ((ISaveable)this).SaveToDisk();
    }

    /// <summary>
    /// Callbacks and the save still run even when the character was not in the list.
    /// </summary>
    public void RemoveOccupant(Character occupant)
    {
        occupants.Remove(occupant);

        playerCharInitDependency.AddTemporaryObserver(() =>
        {
            if (Player.current.character == occupant)
            {
                OnPlayerDeparted();
            }
        });

        onCharacterDeparted?.Invoke(occupant);

        ((ISaveable)this).SaveToDisk();
    }

    public void OnPlayerArrived()
    {
        Debug.Log($"Player arrived at location {name}");

        // The location's own dialogue is turned off unless its display currently has focus.
        if (dialogue && dialogue.display.focused == false)
        {
            dialogue.Deactivate();
        }

        ActivateLinkedLocations(true);
        ActivateOccupants(true);
    }

    /// <summary>
    /// Deferred until playerLocInitDependency raises. Activation is skipped if by then the player
    /// is at a different location; deactivation always proceeds. Null and inactive linked locations
    /// are ignored.
    /// </summary>
    void ActivateLinkedLocations(bool state)
    {
        playerLocInitDependency.AddTemporaryObserver(() =>
        {
            if (state == true && Player.current.character.location != this)
            {
                return;
            }

            for (int i = 0; i < linkedLocations.Count; i++)
            {
                Location loc = linkedLocations[i];
                if (loc == null)
                    continue;
                if (loc.gameObject.activeInHierarchy == false)
                    continue;
                loc.dialogue?.Activate(state);
            }
        });
    }

    void ActivateOccupants(bool state)
    {
        foreach (Character character in occupants)
        {
            character.ActivateDialogues(state);
        }
    }

    public void OnPlayerDeparted()
    {
        ActivateLinkedLocations(false);
        ActivateOccupants(false);
    }

    /// <summary>
    /// Stores only the identifiers of the current occupants.
    /// </summary>
    public string SaveToJson()
    {
        SaveData data = new SaveData
        {
            occupantIds = occupants.Select(character => character.identifier).ToArray()
        };

        return JsonUtility.ToJson(data);
    }

    private class SaveData
    {
        public string[] occupantIds;
    }

    public bool loading { get; set; }
    public void Load(string json)
    {
        SaveData data = JsonUtility.FromJson<SaveData>(json);
        
        Init(data.occupantIds);
    }

    public string path { get; set; }
}

[System.Serializable]
public class LocationUEvent : UnityEngine.Events.UnityEvent<Location>
{ }
