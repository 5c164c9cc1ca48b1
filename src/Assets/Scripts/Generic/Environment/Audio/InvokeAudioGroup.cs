/*
 * Plays one random clip from an addressable AudioGroup prefab each time Invoke is called. The
 * prefab loads on the first call, and the same handle is reused afterwards. Every play spawns a
 * fresh instance under this object, and the handle is released on destroy.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class InvokeAudioGroup : MonoBehaviour
{
    public AssetReference reference;

    public AsyncOperationHandle<GameObject> handle;
    
    public void Invoke()
    {
        if (handle.IsValid())
        {
            // still loading: play once it has loaded
            if (!handle.IsDone)
            {
                // Each call made during the load adds one more handler, so each such call plays
                // once when the load finishes.
                handle.Completed += OnFinishedLoading;
                return;
            }
            OnFinishedLoading(handle);
            return;
        }
        
        handle = Addressables.LoadAssetAsync<GameObject>(reference);
        handle.Completed += OnFinishedLoading;
    }

    void OnFinishedLoading(AsyncOperationHandle<GameObject> handle)
    {
        Instantiate(this.handle.Result.GetComponent<AudioGroup>(), transform).PlayRandom();
    }

    private void OnDestroy()
    {
        if (handle.IsValid())
        {
            Addressables.Release(handle);
        }
    }
}
