/*
 * Watches one blackboard string key and fires eventOnMatch when its value contains any listed
 * substring, or eventOnNoMatch otherwise. The check runs once on enable, then again each time that
 * key changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UEventOnBBStringContains : MonoBehaviour
{
    public Blackboard blackboard;
    public string key;
    public List<string> stringsToCompare = new List<string>();
    public UnityEvent eventOnMatch;
    public UnityEvent eventOnNoMatch;

    private void OnEnable()
    {
        // Checking on enable reflects the current value, which change notifications alone would
        // miss.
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

    /// <summary>
    /// Uses an ordinal, case-sensitive substring test. An empty list always gives no match, and an
    /// empty entry matches any value. For example, "forest_edge" matches the entry "forest".
    /// </summary>
    public void CheckBBString(string value)
    {
        bool anyMatched = false;
        foreach(var str in stringsToCompare)
        {
            Debug.Log(name + " testing if " + str + " is present in " + value);
            if(value.Contains(str))
            {
                anyMatched = true;
                break;
            }
        }
        Debug.Log($"{name} checking bb string {key} on bb {blackboard.runtimeInstance.name} for whether it contains value {value}? {anyMatched}");
        
        if (anyMatched)
        {
            eventOnMatch.Invoke();
        }
        else
        {
            eventOnNoMatch.Invoke();
        }
    }
}
