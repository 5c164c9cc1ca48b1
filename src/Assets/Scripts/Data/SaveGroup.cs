/*
 * Persists a set of components as one group, one file per component. On enable it keeps the
 * non-null entries of saveables, gives each a file path built from the addressable asset GUID and
 * its position, and loads them all. Saving, synchronously or in parallel, and clearing act on that
 * same array. So the file each component reads depends on its order among the non-null entries at
 * enable time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SaveGroup : MonoBehaviour
{
    public struct SaveData
    {
        public string[] saveableJson;
    }

    private string savePath => Application.persistentDataPath + "/" + assetRef.AssetGUID;
    private const string windowsLogName = "Player.log";

    public AssetReference assetRef;
    public List<Component> saveables;
    private ISaveable[] saveableComponents = Array.Empty<ISaveable>();

    public void OnEnable()
    {
        // Cast throws if a listed component does not implement ISaveable.
        saveableComponents = saveables.Where(saveable => saveable != null)
            .Cast<ISaveable>()
            .ToArray();
        
        for (int i = 0; i < saveableComponents.Length; i++)
        {
            // For example, the third non-null entry reads and writes
            // "<persistentDataPath>/<GUID>_2".
            saveableComponents[i].path = $"{savePath}_{i}";
        }
        
        Load();
    }

    /// <summary>
    /// Deletes every file directly in persistentDataPath, including other groups' and proxies'
    /// files, except the log, which is matched case-insensitively; subdirectories are not touched.
    /// </summary>
    public static void ClearSceneSaveData()
    {
        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath);
        foreach (FileInfo file in info.EnumerateFiles())
        {
            if (string.Equals(file.Name, windowsLogName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            file.Delete();
        }
    }

    public void ClearSaveData()
    {
        foreach (ISaveable saveable in saveableComponents)
        {
            FileInfo file = new FileInfo(saveable.path);
            if (!file.Exists)
            {
                continue;
            }
            
            file.Delete();
        }
    }
    
    public void SaveSync()
    {
        foreach (ISaveable saveable in saveableComponents)
        {
            saveable.SaveSync(saveable.SaveToJson());
        }
    }

    public async Task SaveAsync()
    {
        List<Task> saveTasks = new List<Task>(saveableComponents.Length);
        saveTasks.AddRange(saveableComponents.Select(saveable => 
            saveable.SaveAsync(saveable.SaveToJson())));
        await Task.WhenAll(saveTasks);
    }
    
    private void Load()
    {
        // Two passes, so every component's Preload has run before any component reads its file.
        foreach (ISaveable saveable in saveableComponents)
        {
            saveable.Preload();
        }
        
        foreach (ISaveable saveable in saveableComponents)
        {
            saveable.LoadFromDisk();
        }
    }
}
