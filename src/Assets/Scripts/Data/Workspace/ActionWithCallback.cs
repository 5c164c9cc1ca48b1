/// <summary>
/// An ActionQueue entry: performAction runs first, conditionMet gates completion, then
/// callbackOnComplete runs.
/// </summary>
public class ActionWithCallback
{
    public System.Action performAction;
    public System.Func<bool> conditionMet;
    public System.Action callbackOnComplete;
}
