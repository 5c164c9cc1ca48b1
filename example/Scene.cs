// The host's part: the scene a Unity scene file would hold, built in code with the project's classes
// wired as the inspector would, and the player's taps played through the stand-in pointer device.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// The four init events come from InitEvent, which sets clamp on each, and the other events are
    /// plain. Each is one component on the Events object, and the objects wired below hold the same
    /// instance, which is how the player, rig, locations, characters and displays reach one
    /// another.
    /// </summary>
    public Event playerInit, playerCharInit, playerLocInit, cameraRigInit;
    public Event cameraMoved, cameraStartedMoving, cameraStoppedMoving, thoughtFinishedOut;
    /// <summary>
    /// One instance of each goes both to the rig and to every DialogueDisplay that AddLocation
    /// builds.
    /// </summary>
    public DialogueDisplayEvent focusedDisplay, unfocusedDisplay;
    /// <summary>
    /// One linear curve is shared by every easing slot; slots typed as a bare AnimationCurve get
    /// linear.curve instead of the component.
    /// </summary>
    public SharedAnimCurve linear;
    /// <summary>
    /// Created at field initialisation, before the constructor body runs, so BuildThoughtDisplay,
    /// Button and AddLocation all hand out this same instance.
    /// </summary>
    public SharedRandom random = ScriptableObject.CreateInstance<SharedRandom>();
    public InputRaycaster raycaster;
    public CameraRig rig;
    public Camera camera;
    public ThoughtDisplay thoughts;
    public UEventOnPointerTap acceptButton, rejectButton;
    public FadePlane fadePlane;
    public Player player;
    public SaveGroup saveGroup;
    public LoadBootstrap bootstrap;
    /// <summary>
    /// Filled by AddLocation and AddCharacter in call order; Program searches locations for the one
    /// display that is enabled.
    /// </summary>
    public List<Location> locations = new List<Location>();
    public List<Character> characters = new List<Character>();

    /// <summary>
    /// Holds every object made by Root, in creation order, and Start activates them in that order.
    /// Children and the save group object are not in it.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Events and the shared curve are built first because every later component takes references
    /// to them. Roots are created inactive, so nothing comes alive until Start, after AddLocation,
    /// Link and AddCharacter have finished the wiring.
    /// </summary>
    public Scene(string defaultCharId)
    {
        var events = Root("Events");
        playerInit = InitEvent(events);
        playerCharInit = InitEvent(events);
        playerLocInit = InitEvent(events);
        cameraRigInit = InitEvent(events);
        cameraMoved = events.AddComponent<Event>();
        cameraStartedMoving = events.AddComponent<Event>();
        cameraStoppedMoving = events.AddComponent<Event>();
        thoughtFinishedOut = events.AddComponent<Event>();
        focusedDisplay = events.AddComponent<DialogueDisplayEvent>();
        unfocusedDisplay = events.AddComponent<DialogueDisplayEvent>();
        linear = events.AddComponent<SharedAnimCurve>();
        // Keys (0,0) and (1,1) with slope 1 as the inner tangents, so Evaluate(t) gives t between
        // 0 and 1 (0.25 gives 0.25) and holds 0 below that range and 1 above it.
        linear.curve = AnimationCurve.Linear(0, 0, 1, 1);

        raycaster = Root("Input").AddComponent<InputRaycaster>();
        // All bits set, so the raycaster's mask admits every layer.
        raycaster.mask = ~0;

        var playerObject = Root("Player");
        player = playerObject.AddComponent<Player>();
        player.playerInitDependency = playerInit;
        player.playerInitLocDependency = playerLocInit;
        player.cameraRigInitDependency = cameraRigInit;
        player.defaultCharId = defaultCharId;
        // The player's queue sits on the player object, and the rig gets a separate ActionQueue
        // instance of its own.
        player.actionQueue = playerObject.AddComponent<ActionQueue>();

        var rigObject = Root("Camera Rig");
        rig = rigObject.AddComponent<CameraRig>();
        rig.movementQueue = rigObject.AddComponent<ActionQueue>();
        rig.cameraRigInitDependency = cameraRigInit;
        rig.onCameraMoved = cameraMoved;
        rig.onCameraStartedMoving = cameraStartedMoving;
        rig.onCameraStoppedMoving = cameraStoppedMoving;
        rig.onFocusedDialogueDisplay = focusedDisplay;
        rig.onUnfocusedDialogueDisplay = unfocusedDisplay;
        // Chained assignment: movement, rotation and background colour all ease on the one linear
        // curve.
        rig.movementEasing = rig.rotationEasing = rig.backgroundColorEasing = linear;
        rig.backgroundColors.Add(new CameraRig.ColorID { identifier = "day", color = Color.white });
        rig.backgroundColors.Add(new CameraRig.ColorID { identifier = "night", color = Color.black });
        // Local position zero under the rig object, so the camera sits at the rig's own position
        // and moves with it.
        var cameraObject = Child("Main Camera", rigObject, Vector3.zero);
        camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<MainCamera>();
        rig.mainCam = camera;
        // The thought display is parented to the camera object and stored both on the rig and in
        // this class's thoughts field, which Program reads.
        rig.thoughtDisplay = thoughts = BuildThoughtDisplay(cameraObject);

        var fadeObject = Root("Fade Plane");
        fadePlane = fadeObject.AddComponent<FadePlane>();
        fadePlane.canvasGroup = fadeObject.AddComponent<CanvasGroup>();
        fadePlane.image = fadeObject.AddComponent<Image>();
        fadePlane.titleLabel = Child("Title", fadeObject, Vector3.zero).AddComponent<TextMeshPro>();
        fadePlane.fadeInCurve = fadePlane.fadeOutCurve = linear;

        // Made with new GameObject rather than Root, so it is not in roots; it starts inactive and
        // Start activates it after every root.
        var saveObject = new GameObject("Save Group");
        saveObject.SetActive(false);
        saveGroup = saveObject.AddComponent<SaveGroup>();
        saveGroup.assetRef = new AssetReference("arborist-scene");
        // Starts with the player and the rig; AddCharacter and AddLocation append the rest, and
        // Program makes those calls before Start.
        saveGroup.saveables = new List<Component> { player, rig };
        // Program calls ClearSaves on this before Start when it is asked for a new game.
        bootstrap = saveObject.AddComponent<LoadBootstrap>();
    }

    Event InitEvent(GameObject events)
    {
        var evt = events.AddComponent<Event>();
        evt.clamp = true;
        return evt;
    }

    GameObject Root(string name)
    {
        var root = new GameObject(name);
        // Inactive from the start, so its components stay dormant until Start activates it.
        root.SetActive(false);
        roots.Add(root);
        return root;
    }

    static GameObject Child(string name, GameObject parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // Passing false for worldPositionStays makes the localPosition below relative to the
        // parent; the child is active itself but stays inactive in the hierarchy while its root
        // is.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    ThoughtDisplay BuildThoughtDisplay(GameObject cameraObject)
    {
        var thoughtObject = Child("Thought Display", cameraObject, Vector3.zero);
        var display = thoughtObject.AddComponent<ThoughtDisplay>();
        display.anim = thoughtObject.AddComponent<Animation>();
        // Both clips are 0.5 s and are only named and timed here; only the out clip carries an
        // event.
        display.inClip = new AnimationClip { name = "Thought In", length = 0.5f };
        display.outClip = new AnimationClip { name = "Thought Out", length = 0.5f };
        // The event at the out clip's end calls Forward with "out". The ForwardAnimEvent added
        // below maps "out" to thoughtFinishedOut, which is also the display's
        // onDisplayFinishedOut, so the end of the out animation reaches the display through that
        // shared event.
        display.outClip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "Forward", stringParameter = "out" });
        display.anim.AddClip(display.inClip, display.inClip.name);
        display.anim.AddClip(display.outClip, display.outClip.name);
        thoughtObject.AddComponent<ForwardAnimEvent>().events = new List<EventByName> { new EventByName { name = "out", evt = thoughtFinishedOut } };
        display.onDisplayFinishedOut = thoughtFinishedOut;
        display.textColorEasingIn = display.textColorEasingOut = linear;

        // Placed two units ahead of the camera and hidden at first; Program treats
        // appearance.activeSelf as the sign that a thought is showing.
        display.appearance = Child("Appearance", thoughtObject, new Vector3(0, 0, 2));
        display.appearance.SetActive(false);
        display.label = Child("Label", display.appearance, Vector3.zero).AddComponent<TextMeshPro>();

        // One head bubble, below and left of the label, growing from zero scale; every move and
        // scale phase lasts 0.3 s on the linear curve.
        var bubbleObject = Child("Bubble", display.appearance, new Vector3(-0.6f, -0.4f, 0));
        var bubble = bubbleObject.AddComponent<BubbleAnimation>();
        bubble.random = random;
        bubble.appearance = Child("Bubble Appearance", bubbleObject, Vector3.zero).transform;
        bubble.startScale = Vector3.zero;
        bubble.scaleInEase = bubble.moveInEase = bubble.scaleOutEase = bubble.moveOutEase = linear.curve;
        bubble.moveInTime = bubble.scaleInTime = bubble.moveOutTime = bubble.scaleOutTime = 0.3f;
        display.headBubbles = new List<BubbleAnimation> { bubble };

        // Accept sits to the right and reject to the left, both 0.5 below the label; each tap
        // component's onTapped calls the matching ThoughtDisplay handler.
        acceptButton = Button("Accept", display, new Vector3(0.5f, -0.5f, 0));
        acceptButton.onTapped.AddListener(display.OnAcceptedThought);
        rejectButton = Button("Reject", display, new Vector3(-0.5f, -0.5f, 0));
        rejectButton.onTapped.AddListener(display.OnRejectedThought);
        return display;
    }

    UEventOnPointerTap Button(string name, ThoughtDisplay display, Vector3 localPosition)
    {
        // Parented to the appearance, so the button is hidden along with it. The 0.4 by 0.3 box
        // collider is what a tap must hit, and the AnimateInOut (0.2 s each way) joins
        // display.buttons.
        var buttonObject = Child(name, display.appearance, localPosition);
        buttonObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.3f, 0.05f);
        var animateInOut = buttonObject.AddComponent<AnimateInOut>();
        animateInOut.random = random;
        animateInOut.easeIn = animateInOut.easeOut = linear.curve;
        animateInOut.timeIn = animateInOut.timeOut = 0.2f;
        display.buttons.Add(animateInOut);
        return buttonObject.AddComponent<UEventOnPointerTap>();
    }

    public Character AddCharacter(string identifier, Vector3 position)
    {
        // A root, so the character stays inactive until Start.
        var characterObject = Root(identifier);
        characterObject.transform.position = position;
        var character = characterObject.AddComponent<Character>();
        character.identifier = identifier;
        character.variables = characterObject.AddComponent<Blackboard>();
        character.playerInitDependency = playerInit;
        character.playerCharInitDependency = playerCharInit;
        character.cameraRigInitDependency = cameraRigInit;
        characters.Add(character);
        // Both the character's blackboard and the character join the save group, blackboard first.
        saveGroup.saveables.Add(character.variables);
        saveGroup.saveables.Add(character);
        return character;
    }

    // A location with its own dialogue, display (beside it) and blackboard; the camera there looks along lookDirection.
    // The story is compiled ink JSON beside the program.
    public Location AddLocation(string name, Vector3 position, Vector3 lookDirection, string story)
    {
        var locationObject = Root(name);
        locationObject.transform.position = position;
        var location = locationObject.AddComponent<Location>();
        // The Look child's forward becomes lookDirection: in Program the Clearing at the origin
        // looks along +z towards the Well at z = 10, and the Well looks back along -z.
        location.forceLookDir = Child("Look", locationObject, Vector3.zero).transform;
        location.forceLookDir.rotation = Quaternion.LookRotation(lookDirection);
        location.playerCharInitDependency = playerCharInit;
        location.playerLocInitDependency = playerLocInit;
        location.cameraRigInitDependency = cameraRigInit;

        var dialogue = locationObject.AddComponent<Dialogue>();
        // Read at once from BaseDirectory plus the story name and .json, so "clearing" reads
        // clearing.json; a missing file makes File.ReadAllText throw here, while the scene is
        // still being built.
        dialogue.script = new TextAsset(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, story + ".json")));
        dialogue.script.name = story;
        dialogue.random = random;
        dialogue.onPlayerCharacterInitialized = playerCharInit;
        dialogue.variables = locationObject.AddComponent<Blackboard>();

        // The display sits 2 to the right of the location's origin and 1.5 above it; Program taps
        // this object's position, which is the object carrying the input collider.
        var displayObject = Child("Display", locationObject, new Vector3(2, 1.5f, 0));
        var display = dialogue.display = displayObject.AddComponent<DialogueDisplay>();
        display.dialogue = dialogue;
        display.inputCollider = displayObject.AddComponent<BoxCollider>();
        display.appearance = Child("Appearance", displayObject, Vector3.zero).transform;
        display.background = display.appearance.gameObject.AddComponent<SpriteRenderer>();
        var labelObject = Child("Label", display.appearance.gameObject, Vector3.zero);
        display.labelRect = labelObject.AddComponent<RectTransform>();
        display.label = labelObject.AddComponent<TextMeshPro>();
        display.label.fontSize = 3;
        display.iconContainer = Child("Icons", display.appearance.gameObject, Vector3.zero).transform;
        display.dirArrow = Child("Arrow", displayObject, Vector3.zero).AddComponent<DialogueDirectionArrow>();
        // Size, colour and reset movement all ease on the shared linear curve.
        display.sizeEasing = display.colorEasing = display.resetMovement = linear;
        // Every display shares the rig's camera and focus events, and onCameraRigInit is the same
        // cameraRigInit that the rig and the player hold.
        display.onCameraStartedMoving = cameraStartedMoving;
        display.onCameraStoppedMoving = cameraStoppedMoving;
        display.onCameraMoved = cameraMoved;
        display.onFocusedDialogueDisplay = focusedDisplay;
        display.onUnfocusedDialogueDisplay = unfocusedDisplay;
        display.onCameraRigInit = cameraRigInit;

        locations.Add(location);
        // Saved in the order location, dialogue, then the dialogue's blackboard.
        saveGroup.saveables.Add(location);
        saveGroup.saveables.Add(dialogue);
        saveGroup.saveables.Add(dialogue.variables);
        return location;
    }

    // Links two locations both ways; each dialogue's targets name its location and every linked one (as `>>move: Well` reads them).
    public void Link(Location a, Location b)
    {
        // A repeated pair is not checked for, so it would appear twice in both lists and in both
        // targets.
        a.linkedLocations.Add(b);
        b.linkedLocations.Add(a);
        foreach (var location in new[] { a, b })
        {
            // Rebuilt from scratch on every call, with the location's own entry first. After
            // Link(clearing, well), Clearing's targets are Clearing then Well, and Well's are Well
            // then Clearing; a later link from Clearing to a third place would give Clearing, Well
            // and that place.
            location.GetComponent<Dialogue>().targets = location.linkedLocations.Prepend(location)
                .Select(target => new GameObjectByName { name = target.name, gameObject = target.gameObject }).ToArray();
        }
    }

    // Activates the scene as Unity loads it: every root in order, the save group last so it finds them all.
    public void Start()
    {
        // Creation order: Events, Input, Player, Camera Rig, Fade Plane, then the locations and
        // characters as they were added (in Program, Clearing, Well, ash).
        foreach (var root in roots)
        {
            root.SetActive(true);
        }
        saveGroup.gameObject.SetActive(true);
    }

    // A press and a quick release at the point on screen where the camera sees this position.
    public void Tap(Vector3 worldPosition)
    {
        // Projects the world position through the scene camera, so the tap lands where that
        // position shows on screen.
        var screenPoint = camera.WorldToScreenPoint(worldPosition);
        Pointer.current.Move(screenPoint);
        Pointer.current.Press();
        // One frame runs with the pointer down and another after the release, so the press and the
        // release each reach a frame of their own.
        EngineHost.Frame();
        Pointer.current.Release();
        EngineHost.Frame();
    }
}
