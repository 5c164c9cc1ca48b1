/*
 * Raises the first Event whose name matches exactly; an unmatched name does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ForwardAnimEvent : MonoBehaviour
{
    public List<EventByName> events;

    public void Forward(string name)
    {
        foreach (EventByName evt in events)
        {
            if (evt.name == name)
            {
                evt.evt.Raise();
                return;
            }
        }
    }
}
