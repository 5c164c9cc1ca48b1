/// <summary>
/// Pairs a name with an Event so ForwardAnimEvent can raise it by string.
/// </summary>
[System.Serializable]
public class EventByName
{
    public string name;
    public Event evt;
}
