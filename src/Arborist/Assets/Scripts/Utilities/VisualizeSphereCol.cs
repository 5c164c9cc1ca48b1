/*
 * Draws a scene-view gizmo for a sphere collider: a faint filled sphere plus an opaque wire
 * outline.
 */
using UnityEngine;

public class VisualizeSphereCol : MonoBehaviour
{
    public SphereCollider col;

    void OnDrawGizmos()
    {
        // Draws nothing when no collider is assigned or its object is inactive.
        if (!col)
            return;
        if (col.gameObject.activeInHierarchy == false)
            return;
        
        var origColor = Color.blue;
        var c = origColor;
        // An alpha of 0.1 keeps the filled sphere see-through.
        c.a = 0.1f;
        Gizmos.color = c;
        // Offsets the position by col.center as a world-space vector and uses col.radius as it is.
        Gizmos.DrawSphere(col.transform.position + col.center, col.radius);
        Gizmos.color = origColor;
        Gizmos.DrawWireSphere(col.transform.position + col.center, col.radius);
    }
}
