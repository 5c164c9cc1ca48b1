using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public static class float3Extensions
{
    /// <summary>
    ///     Calculates the intersection between two lines that exist in 3D space.
    /// </summary>
    /// <param name="intersection">The intersection between the two lines.</param>
    /// <param name="linePoint1">The origin of the first line.</param>
    /// <param name="lineVec1">The direction of the first line.</param>
    /// <param name="linePoint2">The origin of the second line.</param>
    /// <param name="lineVec2">The direction of the second line.</param>
    /// <returns>Whether the two lines intersect or not.</returns>
    [BurstCompatible]
    public static bool LineLineIntersection(out float3 intersection, float3 linePoint1, float3 lineVec1, float3 linePoint2, float3 lineVec2)
    {
        float3 offset = linePoint2 - linePoint1;
        float3 cross = math.cross(lineVec1, lineVec2);
        float3 offsetCrossVec2 = math.cross(offset, lineVec2);
        // The dot test requires the lines to be coplanar, and the cross length rejects parallel
        // ones; both thresholds are absolute, not scale relative.
        if (math.abs(math.dot(offset, cross)) < 0.0001f && math.lengthsq(cross) > 0.0001f)
        {
            // Lines are infinite, so t can be negative or exceed one.
            float t = math.dot(offsetCrossVec2, cross) / math.lengthsq(cross);
            intersection = linePoint1 + (lineVec1 * t);
            return true;
        }
        intersection = new float3(0, 0, 0);
        return false;
    }

    [BurstCompatible]
    public static float3 ClosestPointToPoints(float3 point, NativeArray<float3> points)
    {
        float minDist = float.MaxValue;
        // An empty array returns the query point itself.
        float3 closestPoint = point;
        foreach(var item in points)
        {
            float dist = math.distance(point, item);
            if(dist < minDist)
            {
                minDist = dist;
                closestPoint = item;
            }
        }
        return closestPoint;
    }

    [BurstCompatible]
    public static float3 ClosestPointToLine(float3 origin, float3 dir, NativeArray<float3> points)
    {
        float minDist = float.MaxValue;
        float3 closestPoint = origin;
        foreach (var item in points)
        {
            // This equals perpendicular distance only for a unit dir; otherwise every distance is
            // scaled by |dir| and the ranking is unchanged.
            float dist = math.length(math.cross(dir, item - origin));
            if (dist < minDist)
            {
                minDist = dist;
                closestPoint = item;
            }
        }
        return closestPoint;
    }

    [BurstCompatible]
    public static NativeList<float3> PointsWithinRadius(float3 point, NativeArray<float3> points, float radius)
    {
        // The caller owns this Temp list, which lasts only the current frame.
        var list = new NativeList<float3>(Allocator.Temp);
        // Squared distances avoid a square root; points exactly on the radius are included.
        radius *= radius;
        foreach (var item in points)
        {
            if(math.distancesq(point, item) <= radius)
            {
                list.Add(item);
            }
        }
        return list;
    }
}
