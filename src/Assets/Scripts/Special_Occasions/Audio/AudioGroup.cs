/*
 * Plays a random clip through one AudioSource, routed on the first play to the first mixer group
 * matching mixerGroupPath. A coroutine waits for each clip to end, then either replays after a
 * random gap or calls StopPlaying, which fires onFinishedPlaying and destroys the object. FadeIn
 * starts a play and ramps the volume from 0 to the level captured in Awake. FadeOut ramps the
 * volume down, then stops and clears the clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class AudioGroup : MonoBehaviour
{
    public List<AudioClip> clips;
    public AudioSource source;
    public string mixerGroupPath;
    AudioClip lastPlayedClip;
    public AnimationCurve fadeEasing;
    Tween fadeTween = new Tween();

    float sourceMaxVolume;

    public bool startAtRandomTime;
    
    // if timeBetweenLoopsMax is set, repeat the clip every n seconds (takes a random value between 
    // min and max)
    public float timeBetweenLoopsMin;
    public float timeBetweenLoopsMax;
    public UnityEvent onFinishedPlaying;

    bool initialized;

    void Awake()
    {
        // The inspector volume becomes the ceiling that FadeIn ramps up to.
        sourceMaxVolume = source.volume;
    }

    public void PlayRandom(Vector3 destination)
    {
        if (!initialized)
        {
            source.outputAudioMixerGroup = Environment.current.mainMixer.FindMatchingGroups(mixerGroupPath)[0];
            initialized = true;
        }
        
        if (clips.Count == 0)
        {
            Debug.LogWarning("Trying to play audio from " + name + " without any audio clips to play from");
            return;
        }

        if (source.loop)
        {
            source.Stop();
        }
        
        source.gameObject.SetActive(true);
        source.transform.position = destination;
        // The integer Random.Range excludes its upper bound, so with 3 clips the index is 0, 1 or
        // 2.
        source.clip = clips[Random.Range(0, clips.Count)];
        if (startAtRandomTime)
        {
            source.time = Random.Range(0f, source.clip.length);
        }

        source.Play();
        StartCoroutine(WaitForFinishedPlaying());
    }

    public void PlayRandom(Transform location)
    {
        PlayRandom(location.position);
        // Reparents after placing, so the source then follows the transform.
        source.transform.SetParent(location);
    }
    
    IEnumerator WaitForFinishedPlaying()
    {
        while (source.isPlaying)
        {
            yield return null;
        }
        
        // should we restart the sound?
        if (source.clip != null && timeBetweenLoopsMax > 0f)
        {
            // With a min of 2 and a max of 5, the gap is a random float between 2 and 5 seconds; a
            // max of 0 never repeats.
            yield return new WaitForSeconds(Random.Range(timeBetweenLoopsMin, timeBetweenLoopsMax));
            PlayRandom(source.transform.position);
        }
        else
        {
            StopPlaying();
        }
    }

    public void StopPlaying()
    {
        source.Stop();
        onFinishedPlaying.Invoke();
        // Listeners are one-shot and are cleared after each firing.
        onFinishedPlaying.RemoveAllListeners();
        Destroy(gameObject);
    }

    public void PlayRandom()
    {
        PlayRandom(transform.position);
    }
    
    public void FadeIn(float time)
    {
        if (!source)
        {
            return;
        }
        
        PlayRandom();
        fadeTween.Cancel();
        FadeFromTo(0, sourceMaxVolume, time);
    }

    public void FadeOut(float time)
    {
        if (!source)
        {
            return;
        }
        
        fadeTween.Cancel();
        FadeFromTo(source.volume, 0, time);
        fadeTween.onFinished += () =>
        {
            // fully stop playing audio to avoid wasting cpu time with dsps
            source.Stop();
            onFinishedPlaying.Invoke();
            onFinishedPlaying.RemoveAllListeners();
            // With the clip cleared, a watcher that next sees the stopped source skips the repeat
            // branch and calls StopPlaying.
            source.clip = null;
        };
    }

    void FadeFromTo(float from, float to, float time)
    {
        gameObject.SetActive(true);
        fadeTween.Set(FadeOp, time, fadeEasing, from, to);
        fadeTween.Start();
    }

    void FadeOp(float amount)
    {
        source.volume = amount;
    }
}
