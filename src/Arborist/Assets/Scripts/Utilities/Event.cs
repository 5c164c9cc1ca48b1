/*
 * Provides observer components that have persistent listeners and one-shot temporary listeners.
 * Raise invokes the persistent listeners first, then takes the temporary ones and clears them
 * before invoking them. A temporary listener added during a Raise therefore waits for the next
 * Raise. The non-generic Event adds clamping: after a clamp event raises, late temporary listeners
 * run immediately and late persistent listeners fire once on registration, until Release clears
 * them. The generic variants take one to five parameters and have no clamping.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Pairs a string identifier with an inspector-assigned UnityEvent.
/// </summary>
[System.Serializable]
public class EventInvocation
{
    public string identifier;
    public UnityEvent @event;
}

public abstract class Event<T, U, V, W, X> : MonoBehaviour
{
    private Action<T, U, V, W, X> persistentActions;
    private Action<T, U, V, W, X> temporaryActions;

    public void Raise(T param1, U param2, V param3, W param4, X param5)
    {
        persistentActions?.Invoke(param1, param2, param3, param4, param5);
        // Copying and then clearing the temporary listeners means a listener removed during this
        // Raise still runs this time.
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke(param1, param2, param3, param4, param5);
    }

    public void AddPersistentObserver(Action<T,U,V,W,X> a) => persistentActions += a;
    public void RemovePersistentObserver(Action<T,U,V,W,X> a) => persistentActions -= a;

    public void AddTemporaryObserver(Action<T,U,V,W,X> a) => temporaryActions += a;
    public void RemoveTemporaryObserver(Action<T,U,V,W,X> a) => temporaryActions -= a;
}

public abstract class Event<T,U,V,W> : MonoBehaviour
{
    private Action<T,U,V,W> persistentActions;
    private Action<T,U,V,W> temporaryActions;

    public void Raise(T param1, U param2, V param3, W param4)
    {
        persistentActions?.Invoke(param1, param2, param3, param4);
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke(param1, param2, param3, param4);
    }

    public void AddPersistentObserver(Action<T,U,V,W> a) => persistentActions += a;
    public void RemovePersistentObserver(Action<T,U,V,W> a) => persistentActions -= a;

    public void AddTemporaryObserver(Action<T,U,V,W> a) => temporaryActions += a;
    public void RemoveTemporaryObserver(Action<T,U,V,W> a) => temporaryActions -= a;
}

public abstract class Event<T,U,V> : MonoBehaviour
{
    private Action<T,U,V> persistentActions;
    private Action<T,U,V> temporaryActions;

    public void Raise(T param1, U param2, V param3)
    {
        persistentActions?.Invoke(param1, param2, param3);
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke(param1, param2, param3);
    }

    public void AddPersistentObserver(Action<T,U,V> a) => persistentActions += a;
    public void RemovePersistentObserver(Action<T,U,V> a) => persistentActions -= a;

    public void AddTemporaryObserver(Action<T,U,V> a) => temporaryActions += a;
    public void RemoveTemporaryObserver(Action<T,U,V> a) => temporaryActions -= a;
}

public abstract class Event<T,U> : MonoBehaviour
{
    private Action<T,U> persistentActions;
    private Action<T,U> temporaryActions;

    public void Raise(T param1, U param2)
    {
        persistentActions?.Invoke(param1, param2);
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke(param1, param2);
    }

    public void AddPersistentObserver(Action<T,U> a) => persistentActions += a;
    public void RemovePersistentObserver(Action<T,U> a) => persistentActions -= a;

    public void AddTemporaryObserver(Action<T,U> a) => temporaryActions += a;
    public void RemoveTemporaryObserver(Action<T,U> a) => temporaryActions -= a;
}

public abstract class Event<T> : MonoBehaviour
{
    private Action<T> persistentActions;
    private Action<T> temporaryActions;

    public void Raise(T param1)
    {
        persistentActions?.Invoke(param1);
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke(param1);
    }

    public void AddPersistentObserver(Action<T> a) => persistentActions += a;
    public void RemovePersistentObserver(Action<T> a) => persistentActions -= a;

    public void AddTemporaryObserver(Action<T> a) => temporaryActions += a;
    public void RemoveTemporaryObserver(Action<T> a) => temporaryActions -= a;
}

public class Event : MonoBehaviour
{
    /// <summary>
    /// Runtime state: true after a clamp event has raised, until Release.
    /// </summary>
    [NonSerialized] public bool clamped;
    /// <summary>
    /// Configures whether raising this event clamps it.
    /// </summary>
    public bool clamp;
    private Action persistentActions;
    private Action temporaryActions;
    /// <summary>
    /// When this event raises, it releases the clamp.
    /// </summary>
    public Event unclampEvent;

    public void Raise()
    {
        persistentActions?.Invoke();
        var tempActions = temporaryActions;
        temporaryActions = null;
        tempActions?.Invoke();
        // Temporary listeners that were added during this Raise, before clamped became true, run
        // here instead of waiting. For example, if A adds B while A runs, B runs at this point.
        if (clamp)
        {
            // Release is registered only on the first clamping Raise, so repeated Raises don't
            // stack it. If unclampEvent is itself clamped, Release runs at once and clamped is
            // then set true again.
            if (!clamped && unclampEvent)
            {
                unclampEvent.AddTemporaryObserver(Release);
            }
            clamped = true;
            temporaryActions?.Invoke();
            temporaryActions = null;
        }
    }

    /// <summary>
    /// A listener added late still keeps firing on later Raises, beyond its immediate call.
    /// </summary>
    public void AddPersistentObserver(Action a)
    {
        persistentActions += a;
        if (clamped)
        {
            a.Invoke();
        }
    }

    public void RemovePersistentObserver(Action a) => persistentActions -= a;

    /// <summary>
    /// While clamped, the listener runs immediately and is never stored.
    /// </summary>
    public void AddTemporaryObserver(Action a)
    {
        if (clamped)
        {
            a();
            return;
        }
        temporaryActions += a;
    }

    public void RemoveTemporaryObserver(Action a) => temporaryActions -= a;

    /// <summary>
    /// Drops every listener, persistent ones included, so components must register again after a
    /// release.
    /// </summary>
    public void Release()
    {
        persistentActions = null;
        temporaryActions = null;
        clamped = false;
    }
}

/// <summary>
/// Concrete subclasses bind a type so these events can be added as components.
/// </summary>
public class BoolEvent : Event<bool> { }
public class IntEvent : Event<int> {
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
public class StrEvent : Event<string> { }
public class GOEvent : Event<GameObject> { }
public class Vector3Event : Event<Vector3> { }
public class CameraEvent : Event<Camera> { }
public class TransformEvent : Event<Transform> {}
public class TagEvent : Event<SharedTag> {}
public class DialogueEvent : Event<Dialogue> {}
public class DialogueDisplayEvent : Event<DialogueDisplay> {}
public class SaveGroupEvent : Event<SaveGroup> {}
public class SaveGroupProxyEvent : Event<SaveGroupProxy>
{}
