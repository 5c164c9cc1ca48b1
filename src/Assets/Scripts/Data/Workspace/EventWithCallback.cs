/// <summary>
/// EventQueue entry; clamped records that continueEvent fired before the entry started.
/// </summary>
public class EventWithCallback
{
    public System.Action performAction;
    public System.Action continueEvent;
    public bool clamped;

    public void Clamp()
    {
        clamped = true;
    }
}
