/*
 * Owns the main audio mixer and tweens its exposed parameters over time. It remembers the target
 * value of every parameter it has changed, so the set can be written to disk through ISaveable and
 * reapplied on load. Saves are deferred by one frame and merged, and current points at the last
 * instance that woke.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Environment : MonoBehaviour, ISaveable
{
    public class SaveData
    {
        public string[] alteredParamKeys;
        public float[] alteredParamValues;
    }
    
    Dictionary<string, float> alteredAudioParams = new Dictionary<string, float>();
    public static Environment current;
    public AudioMixer mainMixer;
    public AnimationCurve paramChangeCurve;

    int parametersSetThisFrame = 0;

    void Awake()
    {
        current = this;
    }

    public void SetParameter(string key, float endValue, float duration)
    {
        float startValue;
        mainMixer.GetFloat(key, out startValue);
        new Tween()
        {
            duration = duration,
            onUpdated = time =>
            {
                mainMixer.SetFloat(key, Mathf.Lerp(startValue, endValue, time));
            },
            easing = paramChangeCurve,
        }.Start();
        // The target is stored when the tween starts, so a save taken mid-tween records the value
        // the parameter is heading to.
        alteredAudioParams[key] = endValue;
        SaveDelayed();
    }

    /// <summary>
    /// Each call adds one to the count, and each subtracts one after the next frame; only the call
    /// that brings the count to zero saves. Three SetParameter calls in one frame give counts 3, 2,
    /// 1, 0 and one save.
    /// </summary>
    async Awaitable SaveDelayed()
    {
        parametersSetThisFrame++;
        await Awaitable.NextFrameAsync();
        parametersSetThisFrame--;
        if (parametersSetThisFrame == 0)
        {
            ((ISaveable)this).SaveToDisk();
        }
    }

    public string SaveToJson()
    {
        var saveData = new SaveData();
        // Flattened into two parallel arrays because JsonUtility cannot serialize a Dictionary.
        saveData.alteredParamKeys = new string[alteredAudioParams.Count];
        saveData.alteredParamValues = new float[alteredAudioParams.Count];
        int index = 0;
        foreach (var param in alteredAudioParams)
        {
            saveData.alteredParamKeys[index] = param.Key;
            saveData.alteredParamValues[index] = param.Value;
            index++;
        }

        return JsonUtility.ToJson(saveData);
    }

    public bool loading { get; set; }
    
    public void Load(string json)
    {
        var saveData = JsonUtility.FromJson<SaveData>(json);
        for (int i = 0; i < saveData.alteredParamKeys.Length; i++)
        {
            alteredAudioParams.Add(saveData.alteredParamKeys[i], saveData.alteredParamValues[i]);
            // Values are applied at once, without tweening.
            mainMixer.SetFloat(saveData.alteredParamKeys[i], saveData.alteredParamValues[i]);
        }
    }

    public string path { get; set; }
}
