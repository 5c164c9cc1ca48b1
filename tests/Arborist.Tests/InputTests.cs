/*
 * Checks how pointer, scroll and drag input reach scene objects, and how the camera rig,
 * crosshairs, sensor and screen-anchored objects respond. Most tests start from Play's two linked
 * locations. The crosshairs test builds its own camera and raycaster. Input is simulated through
 * Pointer and Mouse with an EngineHost frame after each step. Drag leaves the pointer pressed when
 * it returns, so callers release it themselves. Saves are read through Saved, which polls for the
 * file.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

public class InputTests : World
{
    class Scroller : MonoBehaviour, IScroll
    {
        public float scrolled;
        public int finished;
        /// <summary>
        /// Accumulates every scroll delta and counts the finished-scrolling notifications, so a
        /// test can tell the immediate delta apart from the delayed end signal.
        /// </summary>
        public void OnScroll(float delta) => scrolled += delta;
        public void OnFinishedScrolling() => finished++;
    }

    class Dragger : MonoBehaviour, IDrag
    {
        public Vector2 startDelta;
        /// <summary>
        /// Records only the viewport delta passed at drag start, which is the value the first-frame
        /// drag check inspects.
        /// </summary>
        public void OnDragStart(DragData data) => startDelta = data.viewportDelta;
        public void OnDrag(DragData data) { }
        public void OnDragEnd(PointerData data) { }
    }

    static Scene Play()
    {
        var scene = new Scene("ash");
        var clearing = scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
        var well = scene.AddLocation("Well", new Vector3(0, 0, 10), -Vector3.forward, "well");
        scene.Link(clearing, well);
        scene.AddCharacter("ash", Vector3.zero);
        scene.Start();
        EngineHost.Seconds(4);
        return scene;
    }

    static string Saved(ISaveable saveable)
    {
        // SpinUntil returns after 1000 ms whether or not the file appeared. If it is still
        // missing, ReadAllText throws.
        SpinWait.SpinUntil(() => File.Exists(saveable.path) && new FileInfo(saveable.path).Length > 0, 1000);
        return File.ReadAllText(saveable.path);
    }

    static void Drag(Vector2 from, Vector2 by, int steps = 20)
    {
        // Releasing first makes every call start a fresh press, even when the previous drag left
        // the pointer held.
        Pointer.current.Release();
        Pointer.current.Move(from);
        EngineHost.Frame();
        Pointer.current.Press();
        EngineHost.Frame();
        // Moves in equal fractions of by, one frame per step. For example, (0, 60) in 20 steps
        // moves 3 pixels a frame. With steps 0 the loop is skipped, leaving a plain press held at
        // from.
        for (int i = 1; i <= steps; i++)
        {
            Pointer.current.Move(from + by * ((float)i / steps));
            EngineHost.Frame();
        }
    }

    [Fact]
    public void RaycasterRoutesTapPressReleaseAndScrollToEnabledReceiversOnMaskedLayers()
    {
        var scene = Play();
        var button = new GameObject("Button");
        button.transform.position = new Vector3(0, 0, 5);
        button.AddComponent<BoxCollider>();
        var tapped = button.AddComponent<EventOnPointerTap>();
        tapped.onPointerTapEvt = button.AddComponent<Event>();
        int taps = 0;
        tapped.onPointerTapEvt.AddPersistentObserver(() => taps++);
        var scale = button.AddComponent<ScaleOnPointerInteraction>();
        scale.scaleMultiplier = 2;
        scale.easeIn = scale.easeOut = AnimationCurve.Linear(0, 0, 1, 1);
        scale.time = 0.1f;
        var scroller = button.AddComponent<Scroller>();
        var back = new GameObject("Back").AddComponent<UEventOnPointerTap>();
        back.transform.position = new Vector3(0, 0, 6);
        back.gameObject.AddComponent<BoxCollider>();
        back.onTapped = new UnityEvent();
        back.onTapped.AddListener(() => taps += 10);
        Vector2 at = scene.camera.WorldToScreenPoint(button.transform.position);

        // A press with no movement. With time 0.1 and a linear ease, the scale has reached the
        // multiplier of 2 by 0.3 seconds and is back at 1 after release.
        Drag(at, Vector2.zero, 0);
        EngineHost.Seconds(0.3f);
        Assert.Equal(2, button.transform.localScale.x, 3);
        Pointer.current.Release();
        EngineHost.Seconds(0.3f);
        Assert.Equal(1, button.transform.localScale.x, 3);
        // The held press and release added no tap. scene.Tap below adds one.
        Assert.Equal(0, taps);
        scene.Tap(button.transform.position);
        Assert.Equal(1, taps);

        // The scroll delta of 3 arrives at once. OnFinishedScrolling fires only after a pause: it
        // has not fired at 0.1 seconds and has at 0.3.
        Mouse.current.Scroll(3);
        EngineHost.Seconds(0.1f);
        Assert.Equal((3f, 0), (scroller.scrolled, scroller.finished));
        EngineHost.Seconds(0.2f);
        Assert.Equal(1, scroller.finished);

        // With the tap receiver disabled, the tap reaches Back, one unit behind at z = 6, whose
        // listener adds 10.
        tapped.enabled = false;
        scene.Tap(button.transform.position);
        Assert.Equal(11, taps);
        tapped.enabled = true;
        button.layer = 3;
        // The mask excludes layer 3, so the raycast skips the button and Back receives the tap
        // again, taking taps to 21.
        scene.raycaster.mask = ~(1 << 3);
        scene.Tap(button.transform.position);
        Assert.Equal(21, taps);

        // a press moved in its first frame drags from where it was pressed, not from where the last drag ended
        var dragger = button.AddComponent<Dragger>();
        scene.raycaster.mask = ~0;
        // The first drag ends away from the button. The next press moves one pixel in the same
        // frame it goes down, and its start delta must stay near zero.
        Drag(at + new Vector2(0, 40), new Vector2(0, 10), 2);
        Pointer.current.Release();
        Pointer.current.Move(at - new Vector2(0, 40));
        EngineHost.Frame();
        Pointer.current.Press();
        Pointer.current.Move(at - new Vector2(0, 39));
        EngineHost.Frame();
        Assert.InRange(dragger.startDelta.y, -0.002f, 0.002f);
    }

    [Fact]
    public void DisplayDragsItsAppearanceOnlyWhileFocusedAndWithinItsHeight()
    {
        var scene = Play();
        var display = scene.locations[1].dialogue.display;
        var appearance = display.appearance;
        Vector2 at = scene.camera.WorldToScreenPoint(display.transform.position);
        // Before focus, dragging the display leaves its appearance where it was.
        Drag(at, new Vector2(0, 60));
        Pointer.current.Release();
        Assert.Equal(Vector3.zero, appearance.localPosition);

        scene.rig.FocusOnDialogue(display);
        EngineHost.Seconds(1);
        at = scene.camera.WorldToScreenPoint(display.transform.position);
        Drag(at, new Vector2(0, 60));
        // Once focused, a 60-pixel drag lifts the appearance between 0.1 and 0.5. A 600-pixel drag
        // stays at or under targetSize.y. A 2000-pixel drag down brings it back to within 0.1 of
        // the bottom.
        Assert.InRange(appearance.localPosition.y, 0.1f, 0.5f);
        Drag(at, new Vector2(0, 600));
        Assert.InRange(appearance.localPosition.y, 0.5f, display.targetSize.y);
        Drag(at, new Vector2(0, -2000), 100);
        Assert.InRange(appearance.localPosition.y, 0, 0.1f);
    }

    [Fact]
    public void CameraRigFocusesAndATapElsewhereUnfocusesUnlessEngaged()
    {
        var scene = Play();
        var display = scene.locations[1].dialogue.display;
        DialogueDisplay focused = null, unfocused = null;
        scene.focusedDisplay.AddPersistentObserver(d => focused = d);
        scene.unfocusedDisplay.AddPersistentObserver(d => unfocused = d);
        var cam = scene.camera.transform;
        // A point 1.5 units left of and 3 ahead of the camera in its own space, away from the
        // display, used as the tap that should unfocus.
        Vector3 elsewhere = cam.TransformPoint(new Vector3(-1.5f, 0, 3));

        scene.rig.FocusOnDialogue(display);
        EngineHost.Seconds(1);
        Assert.Equal(display, focused);
        Vector3 to = display.transform.position - cam.position;
        Assert.True(to.magnitude < 8);
        // When focused, the camera is within 8 units of the display and faces it horizontally. A
        // dot product above 0.999 allows about 2.6 degrees of yaw error.
        Assert.True(Vector3.Dot(cam.forward, new Vector3(to.x, 0, to.z).normalized) > 0.999f);
        scene.Tap(elsewhere);
        EngineHost.Seconds(1);
        Assert.Equal(display, unfocused);
        Assert.Null(scene.rig.focusedDisplay);
        // Unfocusing returns the camera to the origin with identity rotation.
        Assert.Equal(Vector3.zero, cam.position);
        Assert.Equal(Quaternion.identity, cam.rotation);

        EngineHost.Seconds(2);
        // Tapping the display itself starts its dialogue. The later tap elsewhere then leaves
        // focus on it, because the dialogue is engaged.
        scene.Tap(display.transform.position);
        EngineHost.Seconds(2);
        scene.Tap(elsewhere);
        EngineHost.Seconds(1);
        Assert.Equal(display, scene.rig.focusedDisplay);
    }

    [Fact]
    public void CameraRigRecentersFadesBackgroundAndLoadsItsSave()
    {
        var scene = Play();
        var rig = scene.rig;
        var cam = scene.camera.transform;
        // Recentering moves the rig to the location's position and takes the location's forced
        // look direction as the unfocused rotation.
        rig.RecenterOnLocation(scene.locations[1]);
        Assert.Equal(new Vector3(0, 0, 10), rig.transform.position);
        Assert.Equal(Vector3.zero, cam.position);
        Assert.Equal(scene.locations[1].forceLookDir.rotation, rig.unfocusedRot);
        rig.FocusOnDialogue(scene.locations[1].dialogue.display);
        EngineHost.Seconds(0.3f);
        // A character change while focus is still easing in sends the camera back to the origin
        // with identity rotation.
        rig.OnCharacterChanged();
        EngineHost.Seconds(1);
        Assert.Equal(Vector3.zero, cam.position);
        Assert.Equal(Quaternion.identity, cam.rotation);

        float blue = scene.camera.backgroundColor.b;
        rig.SetBackgroundColor("NIGHT", 1);
        EngineHost.Seconds(0.5f);
        // NIGHT fades over one second. Halfway through, the blue channel sits between one and two
        // thirds of its starting value.
        Assert.InRange(scene.camera.backgroundColor.b, blue / 3, blue * 2 / 3);
        EngineHost.Seconds(0.6f);
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // An unknown identifier logs a warning, and the background ends black.
        rig.SetBackgroundColor("dusk", 1);
        Console.SetOut(stdout);
        EngineHost.Seconds(1);
        Assert.Equal(Color.black, scene.camera.backgroundColor);
        Assert.Contains("Warning: Could not find background color with identifier dusk", log.ToString());

        // The angles are changed before saving. After the restart only the background colour is
        // checked, and it loads as black.
        cam.eulerAngles = new Vector3(10, 20, 0);
        scene.saveGroup.SaveSync();
        EngineHost.Start(saves);
        scene = Play();
        Assert.Equal(Color.black, scene.camera.backgroundColor);
    }

    [Fact]
    public void DraggingUnfocusedTurnsTheCameraWithinTheVerticalLimitAndReleasingSavesTheRig()
    {
        var scene = Play();
        var rotate = new GameObject("Rotate").AddComponent<RotateCameraOnInput>();
        rotate.target = scene.camera.transform;
        rotate.ghost = new GameObject("Ghost").transform;
        rotate.rotationEvent = scene.cameraMoved;
        var cam = scene.camera.transform;
        var center = new Vector2(960, 540);

        // A 400-pixel horizontal drag while unfocused yaws the camera by between 5 and 90 degrees.
        // Releasing writes the rig's save, which contains the camera's Euler angles as JSON.
        Drag(center, new Vector2(400, 0));
        EngineHost.Seconds(0.5f);
        Assert.InRange(cam.eulerAngles.y, 5, 90);
        Pointer.current.Release();
        EngineHost.Seconds(0.5f);
        string saved = Saved(scene.rig);
        Assert.Contains(JsonUtility.ToJson(cam.eulerAngles), saved);

        Drag(center, new Vector2(0, 20000), 100);
        EngineHost.Seconds(0.5f);
        // A huge upward drag is clamped. A dot with up in (0.5, 0.9] means a pitch between 30 and
        // about 64 degrees.
        Assert.True(Vector3.Dot(cam.forward, Vector3.up) is > 0.5f and <= 0.9f);

        scene.rig.FocusOnDialogue(scene.locations[1].dialogue.display);
        EngineHost.Seconds(1);
        var focusedRotation = cam.rotation;
        Drag(center, new Vector2(400, 0));
        // While focused on a display, the same drag leaves the rotation unchanged.
        Assert.True(focusedRotation == cam.rotation);
    }

    [Fact]
    public void CrosshairsFollowThePressedPointerIntoTargetsAndSaveWhereTheyAre()
    {
        new GameObject("Input").AddComponent<InputRaycaster>().mask = ~0;
        var camObject = new GameObject("Camera");
        camObject.transform.position = new Vector3(0, 0, -10);
        var cam = camObject.AddComponent<Camera>();
        cam.orthographic = true;
        camObject.AddComponent<MainCamera>();
        var origin = new GameObject("Crosshairs");
        // Kept inactive while its fields are assigned, so the component only starts once origin,
        // camera and save path are set.
        origin.SetActive(false);
        origin.transform.position = new Vector3(0.87f, -2.6f, 0);
        origin.AddComponent<SphereCollider>().radius = 0.2f;
        origin.AddComponent<Rigidbody>();
        var crosshairs = origin.AddComponent<Crosshairs>();
        crosshairs.origin = origin.transform;
        crosshairs.mainCam = cam;
        crosshairs.moveSpeed = 10;
        ((ISaveable)crosshairs).path = Path.Combine(saves, "crosshairs");
        origin.SetActive(true);
        EngineHost.Seconds(1);
        // At rest, the crosshairs keep their x and y and sit at z = -0.1.
        Assert.Equal(new Vector3(0.87f, -2.6f, -0.1f), origin.transform.position);

        var target = new GameObject("Target");
        target.SetActive(false);
        target.transform.position = new Vector3(3, 2, 0);
        target.AddComponent<BoxCollider>().isTrigger = true;
        var animator = target.AddComponent<Animator>();
        target.AddComponent<CrosshairsTarget>().animator = animator;
        int enters = 0, exits = 0;
        target.AddComponent<UnityEventOnTriggerEnter>().onTriggerEnter = new UnityEvent();
        target.GetComponent<UnityEventOnTriggerEnter>().onTriggerEnter.AddListener(() => enters++);
        target.AddComponent<UnityEventOnTriggerExit>().onTriggerExit = new UnityEvent();
        target.GetComponent<UnityEventOnTriggerExit>().onTriggerExit.AddListener(() => exits++);
        target.SetActive(true);

        // Pressing over the target pulls the crosshairs from (0.87, -2.6) toward (3, 2), about
        // 5.07 units away. At moveSpeed 10 they arrive within the second, entering the trigger
        // once and setting In.
        Drag(cam.WorldToScreenPoint(new Vector3(3, 2, 0)), Vector2.zero, 0);
        EngineHost.Seconds(1);
        Assert.True(Vector3.Distance(new Vector3(3, 2, -0.1f), origin.transform.position) < 0.35f);
        Assert.True(animator.GetBool("In"));
        Assert.Equal((1, 0), (enters, exits));
        Pointer.current.Release();
        // A second press at (-3, -2) draws them out again. That fires one exit and clears In.
        Drag(cam.WorldToScreenPoint(new Vector3(-3, -2, 0)), Vector2.zero, 0);
        EngineHost.Seconds(1);
        Pointer.current.Release();
        Assert.False(animator.GetBool("In"));
        Assert.Equal((1, 1), (enters, exits));

        // Disabling the component is what writes the save here. The stored position is the last
        // resting point, with z = -0.1.
        crosshairs.enabled = false;
        string saved = Saved(crosshairs);
        Assert.True(JsonUtility.FromJson<Crosshairs.SaveData>(saved).position == new Vector3(-3, -2, -0.1f));
    }

    [Fact]
    public void SensorShowsItsDialogueWhileTheCameraInsideCanSeeTheTarget()
    {
        var scene = Play();
        var far = scene.AddLocation("Far", new Vector3(20, 0, 0), Vector3.forward, "clearing");
        var sensorObject = new GameObject("Sensor");
        sensorObject.SetActive(false);
        sensorObject.transform.SetParent(far.transform, false);
        var sensor = sensorObject.AddComponent<Sensor>();
        // A trigger sphere of radius 6 around the sensor at Far (x = 20) that watches for line of
        // sight to the target two units ahead of it.
        sensor.col = sensorObject.AddComponent<SphereCollider>();
        sensor.col.isTrigger = true;
        sensor.col.radius = 6;
        sensor.raycastMask = ~0;
        sensor.onPlayerStartedMoving = sensorObject.AddComponent<Event>();
        sensor.onPlayerFinishedMoving = sensorObject.AddComponent<Event>();
        var target = new GameObject("Target");
        target.transform.position = new Vector3(20, 0, 2);
        target.AddComponent<BoxCollider>();
        sensor.raycastTarget = target.transform;
        var body = new GameObject("Body");
        // The camera carries a small collider and rigidbody, so it can enter and leave the
        // sensor's trigger.
        body.transform.SetParent(scene.camera.transform, false);
        body.AddComponent<SphereCollider>().radius = 0.2f;
        body.AddComponent<Rigidbody>();
        far.gameObject.SetActive(true);
        sensorObject.SetActive(true);
        EngineHost.Seconds(1);
        var display = far.dialogue.display;
        // The rig is still at the origin, 20 units from the sensor and outside the radius of 6, so
        // the display is hidden.
        Assert.False(display.visibleToPlayer);

        // The rig moves 3 units behind the sensor's centre, inside the sphere and with a clear
        // line to the target, which makes the display visible.
        scene.rig.transform.position = new Vector3(20, 0, -3);
        EngineHost.Seconds(1);
        Assert.True(display.visibleToPlayer);
        var wall = new GameObject("Wall");
        // A wall placed between the camera and the target blocks the raycast and hides the display
        // again.
        wall.transform.position = new Vector3(20, 0, 0);
        wall.AddComponent<BoxCollider>();
        EngineHost.Seconds(1);
        Assert.False(display.visibleToPlayer);
    }

    [Fact]
    public void OffScreenDisplayShowsItsArrowAtTheEdgeAndAnchoredObjectsFollowScreenSize()
    {
        var scene = Play();
        var display = scene.locations[1].dialogue.display;
        // Turned 90 degrees to face +x, the Well display falls off screen. Raising cameraMoved is
        // needed because the rotation was set directly, and the arrow then sits at the left edge,
        // at screen x 0.
        scene.camera.transform.rotation = Quaternion.Euler(0, 90, 0);
        scene.cameraMoved.Raise();
        EngineHost.Frame();
        var arrow = display.dirArrow.transform;
        Assert.True(arrow.gameObject.activeSelf);
        Assert.Equal(0, scene.camera.WorldToScreenPoint(arrow.position).x, 1);
        scene.camera.transform.rotation = Quaternion.identity;
        scene.cameraMoved.Raise();
        // Facing forward again puts the display on screen and hides the arrow.
        Assert.False(arrow.gameObject.activeSelf);

        var screenEvents = new GameObject("Screen");
        var changed = screenEvents.AddComponent<Event>();
        screenEvents.AddComponent<MonitorScreenSizeChanged>().screenSizeChangedEvt = changed;
        scene.camera.orthographic = true;
        var anchored = new GameObject("Anchored");
        anchored.SetActive(false);
        // Placed one unit in from the right edge at mid height and five units ahead. After the
        // resolution change the expected x of 10 - 1 keeps that one-unit inset at the new edge.
        anchored.transform.position = scene.camera.ViewportToWorldPoint(new Vector3(1, 0.5f, 0)) + new Vector3(-1, 0, 5);
        var anchor = anchored.AddComponent<AnchorToViewportPos>();
        anchor.viewportAnchorPos = new Vector2(1, 0.5f);
        anchor.screenSizeChanged = changed;
        anchored.SetActive(true);
        EngineHost.Frame();
        Screen.SetResolution(2160, 1080, true);
        EngineHost.Frame();
        Assert.Equal(new Vector3(10 - 1, 0, 5), anchored.transform.position);
    }
}
