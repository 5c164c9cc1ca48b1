/*
 * Holds one AnimationCurve on a component for others to reference.
 */
using UnityEngine;

public class SharedAnimCurve : MonoBehaviour
{
    public AnimationCurve curve;
}
