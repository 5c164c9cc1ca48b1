// Stand-in for Unity's Splines package (UnityEngine.Splines): written for this project, only the members its scripts call.
// A knot here has a position only, so a spline is the polyline through its knots (what Unity's Bezier
// evaluation gives for knots with zero tangents); t runs 0..1 along the spline's length.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public BezierKnot(float3 position) { Position = position; }
    }

    [Serializable]
    public class Spline
    {
        List<BezierKnot> knots = new List<BezierKnot>();
        public int Count => knots.Count;
        public BezierKnot this[int index] { get => knots[index]; set => knots[index] = value; }
        public void Add(BezierKnot knot) => knots.Add(knot);

        public float GetLength()
        {
            float length = 0;
            for (int i = 1; i < knots.Count; i++)
                length += math.distance(knots[i - 1].Position, knots[i].Position);
            return length;
        }
    }

    public static class SplineUtility
    {
        // Position at t (clamped to 0..1) of the spline's length, in the spline's own space.
        public static float3 EvaluatePosition(this Spline spline, float t)
        {
            if (spline.Count == 0)
                return default;
            float remaining = Mathf.Clamp01(t) * spline.GetLength();
            for (int i = 1; i < spline.Count; i++)
            {
                float3 a = spline[i - 1].Position, b = spline[i].Position;
                float segment = math.distance(a, b);
                if (remaining <= segment && segment > 0)
                    return a + (b - a) * (remaining / segment);
                remaining -= segment;
            }
            return spline[spline.Count - 1].Position;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; set; } = new Spline();

        // Position at t along the spline, in world space.
        public float3 EvaluatePosition(float t) => transform.TransformPoint(Spline.EvaluatePosition(t));
    }
}
