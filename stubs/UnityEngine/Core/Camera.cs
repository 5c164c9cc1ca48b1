// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;

namespace UnityEngine
{
    // A perspective (or orthographic) camera over the whole screen, looking down its local +Z, screen origin bottom-left.
    // World <-> camera uses the transform's position and rotation (not its scale), as Unity's view matrix does.
    // Viewport / screen points carry in z the distance from the camera along its forward, so
    // ScreenToWorldPoint / ViewportToWorldPoint with z = 0 give a perspective camera's position (as Unity's do);
    // an orthographic camera sees orthographicSize (half the view's height) up and down at every distance.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f; // vertical, degrees
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public float aspect => (float)Screen.width / Screen.height;
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float HalfHeight(float distance) => orthographic ? orthographicSize : TanHalf * distance;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(v.z);
            return new Vector3(0.5f + 0.5f * v.x / (h * aspect), 0.5f + 0.5f * v.y / h, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float d = position.z, h = HalfHeight(d);
            var local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, d);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // From the near plane through the screen point (its z is ignored); straight ahead if orthographic.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var onNear = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(onNear, orthographic ? transform.forward : onNear - transform.position);
        }
    }
}
