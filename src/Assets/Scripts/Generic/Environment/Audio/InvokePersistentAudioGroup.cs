/*
 * Keeps at most one instance of an addressable AudioGroup under this object and fades it in or out
 * on request. FadeIn stores the duration and, when no instance exists yet, starts the load through
 * Invoke. OnFinishedLoading then instantiates the group and calls FadeIn with that stored
 * duration, so the first fade uses the value the caller gave. The handle is released when this
 * component is destroyed.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class InvokePersistentAudioGroup : MonoBehaviour
{
    public AssetReference reference;

    AsyncOperationHandle<GameObject> handle;

    [System.NonSerialized] public AudioGroup audioGroup;

    float fadeDuration;
    
    void Invoke()
    {
        // already there, or still loading: the load fades in once it has finished
        if (audioGroup || handle.IsValid() && !handle.IsDone)
        {
            return;
        }

        handle = Addressables.LoadAssetAsync<GameObject>(reference);
        handle.Completed += OnFinishedLoading;
    }

    void OnFinishedLoading(AsyncOperationHandle<GameObject> handle)
    {
        Debug.Log("Finished loading " + name);
        audioGroup = Instantiate(this.handle.Result.GetComponent<AudioGroup>(), transform);
        FadeIn(fadeDuration);
    }

    public void FadeIn(float duration)
    {
        if (audioGroup && audioGroup.source.isPlaying)
        {
            return;
        }
        
        fadeDuration = duration;
        
        if (!audioGroup)
        {
            Invoke();
            return;
        }

        audioGroup.FadeIn(fadeDuration);
    }

    public void FadeOut(float duration)
    {
        if (!audioGroup)
        {
            return;
        }

        // A group with a gap between repeats can be silent between plays yet still due to restart,
        // so it is faded out anyway; any other silent group has nothing to fade.
        if (!audioGroup.source.isPlaying && audioGroup.timeBetweenLoopsMax == 0)
        {
            return;
        }

        audioGroup.FadeOut(duration);
    }

    private void OnDestroy()
    {
        if (handle.IsValid())
        {
            Addressables.Release(handle);
        }
    }
}
