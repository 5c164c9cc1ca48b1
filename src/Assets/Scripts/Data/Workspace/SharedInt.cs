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
            if (value != _value && onValueChanged)
            {
                onValueChanged.Raise(value);
            }

            _value = value;
        }
    }

    public IntEvent onValueChanged;
}
