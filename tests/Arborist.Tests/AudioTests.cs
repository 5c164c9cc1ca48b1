using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.Events;
using Xunit;

public class AudioTests : World
{
    // The Environment in a save group, with its mixer: an "SFX" group and the exposed "SFX Volume" and "Hum".
    internal static Environment Env()
    {
        var gameObject = new GameObject("Environment");
        gameObject.SetActive(false);
        var mixer = new AudioMixer();
        mixer.AddGroup("Master/SFX");
        mixer.ExposeParameter("SFX Volume", 0);
        mixer.ExposeParameter("Hum", 0);
        var environment = gameObject.AddComponent<Environment>();
        environment.mainMixer = mixer;
        environment.paramChangeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        var group = gameObject.AddComponent<SaveGroup>();
        group.assetRef = new AssetReference("environment");
        group.saveables = new List<Component> { environment };
        gameObject.SetActive(true);
        return environment;
    }

    // A prefab AudioGroup routed to "SFX" with clips of the given seconds.
    internal static AudioGroup Sound(string name, params float[] seconds)
    {
        var prefab = EngineHost.NewPrefab(name);
        var group = prefab.AddComponent<AudioGroup>();
        group.source = prefab.AddComponent<AudioSource>();
        group.mixerGroupPath = "SFX";
        group.fadeEasing = AnimationCurve.Linear(0, 0, 1, 1);
        group.clips = new List<AudioClip>();
        foreach (var s in seconds)
            group.clips.Add(AudioClip.Create(name + s, (int)(s * 1000), 1, 1000, false));
        Addressables.Register(name, prefab);
        return group;
    }

    [Fact]
    public void AudioGroupPlaysARandomClipThroughItsMixerGroupThenFinishesAndIsDestroyed()
    {
        Env();
        var group = Object.Instantiate(Sound("Bell", 1, 2));
        bool finished = false;
        group.onFinishedPlaying.AddListener(() => finished = true);
        group.PlayRandom(new Vector3(1, 2, 3));
        Assert.True(group.source.isPlaying);
        Assert.Contains(group.source.clip, group.clips);
        Assert.Equal("SFX", group.source.outputAudioMixerGroup.name);
        Assert.Equal(new Vector3(1, 2, 3), group.source.transform.position);
        EngineHost.Seconds(group.source.clip.length + 0.1f);
        Assert.True(finished);
        Assert.False(group);
    }

    [Fact]
    public void AudioGroupWithALoopGapPlaysAgainAfterTheGap()
    {
        Env();
        var group = Object.Instantiate(Sound("Drip", 0.5f));
        group.timeBetweenLoopsMin = group.timeBetweenLoopsMax = 1;
        bool finished = false;
        group.onFinishedPlaying.AddListener(() => finished = true);
        group.PlayRandom();
        EngineHost.Seconds(1);
        Assert.False(group.source.isPlaying);
        EngineHost.Seconds(0.6f);
        Assert.True(group.source.isPlaying);
        Assert.False(finished);
        Assert.True(group);
    }

    [Fact]
    public void AudioGroupFadesInAndOut()
    {
        Env();
        var group = Object.Instantiate(Sound("Wind", 10));
        group.FadeIn(1);
        EngineHost.Seconds(0.5f);
        Assert.InRange(group.source.volume, 0.3f, 0.5f);
        EngineHost.Seconds(0.6f);
        Assert.Equal(1, group.source.volume);
        bool finished = false;
        group.onFinishedPlaying.AddListener(() => finished = true);
        group.FadeOut(1);
        EngineHost.Seconds(1.1f);
        Assert.True(finished);
        Assert.Equal(0, group.source.volume);
        Assert.False(group.source.isPlaying);
    }

    [Fact]
    public void InvokersLoadTheirGroupByReferenceAndPlayIt()
    {
        Env();
        Sound("Bell", 1);
        Sound("Wind", 10);
        var invoker = new GameObject("Bell Invoker").AddComponent<InvokeAudioGroup>();
        invoker.reference = new AssetReference("Bell");
        invoker.Invoke();
        var persistent = new GameObject("Wind Invoker").AddComponent<InvokePersistentAudioGroup>();
        persistent.reference = new AssetReference("Wind");
        persistent.FadeIn(1);
        EngineHost.Frames(2);
        Assert.True(invoker.GetComponentInChildren<AudioGroup>().source.isPlaying);
        Assert.True(persistent.audioGroup.source.isPlaying);
        Assert.Same(persistent.transform, persistent.audioGroup.transform.parent);
        EngineHost.Seconds(1.1f);
        Assert.Equal(1, persistent.audioGroup.source.volume);
        Assert.Null(invoker.GetComponentInChildren<AudioGroup>());
        persistent.FadeOut(1);
        EngineHost.Seconds(1.1f);
        Assert.False(persistent.audioGroup);
    }

    [Fact]
    public void EnvironmentTweensAParameterSavesItAndRestoresItOnLoad()
    {
        var environment = Env();
        environment.SetParameter("Hum", -20, 1);
        EngineHost.Seconds(0.5f);
        environment.mainMixer.GetFloat("Hum", out float half);
        Assert.InRange(half, -12, -8);
        EngineHost.Seconds(0.6f);
        environment.mainMixer.GetFloat("Hum", out float end);
        Assert.Equal(-20, end);
        StreamingTests.Until(() => System.IO.File.Exists(saves + "/environment_0") && System.IO.File.ReadAllText(saves + "/environment_0").Contains("Hum"));
        System.Console.WriteLine(System.IO.File.ReadAllText(saves + "/environment_0"));

        Env().mainMixer.GetFloat("Hum", out float restored);
        Assert.Equal(-20, restored);
    }
}
