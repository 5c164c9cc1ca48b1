/*
 * Holds an int and raises onValueChanged with the new value only when it actually changes.
 * Assigning an equal value stays silent, and an unset or destroyed event is skipped.
 */
using UnityEngine;

public class SharedInt : MonoBehaviour
{
    int _value;
    public int value
    {
        get
        {
            return _value;
        }
        set
        {
            bool changed = value != _value;
            _value = value;
            if (changed && onValueChanged)
            {
                onValueChanged.Raise(value);
            }
        }
    }

    public IntEvent onValueChanged;
}
