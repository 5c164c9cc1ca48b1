/*
 * Scales the object from zero up to its enabled size and back down to zero, each after a random
 * delay, through one shared Tween. OnEnable records the full size and OnDisable restores it. In
 * and Out yield, so they must run as coroutines.
 */
using System.Collections;
using UnityEngine;

public class AnimateInOut : MonoBehaviour
{
    public AnimationCurve easeIn;
    public AnimationCurve easeOut;

    public SharedRandom random;
    public float minDelayIn;
    public float maxDelayIn;
    public float timeIn;
    public float minDelayOut;
    public float maxDelayOut;
    public float timeOut;

    private Vector3 startScale;

    private Tween scaleTween = new Tween();

    void OnEnable()
    {
        startScale = transform.localScale;
    }
    
    public IEnumerator In()
    {
        transform.localScale = Vector3.zero;
        yield return new WaitForSeconds((float)random.rng.NextDouble() * (maxDelayIn - minDelayIn) + minDelayIn);
        scaleTween.Set(value =>
        {
            transform.localScale = Vector3.LerpUnclamped(Vector3.zero, startScale, value);
        }, timeIn, easeIn);
        scaleTween.Start();
    }
    
    public IEnumerator Out()
    {
        // This local copy hides the field, so shrinking starts from whatever scale the object has
        // right now, even partway through a tween.
        var startScale = transform.localScale;
        yield return new WaitForSeconds((float)random.rng.NextDouble() * (maxDelayOut - minDelayOut) + minDelayOut);
        scaleTween.Set(value =>
        {
            transform.localScale = Vector3.LerpUnclamped(startScale, Vector3.zero, value);
        }, timeOut, easeOut);
        scaleTween.Start();
    }

    void OnDisable()
    {
        transform.localScale = startScale;
    }
}
