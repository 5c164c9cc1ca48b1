/*
 * Turns the target by pointer drag while no dialogue is focused. A ghost transform holds the
 * wanted rotation and the target eases toward it. When the press ends, the camera rig is saved
 * unless a dialogue is focused.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RotateCameraOnInput : MonoBehaviour
{
    const float rotSpeed = 1f;
    public Transform target;
    public Transform ghost;
    /// <summary>
    /// A limit of 0.9 rejects any forward direction within about 26 degrees of straight up or down.
    /// </summary>
    const float vertDotMin = 0.9f;

    public Event rotationEvent;
    
    void OnEnable()
    {
        InputRaycaster.current.input.pointer.press.canceled += SaveCameraRig;
    }

    void OnDisable()
    {
        InputRaycaster.current.input.pointer.press.canceled -= SaveCameraRig;
    }

    void SaveCameraRig(InputAction.CallbackContext context)
    {
        if (CameraRig.current.focusedDisplay)
        {
            return;
        }
        
        ((ISaveable)CameraRig.current).SaveToDisk();
    }

    void LateUpdate()
    {
        if (InputRaycaster.current.input.pointer.press.WasPressedThisFrame())
        {
            // Resyncing at each new press makes the drag start from the target's actual rotation.
            ghost.rotation = target.rotation;
        }
        
        if (InputRaycaster.current.input.pointer.press.IsInProgress())
        {
            if (CameraRig.current.focusedDisplay)
            {
                return;
            }
            
            Vector2 swipeVector = InputRaycaster.current.input.pointer.delta.ReadValue<Vector2>();
            swipeVector *= 0.1f;
            // A drag delta of (20, 0) becomes a 2 degree yaw, applied below in the ghost's own
            // axes.
            Quaternion moveRotation = Quaternion.Euler(swipeVector.y * -rotSpeed, swipeVector.x * rotSpeed, 0) ;
            Vector3 nextForward = ghost.TransformDirection(moveRotation * Vector3.forward);
            Quaternion nextLookRotation = Quaternion.LookRotation(nextForward);
            if (Mathf.Abs(Vector3.Dot(nextForward, Vector3.up)) > vertDotMin) // prevent flipping over into the upside-down orientation
            {
                return;
            }

            ghost.rotation = nextLookRotation;

            if (ghost.rotation != target.rotation)
            {
                // At 60 fps the target covers a quarter of the remaining angle each frame (15 ×
                // 1/60).
                target.rotation = Quaternion.Slerp(target.rotation, ghost.rotation, 15 * Time.deltaTime);
                rotationEvent.Raise();
            }
        }
    }
}
