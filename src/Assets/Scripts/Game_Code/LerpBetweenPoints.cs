/*
 * Moves the object back and forth forever along the points captured at Start. Each tween covers
 * the whole path over duration with the shared easing curve, and its finish callback starts a new
 * tween over the reversed array.
 */
using UnityEngine.Splines;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class LerpBetweenPoints : MonoBehaviour
{
    public List<Transform> points = new();

    public float duration;
    Vector3[] positions;

    Tween moveTween = new();
    public SharedAnimCurve easing;

    // Start is called before the first frame update
    void Start()
    {
        // Positions are read once, so moving a point transform later leaves the path unchanged.
        positions = points.Select(point => point.position).ToArray();
        Move(positions);
    }

    private void Move(Vector3[] positions)
    {
        moveTween = this.Move(transform, positions, duration);
        moveTween.easing = easing.curve;
        // Reverse returns a new sequence and does not alter the captured array, so the direction
        // alternates on every finish.
        moveTween.onFinished = () => Move(positions.Reverse().ToArray());
        moveTween.Start();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        // A line is drawn between each pair of consecutive points, so fewer than two points draws
        // nothing.
        for (int i = 0; i < points.Count-1; i++)
        {
            Gizmos.DrawLine(points[i].position, points[i+1].position);
        }
    }
}
