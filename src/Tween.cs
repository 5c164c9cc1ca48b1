using UnityEngine;
using UnityEngine.Events;
using System;

//The purpose of this script is to do simple animations to properties. 
//It can be used for anything that has a changing value, like fading out the
//alpha value of an image irrespective of GameObjects or things of that
//nature, making it a little more flexible to use within code.

public class Tween
{
    public bool isFinished = true;
    public float duration = 0f;
    float time = 0;

    public AnimationCurve easing = AnimationCurve.Linear(0, 0, 1, 1);

    public int repeat;
    public float delay;
    float delayTimer;
    public float repeatDelay;
    float repeatDelayTimer;

    public System.Action onStarted;
    public System.Action<float> onUpdated;
    public System.Action<float> onUpdatedLate;
    public System.Action onFinishedLoop;
    public System.Action onFinished;
    public System.Action onCanceled;

    public void Start()
    {
        Start(true);
    }

    /// <summary>
    /// firstRun resets the timers and honours the initial delay; repeat loops pass false so they
    /// only wait on repeatDelayTimer.
    /// </summary>
    void Start(bool firstRun)
    {
        if (firstRun)
        {
            isFinished = false;
            delayTimer = delay;
            repeatDelayTimer = repeatDelay;
            if (delayTimer > 0)
            {
                Ticker.onUpdate += Delay;
                return;
            }
        }

        if (repeatDelayTimer > 0)
        {
            Ticker.onUpdate += RepeatDelay;
            return;
        }

        // Step is only hooked when onUpdated exists; otherwise StepLate drives Step, so time
        // advances once per frame either way.
        if (onUpdated != null)
            Ticker.onUpdate += Step;
        if (onUpdatedLate != null)
            Ticker.onLateUpdate += StepLate;
        onStarted?.Invoke();
    }

    /// <summary>
    /// Stop uses the same null checks as Start, so onUpdated and onUpdatedLate must not change
    /// while the tween runs.
    /// </summary>
    public void Stop()
    {
        if (onUpdated != null)
            Ticker.onUpdate -= Step;
        if (onUpdatedLate != null)
            Ticker.onLateUpdate -= StepLate;
    }

    public void Cancel()
    {
        Stop();
        Ticker.onUpdate -= Delay;
        Ticker.onUpdate -= RepeatDelay;

        onCanceled?.Invoke();

        //Clean events
        onCanceled = null;
        onFinished = null;
        onFinishedLoop = null;
        onUpdated = null;
        onUpdatedLate = null;
        onStarted = null;

        //Clean values
        easing = AnimationCurve.Linear(0, 0, 1, 1);
        duration = 0;
        time = 0;
        repeat = 0;
        delay = 0;
        delayTimer = 0;
        repeatDelay = 0;

        easing = AnimationCurve.Linear(0, 0, 1, 1);

        isFinished = true;
    }

    public Tween Set(UnityAction<float> onValueUpdated, float duration, AnimationCurve easing, float from = 0, float to = 1)
    {
        // Cancel clears every callback, repeat and delay, so assign those after calling Set, not
        // before.
        Cancel();

        //Set the results
        this.duration = duration;
        // The eased value is lerped unclamped, so a curve going outside 0 to 1 overshoots from and
        // to.
        onUpdated = (float time) =>
        {
            onValueUpdated.Invoke(Mathf.LerpUnclamped(from, to, time));
        };
        this.easing = easing;

        return this;
    }

    void Step()
    {
        if (time < 1)
        {
            onUpdated?.Invoke(easing.Evaluate(time));
            // Time is normalised to 0 to 1, so with duration 2 it advances deltaTime/2 per frame.
            time += Time.deltaTime * (1 / duration);
        }
        else
        {
            // The last call passes a raw 1, not easing.Evaluate(1).
            onUpdated?.Invoke(1);
            onFinishedLoop?.Invoke();

            time = 0;

            Stop();

            // Repeat counts extra loops: repeat 2 plays three times, and zero or negative stops
            // after one.
            if (repeat != 0 && repeat > 0)
            {
                repeat--;
                repeatDelayTimer = repeatDelay;
                Start(false);
            }
            else
            {
                //clean events
                //this is done so that the chance of overuse of garbage collector
                //is decreased as cleaning events does not require the GC to run.
                onUpdated = null;
                onFinishedLoop = null;
                onFinished?.Invoke();
                isFinished = true;

                //Clean events
                onFinished = null;
                onCanceled = null;
            }
        }
    }

    void StepLate()
    {
        if (onUpdated == null)
            Step();
        onUpdatedLate?.Invoke(easing.Evaluate(time));
    }

    void Delay()
    {
        delayTimer -= Time.deltaTime;

        // Strict comparison means the wait ends on the frame the timer drops below zero.
        if (delayTimer < 0)
        {
            delayTimer = 0;
            Ticker.onUpdate -= Delay;
            Start(false);
        }
    }

    void RepeatDelay()
    {
        repeatDelayTimer -= Time.deltaTime;

        if (repeatDelayTimer < 0)
        {
            repeatDelayTimer = 0;
            Ticker.onUpdate -= RepeatDelay;
            Start(false);
        }
    }
}
