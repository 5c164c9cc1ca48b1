/*
 * Holds the animator's "In" bool true from the moment a collider enters this trigger, and clears
 * it as soon as a collider leaves.
 */
using UnityEngine.Splines;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class CrosshairsTarget : MonoBehaviour
{
    static readonly int inHash = Animator.StringToHash(buttonInParam);
    const string buttonInParam = "In";
    public Animator animator;

    private void OnTriggerEnter(Collider other)
    {
        animator.SetBool(inHash, true);
    }

    private void OnTriggerExit(Collider other)
    {
        animator.SetBool(inHash, false);
    }
}
