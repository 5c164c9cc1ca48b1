using UnityEngine;

// Pumps the per-frame callbacks that Tween and ActionQueue hook into, from a GameObject of its own.
public class Ticker : MonoBehaviour
{
    public static System.Action onUpdate;
    public static System.Action onLateUpdate;

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        // Statics can outlive a play session when the domain isn't reloaded; clearing them drops
        // handlers left from the last run.
        onUpdate = null;
        onLateUpdate = null;
        var ticker = new GameObject("Ticker");
        ticker.AddComponent<Ticker>();
        DontDestroyOnLoad(ticker);
    }

    void Update()
    {
        onUpdate?.Invoke();
    }

    void LateUpdate()
    {
        onLateUpdate?.Invoke();
    }
}
