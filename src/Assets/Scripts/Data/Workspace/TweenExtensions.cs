/*
 * Builds Tween objects that carry a duration and an onUpdated callback. The callback maps a time
 * value onto a transform position, a rotation or a caller's float. Most overloads use that value
 * directly as an interpolation fraction, so 0 gives the start and 1 the end. The point-array
 * overloads instead walk the polyline by distance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

public static class TweenExtensions
{
    public static Tween Move(this MonoBehaviour component, Transform transform, Vector3 from, Vector3 to, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                // Unclamped, so time outside 0..1 extrapolates; for example, 1.2 lands 20% past
                // to.
                transform.position = Vector3.LerpUnclamped(from, to, time);
            }
        };
    }
    
    public static Tween Move(this MonoBehaviour component, Transform transform, Vector3[] pts, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                // Uses clamped interpolation, so the position stays on the polyline even for time
                // outside 0..1.
                transform.position = InterpolateAcrossPoints(pts, duration, time);
            }
        };
    }
    
    public static Tween Move(this MonoBehaviour component, Transform transform, Spline spline, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                // A bare Spline has no transform, so the position is in the spline's own space
                // rather than world space.
                transform.position = spline.EvaluatePosition(time);
            }
        };
    }

    public static Tween Move(this MonoBehaviour component, Transform transform, SplineContainer spline, float fractionStart, float fractionEnd, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                // Remaps time onto a sub-range of the spline; with fractionStart 0.2, fractionEnd
                // 0.6 and time 0.5 it evaluates at 0.4.
                transform.position = spline.EvaluatePosition(fractionStart + (time * (fractionEnd - fractionStart)));
            }
        };
    }

    public static Tween MoveLocal(this MonoBehaviour component, Transform transform, Vector3 from, Vector3 to, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                transform.localPosition = Vector3.LerpUnclamped(from, to, time);
            }
        };
    }

    public static Tween MoveLocal(this MonoBehaviour component, Transform transform, Vector3[] pts, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                transform.localPosition = InterpolateAcrossPoints(pts, duration, time);
            }
        };
    }
    
    public static Tween Rotate(this MonoBehaviour component, Transform transform, Quaternion from, Quaternion to, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                // Unclamped slerp, so time past 1 keeps rotating beyond to.
                transform.rotation = Quaternion.SlerpUnclamped(from, to, time);
            }
        };
    }

    public static Tween RotateLocal(this MonoBehaviour component, Transform transform, Quaternion from, Quaternion to, float duration)
    {
        return new Tween()
        {
            duration = duration,
            onUpdated = (float time) =>
            {
                transform.localRotation = Quaternion.SlerpUnclamped(from, to, time);
            }
        };
    }

    public static Tween Tween(this MonoBehaviour component, UnityAction<float> onValueUpdated, float from, float to, float duration)
    {
        return new Tween()
        {
            duration = duration, onUpdated = (float time) => { onValueUpdated.Invoke(Mathf.LerpUnclamped(from, to, time)); }
        };
    }

    /// <summary>
    /// Moves at constant speed along the polyline by treating time as a fraction of total length.
    /// It needs at least two points, and the lengths are recomputed on every call.
    /// </summary>
    private static Vector3 InterpolateAcrossPoints(IReadOnlyList<Vector3> pts, float duration, float time)
    {
        var distances = new float[pts.Count - 1];
        for (var i = 0; i < pts.Count - 1; i++)
        {
            distances[i] = Vector3.Distance(pts[i], pts[i + 1]);
        }

        var totalDistance = distances.Sum();
        var distance = totalDistance * time;
        var currentDistance = 0f;
        var nextDistance = 0f;
        int pointIndex = -1;

        // Stops at the last segment, so pointIndex + 1 is always a valid point.
        while (nextDistance <= distance && pointIndex + 1 < distances.Length)
        {
            pointIndex++;
            currentDistance = nextDistance;
            nextDistance += distances[pointIndex];
        }

        var lowerTime = currentDistance / totalDistance;
        var higherTime = nextDistance / totalDistance;
        // Worked example: points at x = 0, 1 and 3 give segment lengths 1 and 2, total 3. At time
        // 0.5 the distance is 1.5, which falls in segment 1 (from 1/3 to 1), so scaledTime is 0.25
        // and the result is x = 1.5.
        var scaledTime = (time - lowerTime) / (higherTime - lowerTime);

        return Vector3.Lerp(pts[pointIndex], pts[pointIndex + 1], scaledTime);
    }
}
