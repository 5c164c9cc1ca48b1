/*
 * Turns PointerControls actions into calls on scene objects. Each handler raycasts from
 * MainCamera.current through the mask and passes a PointerData to the nearest enabled receiver of
 * the interface it needs. A press records a pointer-down target and a drag candidate. Pointer
 * moves while pressed then start and feed a drag, or start a two-finger touch scroll. Release ends
 * the scroll or the drag, or else sends pointer-up. Update times out wheel scrolls and clears the
 * tap target.
 */
using PointerControlsAssembly;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Physics = UnityEngine.Physics;

public class InputRaycaster : MonoBehaviour
{
    /// <summary>
    /// Screen pixels from the latest point event, updated whether or not the pointer is pressed.
    /// </summary>
    [NonSerialized] public Vector2 lastPointerPos;
    /// <summary>
    /// For these three, zero means no sample yet. Release resets them to zero.
    /// </summary>
    Vector3 lastWorldPos;
    Vector2 lastViewportPos;
    Vector2 origViewportPos;

    Vector2 delta;

    /// <summary>
    /// The IDrag hit at press-down. It becomes the dragging target only if the same receiver is
    /// still under the pointer after it moves, and it is cleared once the drag starts.
    /// </summary>
    IDrag startedDraggingTarget;

    IDrag draggingTarget;
    IScroll scrollingTarget;
    public IPointerTap tappedTarget;
    public IPointerDown pointerDownTarget;

    float dragStartTime;
    /// <summary>
    /// With a threshold of 0, any viewport movement at all from the press start begins a drag.
    /// </summary>
    const float dragThreshold = 0;
    float scrollFinishedTimer;
    /// <summary>
    /// A wheel scroll counts as finished after 0.2 s with no further scroll events.
    /// </summary>
    const float scrollFinishedThreshold = 0.2f;
    const float touchScrollThreshold = 0;

    public LayerMask mask;

    public PointerControls input;

    public Action onPointerDown, onPointerUp, onPointerTapped, onPointerUpdated;
    public static InputRaycaster current;

    private void Awake()
    {
        // The last instance to awaken is the one other scripts reach through current.
        current = this;
    }

    private void OnEnable()
    {
        // A fresh control set is created on every enable and disposed in OnDisable.
        input = new PointerControls();
        input.Enable();
        input.pointer.press.started += PointerPressedDown;
        input.pointer.press.canceled += PointerPressedUp;
        input.pointer.tap.performed += PointerTapped;
        input.pointer.point.performed += PointerUpdated;
        input.pointer.scroll.performed += Scrolled;
    }

    void PointerUpdated(InputAction.CallbackContext context)
    {
        // With no main camera nothing is tracked, not even lastPointerPos.
        if (!MainCamera.current)
            return;

        var ptrPos = context.ReadValue<Vector2>();

        delta = ptrPos - lastPointerPos;

        if (input.pointer.press.phase == InputActionPhase.Performed)
        {
            IDrag dragTarget = null;
            var pointerData = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref dragTarget, mask);

            Vector3 worldDelta = Vector3.zero;
            // A stored zero means no previous sample, so the first move after a press gives a zero
            // delta. The delta is previous minus current: moving from (2,0,0) to (3,0,0) gives
            // (-1,0,0).
            if (lastWorldPos != Vector3.zero)
                worldDelta = lastWorldPos - pointerData.worldPosition;

            Vector2 viewportDeltaFromStart = Vector2.zero;
            if (origViewportPos != Vector2.zero)
                viewportDeltaFromStart = origViewportPos - pointerData.viewportPosition;

            Vector2 viewportDelta = Vector2.zero;
            if (lastViewportPos != Vector2.zero)
                viewportDelta = lastViewportPos - pointerData.viewportPosition;

            var dragData = new DragData()
            {
                pixelDelta = delta,
                worldSpaceDelta = worldDelta,
                pointerData = pointerData,
                viewportDelta = viewportDelta
            };

            // if we aren't currently scrolling or dragging,
            if (draggingTarget == null)
            {
                // check whether 2 fingers down, then start scrolling
                if (Touchscreen.current != null && Touchscreen.current.touches[1].press.ReadValue() == 1)
                {
                    if (scrollingTarget == null)
                    {
                        var touchPos = Touchscreen.current.touches[0].startPosition.ReadValue();
                        var touch2Pos = Touchscreen.current.touches[1].startPosition.ReadValue();

                        var midPoint = (touchPos + touch2Pos) / 2;

                        // The scroll receiver is the one under the midpoint of the two touches'
                        // start positions. For example, (100,200) and (300,400) give (200,300).
                        CastRayAt(midPoint, ref scrollingTarget, mask);

                        if (scrollingTarget != null)
                        {
                            var dist = touch2Pos - touchPos;
                            // OnScroll receives the squared start distance between the touches.
                            // For example, a gap of (200,200) gives 80000.
                            scrollingTarget.OnScroll(dist.sqrMagnitude);
                            if (draggingTarget != null)
                            {
                                draggingTarget.OnDragEnd(pointerData);
                                draggingTarget = null;
                                startedDraggingTarget = null;
                            }
                        }
                    }
                }
                else if (dragTarget != null
                    && startedDraggingTarget == dragTarget
                    && (Mathf.Abs(viewportDeltaFromStart.x) > dragThreshold || Mathf.Abs(viewportDeltaFromStart.y) > dragThreshold))
                {
                    // A drag begins only when the IDrag under the pointer is the same one recorded
                    // at press-down and the viewport has moved past the threshold on either axis.
                    draggingTarget = dragTarget;
                    draggingTarget.OnDragStart(dragData); // only one thing can receive drags so we only do this once for dragStart
                    startedDraggingTarget = null;
                }
            }
            else
            {
                // Once a drag has started, every later move while pressed goes to the same target,
                // even if it is no longer under the pointer.
                draggingTarget?.OnDrag(dragData);
            }
            // Stored so that the next move's deltas are measured from this sample.
            lastWorldPos = pointerData.worldPosition;
            lastViewportPos = pointerData.viewportPosition;
        }

        lastPointerPos = ptrPos;

        onPointerUpdated?.Invoke();
    }

    void PointerPressedDown(InputAction.CallbackContext context)
    {
        if (!MainCamera.current)
            return;

        // The press action carries no position, so the point action is read instead.
        var ptrPos = input.pointer.point.ReadValue<Vector2>();

        pointerDownTarget = null;
        var pointerData = CastRayAt(ptrPos, ref pointerDownTarget, mask);
        pointerDownTarget?.OnPointerDown(pointerData);

        // The same PointerData is reused. The ray is rebuilt from its pixel position to find the
        // drag candidate, and the viewport start is recorded for the drag threshold.
        pointerData = CastRayAt(pointerData, ref startedDraggingTarget, mask);
        origViewportPos = pointerData.viewportPosition;

        onPointerDown?.Invoke();
    }
    void PointerPressedUp(InputAction.CallbackContext context)
    {
        if (!MainCamera.current)
            return;

        var ptrPos = input.pointer.point.ReadValue<Vector2>();

        IPointerUp pointerUpTarget = null;
        var pointerData = CastRayAt(ptrPos, ref pointerUpTarget, mask);


        // At most one of these is sent, in priority order: scroll end, then drag end, then
        // pointer-up on whatever is under the pointer.
        if (scrollingTarget != null)
        {
            scrollingTarget.OnFinishedScrolling();
            scrollingTarget = null;
        }
        else if (draggingTarget != null)
        {
            draggingTarget.OnDragEnd(pointerData);
            draggingTarget = null;
        }
        else if (pointerUpTarget != null)
        {
            pointerUpTarget.OnPointerUp(pointerData);
        }

        // The pointer-down target also gets pointer-up, wherever the release happens.
        if(pointerDownTarget is IPointerUp target)
        {
            target.OnPointerUp(pointerData);
        }

        origViewportPos = default;

        lastWorldPos = default;

        lastViewportPos = default;

        onPointerUp?.Invoke();
    }
    void PointerTapped(InputAction.CallbackContext context)
    {
        if (!MainCamera.current)
            return;

        // Update clears this field each frame, so it holds a value only briefly after a tap.
        tappedTarget = null;
        var pointerData = CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref tappedTarget, mask);
        tappedTarget?.OnPointerTap(pointerData);

        onPointerTapped?.Invoke();
    }
    void Scrolled(InputAction.CallbackContext context)
    {
        if (!MainCamera.current)
            return;

        scrollingTarget = null;
        CastRayAt(input.pointer.point.ReadValue<Vector2>(), ref scrollingTarget, mask);
        if (scrollingTarget != null)
        {
            scrollingTarget.OnScroll(context.ReadValue<float>());
            // Each wheel event restarts the 0.2 s countdown, which Update runs down.
            scrollFinishedTimer = scrollFinishedThreshold;
        }
    }

    /// <summary>
    /// Fills in the ray, pixel position and viewport position. worldPosition stays zero unless a
    /// receiver is hit.
    /// </summary>
    public PointerData CastRayAt<T>(Vector2 screenPos, ref T target, LayerMask mask)
        where T : IInputReceiver
    {
        PointerData data = new();
        data.ray = MainCamera.current.ScreenPointToRay(screenPos);
        data.pixelPosition = screenPos;
        data.viewportPosition = MainCamera.current.ScreenToViewportPoint(screenPos);

        return CastRayAt(data, ref target, mask);
    }

    /// <summary>
    /// Instead of a ray, this fills worldPosition from ScreenToWorldPoint. A hit replaces that
    /// value with the hit point.
    /// </summary>
    public PointerData CastRayAt<T>(Vector2 screenPos, ref List<T> targets, LayerMask mask)
        where T : IInputReceiver
    {
        PointerData data = new();
        data.worldPosition = MainCamera.current.ScreenToWorldPoint(screenPos);
        data.pixelPosition = screenPos;
        data.viewportPosition = MainCamera.current.ScreenToViewportPoint(screenPos);

        return CastRayAt(data, ref targets, mask);
    }

    PointerData CastRayAt<T>(PointerData data, ref T target, LayerMask mask)
        where T : IInputReceiver
    {
        List<T> targets = new();
        var result = CastRayAt(data, ref targets, mask);

        // If no receiver is found, target becomes default, which is null for these interface
        // types.
        target = targets.Count > 0 ? targets[0] : default;
        return result;
    }

    PointerData CastRayAt<T>(PointerData data, ref List<T> targets, LayerMask mask)
        where T : IInputReceiver
    {
        Camera mainCam = MainCamera.current;
        // Hits on disabled colliders are dropped, and the rest are sorted by the hit point's z in
        // camera space, nearest first.
        var hits = Physics.RaycastAll(mainCam.ScreenPointToRay(data.pixelPosition), float.PositiveInfinity, mask)
            .Where(hit => hit.collider.enabled)
            .OrderBy(hit => mainCam.transform.InverseTransformPoint(hit.point).z).ToArray();

        for (int i = 0; i < hits.Length; i++)
        {
            T receivingTarget;

            // If the collider has a rigidbody, the component is looked up on the rigidbody's
            // object, so a receiver on the body catches hits on its child colliders.
            if (hits[i].rigidbody)
                receivingTarget = hits[i].rigidbody.GetComponent<T>();
            else
                receivingTarget = hits[i].collider.GetComponent<T>();

            // The first enabled receiver wins and the search stops, so the list gains at most one
            // entry. data.hit is the collider's object, not the receiver's.
            if (receivingTarget != null && receivingTarget.enabled)
            {
                data.hit = hits[i].collider.gameObject;
                data.worldPosition = hits[i].point;
                targets.Add(receivingTarget);
                return data;

            }
        }

        // With no receiver, hit stays null and worldPosition keeps whatever the caller had set.
        return data;
    }

    private void Update()
    {
        // Only wheel scrolls set the timer. A two-finger scroll is ended by release instead.
        if (scrollingTarget != null && scrollFinishedTimer > 0)
        {
            scrollFinishedTimer -= Time.deltaTime;
            if (scrollFinishedTimer <= 0)
            {
                scrollingTarget.OnFinishedScrolling();
                scrollingTarget = null;
            }
        }

        tappedTarget = null;
    }

    private void OnDisable()
    {
        input.pointer.press.started -= PointerPressedDown;
        input.pointer.press.canceled -= PointerPressedUp;
        input.pointer.tap.performed -= PointerTapped;
        input.pointer.point.performed -= PointerUpdated;
        input.pointer.scroll.performed -= Scrolled;

        // A later enable builds a new control set rather than reusing this one.
        input.Dispose();
    }
}

/// <summary>
/// Payload for drag start and drag moves. pixelDelta is current minus previous, while
/// worldSpaceDelta and viewportDelta are previous minus current.
/// </summary>
public class DragData
{
    public Vector2 pixelDelta;

    public Vector3 worldSpaceDelta;
    public Vector2 viewportDelta;
    public float dragDuration;

    public PointerData pointerData;
}

public class DropData
{
    public IDrag dropped;
    public PointerData pointerData;
}

public class PointerData
{
    public Vector2 pixelPosition, viewportPosition;
    public Vector3 worldPosition;
    public GameObject hit;

    public Ray ray;
}

/// <summary>
/// enabled matches MonoBehaviour.enabled, so a component can satisfy it. The raycast skips
/// receivers that are disabled.
/// </summary>
public interface IInputReceiver
{
    bool enabled { get; set; }
}

public interface IPointerTap : IInputReceiver
{
    void OnPointerTap(PointerData data);
}

public interface IPointerDown : IInputReceiver
{
    void OnPointerDown(PointerData data);
}

public interface IPointerUp : IInputReceiver
{
    void OnPointerUp(PointerData data);
}

/// <summary>
/// OnDragStart is called once per drag, OnDrag on each later move while pressed, and OnDragEnd on
/// release.
/// </summary>
public interface IDrag : IInputReceiver
{
    void OnDragStart(DragData data);
    void OnDrag(DragData data);
    void OnDragEnd(PointerData data);
}

public interface IScroll : IInputReceiver
{
    void OnScroll(float delta);
    void OnFinishedScrolling();
}
