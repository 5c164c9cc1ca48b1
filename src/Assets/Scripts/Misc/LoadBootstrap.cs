/*
 * Loads or streams out every save group proxy whose category matches a given tag. After issuing
 * the loads it raises onFinishedLoading with that tag. ClearSaves wipes saved scene data.
 */
using System.Linq;
using UnityEngine;

public class LoadBootstrap : MonoBehaviour
{
    public TagEvent onFinishedLoading;

    public void ClearSaves()
    {
        SaveGroup.ClearSceneSaveData();
    }
    public void Load(SharedTag category)
    {
        // May assume that the scene is already loaded
        foreach (var proxy in SaveGroupProxy.all.Where(proxy => proxy.category == category))
        {
            proxy.Load(false);
        }
        onFinishedLoading.Raise(category);
    }

    public void Unload(SharedTag category)
    {
        foreach (var proxy in SaveGroupProxy.all.Where(proxy => proxy.category == category))
        {
            Debug.Log("Streaming out " + proxy.name);
            proxy.StreamOut();
        }
    }
}
