/*
 * Runs queued actions one at a time, driven by the Ticker update event. Adding to an idle queue
 * starts the first action at once and subscribes PollQueue. Each tick, PollQueue checks the
 * current entry's condition; once it holds, it runs the callback and starts the next action. When
 * none are left it unsubscribes. Wait and Cancel use the same machinery.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionQueue : MonoBehaviour
{
    private ActionWithCallback currentTask;
    private Queue<ActionWithCallback> queue = new Queue<ActionWithCallback>();

    private bool paused;
    public bool running => currentTask != null;
    
    public bool debug;

    public ActionWithCallback AddToQueue(
        System.Action actionToPerform,
        System.Func<bool> conditionToContinue = null,
        System.Action callback = null)
    {
        ActionWithCallback actionWithCallback = new ActionWithCallback()
        {
            performAction = actionToPerform,
            conditionMet = conditionToContinue,
            callbackOnComplete = callback
        };
        queue.Enqueue(actionWithCallback);
        // currentTask is set before the action runs, so an action that enqueues more work only
        // appends to the queue and doesn't restart it.
        if (currentTask == null)
        {
            StartQueue();
            Ticker.onUpdate += PollQueue;
        }

        return actionWithCallback;
    }
    
    private void StartQueue()
    {
        currentTask = queue.Dequeue();
        currentTask.performAction?.Invoke();
    }

    void PollQueue()
    {
        // With no condition an entry finishes on the next tick, not in the same call.
        if (currentTask.conditionMet != null && !currentTask.conditionMet.Invoke())
        {
            return;
        }
        currentTask.callbackOnComplete?.Invoke();
        if (queue.Count > 0)
        {
            StartQueue();
        }
        else
        {
            CompleteQueue();
        }
    }
    
    private void CompleteQueue()
    {
        currentTask = null;
        Ticker.onUpdate -= PollQueue;
    }
    
    float waitTimer;
    /// <summary>
    /// Queues a countdown entry that holds the queue until waitTimer reaches zero, then an entry
    /// that unsubscribes the countdown. For example, Wait(0.5) at 60 frames per second holds for
    /// about 30 ticks.
    /// </summary>
    public void Wait(float seconds)
    {
        AddToQueue(
            () =>
            {
                waitTimer = seconds;
                Debug.Log(string.Format("Waiting for {0} seconds", seconds));
                Ticker.onUpdate += WaitTick;
            }, () => waitTimer <= 0);
        AddToQueue(
            () =>
            {
                Ticker.onUpdate -= WaitTick;
            });
    }

    void WaitTick() => waitTimer -= Time.deltaTime;

    public void Cancel()
    {
        // Also removes WaitTick in case a wait was in progress; queued entries are dropped without
        // running their callbacks.
        CompleteQueue();
        Ticker.onUpdate -= WaitTick;
        queue.Clear();
    }
}
