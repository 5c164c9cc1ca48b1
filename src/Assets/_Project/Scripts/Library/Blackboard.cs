/*
 * Holds named string, int, float, bool, nested-blackboard and addressable-asset variables for a
 * game object, copied from inspector lists into dictionaries on first use. InitializeInstance,
 * reached lazily through runtimeInstance, builds the dictionaries, starts asset loads, and then
 * pulls in keys from imported template blackboards that are not already set. Setters raise change
 * events and, once initialized, save the board through ISaveable. SaveToJson and Load move the
 * four value dictionaries to and from JSON. Nested blackboards are reached by key and initialized
 * on access, which RescopeDVar uses to walk a list of path terms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class Blackboard : MonoBehaviour, ISaveable
{
    /// <summary>
    /// Template blackboards whose variables and assets are copied in only for keys this board
    /// lacks. They are applied in list order, so an earlier template wins over a later one for the
    /// same key.
    /// </summary>
    public List<Blackboard> imports = new List<Blackboard>();

    /// <summary>
    /// Inspector-edited starting values for the dictionaries below. Keys must be unique within each
    /// list, because RegenerateDictionaries adds them with Dictionary.Add, which throws on a
    /// duplicate.
    /// </summary>
    public List<BBVarString> strings = new List<BBVarString>();
    public List<BBVarInt> ints = new List<BBVarInt>();
    public List<BBVarFloat> floats = new List<BBVarFloat>();
    public List<BBVarBool> bools = new List<BBVarBool>();
    public List<BBVarBB> dvars = new List<BBVarBB>();
    public List<BBVarAsset> assets = new List<BBVarAsset>();
    
    public Dictionary<string, string> stringDictionary; // strongly typed dictionary isn't serialized, hence this is regenerated every time
    public Dictionary<string, int> intDictionary;
    public Dictionary<string, float> floatDictionary;
    public Dictionary<string, bool> boolDictionary;
    public Dictionary<string, Blackboard> bbDictionary;
    /// <summary>
    /// Unlike the other dictionaries, this one is created once and never rebuilt, so load handles
    /// persist across Load and InitializeInstance, and LoadAssets skips keys already present.
    /// </summary>
    public Dictionary<string, AsyncOperationHandle<GameObject>> assetDictionary = new();
    
    /// <summary>
    /// Stops InitializeInstance from running twice and switches on saving in the setters; OnDestroy
    /// clears it.
    /// </summary>
    [NonSerialized] public bool initialized = false;

    /// <summary>
    /// Each event is raised by its matching setter only when the value actually changes and
    /// invokeChanges is true. onAnyVarChanged receives the same key with the value boxed as object.
    /// </summary>
    public Action<string,bool> onBoolChanged;
    public Action<string,int> onIntChanged;
    public Action<string,float> onFloatChanged;
    public Action<string,string> onStringChanged;
    public Action<string, object> onAnyVarChanged;

    /// <summary>
    /// Returns this same component, initializing it first if needed, so callers can read variables
    /// without knowing whether setup has run.
    /// </summary>
    public Blackboard runtimeInstance
    {
        get
        {
            if (!initialized)
            {
                InitializeInstance();
            }
            
            return this;
        }
    }

    /// <summary>
    /// Order matters here. Own variables go into fresh dictionaries first, then own assets are
    /// loaded, then templates fill only the keys still missing, so this board's own values and
    /// asset keys win over imported ones. The flag is set last, so the setters called during import
    /// do not save.
    /// </summary>
    public void InitializeInstance()
    {
        if (initialized) return;
        
        RegenerateDictionaries();

        LoadAssets(assets);
        
        ImportTemplates();
        initialized = true;
    }


    #region Variable Management

    /// <summary>
    /// All four typed setters follow this pattern: an equal existing value returns at once with no
    /// event and no save; otherwise the key is added or overwritten. The dictionaries must already
    /// exist, so InitializeInstance or Load has to have run first.
    /// </summary>
    public void SetString(string key, string value, bool invokeChanges = true)
    {
        if (stringDictionary.TryGetValue(key, out string currentValue))
        {
            if (currentValue == value) return;
            stringDictionary[key] = value;
        }
        else
        {
            stringDictionary.Add(key, value);
        }
        
        
        if (invokeChanges)
        {
            onStringChanged?.Invoke(key, value);
            onAnyVarChanged?.Invoke(key, value); 
        }

        // skip saving during setup
        if (initialized)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }
    public void SetInt(string key, int value, bool invokeChanges = true)
    {
        if (intDictionary.TryGetValue(key, out int currentValue))
        {
            if (currentValue == value) return;
            intDictionary[key] = value;
        }
        else
        {
            intDictionary.Add(key, value);
        }
        
        if (invokeChanges)
        {
            onIntChanged?.Invoke(key, value);
            onAnyVarChanged?.Invoke(key, value);
        }

        // skip saving during setup
        if (initialized)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }

        
    /// <summary>
    /// Floats are compared exactly, so setting 0.5f twice does nothing, but any difference, however
    /// small, counts as a change.
    /// </summary>
    public void SetFloat(string key, float value, bool invokeChanges = true)
    {
        if (floatDictionary.TryGetValue(key, out float currentValue))
        {
            if (currentValue == value) return;
            floatDictionary[key] = value;
        }
        else
        {
            floatDictionary.Add(key, value);
        }
        
        if (invokeChanges)
        {
            onFloatChanged?.Invoke(key, value);
            onAnyVarChanged?.Invoke(key, value);
        }
        
        // skip saving during setup
        if (initialized)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }

    public void SetBool(string key, bool value, bool invokeChanges = true)
    {
        if (boolDictionary.TryGetValue(key, out bool currentValue))
        {
            if (currentValue == value) return;
            boolDictionary[key] = value;
        }
        else
        {
            boolDictionary.Add(key, value);
        }
        
        if (invokeChanges)
        {
            onBoolChanged?.Invoke(key, value);
            onAnyVarChanged?.Invoke(key, value);
        }
        
        // skip saving during setup
        if (initialized)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }

    /// <summary>
    /// Unlike the typed setters, this raises no change events, has no invokeChanges option and
    /// compares by reference only.
    /// </summary>
    public void SetBBVar(string key, Blackboard value)
    {
        if (bbDictionary.TryGetValue(key, out Blackboard currentValue))
        {
            if (currentValue == value) return;
            bbDictionary[key] = value;
        }
        else
        {
            bbDictionary.Add(key, value);
        }
        
        // skip saving during setup
        if (initialized)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }
    
    /// <summary>
    /// Missing keys return defaults: null here, 0 for ints and floats, false for bools and a
    /// default handle for assets. A missing key therefore looks the same as a stored default.
    /// </summary>
    public string GetString(string key)
    {
        return stringDictionary.TryGetValue(key, out string currentValue) ? currentValue : null;
    }

    public int GetInt(string key)
    {
        return intDictionary.TryGetValue(key, out int currentValue) ? currentValue : 0;
    }

    public float GetFloat(string key)
    {
        return floatDictionary.TryGetValue(key, out float currentValue) ? currentValue : 0;
    }

    public bool GetBool(string key)
    {
        return boolDictionary.TryGetValue(key, out bool currentValue) && currentValue;
    }

    public AsyncOperationHandle<GameObject> GetAsset(string key)
    {
        return assetDictionary.TryGetValue(key, out AsyncOperationHandle<GameObject> currentValue) ? currentValue : default;
    }

    /// <summary>
    /// A board that is found is returned through its runtimeInstance, so the nested board is
    /// initialized the first time it is read.
    /// </summary>
    public Blackboard GetBBVar(string key)
    {
        // there's no way to get a variable that doesn't exist. it will always return null like a normal dictionary, and then null check that output if you care
        bbDictionary.TryGetValue(key, out Blackboard currentValue);
        return currentValue != null ? currentValue.runtimeInstance : null; // prevents null ref exceptions
    }

    #endregion


    private void ImportTemplates()
    {
        // adding variables if they don't exist
        // do not override existing variables - only update references
        for (int i = 0; i < imports.Count; i++)
        {
            ImportTemplate(imports[i]);
        }
    }
    
    // imports variables from another blackboard, if they don't exist already.
    private void ImportTemplate(Blackboard template)
    {
        // string
        for (int i = 0; i < template.strings.Count; i++)
        {
            BBVarString var = template.strings[i];
            if (!stringDictionary.TryGetValue(var.key, out var _))
            {
                // invokeChanges is false, so filling in template defaults raises no events; during
                // setup the initialized flag is still unset, so nothing is saved either.
                SetString(var.key, var.value, false);
            }
        }
        
        // int
        for (int i = 0; i < template.ints.Count; i++)
        {
            BBVarInt var = template.ints[i];
            if (!intDictionary.TryGetValue(var.key, out var _))
            {
                SetInt(var.key, var.value, false);
            }
        }
        
        // float
        for (int i = 0; i < template.floats.Count; i++)
        {
            BBVarFloat var = template.floats[i];
            if (!floatDictionary.TryGetValue(var.key, out var _))
            {
                SetFloat(var.key, var.value, false);
            }
        }
        
        // bool
        for (int i = 0; i < template.bools.Count; i++)
        {
            BBVarBool var = template.bools[i];
            if (!boolDictionary.TryGetValue(var.key, out var _))
            {
                SetBool(var.key, var.value, false);
            }
        }
        
        // blackboard
        for (int i = 0; i < template.dvars.Count; i++)
        {
            BBVarBB var = template.dvars[i];
            if (!bbDictionary.TryGetValue(var.key, out var _))
            {
                SetBBVar(var.key, var.value);
            }
        }

        // Template asset references are loaded into this board's own dictionary; keys already
        // present are skipped.
        LoadAssets(template.assets);
    }
    
    /// <summary>
    /// Finds the blackboard that holds the final variable and that variable's name. terms must
    /// contain at least one element. A single term names a variable on this board itself. Otherwise
    /// each term is looked up as a nested blackboard of the previous one, and once the
    /// second-to-last term resolves, the last term becomes the name. Example: ["player", "health"]
    /// finds the board under "player" at i = 0, which equals Count - 2, so the result is that board
    /// and "health".
    /// </summary>
    public void RescopeDVar(List<string> terms, out Blackboard lastParticipantInPath, out string variableName)
    {
        // start from self and get the "first" declared response
        // handles scoping out. get shared scene vars and player vars
        // blackboard at the end of the path
        lastParticipantInPath = runtimeInstance; 
        variableName = "";

        // until the match fails to find the "root" blackboard - since it is first in the element chain
        string root = terms[0];
        if (terms.Count == 1)
        {
            variableName = root;
            return;
        }
            
        for (int i = 0; i < terms.Count; i++)
        {
            string segment = terms[i];
            lastParticipantInPath = lastParticipantInPath.GetBBVar(segment);

            // If a lookup fails, the out blackboard is left null and the name stays empty, so
            // callers must check for null.
            if (lastParticipantInPath == null)
            {
                break;  // all good, tried to find a blackboard and it doesn't exist
            }

            root = segment;
            
            // the last one will be a variable name provided by the method name, else a d var path
            if (i != terms.Count - 2) continue;
            variableName = terms.Last();
            break;
        }
    }

    /// <summary>
    /// Runs the callback with the load handle for id: immediately if the load has finished,
    /// otherwise through the handle's Completed event. An unknown id runs nothing and reports no
    /// error.
    /// </summary>
    public void ExecuteOnAsset(string id, Action<AsyncOperationHandle<GameObject>> callback)
    {
        // try to load this asset
        if (!assetDictionary.TryGetValue(id, out AsyncOperationHandle<GameObject> result))
        {
            return;
        }

        // if already loaded, no need to subscribe to the operation and just execute the callback immediately
        if (result.IsDone)
        {
            callback(result);
            return;
        }
            
        result.Completed += callback;
    }
    
    private void LoadAssets(List<BBVarAsset> references)
    {
        foreach (BBVarAsset reference in references)
        {
            // an asset already under this key (own, or from an earlier template) is kept and not loaded again
            if (assetDictionary.ContainsKey(reference.key))
            {
                continue;
            }
            // The handle is stored at once, possibly while still loading; ExecuteOnAsset waits on
            // it when needed.
            AsyncOperationHandle<GameObject> result = Addressables.LoadAssetAsync<GameObject>(reference.value);
            assetDictionary.Add(reference.key, result);
        }
    }
    
    /// <summary>
    /// Releases each handle here that is still valid, then asks each imported template to release
    /// its own.
    /// </summary>
    private void UnloadAssets()
    {
        foreach (KeyValuePair<string, AsyncOperationHandle<GameObject>> kvp in assetDictionary)
        {
            if (kvp.Value.IsValid())
            {
                Addressables.Release(kvp.Value);
            }
        }
        
        foreach (Blackboard template in imports)
        {
            template.UnloadAssets();
        }
    }

    /// <summary>
    /// Clearing the flag means a later runtimeInstance access or Load call runs setup again.
    /// </summary>
    public void OnDestroy()
    {
        UnloadAssets();
        initialized = false;
    }
    
    #region Saving
    
    /// <summary>
    /// Only the four value dictionaries are written. Nested blackboards and assets are not saved
    /// and are rebuilt from the inspector lists on Load. Keys and values go into parallel arrays at
    /// the same index: ints {a: 1, b: 2} become intKeys [a, b] and intValues [1, 2]. Before
    /// initialization this returns an empty string, which Load treats as having no save.
    /// </summary>
    public string SaveToJson()
    {
        if (!initialized)
        {
            return "";
        }
        
        var values = new SerializedDVars
        {
            name = name,
            stringKeys = new string[stringDictionary.Count],
            stringValues = new string[stringDictionary.Count],
            intKeys = new string[intDictionary.Count],
            intValues = new int[intDictionary.Count],
            floatKeys = new string[floatDictionary.Count],
            floatValues = new float[floatDictionary.Count],
            boolKeys = new string[boolDictionary.Count],
            boolValues = new bool[boolDictionary.Count]
        };
        
        int i = 0;
        foreach (string key in stringDictionary.Keys)
        {
            values.stringKeys[i] = key;
            values.stringValues[i] = stringDictionary[key];
            i++;
        }

        i = 0;
        foreach (string key in intDictionary.Keys)
        {
            values.intKeys[i] = key;
            values.intValues[i] = intDictionary[key];
            i++;
        }

        i = 0;
        foreach (string key in floatDictionary.Keys)
        {
            values.floatKeys[i] = key;
            values.floatValues[i] = floatDictionary[key];
            i++;
        }
        
        i = 0;
        foreach (string key in boolDictionary.Keys)
        {
            values.boolKeys[i] = key;
            values.boolValues[i] = boolDictionary[key];
            i++;
        }

        return JsonUtility.ToJson(values);
    }
    
    public bool loading { get; set; }
    /// <summary>
    /// A null or empty string falls back to normal setup. Otherwise the saved values replace the
    /// dictionaries entirely, so keys found only in this board's own inspector value lists are not
    /// added, and templates then fill any keys still missing. The saved name also replaces this
    /// object's name, and a duplicate saved key makes Dictionary.Add throw.
    /// </summary>
    public void Load(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            InitializeInstance();
            return;
        }
        
        SerializedDVars values = JsonUtility.FromJson<SerializedDVars>(json);
        name = values.name;
        
        stringDictionary = new Dictionary<string, string>();
        intDictionary = new Dictionary<string, int>();
        floatDictionary = new Dictionary<string, float>();
        boolDictionary = new Dictionary<string, bool>();
        bbDictionary = new Dictionary<string, Blackboard>();

        // regenerate asset dictionary
        foreach (BBVarBB bbVar in dvars)
        {
            bbDictionary.Add(bbVar.key, bbVar.value);
        }
            
        LoadAssets(assets);

        // regenerate var dictionaries
        for (int i = 0; i < values.stringKeys.Length; i++)
        {
            stringDictionary.Add(values.stringKeys[i], values.stringValues[i]);
        }
        
        for (int i = 0; i < values.intKeys.Length; i++)
        {
            intDictionary.Add(values.intKeys[i], values.intValues[i]);
        }
        
        for (int i = 0; i < values.floatKeys.Length; i++)
        {
            floatDictionary.Add(values.floatKeys[i], values.floatValues[i]);
        }
        
        for (int i = 0; i < values.boolKeys.Length; i++)
        {
            boolDictionary.Add(values.boolKeys[i], values.boolValues[i]);
        }

        ImportTemplates();
        initialized = true;
    }
    
    public string path { get; set; }

    #endregion

    
    #region Debug
    
    /// <summary>
    /// Rebuilds the five variable dictionaries from the inspector lists, discarding runtime values;
    /// the asset dictionary is left untouched.
    /// </summary>
    private void RegenerateDictionaries()
    {
        stringDictionary = new Dictionary<string, string>();
        intDictionary = new Dictionary<string, int>();
        floatDictionary = new Dictionary<string, float>();
        boolDictionary = new Dictionary<string, bool>();
        bbDictionary = new Dictionary<string, Blackboard>();
        
        // generate
        foreach (BBVarString var in strings)
        {
            stringDictionary.Add(var.key, var.value);
        }
        
        foreach (BBVarInt var in ints)
        {
            intDictionary.Add(var.key, var.value);
        }
        
        foreach (BBVarFloat var in floats)
        {
            floatDictionary.Add(var.key, var.value);
        }
        
        foreach (BBVarBool var in bools)
        {
            boolDictionary.Add(var.key, var.value);
        }
        
        foreach (BBVarBB var in dvars)
        {
            bbDictionary.Add(var.key, var.value);
        }
    }
    
    /// <summary>
    /// Initializes first so the dictionaries exist. An asset whose Result is null is shown with an
    /// empty name.
    /// </summary>
    public void DumpVariablesToConsole()
    {
        if (!initialized)
        {
            InitializeInstance();
        }
        
        Debug.Log(
            "Bools: " + boolDictionary.Keys.Select(key => key + ": " + boolDictionary[key]).FormatAsString() +
            
            "\nInts: " + intDictionary.Keys.Select(key => key + ": " + intDictionary[key]).FormatAsString() +

            "\nFloats: " + floatDictionary.Keys.Select(key => key + ": " + floatDictionary[key]).FormatAsString() +

            "\nStrings: " + stringDictionary.Keys.Select(key => key + ": " + stringDictionary[key]).FormatAsString() +

            "\nD vars: " + bbDictionary.Keys.Select(key => key + ": " + bbDictionary[key].name ).FormatAsString() + 

            "\nAssets: " + assetDictionary.Keys.Select(key => key + ": " + assetDictionary[key].Result?.name ).FormatAsString() + 

            "\n"
        );
    }

    #endregion
}

/// <summary>
/// Inspector-editable key and value pair that supplies one entry of the matching dictionary.
/// </summary>
[Serializable]
public class BBVarString
{
   public string key;
   public string value; 
}

[Serializable]
public class BBVarInt
{
   public string key;
   public int value; 
}

[Serializable]
public class BBVarFloat
{
   public string key;
   public float value; 
}

[Serializable]
public class BBVarBool
{
   public string key;
   public bool value; 
}

[Serializable]
public class BBVarBB
{
   public string key;
   public Blackboard value; 
}

/// <summary>
/// The value is an addressable reference, loaded as a GameObject by LoadAssets.
/// </summary>
[Serializable]
public class BBVarAsset
{
   public string key;
   public AssetReference value;
}

/// <summary>
/// Shape of the saved JSON, with parallel key and value arrays for each type. Each value array must
/// be at least as long as its key array, because Load indexes both by the key array's length.
/// </summary>
[Serializable]
public class SerializedDVars
{
   public string name;
   public string[] stringKeys;
   public string[] stringValues;
   public string[] intKeys;
   public int[] intValues;
   public string[] floatKeys;
   public float[] floatValues;
   public string[] boolKeys;
   public bool[] boolValues;
}
