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
        alteredAudioParams[key] = endValue;
        SaveDelayed();
    }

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
        var obj = new SaveData();
        obj.alteredParamKeys = new string[alteredAudioParams.Count];
        obj.alteredParamValues = new float[alteredAudioParams.Count];
        int index = 0;
        foreach (var param in alteredAudioParams)
        {
            obj.alteredParamKeys[index] = param.Key;
            obj.alteredParamValues[index] = param.Value;
            index++;
        }

        return JsonUtility.ToJson(obj);
    }

    public bool loading { get; set; }
    
    public void Load(string json)
    {
        var obj = JsonUtility.FromJson<SaveData>(json);
        for (int i = 0; i < obj.alteredParamKeys.Length; i++)
        {
            alteredAudioParams.Add(obj.alteredParamKeys[i], obj.alteredParamValues[i]);
            mainMixer.SetFloat(obj.alteredParamKeys[i], obj.alteredParamValues[i]);
        }
    }

    public string path { get; set; }
}
