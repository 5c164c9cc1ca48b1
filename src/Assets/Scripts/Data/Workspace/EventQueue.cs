/*
 * Runs queued actions in order. An entry with a continueEvent holds the queue until that delegate
 * is invoked. An entry without one runs and moves on at once, recursively, in the same call.
 * ContinueQueue is subscribed to the current entry's continueEvent and is unsubscribed when the
 * queue advances. Adding to an idle queue runs immediately.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventQueue : MonoBehaviour
{
    public int Count => queue.Count;
    private EventWithCallback currentTask;
    private Queue<EventWithCallback> queue = new Queue<EventWithCallback>();

    public EventWithCallback AddToQueue(System.Action performAction, System.Action continueEvent = null)
    {
        EventWithCallback eventWithCallback = new EventWithCallback()
        {
            performAction = performAction,
            continueEvent = continueEvent
        };
        if (continueEvent != null)
        {
            // While the entry waits in the queue, invoking its continueEvent marks it clamped, so
            // it won't block once it starts.
            eventWithCallback.continueEvent += eventWithCallback.Clamp;
        }
        queue.Enqueue(eventWithCallback);
        if (currentTask == null)
        {
            ContinueQueue();
        }

        return eventWithCallback;
    }
    
    private void ContinueQueue()
    {
        Debug.Log("Continuing event queue on " + name);
        if (currentTask?.continueEvent != null)
        {
            // Unsubscribes from the finished entry so a later invocation can't advance the queue
            // again.
            currentTask.continueEvent -= ContinueQueue;
            
        }
        
        if (queue.Count == 0)
        {
            currentTask = null;
        }
        else
        {
            currentTask = queue.Dequeue();
            if (currentTask.continueEvent != null)
            {
                // Clamp is only needed while the entry is waiting in the queue.
                currentTask.continueEvent -= currentTask.Clamp;
            }
            if (currentTask.continueEvent != null && !currentTask.clamped)
            {
                currentTask.continueEvent += ContinueQueue;
                Debug.Log("Adding continue action " + currentTask.continueEvent.GetInvocationList().Select(d => d.Method.Name).FormatAsString() + " to criterion for action " + currentTask.performAction?.Method.Name);
                currentTask.performAction?.Invoke();
            }
            else
            {
                currentTask.performAction?.Invoke();
                // Clamped or event-less entries advance at once; a run of them completes within
                // one call.
                ContinueQueue();
            }
        }
    }
}
