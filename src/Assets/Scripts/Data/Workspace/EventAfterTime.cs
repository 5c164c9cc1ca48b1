/*
 * FireEvent invokes onStart after a delay in scaled seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventAfterTime : MonoBehaviour
{
    public UnityEvent onStart;

    void Start()
    {
        
    }

    public void FireEvent(float time)
    {
        StartCoroutine(Timer(time));
    }

    IEnumerator Timer(float time)
    {
        yield return new WaitForSeconds(time);
        // A disabled component does not stop its coroutines, so this check suppresses the event if
        // the component was disabled during the wait.
        if (!enabled) { yield break; }
        onStart.Invoke();
    }
}
