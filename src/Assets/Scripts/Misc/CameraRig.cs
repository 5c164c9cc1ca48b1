/*
 * Moves and turns the main camera between a neutral pose at this rig's position and framed views
 * of dialogue displays, tweening position, rotation and background color. The first
 * FocusOnDialogue from the neutral pose records the rotation to return to, and Unfocus tweens back
 * to it. A tap elsewhere unfocuses unless the dialogue is engaged. The neutral rotation, the
 * current angles and the color index are saved through ISaveable, including on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraRig : MonoBehaviour, ISaveable
{
    /// <summary>
    /// One-shot duration for the next rotation: RotCameraToQuat resets it to moveDuration after
    /// use, as FocusOnDialogue and Unfocus do for focusDuration, so setting it just before a call
    /// changes only that move.
    /// </summary>
    [NonSerialized] public float rotDuration = 0.5f;
    [NonSerialized] public float focusDuration = moveDuration;
    Tween rotTween = new Tween();

    const float heightBuffer = 0.1f; // relative to the height of the fov lines
    const float minDistance = 5f; // minimum distance from the camera that is acceptable for unfocused dialogue

    public static CameraRig current;
    public Event cameraRigInitDependency;
    public Event onCameraMoved;
    public Event onCameraStartedMoving;
    public Event onCameraStoppedMoving;
    public DialogueDisplayEvent onFocusedDialogueDisplay;
    public DialogueDisplayEvent onUnfocusedDialogueDisplay;
    public const float moveDuration = 0.75f;
    public SharedAnimCurve movementEasing;
    public SharedAnimCurve rotationEasing;
    public SharedAnimCurve backgroundColorEasing;

    public Camera mainCam;
    public ThoughtDisplay thoughtDisplay;

    Transform audioLoc;

    Quaternion _unfocusedRot;
    public Quaternion unfocusedRot
    {
        get { return _unfocusedRot;}
        set
        {
            Debug.Log($"Setting unfocused rot to {value}");
            _unfocusedRot = value;
        }
    }

    public ActionQueue movementQueue;
    public Tween moveTween = new Tween();
    Tween colorTween = new Tween();
    [NonSerialized] public DialogueDisplay focusedDisplay;
    
    
    [Serializable]
    public class ColorID
    {
        public string identifier;
        public Color color;
    }
    public List<ColorID> backgroundColors = new List<ColorID>();
    int currentBackgroundColor;
    
    void Awake()
    {
        current = this;
        MainCamera.current = mainCam;
        cameraRigInitDependency.Raise();
    }

    void OnEnable()
    {
        InputRaycaster.current.input.pointer.tap.performed += OnPointerTapped;
    }

    void OnDisable()
    {
        InputRaycaster.current.input.pointer.tap.performed -= OnPointerTapped;
        
        // only needs to happen once.. when the main menu scene unloads
        ((ISaveable)this).SaveToDisk();
    }

    public void FocusOnDialogue(DialogueDisplay focus)
    {
        Vector3 dirNormalized = Vector3.Normalize(transform.position - focus.transform.position);
        
        // Switching straight from one display to another keeps the neutral rotation recorded at
        // the first focus.
        if (!focusedDisplay) SetStartPos();

        // Camera-local offset from the viewport corner at depth 0 to the opposite corner at depth
        // 1; below, its y times the distance times 2 is used as the visible height at that
        // distance.
        Vector3 vpOrigin = mainCam.transform.InverseTransformPoint(mainCam.ViewportToWorldPoint(Vector3.zero));
        Vector3 vpMaxAtDistance = mainCam.transform.InverseTransformPoint(mainCam.ViewportToWorldPoint(Vector3.one)) - vpOrigin;
        
        // Distance at which the display's current width matches the horizontal part of that
        // offset; minDistance sets a floor under it.
        float minDist = focus.curWidth / vpMaxAtDistance.x;

        // Horizontal direction from the display to the rig. The camera is placed along it and
        // faces back along -flatDir, so a focus never pitches the view.
        Vector3 flatDir = dirNormalized;
        flatDir.y = 0;
        flatDir = flatDir.normalized;

        float distScale = Mathf.Max(minDist, minDistance);

        float maxHeight = focus.targetSize.y + heightBuffer * distScale;
        float currentMaxHeight = vpMaxAtDistance.y * distScale * 2;

        // With an offset y of 0.5 and a distance of 5, the view height is 5. A display 6 tall
        // needs 6 + 0.1 × 5 = 6.5, so the ratio is 1.3 and the distance grows to 6.5. A ratio of 1
        // or less keeps the distance.
        float ratio = maxHeight / currentMaxHeight;

        if (ratio > 1)
        {
            distScale *= ratio;
            currentMaxHeight = vpMaxAtDistance.y * distScale * 2;
        }
        
        var newCamPos = focus.transform.position + flatDir * distScale;
        // Lowers the camera by half the spare view height: needing 3.5 in a view of 5 drops it by
        // 0.75.
        float altitudeOffset = currentMaxHeight * 0.5f - maxHeight * 0.5f;
        newCamPos.y -= altitudeOffset;
        
        MoveToPos(mainCam.transform, newCamPos, focusDuration);
        RotCameraToQuat(Quaternion.LookRotation(-flatDir, Vector3.up));

        focusedDisplay = focus;
        onFocusedDialogueDisplay.Raise(focusedDisplay);
        focusDuration = moveDuration;
    }

    /// <summary>
    /// Drives the shared moveTween from the target's position at call time to pos. LerpUnclamped
    /// lets an easing curve that overshoots carry the camera past pos. The tween is returned
    /// already started.
    /// </summary>
    Tween MoveToPos(Transform target, Vector3 pos, float duration = moveDuration)
    {
        var startPos = target.position;
        
        moveTween.Set(value => { target.position = Vector3.LerpUnclamped(startPos, pos, value);}, duration, movementEasing.curve);
        moveTween.onFinished += onCameraStoppedMoving.Raise;
        moveTween.onUpdatedLate += _ => onCameraMoved.Raise();
        moveTween.Start();
        onCameraStartedMoving.Raise();

        return moveTween;
    }

    /// <summary>
    /// Snaps instead of tweening: after recentering on the new character's location, both tweens
    /// are cancelled and the camera is placed at the rig origin with the neutral rotation.
    /// </summary>
    public void OnCharacterChanged()
    {
        Location location = Player.current.character.location;
        RecenterOnLocation(location);
        moveTween.Cancel();
        rotTween.Cancel();
        mainCam.transform.localPosition = Vector3.zero;
        mainCam.transform.rotation = unfocusedRot;
        Debug.Log($"Camera rotation set to {unfocusedRot} based on location {location.name}");
    }

    public void RecenterOnLocation(Location target)
    {
        Debug.Log("Recentering camera on location " + target.name);
        Transform cam = mainCam.transform;
        
        // The camera keeps its world position while the rig moves, so only its local offset
        // changes; a later Unfocus tweens it to the new rig position.
        Vector3 prev = cam.position;
        transform.position = target.transform.position;
        cam.position = prev;
        
        if (target.forceLookDir)
        {
            unfocusedRot = target.forceLookDir.rotation;
        }
    }

    void RotCameraToQuat(Quaternion rot)
    {
        var startRot = mainCam.transform.rotation;
        rotTween.Set(value => { mainCam.transform.rotation = Quaternion.SlerpUnclamped(startRot, rot, value);}, rotDuration, rotationEasing.curve);
        rotTween.onUpdatedLate += _ => onCameraMoved.Raise();
        rotTween.Start();

        rotDuration = moveDuration;
    }

    /// <summary>
    /// Unfocuses only when a display is focused, the tap missed that display and its dialogue is
    /// not engaged.
    /// </summary>
    void OnPointerTapped(InputAction.CallbackContext context)
    {
        if (!focusedDisplay)
        {
            return;
        }
        
        if (InputRaycaster.current.tappedTarget == focusedDisplay)
        {
            return;
        }

        if (focusedDisplay.dialogue.engaged)
        {
            return;
        }
        
        Unfocus();
    }

    public void Unfocus()
    {
        Debug.Log($"Unfocusing camera rig.  Moving camera to {transform.position} (local {mainCam.transform.InverseTransformPoint(transform.position)}), which should be its neutral position");
        MoveToPos(mainCam.transform, transform.position, focusDuration);
        RotCameraToQuat(unfocusedRot);
        // Raised with the display being left, before focusedDisplay is cleared; the value may be
        // null if nothing was focused.
        onUnfocusedDialogueDisplay.Raise(focusedDisplay);
        if (focusedDisplay) focusedDisplay.OnUnfocused();
        focusedDisplay = null;
        focusDuration = moveDuration;
    }

    void SetStartPos()
    {
        if (movementQueue.running)
        {
            // this will be set in the camera restoration script
            return;
        }
        unfocusedRot = mainCam.transform.rotation;
    }

    public void SetBackgroundColor(string identifier, float duration)
    {
        // Identifiers match case-insensitively; an unknown identifier only logs a warning and
        // leaves the color and saved index unchanged.
        int index = backgroundColors.FindIndex(bColor => string.Equals(bColor.identifier, identifier, StringComparison.OrdinalIgnoreCase));
        if (index == -1)
        {
            Debug.LogWarning($"Could not find background color with identifier {identifier}");
            return;
        }

        currentBackgroundColor = index;
        var newColorID = backgroundColors[index];

        var startColor = mainCam.backgroundColor;
        var endColor = newColorID.color;
        colorTween.Cancel();
        colorTween.Set(value => { mainCam.backgroundColor = Color.Lerp(startColor, endColor, value);}, duration, backgroundColorEasing.curve);
        colorTween.Start();
    }

    private class SaveData
    {
        public Quaternion unfocusedRot;
        public Vector3 currentRot;
        public int currentBackgroundColor;
    }

    public string SaveToJson()
    {
        var saveData = new SaveData();
        saveData.unfocusedRot = unfocusedRot;
        saveData.currentRot = mainCam.transform.eulerAngles;
        saveData.currentBackgroundColor = currentBackgroundColor;

        return JsonUtility.ToJson(saveData);
    }

    public bool loading { get; set; }
    
    /// <summary>
    /// Applies the saved state at once without tweens, looking the color up by its saved index in
    /// backgroundColors.
    /// </summary>
    public void Load(string json)
    {
        var saveData = JsonUtility.FromJson<SaveData>(json);
        mainCam.transform.eulerAngles = saveData.currentRot;
        unfocusedRot = saveData.unfocusedRot;
        mainCam.backgroundColor = backgroundColors[saveData.currentBackgroundColor].color;
        currentBackgroundColor = saveData.currentBackgroundColor;
    }

    public string path { get; set; }
}
