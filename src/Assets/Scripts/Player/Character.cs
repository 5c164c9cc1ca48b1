/*
 * A saveable character that registers itself in a static lookup by identifier, finds its Location,
 * and moves between locations, optionally following another character. Init registers a callback
 * on playerInitDependency that makes this character the player's when the ids match, then raises
 * playerCharInitDependency. MoveTo moves the transform, adds the character as an occupant, places
 * the child dialogues, raises onLocationChanged and saves. On load, Preload stops Start from
 * running Init, because Load restores the position, calls Init itself, and starts coroutines to
 * rejoin a followed character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SelectionBase]
public class Character : MonoBehaviour, ISaveable
{
    public string identifier;
    public Blackboard variables;

    public Event playerInitDependency;
    public Event playerCharInitDependency;
    public Event cameraRigInitDependency;

    [NonSerialized] public Location location;

    public Action<Location> onLocationChanged;

    public float height = 1.4f;

    [NonSerialized] public Character followingCharacter;

    Dialogue[] dialogues = Array.Empty<Dialogue>();

    public static Dictionary<string, Character> list = new();

    /// <summary>
    /// Runs at subsystem registration, so entries left from a previous play session are dropped.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitStatics()
    {
        list = new();
    }

    private void OnEnable()
    {
        // Dialogues are cached on enable, so children added later are not included.
        dialogues = GetComponentsInChildren<Dialogue>();

        if (!string.IsNullOrEmpty(identifier))
        {
            Debug.Log("Adding " + name + " to characters list with id " + identifier);
            // Dictionary.Add throws if another enabled character already uses this identifier.
            list.Add(identifier, this);
        }
    }

    void Start()
    {
        // Preload sets loading, and Load calls Init itself, which stops Init from running twice.
        if (loading == false)
            Init();
        else
            Debug.Log("Didn't initialize character " + identifier + " because loading");
    }

    private void Init()
    {
        Debug.Log("Initializing character " + identifier);

        playerInitDependency.AddTemporaryObserver(() =>
        {
            // Only the character whose identifier matches the player's chosen id acts on the
            // callback.
            if (Player.current.characterId != identifier)
                return;

            Player.current.SwitchCharacter(this);
            playerCharInitDependency.Raise();
            Debug.Log("Initialized current player as character " + name);
        });

        if (!location)
        {
            Debug.Log($"No location for character {name}, so looking at list of locations with {Location.list.Count} entries to find one");

            // try to find loc that we're at
            if (Location.list.TryGetValue(transform.position, out location))
            {
                location.AddOccupant(this);
            }
        }
    }

    void OnDisable()
    {
        if (!string.IsNullOrEmpty(identifier))
            list.Remove(identifier);

        if (followingCharacter)
            followingCharacter.onLocationChanged -= OnFollowingCharacterLocChanged;
    }

    public void Follow(Character characterToFollow)
    {
        Debug.Log("Character " + name + " following " + characterToFollow.name);

        characterToFollow.onLocationChanged += OnFollowingCharacterLocChanged;
        followingCharacter = characterToFollow;
    }

    void OnFollowingCharacterLocChanged(Location newLoc)
    {
        Debug.Log("Character " + followingCharacter.name + " moved to new loc " + newLoc.name + ", so " + name + " moving there too");

        // When the followed character is the player's own, the move waits until the camera stops
        // moving. Otherwise it happens at once.
        if (Player.current.character == followingCharacter)
        {
            CameraRig.current.onCameraStoppedMoving.AddTemporaryObserver(() => MoveTo(newLoc));
        }
        else
        {
            MoveTo(newLoc);
        }
    }

    public void ActivateDialogues(bool state)
    {
        foreach (var dia in dialogues)
        {
            Debug.Log($"Character {identifier} activating child dialogue {dia}");
            dia.Activate(state);
        }
    }

    public void MoveTo(Location newLocation)
    {
        Debug.Log("Moving character to location " + newLocation.name);

        Vector3 oldPos = transform.position;

        var moveTo = newLocation.transform.position;
        // If the character is already at the new location's position, nothing happens: no occupant
        // is added, no event is raised and nothing is saved.
        if (moveTo != transform.position)
        {
            transform.position = moveTo;

            if (Player.current && Player.current.character == this)
            {
                // The camera recentering waits on cameraRigInitDependency.
                cameraRigInitDependency.AddTemporaryObserver(() => 
                {
                    CameraRig.current.RecenterOnLocation(newLocation);
                });
            }

            newLocation.AddOccupant(this);

            location = newLocation;

            if (oldPos != newLocation.transform.position)
            {
                // reposition dialogues around character
                foreach (var dia in dialogues)
                {
                    // The random offset is used only to choose a side. Its z is forced to zero or
                    // below, and the travel direction is flipped when it points against the
                    // offset.
                    var desiredOffset = UnityEngine.Random.insideUnitCircle;
                    var offset = new Vector3(desiredOffset.x, 0, -Mathf.Abs(desiredOffset.y));

                    Vector3 vecFromCharToDestLoc = Vector3.Normalize(newLocation.transform.position - oldPos);
                    if (Vector3.Dot(offset, vecFromCharToDestLoc) < 0)
                        vecFromCharToDestLoc = -vecFromCharToDestLoc;

                    // Setting y before scaling raises dialogues by height times followDist. For
                    // example, travel direction (1,0,0) with offset (-0.3,0,-0.5) flips to
                    // (-1,0,0), becomes (-1,1.4,0), and ends up at (-5,7,0) from the location.
                    vecFromCharToDestLoc.y = height;

                    dia.transform.position = newLocation.transform.position + vecFromCharToDestLoc * followDist;
                }
            }


            // Followers receive this event and move here too.
            onLocationChanged?.Invoke(newLocation);

            ((ISaveable)this).SaveToDisk();
        }
    }

    /// <summary>
    /// Same as MoveTo, but the camera is also unfocused afterwards.
    /// </summary>
    public void TeleportTo(Location newLocation)
    {
        MoveTo(newLocation);
        CameraRig.current.Unfocus();
    }

    class SaveData
    {
        public Vector3 position;
        public string followingCharId;
    }

    public string SaveToJson()
    {
        // When the character is following no one, the followed id is saved as an empty string.
        return JsonUtility.ToJson(new SaveData()
        {
            position = this.transform.position,
            followingCharId = followingCharacter ? followingCharacter.identifier : ""
        });
    }

    public void Preload()
    {
        loading = true;
    }

    public bool loading { get; set; }

    public void Load(string json)
    {
        Debug.Log("Loading character " + name);

        var saveData = JsonUtility.FromJson<SaveData>(json);
        this.transform.position = saveData.position;

        // Init runs after the position is restored, so the location lookup uses the saved
        // position.
        Init();

        // if we are following someone, wait until they are in a location and then follow them
        if (!string.IsNullOrEmpty(saveData.followingCharId))
            StartCoroutine(WaitAndFollowChar(saveData.followingCharId));

        loading = false;
    }

    IEnumerator WaitAndFollowChar(string id)
    {
        Character followingChar;
        // Polls once per frame until the followed character is enabled and registered in the list.
        while (!list.TryGetValue(id, out followingChar))
            yield return null;

        Follow(followingChar);
        StartCoroutine(WaitAndJoinFollowingCharacter());
    }

    IEnumerator WaitAndJoinFollowingCharacter()
    {
        // Waits until the followed character has a location, then moves there.
        while (!followingCharacter.location)
            yield return null;

        MoveTo(followingCharacter.location);
    }

    public string path { get; set; }

    /// <summary>
    /// The distance, in world units, at which dialogues are placed from the new location.
    /// </summary>
    const float followDist = 5;
}

/// <summary>
/// A concrete UnityEvent subclass, so it can be serialized and wired up in the inspector.
/// </summary>
[Serializable]
public class CharacterEvent : UnityEvent<Character> { }
