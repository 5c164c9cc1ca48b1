/*
 * Holds the character the player currently controls. Unless loading, or unless
 * playerInitDependency is clamped, Start picks the character id and Init publishes current and
 * raises playerInitDependency. The Character with that id then calls SwitchCharacter on itself.
 * Switching queues the camera update and the location departure and arrival on the init
 * dependencies, then saves. Load restores the saved id, switches to it, and runs Init.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour, ISaveable
{
    public static Player current;

    public Event playerInitDependency;
    public Event playerInitLocDependency;
    public Event cameraRigInitDependency;

    public Character character;
    public string defaultCharId;
    public string defaultCharIdOverride;
    [NonSerialized] public string characterId;

    public ActionQueue actionQueue;

    void Start()
    {
        if (loading == false)
        {
            // When the dependency is clamped, Start sets neither the character id nor current.
            if(playerInitDependency.clamped)
            {
                return;
            }

            // A non-empty override takes precedence over the default id.
            characterId = string.IsNullOrEmpty(defaultCharIdOverride) ? defaultCharId : defaultCharIdOverride;

            Init();
        }
    }

    private void Init()
    {
        current = this;
        
        playerInitDependency.Raise();
    }

    public void SwitchCharacter(string identifier)
    {
        // The id is kept even if that character is not registered yet, so it can still pick up the
        // player once it initializes.
        characterId = identifier;

        Character newChar;
        Character.list.TryGetValue(identifier, out newChar);

        if (newChar == null)
            return;

        SwitchCharacter(newChar);
    }

    public void SwitchCharacter(Character newCharacter)
    {
        if (newCharacter == character)
            return;

        Debug.Log("Switching to character " + newCharacter.name);

        Location originalLoc = null;
        if (character && character.location)
        {
            originalLoc = character.location;
        }

        characterId = newCharacter.identifier;
        character = newCharacter;

        // The camera update runs only after cameraRigInitDependency and then
        // playerInitLocDependency have both fired.
        cameraRigInitDependency.AddTemporaryObserver(() =>
        {
            playerInitLocDependency.AddTemporaryObserver(() =>
            {
                CameraRig.current.OnCharacterChanged();
            });
        });

        // originalLoc is captured now, but character.location is read only when the callback runs.
        playerInitLocDependency.AddTemporaryObserver(() =>
        {
            if (originalLoc)
            {
                originalLoc.OnPlayerDeparted();
            }
            character.location.OnPlayerArrived();
        });

        ((ISaveable)this).SaveToDisk();
    }

    public class SaveData
    {
        public string currentCharID;
    }

    /// <summary>
    /// This requires a current character, or reading its identifier throws.
    /// </summary>
    public string SaveToJson()
    {
        return JsonUtility.ToJson(new SaveData()
        {
            currentCharID = this.character.identifier,
        });
    }

    public void Preload()
    {
        loading = true;
    }

    public bool loading { get; set; }
    public void Load(string json)
    {
        var saveData = JsonUtility.FromJson<SaveData>(json);

        SwitchCharacter(saveData.currentCharID);

        // loading is cleared before Init, which sets current and raises playerInitDependency.
        loading = false;

        Init();
    }

    public string path { get; set; }
}
