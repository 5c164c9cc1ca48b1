/*
 * Animates a bubble in and out. Awake records the placed position and scale as targets, hides the
 * appearance child and shrinks the bubble to startScale. Expand and Collapse start coroutines that
 * wait a random delay, then tween scale and local position either in from startPos or out to zero
 * scale at endPos. After expanding, Update wobbles the appearance child using Perlin noise.
 */
using System.Collections;
using UnityEngine;

public class BubbleAnimation : MonoBehaviour
{
    public AnimationCurve scaleInEase;
    public AnimationCurve moveInEase;
    public AnimationCurve scaleOutEase;
    public AnimationCurve moveOutEase;
    public SharedRandom random;

    public Transform appearance;

    public Vector3 startPos;
    public Vector3 endPos;
    public Vector3 startScale;
    private Vector3 targetPos;
    private Vector3 targetScale;
    public float delayInMin;
    public float delayInMax;
    public float delayOutMin;
    public float delayOutMax;
    public float moveInTime;
    public float scaleInTime;
    public float moveOutTime;
    public float scaleOutTime;

    public float noiseSpeedX;
    public float noiseSpeedY;
    public float noiseScale;
    private float xNoiseBaseline = float.NegativeInfinity;
    private float yNoiseBaseline = float.PositiveInfinity;
    private float noiseRow;
    private float xNoiseRandomStart;
    private float yNoiseRandomStart;
    private float xTimer;
    private float yTimer;
    private bool moving;

    /// <summary>
    /// Both axes sample the same random noise row. The target position and scale must be read
    /// before startScale overwrites the scale.
    /// </summary>
    private void Awake()
    {
        noiseRow = (float) random.rng.NextDouble();
        targetPos = transform.localPosition;
        appearance.gameObject.SetActive(false);
        targetScale = transform.localScale;
        transform.localScale = startScale;
    }

    private IEnumerator DelayIn()
    {
        // The delay is a random fraction scaled between delayInMin and delayInMax: for example,
        // 0.5 with 0.2 and 1.0 gives 0.6 seconds.
        yield return new WaitForSeconds((float)random.rng.NextDouble() * (delayInMax - delayInMin) + delayInMin);
        appearance.gameObject.SetActive(true);
        ScaleTo(targetScale, scaleInTime, scaleInEase);
        transform.localPosition = startPos;
        LocalMoveTo(targetPos, moveInTime, moveInEase);

        xNoiseRandomStart = (float)random.rng.NextDouble();
        yNoiseRandomStart = (float)random.rng.NextDouble();
        // The baselines are the first noise samples, so the wobble offset starts at zero while the
        // timers are still zero.
        xNoiseBaseline = Mathf.PerlinNoise(xNoiseRandomStart, noiseRow);
        yNoiseBaseline = Mathf.PerlinNoise(yNoiseRandomStart, noiseRow);
        moving = true;
    }

    public void Expand()
    {
        StartCoroutine(DelayIn());
    }

    public void Collapse()
    {
        StartCoroutine(DelayOut());
    }
    
    private IEnumerator DelayOut()
    {
        // Running tweens are cancelled first so an unfinished expand cannot keep writing scale or
        // position during the collapse; the null checks cover a collapse that comes before any
        // expand.
        yield return new WaitForSeconds((float)random.rng.NextDouble() * (delayOutMax - delayOutMin) + delayOutMin);
        CancelTweens();
        ScaleTo(Vector3.zero, scaleOutTime, scaleOutEase);
        LocalMoveTo(endPos, moveOutTime, moveOutEase);
    }

    Tween scaleTween;
    
    private void ScaleTo(Vector3 scale, float time, AnimationCurve easing)
    {
        scaleTween = this.Tween(value =>
            {
                // Each callback lerps from the current scale, not a fixed start, so the result
                // depends on how often the callback runs as well as on value.
                transform.localScale = Vector3.LerpUnclamped(transform.localScale, scale, value);
            }, 0, 1, time);
        scaleTween.easing = easing;
        scaleTween.Start();
    }

    Tween moveTween;

    private void LocalMoveTo(Vector3 pos, float time, AnimationCurve easing)
    {
        moveTween = this.MoveLocal(transform, transform.localPosition, pos, time);
        moveTween.easing = easing;
        moveTween.Start();
    }

    private void CancelTweens()
    {
        scaleTween?.Cancel();
        moveTween?.Cancel();
    }

    void Update()
    {
        if (!moving) return;
        
        // The moving flag gates this, so the infinite starting baselines never reach the offset.
        appearance.localPosition = new Vector3((Mathf.PerlinNoise(xNoiseRandomStart + xTimer, noiseRow) - xNoiseBaseline) * noiseScale,
                                               (Mathf.PerlinNoise(yNoiseRandomStart + yTimer, noiseRow) - yNoiseBaseline) * noiseScale,
                                                0);
        
        xTimer += Time.deltaTime * noiseSpeedX;
        yTimer += Time.deltaTime * noiseSpeedY;
    }

    public bool debug;
    
    void OnDrawGizmosSelected()
    {
        // startPos and endPos are in the parent's local space, so without a parent there is
        // nothing to convert them with.
        if (!transform.parent)
        {
            return;
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.parent.TransformPoint(startPos), transform.position);
        
        Gizmos.color = Color.red;
        var endPosWorld = transform.parent.TransformPoint(endPos);
        Gizmos.DrawLine(transform.position, endPosWorld);
    }

}
