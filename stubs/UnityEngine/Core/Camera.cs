// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;

namespace UnityEngine
{
    // A perspective camera over the whole screen, looking down its local +Z, screen origin bottom-left.
    // World <-> camera uses the transform's position and rotation (not its scale), as Unity's view matrix does.
    // Viewport / screen points carry in z the distance from the camera along its forward, so
    // ScreenToWorldPoint / ViewportToWorldPoint with z = 0 give the camera's position (Unity does the same).
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f; // vertical, degrees
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public float aspect => (float)Screen.width / Screen.height;
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalf;
            return new Vector3(0.5f + 0.5f * v.x / (v.z * t * aspect), 0.5f + 0.5f * v.y / (v.z * t), v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float t = TanHalf, d = position.z;
            var local = new Vector3((position.x * 2f - 1f) * t * aspect * d, (position.y * 2f - 1f) * t * d, d);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // From the near plane through the screen point (its z is ignored).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var onNear = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(onNear, onNear - transform.position);
        }
    }
}
