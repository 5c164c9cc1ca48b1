/*
 * Shows a thought bubble for the focused dialogue's current choice. The first display activates
 * the appearance, plays the in clip, expands the bubbles, animates the buttons in and fades the
 * text to black. Later calls fade the text out, swap it, then fade it back in. Accepting a thought
 * dismisses the bubble and notifies the dialogue, while rejecting only notifies it. The appearance
 * is hidden only when onDisplayFinishedOut raises.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ThoughtDisplay : MonoBehaviour
{
    /// <summary>
    /// Seconds taken by each text color fade.
    /// </summary>
    private const float colorFadeTime = 0.5f;
    
    public GameObject appearance;
    public TMP_Text label;
    public Animation anim;
    public AnimationClip inClip;
    public AnimationClip outClip;
    public List<BubbleAnimation> headBubbles;
    public List<AnimateInOut> buttons;

    /// <summary>
    /// A single tween is reused, so starting a new fade replaces the one in progress.
    /// </summary>
    private Tween textColorTween = new Tween();

    public Event onDisplayFinishedOut;

    public SharedAnimCurve textColorEasingIn;
    public SharedAnimCurve textColorEasingOut;
    
    void OnEnable()
    {
        onDisplayFinishedOut.AddPersistentObserver(OnFinishedDismissing);
    }

    public void DisplayThought(Thought thought)
    {
        // An inactive appearance means nothing is on screen, so the full intro runs instead of a
        // text swap.
        if (!appearance.activeInHierarchy)
        {
            Debug.Log("Displaying fresh thought " + thought.text);

            appearance.SetActive(true);
            anim.Play(inClip.name);
            
            foreach (var bubble in headBubbles)
            {
                bubble.Expand();
            }

            foreach (var button in buttons)
            {
                StartCoroutine(button.In());
            }
            
            TextColorTo(Color.black, textColorEasingIn.curve);
            label.text = thought.text;

            return;
        }
        
        Debug.Log("Changing thought " + thought.text);
        
        TextColorTo(Color.clear, textColorEasingOut.curve);
        // The label text changes only after the fade-out finishes, so the old text never pops to
        // the new one mid-fade.
        textColorTween.onFinished += () =>
        {
            label.text = thought.text;
            TextColorTo(Color.black, textColorEasingIn.curve);
        };
    }

    void TextColorTo(Color color, AnimationCurve easing)
    {
        textColorTween.Set((value) =>
        {
            // Lerps from the label's current color on every step, so each step covers a share of
            // the remaining distance, not of a fixed range.
            label.color = Color.Lerp(label.color, color, value);
        }, colorFadeTime, easing, 0, 1);
        textColorTween.Start();
    }

    public void OnAcceptedThought()
    {
        // Clicks are ignored while an in or out animation plays.
        if (anim.isPlaying)
            return;
        
        Dismiss();
        CameraRig.current.focusedDisplay.dialogue.OnCurChoiceAccepted();
    }

    public void OnRejectedThought()
    {
        if (anim.isPlaying)
            return;
        CameraRig.current.focusedDisplay.dialogue.OnCurChoiceRejected();
    }

    public void Dismiss()
    {
        // Collapse bubbles into small spheres
        foreach (var bubble in headBubbles)
        {
            bubble.Collapse();
        }

        // Play dismiss animation
        anim.CrossFade(outClip.name);

        // Animate buttons out
        foreach (var button in buttons)
        {
            StartCoroutine(button.Out());
        }
    }

    /// <summary>
    /// Once the appearance is inactive, the next DisplayThought takes the fresh-display path.
    /// </summary>
    void OnFinishedDismissing()
    {
        appearance.SetActive(false);
    }

    void OnDisable()
    {
        onDisplayFinishedOut.RemovePersistentObserver(OnFinishedDismissing);
    }
}
