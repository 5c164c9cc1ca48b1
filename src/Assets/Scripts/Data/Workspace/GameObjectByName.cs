/// <summary>
/// Serializable pairing of a name with a GameObject, editable in the inspector.
/// </summary>
[System.Serializable]
public class GameObjectByName
{
    public string name;
    public UnityEngine.GameObject gameObject;
}
