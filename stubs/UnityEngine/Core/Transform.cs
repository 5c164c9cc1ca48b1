// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
    // Local position / rotation / scale relative to the parent; world values derived through the hierarchy.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        public Vector3 localPosition { get; set; }
        Quaternion _localRotation = Quaternion.identity;
        // Unity normalizes what it is given; a zero quaternion (a default field) becomes the identity.
        public Quaternion localRotation { get => _localRotation; set => _localRotation = Normalized(value); }
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }

        static Quaternion Normalized(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-6f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == (object)parentTransform) return;
            for (var p = parent; p != null; p = p.parentTransform)
                if (p == (object)this) { Debug.LogError("SetParent: a transform can't be its own ancestor."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy, wasInWorld = gameObject.InWorld;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy || wasInWorld != gameObject.InWorld) PlayerLoop.Refresh(gameObject);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Unscale(Quaternion.Inverse(localRotation) * (p - localPosition));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            var v = parentTransform == null ? vector : parentTransform.InverseTransformVector(vector);
            return Unscale(Quaternion.Inverse(localRotation) * v);
        }

        Vector3 Unscale(Vector3 v) => new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        /// <summary>
        /// Here the anchored position is just localPosition's x and y, as if anchors and pivot
        /// coincided; Unity measures it from the anchor reference point, so the two differ once
        /// they don't.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        /// <summary>
        /// Only stored here, and nothing reads it, whereas in Unity setting sizeDelta resizes the
        /// rect.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
    }
}
