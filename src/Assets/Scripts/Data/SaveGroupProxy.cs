/*
 * Streams an addressable prefab in and out under this transform and remembers across sessions
 * whether it was in. A small JSON file ending in "_proxy" holds one flag, taken from whether the
 * instantiation handle is valid when saved. Load reads that flag, or falls back to
 * activeByDefault, to decide whether to stream in. When the instance completes, its root SaveGroup
 * becomes target. Streaming out saves target first, releases the instance and then rewrites the
 * flag. Every enabled proxy is listed in the static all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SaveGroupProxy : MonoBehaviour
{
    /// <summary>
    /// Kept in step with enable and disable, so it lists only enabled proxies.
    /// </summary>
    public static List<SaveGroupProxy> all = new List<SaveGroupProxy>();

    public class SaveData
    {
        public bool active;
    }

    public string identifier;
    public AssetReference assetRef;
    public AsyncOperationHandle<GameObject> handle;
    public bool alwaysLoad;
    public bool activeByDefault;
    [System.NonSerialized]
    public SaveGroup target;
    public SharedTag category;
    [System.NonSerialized]
    public bool loading;
    
    public string savePath => Application.persistentDataPath + "/" + assetRef.AssetGUID + "_proxy";

    void OnEnable()
    {
        all.Add(this);
    }

    void OnDisable()
    {
        all.Remove(this);
    }

    public void Save()
    {
        SaveAsync();
    }
    
    public async Task SaveAsync()
    {
        SaveData data = new SaveData();
        // A valid handle means an instance was requested or exists, so this is what decides
        // streaming in next time.
        data.active = handle.IsValid();
        string json = JsonUtility.ToJson(data);
        byte[] bytes = Array.Empty<byte>();
        // Encoding runs on the thread pool; the lambda writes into bytes, which is read only after
        // the await.
        await Task.Run(() => bytes = Encoding.ASCII.GetBytes(json));
        await File.WriteAllBytesAsync(savePath, bytes);
    }

    public void SaveSync()
    {
        SaveData data = new SaveData();
        data.active = handle.IsValid();
        string json = JsonUtility.ToJson(data);
        byte[] bytes = Encoding.ASCII.GetBytes(json);
        File.WriteAllBytes(savePath, bytes);
    }

    public void Load(bool evenIfNotActiveByDefault = false)
    {
        Debug.Log("Trying to load " + name);
        // An instance already attached makes loading a no-op.
        if (target)
        {
            return;
        }

        // No proxy file yet: the defaults decide, and the caller can force a stream-in with
        // evenIfNotActiveByDefault.
        if (!File.Exists(savePath))
        {
            if (activeByDefault || evenIfNotActiveByDefault)
            {
                loading = true;
                StreamIn();
            }
            return;
        }
        byte[] bytes = File.ReadAllBytes(savePath);
        string json = Encoding.ASCII.GetString(bytes);
        Debug.Log("Loading save group proxy " + name + " with json " + json);
        SaveData data = JsonUtility.FromJson<SaveData>(json);
        // Either the saved flag or alwaysLoad is enough to stream in.
        if (data.active || alwaysLoad)
        {
            StreamIn();
        }
    }

    public void StreamIn()
    {
        Debug.Log("Trying to stream in " + name);
        // A valid handle means a stream-in is already pending or done, so repeated calls don't
        // create a second instance.
        if (handle.IsValid())
        {
            return;
        }
        Debug.Log("Streaming in " + name);
        // Instantiates as a child of this transform with local placement and a tracked handle; the
        // result arrives in FinishedStreamingIn.
        handle = Addressables.InstantiateAsync(assetRef, transform, false, true);
        handle.Completed += FinishedStreamingIn;
    }

    public async void StreamOut()
    {
        // Wraps StreamOutAsync for callers that can't await, logging instead of throwing because
        // WhenAny does not rethrow.
        Task streamOut = StreamOutAsync();
        await Task.WhenAny(streamOut);
        if (streamOut.Exception is AggregateException exceptions)
        {
            Debug.LogError($"Async save task on save group {name} threw exceptions: {exceptions.Message}");
        }
    }

    public async Task StreamOutAsync()
    {
        if (!handle.IsValid())
        {
            return;
        }

        if (target)
        {
            // Saved before release, since releasing destroys the instance that holds the data.
            await target.SaveAsync();
        }
        
        Addressables.ReleaseInstance(handle);
        // Saved after release, so the file records the handle's state once released.
        Save();
    }
    
    public void StreamOutSync()
    {
        if (!handle.IsValid())
        {
            return;
        }

        if (target)
        {
            target.SaveSync();
        }
        
        Addressables.ReleaseInstance(handle);
        SaveSync();
    }

    void FinishedStreamingIn(AsyncOperationHandle<GameObject> handle)
    {
        if (!handle.IsValid() || handle.Result == null)
        {
            Debug.LogError("Could not load asset bundle with exception: " + handle.OperationException.Message);
            loading = false;
            return;
        }

        // GetComponent looks only on the instance root and yields null if no SaveGroup is there.
        target = handle.Result.GetComponent<SaveGroup>();
        
        GameObject instance = handle.Result;
        instance.name = instance.name.Replace("(Clone)", "");
        loading = false;

        // Records the now-valid handle as active.
        Save();
    }
}
