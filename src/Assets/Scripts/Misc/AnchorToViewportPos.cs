/*
 * Keeps an object at a fixed world offset from a viewport point of the main camera. The offset is
 * captured when the object is enabled, and each screen size change event moves the object so that
 * the offset holds again.
 */
using UnityEngine;

public class AnchorToViewportPos : MonoBehaviour
{
    public Vector2 viewportAnchorPos;

    Vector3 worldOffsetToAnchor;

    public Event screenSizeChanged;
    
    void OnEnable()
    {
        screenSizeChanged.AddPersistentObserver(ResetPosition);
        ResetAnchor();
    }

    void ResetAnchor()
    {
        Vector3 anchorWorldPos = MainCamera.current.ViewportToWorldPoint(viewportAnchorPos);
        worldOffsetToAnchor = transform.position - anchorWorldPos;
    }

    void ResetPosition()
    {
        transform.position = MainCamera.current.ViewportToWorldPoint(viewportAnchorPos) + worldOffsetToAnchor;
    }

    void OnDisable()
    {
        screenSizeChanged.RemovePersistentObserver(ResetPosition);
    }
}
