/*
 * Watches one blackboard string key and fires eventOnMatch when its value equals any listed
 * string, or eventOnNoMatch otherwise. The check runs once on enable, then again each time that
 * key changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UEventOnBBStringEquals : MonoBehaviour
{
    public Blackboard blackboard;
    public string key;
    public List<string> stringsToCompare = new List<string>();
    public UnityEvent eventOnMatch;
    public UnityEvent eventOnNoMatch;

    private void OnEnable()
    {
        var value = blackboard.runtimeInstance.GetString(key);
        
        CheckBBString(value);

        blackboard.runtimeInstance.onStringChanged += OnStringChanged;
    }

    private void OnDisable()
    {
        blackboard.runtimeInstance.onStringChanged -= OnStringChanged;
    }

    private void OnStringChanged(string changedKey, string value)
    {
        if (changedKey == key) CheckBBString(value);
    }

    public void CheckBBString(string value)
    {
        bool anyMatched = false;
        foreach(var str in stringsToCompare)
        {
            // The comparison ignores case under the current culture, so "Garden" matches "garden".
            // A null value matches only a null entry, and an empty list never matches.
            if(string.Equals(value, str, StringComparison.CurrentCultureIgnoreCase))
            {
                anyMatched = true;
                break;
            }
        }
        if(anyMatched)
        {
            eventOnMatch.Invoke();
        }
        else
        {
            eventOnNoMatch.Invoke();
        }
    }
}
