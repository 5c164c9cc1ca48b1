/*
 * Scales the object up by scaleMultiplier while a pointer is held on it, and back down on release,
 * using eased tweens that last time seconds. Each tween starts from the current scale, so
 * interrupting one mid-way continues smoothly from wherever it stopped.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScaleOnPointerInteraction : MonoBehaviour, IPointerDown, IPointerUp, IInputReceiver
{
    public float scaleMultiplier;
    public AnimationCurve easeIn;
    public AnimationCurve easeOut;
    public float time;

    private Vector3 origScale;
    private Tween scaleTween;

    /// <summary>
    /// The baseline is whatever scale the object has when it is enabled.
    /// </summary>
    void OnEnable() {
        origScale = transform.localScale;
    }

    public void OnPointerDown(PointerData data)
    {
        var startScale = transform.localScale;
        // Cancels the running tween so two tweens never write localScale together.
        scaleTween?.Cancel();
        scaleTween = this.Tween((value) =>
        {
            // Unclamped lerp lets the easing curve overshoot. With a start of 1, origScale 1,
            // multiplier 1.2 and a curve value of 1.1, the scale becomes 1.22.
            transform.localScale = Vector3.LerpUnclamped(startScale, origScale * scaleMultiplier, value);
        }, 0, 1, time);
        scaleTween.easing = easeIn;
        scaleTween.Start();
    }

    public void OnPointerUp(PointerData data)
    {
        var startScale = transform.localScale;
        scaleTween?.Cancel();
        scaleTween = this.Tween((value) =>
        {
            transform.localScale = Vector3.LerpUnclamped(startScale, origScale, value);
        }, 0, 1, time);
        scaleTween.easing = easeOut;
        scaleTween.Start();
    }

    /// <summary>
    /// Maps the interface's enabled flag onto the component's enabled flag.
    /// </summary>
    bool IInputReceiver.enabled
    {
        get => this.enabled;
        set => this.enabled = value;
    }
}
