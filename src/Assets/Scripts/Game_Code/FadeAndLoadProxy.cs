/*
 * Runs a faded load. It fades to opaque and queues a random sound, then loads the matching
 * SaveGroupProxy objects and adds one queue step per proxy whose condition is that the proxy has
 * stopped loading. After that it queues a wait for the audio, a fade out, and StreamOut on its own
 * parent proxy, in that order.
 */
using UnityEngine;

public class FadeAndLoadProxy : MonoBehaviour
{
    public ActionQueue queue;
    public AudioGroup audio;

    SaveGroupProxy thisProxy;

    public Event unclampEvent;

    public static bool resetSavesBeforeNextLoad;

    void Start()
    {
        // WaitToFadeOut queues StreamOut on this proxy, so Start must have run before any load
        // call.
        thisProxy = GetComponentInParent<SaveGroupProxy>();
    }

    public void LoadTag(SharedTag tag)
    {
        unclampEvent.Raise();

        // This is a one-shot flag: scene save data is cleared before the next tag load, then the
        // flag resets.
        if(resetSavesBeforeNextLoad)
        {
            SaveGroup.ClearSceneSaveData();
            resetSavesBeforeNextLoad = false;
        }

        FadeIn();

        foreach (var proxy in SaveGroupProxy.all)
        {
            // Every proxy whose category name equals the tag's name is loaded. LoadId, by
            // contrast, stops at the first ordinal id match.
            if (proxy.category.name != tag.name)
                continue;

            proxy.Load();
            queue.AddToQueue(null, () => !proxy.loading);
        }

        WaitToFadeOut();
    }

    public void LoadId(string id)
    {
        FadeIn();

        foreach (var proxy in SaveGroupProxy.all)
        {
            if (!string.Equals(proxy.identifier, id, System.StringComparison.Ordinal))
                continue;

            proxy.Load(true);
            queue.AddToQueue(null, () => !proxy.loading);
            break;
        }

        WaitToFadeOut();
    }
    void FadeIn()
    {
        FadePlane.main.FadeToAlpha(1);

        queue.AddToQueue(audio.PlayRandom, null);
    }

    void WaitToFadeOut()
    {
        // With no audio group this condition is true at once, so the fade out is not held back.
        queue.AddToQueue(null, () => audio == null || !audio.source.isPlaying);
        queue.AddToQueue(FadePlane.main.FadeOut().Start, null);
        queue.AddToQueue(thisProxy.StreamOut, null);
    }
}
