/*
 * Gives components default members for saving and loading ASCII JSON files. An implementer
 * supplies SaveToJson, Load, loading and path, and inherits the file handling. SaveGroup assigns
 * path and calls these members through the interface, so path must be set before any save or load.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public interface ISaveable
{
    string SaveToJson();

    public void SaveToDisk()
    {
        SaveAsync(SaveToJson());
    }
    
    public void SaveSync(string json)
    {
        File.Delete(path);
        File.WriteAllText(path, json, Encoding.ASCII);
    }
    
    public async Task SaveAsync(string json)
    {
        File.Delete(path);
        Task saveTask = File.WriteAllTextAsync(path, json, Encoding.ASCII);
        // WhenAny waits for the write to finish without rethrowing, so a failed write is logged
        // here instead of surfacing to the caller.
        await Task.WhenAny(saveTask);
        if (saveTask.Exception is AggregateException exceptions)
        {
            Debug.LogError($"Async save task on save group {path} threw exception: {exceptions.Message}");
        }
    }

    public void Preload() { }
    
    public void LoadFromDisk()
    {
        FileInfo file = new FileInfo(path);
        // With no file, Load is never called; the implementer keeps its current state and only
        // loading is cleared.
        if (!file.Exists)
        {
            loading = false;
            return;
        }
        string json = File.ReadAllText(path, Encoding.ASCII);
        Load(json);
    }
    
    void Load(string json);
    
    bool loading { get; set; } 
    string path { get; set; }
}
