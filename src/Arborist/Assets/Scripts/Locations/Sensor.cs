/*
 * Decides whether a parent Dialogue should show, based on whether the camera can see a target
 * while the player is inside this trigger. Entering the trigger starts a repeating raycast check.
 * The player starting to move restarts it, the player finishing moving stops it, and leaving the
 * trigger forces the dialogue hidden. Each ray result is passed to TryChangeVisibility, which
 * calls Activate or Deactivate only when the state actually changes.
 */
using System.Collections;
using UnityEngine;

public class Sensor : MonoBehaviour
{
    /// <summary>
    /// Seconds between raycasts while the check loop runs.
    /// </summary>
    const float checkVisibilityFreq = 0.5f;

    public Transform raycastTarget;
    public LayerMask raycastMask;
    public SphereCollider col;
    public Event onPlayerStartedMoving;
    public Event onPlayerFinishedMoving;
    
    private bool playerInRange;
    private Coroutine visibilityCheck;
    private bool visible;
    private Dialogue dialogue;

    void Awake()
    {
        dialogue = GetComponentInParent<Dialogue>();
    }

    void OnEnable()
    {
        onPlayerStartedMoving.AddPersistentObserver(OnPlayerStartedMoving);
        onPlayerFinishedMoving.AddPersistentObserver(OnPlayerFinishedMoving);
    }

    void OnDisable()
    {
        onPlayerStartedMoving.RemovePersistentObserver(OnPlayerStartedMoving);
        onPlayerFinishedMoving.RemovePersistentObserver(OnPlayerFinishedMoving);
    }

    void OnTriggerEnter(Collider other)
    {
        playerInRange = true;
        OnPlayerStartedMoving();
    }

    void OnTriggerExit(Collider other)
    {
        playerInRange = false;
        TryChangeVisibility(false);
    }

    void OnPlayerStartedMoving()
    {
        if (!playerInRange)
            return;
        // Stops the previous loop first, so only one loop ever runs at a time.
        if (visibilityCheck != null)
            StopCoroutine(visibilityCheck);
        visibilityCheck = StartCoroutine(CheckVisibility());
    }

    /// <summary>
    /// Stopping the loop leaves visibility at its last result until the next check or exit.
    /// </summary>
    private void OnPlayerFinishedMoving()
    {
        if (visibilityCheck != null)
        {
            StopCoroutine(visibilityCheck);
        }
    }

    IEnumerator CheckVisibility()
    {
        while (playerInRange)
        {
            Vector3 pos = CameraRig.current.transform.position;
            var dir = Vector3.Normalize(raycastTarget.transform.position - pos);
            // The ray length is col.radius, so a target farther than that from the camera counts
            // as not visible.
            if (Physics.Raycast(new Ray(pos, dir), out RaycastHit hit, col.radius, raycastMask))
            {
                // A hit on any collider of a rigidbody resolves to the rigidbody's object, so a
                // target made of several child colliders still matches.
                var go = hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.gameObject : hit.collider.gameObject;
                TryChangeVisibility(go == raycastTarget.gameObject);
            }
            else
            {
                TryChangeVisibility(false);
            }
            yield return new WaitForSeconds(checkVisibilityFreq);
        }
    }

    void TryChangeVisibility(bool visibleState)
    {
        // Repeated identical results do nothing. Because visible starts false, an initial false
        // result also does nothing.
        if (visible == visibleState)
            return;

        visible = visibleState;
        if (visible)
        {
            dialogue.Activate();
            return;
        }
        dialogue.Deactivate();
    }
}
