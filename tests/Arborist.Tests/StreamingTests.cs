/*
 * Exercises save-group streaming, audio, mixer parameters, dialogue-driven loading, UI tweens and
 * small helper components against the engine host. Each test builds its objects with the static
 * helpers at the top of the class. These register prefabs with Addressables and wrap them in
 * SaveGroupProxy objects. The test then advances time with the statically imported Frame, Frames
 * and Seconds calls, or polls with Until until a save file on disk shows the expected state.
 * Because the World base class restarts the engine with a fresh temporary saves folder per test,
 * each test reads only the files it caused to be written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Splines;
using Xunit;
using static UnityEngine.EngineHost;

/// <summary>
/// xUnit creates a new instance for every test, so each test gets its own World constructor run
/// (engine restart, new temp folder) and Dispose (folder deletion).
/// </summary>
public class StreamingTests : World
{
    public StreamingTests()
    {
        // SaveGroupProxy.all is static and outlives the per-test instances, so it is emptied here
        // to keep proxies from a previous test out of this one.
        SaveGroupProxy.all.Clear();
    }

    // Frames until done: saves are written on the thread pool, which may be slow to start.
    static void Until(System.Func<bool> done)
    {
        // Checks done before each frame and gives up after 5000 tries of roughly 1 ms each, a
        // little over five seconds of wall time; it returns quietly, leaving the following
        // assertion to report the failure.
        for (int i = 0; i < 5000 && !done(); i++, Thread.Sleep(1))
            Frame();
    }

    /// <summary>
    /// Yields "" for a file not yet written, so Contains checks on it are simply false while
    /// polling instead of throwing.
    /// </summary>
    string Saved(string file) => File.Exists(saves + "/" + file) ? File.ReadAllText(saves + "/" + file) : "";

    /// <summary>
    /// Every call makes a new GameObject, so two tags with the same name are distinct objects;
    /// tests compare them by reference.
    /// </summary>
    static SharedTag Tag(string name) => new GameObject(name).AddComponent<SharedTag>();

    // A group prefab: a SaveGroup holding a Blackboard, loadable by its name and each guid.
    static void Group(string name, params string[] guids)
    {
        // The group's assetRef is name + "-group", which is why the Cave group's saved data lands
        // in "Cave-group_0".
        var prefab = NewPrefab(name);
        var group = prefab.AddComponent<SaveGroup>();
        group.assetRef = new AssetReference(name + "-group");
        group.saveables = new List<Component> { prefab.AddComponent<Blackboard>() };
        // The name itself is appended to the guids, so Group("Cave", "a") registers the same
        // prefab under both "a" and "Cave", letting several proxies load one prefab.
        foreach (var guid in guids.Append(name))
            Addressables.Register(guid, prefab);
    }

    /// <summary>
    /// Identifier and asset reference are both the id; the proxy's own active flag is saved under
    /// id + "_proxy", e.g. "Cave_proxy".
    /// </summary>
    static SaveGroupProxy Proxy(string id, SharedTag category = null)
    {
        var proxy = new GameObject(id + " Proxy").AddComponent<SaveGroupProxy>();
        proxy.identifier = id;
        proxy.assetRef = new AssetReference(id);
        proxy.category = category;
        return proxy;
    }

    static Scene Game()
    {
        var scene = new Scene("ash");
        scene.AddCharacter("ash", Vector3.zero);
        scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
        scene.Start();
        // Two seconds let the scene finish starting before a test acts on its fade plane, thoughts
        // or player.
        Seconds(2);
        return scene;
    }

    // The Environment in a save group; its mixer has an "SFX" group and parameters "SFX Volume" and "Hum".
    static Environment Env()
    {
        var gameObject = new GameObject("Environment");
        // Under Unity's rules, components added to an inactive object get Awake and OnEnable only
        // at the SetActive(true) below, so they see the mixer, curve and SaveGroup already
        // assigned.
        gameObject.SetActive(false);
        var environment = gameObject.AddComponent<Environment>();
        environment.mainMixer = new AudioMixer();
        environment.mainMixer.AddGroup("Master/SFX");
        environment.mainMixer.ExposeParameter("SFX Volume", 0);
        environment.mainMixer.ExposeParameter("Hum", 0);
        // A linear 0→1 curve makes tween progress proportional to time, so halfway through a 1 s
        // change to -20 the parameter is near -10.
        environment.paramChangeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        var group = gameObject.AddComponent<SaveGroup>();
        // Saves go to "environment_0"; a second Env() call reads that file back, which the
        // parameter test relies on.
        group.assetRef = new AssetReference("environment");
        group.saveables = new List<Component> { environment };
        gameObject.SetActive(true);
        return environment;
    }

    // A registered AudioGroup prefab routed to "SFX", with clips of these seconds.
    static AudioGroup Sound(string name, params float[] seconds)
    {
        var prefab = NewPrefab(name);
        var group = prefab.AddComponent<AudioGroup>();
        group.source = prefab.AddComponent<AudioSource>();
        // Matches the "Master/SFX" group that Env adds, so Env must be created before a Sound is
        // played.
        group.mixerGroupPath = "SFX";
        group.fadeEasing = AnimationCurve.Linear(0, 0, 1, 1);
        foreach (var s in seconds)
            group.clips.Add(AudioClip.Create(name + s, (int)(s * 1000), 1, 1000, false));
        Addressables.Register(name, prefab);
        return group;
    }

    /// <summary>
    /// Returns 1 for an unknown parameter, a value no test expects, so a missing parameter fails
    /// the equality checks rather than reading as 0.
    /// </summary>
    static float Get(Environment environment, string name) => environment.mainMixer.GetFloat(name, out var v) ? v : 1;

    [Fact]
    public void ProxyStreamsItsGroupInUnderItAndOutWithItsSaves()
    {
        Group("Cave");
        var proxy = Proxy("Cave");
        proxy.StreamIn();
        // The proxy save flips to "true" only once streaming in has completed, so target is read
        // after this wait.
        Until(() => Saved("Cave_proxy").Contains("true"));
        var group = proxy.target;
        Assert.Equal("Cave", group.name);
        // The streamed-in group is parented under its proxy.
        Assert.Same(proxy.transform, group.transform.parent);
        group.GetComponent<Blackboard>().runtimeInstance.stringDictionary["mood"] = "grim";
        proxy.StreamOut();
        Until(() => Saved("Cave_proxy").Contains("false"));
        // A destroyed Unity object compares false, showing StreamOut destroyed the group after
        // saving its Blackboard.
        Assert.False(group);
        Assert.Contains("grim", Saved("Cave-group_0"));

        proxy.StreamIn();
        Until(() => Saved("Cave_proxy").Contains("true"));
        Assert.Contains("true", Saved("Cave_proxy"));
        // Unlike StreamOut, the synchronous variant has written "false" by the time it returns, so
        // no wait precedes the check.
        proxy.StreamOutSync();
        Assert.Contains("false", Saved("Cave_proxy"));
    }

    [Fact]
    public void LoadFollowsTheSavedStateAlwaysLoadAndActiveByDefault()
    {
        // All five proxies a–e resolve to the one Cave prefab.
        Group("Cave", "a", "b", "c", "d", "e");
        var proxies = "abcde".Select(c => Proxy(c.ToString())).ToArray();
        // Expected outcome per proxy: a has no save and no flag → unloaded; b is activeByDefault →
        // loaded; c is saved active → loaded; d is saved inactive → unloaded; e is saved inactive
        // but alwaysLoad → loaded.
        proxies[1].activeByDefault = proxies[4].alwaysLoad = true;
        File.WriteAllText(proxies[2].savePath, "{\"active\":true}");
        foreach (var proxy in proxies.Skip(3))
            File.WriteAllText(proxy.savePath, "{\"active\":false}");
        foreach (var proxy in proxies)
            proxy.Load();
        // loading is already true right after Load and is cleared within two frames.
        Assert.True(proxies[1].loading);
        Frames(2);
        Assert.Equal(new[] { false, true, true, false, true }, proxies.Select(p => (bool)p.target));
        Assert.False(proxies[1].loading);
        // Load(true) loads a proxy that nothing else would load.
        proxies[0].Load(true);
        Frames(2);
        Assert.True(proxies[0].target);
    }

    [Fact]
    public void BootstrapLoadsAndUnloadsACategoryAndClearsSaves()
    {
        Group("Cave", "Hut", "Menu");
        var chapter = Tag("Chapter");
        var bootstrap = new GameObject("Bootstrap").AddComponent<LoadBootstrap>();
        bootstrap.onFinishedLoading = bootstrap.gameObject.AddComponent<TagEvent>();
        SharedTag loaded = null;
        bootstrap.onFinishedLoading.AddPersistentObserver(tag => loaded = tag);
        // Menu is activeByDefault too, but its category differs, so Load(chapter) leaves it
        // unloaded.
        var proxies = new[] { Proxy("Cave", chapter), Proxy("Hut", chapter), Proxy("Menu", Tag("Menus")) };
        foreach (var proxy in proxies)
            proxy.activeByDefault = true;
        bootstrap.Load(chapter);
        // The finished-loading event has already fired with the chapter tag when Load returns,
        // before the group saves appear.
        Assert.Same(chapter, loaded);
        Until(() => Saved("Cave_proxy").Contains("true") && Saved("Hut_proxy").Contains("true"));
        Assert.Equal(new[] { true, true, false }, proxies.Select(p => (bool)p.target));
        bootstrap.Unload(chapter);
        Until(() => Saved("Cave_proxy").Contains("false") && Saved("Hut_proxy").Contains("false"));
        Assert.False(proxies[0].target || proxies[1].target);
        bootstrap.ClearSaves();
        // ClearSaves leaves no files in the saves folder.
        Assert.Empty(Directory.GetFiles(saves));
    }

    [Fact]
    public void FadeAndLoadProxyFadesPlaysLoadsWaitsFadesBackAndLeaves()
    {
        var scene = Game();
        Env();
        Group("Cave", "Hut");
        var prefab = NewPrefab("Menu");
        prefab.AddComponent<SaveGroup>().assetRef = new AssetReference("menu-group");
        var loader = prefab.AddComponent<FadeAndLoadProxy>();
        loader.queue = prefab.AddComponent<ActionQueue>();
        loader.unclampEvent = scene.playerInit;
        loader.audio = Sound("Menu Audio", 2);
        loader.audio.transform.SetParent(prefab.transform);
        Addressables.Register("Menu", prefab);
        var menu = Proxy("Menu", Tag("Menus"));
        var chapter = Tag("Chapter");
        var cave = Proxy("Cave", chapter);
        var hut = Proxy("Hut", chapter);
        cave.activeByDefault = true;
        File.WriteAllText(cave.savePath, "{\"active\":false}");
        // With this set, Cave's saved inactive state is not applied and it loads by
        // activeByDefault; Hut, not active by default, stays unloaded.
        FadeAndLoadProxy.resetSavesBeforeNextLoad = true;
        menu.StreamIn();
        Frames(3);

        // Re-fetched from the streamed-in instance, since the component set up above sits on the
        // prefab.
        loader = menu.target.GetComponent<FadeAndLoadProxy>();
        loader.LoadTag(chapter);
        // The menu audio starts within the LoadTag call itself.
        Assert.True(loader.audio.source.isPlaying);
        Seconds(1);
        Assert.True(cave.target && !hut.target && menu.target);
        // One second in, the screen is fully faded and the chapter is loaded beneath it; by 3.5 s
        // the fade is back to 0 and the menu then streams itself out.
        Assert.Equal(1, scene.fadePlane.canvasGroup.alpha);
        Seconds(2.5f);
        Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
        Until(() => !menu.target);

        menu.StreamIn();
        Frames(3);
        // LoadId loads a proxy by identifier, here Hut, which the category load skipped.
        menu.target.GetComponent<FadeAndLoadProxy>().LoadId("Hut");
        Seconds(1);
        Assert.True(hut.target);
    }

    [Fact]
    public void CreditsReturnToTheMainMenuOnAPressOrOnceScrolledPast()
    {
        foreach (bool press in new[] { true, false })
        {
            // Restarts the engine in a subfolder named "True" or "False", so the two cases share
            // no saves; the static proxy list is cleared again because the constructor ran only
            // once.
            Start(saves + "/" + press);
            SaveGroupProxy.all.Clear();
            var scene = Game();
            var prefab = NewPrefab("Credits");
            prefab.AddComponent<SaveGroup>().assetRef = new AssetReference("credits-group");
            var credits = prefab.AddComponent<CreditsScroll>();
            credits.target = prefab.AddComponent<RectTransform>();
            credits.target.anchoredPosition = new Vector2(0, -10);
            // The credits start at y = -10 and move at speed 5.
            credits.speed = 5;
            Addressables.Register("Credits", prefab);
            Group("Main Menu");
            var menu = Proxy("Main Menu");
            menu.activeByDefault = true;
            var proxy = Proxy("Credits");
            proxy.StreamIn();
            Frames(3);
            if (press)
            {
                // A single press and release one frame apart is enough to end the credits early.
                Pointer.current.Press();
                Frame();
                Pointer.current.Release();
            }
            // Within 1.2 s of a press, or 3.2 s without one, the main menu is loaded; 1.1 s later
            // the credits have unloaded and the fade is clear.
            Seconds(press ? 1.2f : 3.2f);
            Assert.True(menu.target);
            Seconds(1.1f);
            Assert.False(proxy.target);
            Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
        }
    }

    [Fact]
    public void AudioGroupPlaysARandomClipThenFinishesOrLoopsAfterAGap()
    {
        Env();
        var bell = Object.Instantiate(Sound("Bell", 1, 2));
        var drip = Object.Instantiate(Sound("Drip", 0.5f));
        // Drip waits exactly 1 s between plays: its 0.5 s clip ends, it is silent at 1 s and
        // playing again by 1.6 s.
        drip.timeBetweenLoopsMin = drip.timeBetweenLoopsMax = 1;
        int finished = 0;
        bell.onFinishedPlaying.AddListener(() => finished++);
        // Drip loops, so it should never add 10; finished == 1 proves only the bell reported
        // finishing.
        drip.onFinishedPlaying.AddListener(() => finished += 10);
        bell.PlayRandom(new Vector3(1, 2, 3));
        drip.PlayRandom();
        Assert.True(bell.source.isPlaying && bell.clips.Contains(bell.source.clip));
        Assert.Equal("SFX", bell.source.outputAudioMixerGroup.name);
        Assert.Equal(new Vector3(1, 2, 3), bell.transform.position);
        Seconds(1);
        Assert.False(drip.source.isPlaying);
        Seconds(0.6f);
        Assert.True(drip.source.isPlaying && drip);
        // For the 2 s clip this brings elapsed time to 2.1 s, past the clip's end, after which the
        // bell has reported finishing once and destroyed itself.
        Seconds(bell.source.clip.length - 1.5f);
        Assert.Equal(1, finished);
        Assert.False(bell);
    }

    [Fact]
    public void InvokersLoadTheirGroupByReferenceAndFade()
    {
        Env();
        Sound("Bell", 1);
        Sound("Wind", 10);
        var invoker = new GameObject("Bell Invoker").AddComponent<InvokeAudioGroup>();
        invoker.reference = new AssetReference("Bell");
        var log = new StringWriter();
        var stdout = System.Console.Out;
        // Console output is captured across the repeated Invoke and FadeIn calls and restored
        // before asserting, so any exception text logged there fails the test.
        System.Console.SetOut(log);
        invoker.Invoke();
        invoker.Invoke();
        var persistent = new GameObject("Wind Invoker").AddComponent<InvokePersistentAudioGroup>();
        persistent.reference = new AssetReference("Wind");
        persistent.FadeIn(1);
        persistent.FadeIn(1);
        Frames(2);
        System.Console.SetOut(stdout);
        Assert.DoesNotContain("Exception", log.ToString());
        // Each Invoke spawns its own playing bell under the invoker, while the two FadeIn calls
        // leave a single persistent group.
        Assert.Equal(2, invoker.GetComponentsInChildren<AudioGroup>().Count(group => group.source.isPlaying));
        Assert.True(persistent.audioGroup.source.isPlaying);
        Assert.Same(persistent.transform, persistent.audioGroup.transform.parent);
        Seconds(0.5f);
        // Over a 1 s fade the volume is near half at 0.5 s and full by 1.1 s; by then the 1 s
        // bells have removed themselves.
        Assert.InRange(persistent.audioGroup.source.volume, 0.4f, 0.6f);
        Seconds(0.6f);
        Assert.Equal(1, persistent.audioGroup.source.volume);
        Assert.Null(invoker.GetComponentInChildren<AudioGroup>());
        persistent.FadeOut(1);
        Seconds(1.1f);
        Assert.False(persistent.audioGroup);
    }

    [Fact]
    public void EnvironmentTweensAParameterSavesItAndRestoresItOnLoad()
    {
        var environment = Env();
        environment.SetParameter("Hum", -20, 1);
        Seconds(0.5f);
        // A tween from 0 to -20 over 1 s is near -10 at 0.5 s, hence the -12..-8 range.
        Assert.InRange(Get(environment, "Hum"), -12, -8);
        Seconds(0.6f);
        Assert.Equal(-20, Get(environment, "Hum"));
        Until(() => Saved("environment_0").Contains("Hum"));
        // A new Environment loads the saved -20 instead of the mixer's exposed 0.
        Assert.Equal(-20, Get(Env(), "Hum"));
    }

    [Fact]
    public void SceneDefaultsAndFadePlaneSetBackgroundAndMixer()
    {
        var scene = Game();
        var environment = Env();
        var defaults = new GameObject("Defaults").AddComponent<SceneDefaults>();
        defaults.defaultBackground = "night";
        defaults.audioParamDefaults = new[] { new AudioParamDefault { paramName = "Hum", defaultValue = -30 } };
        Frames(3);
        // The "night" background turns the camera black, and the -30 Hum default is applied within
        // three frames.
        Assert.Equal(Color.black, scene.camera.backgroundColor);
        Assert.Equal(-30, Get(environment, "Hum"));
        scene.fadePlane.FadeIn().Start();
        Seconds(0.5f);
        Assert.InRange(scene.fadePlane.canvasGroup.alpha, 0.4f, 0.6f);
        // SFX Volume follows the fade plane as alpha × -80, e.g. alpha 0.5 → -40, compared to
        // three decimal places.
        Assert.Equal(scene.fadePlane.canvasGroup.alpha * -80, Get(environment, "SFX Volume"), 3);
    }

    [Fact]
    public void DialogueRunsAudioAudioParamLoadAndUnload()
    {
        var scene = new Scene("ash");
        scene.AddCharacter("ash", Vector3.zero);
        var clearing = scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
        var well = scene.AddLocation("Well", new Vector3(0, 0, 10), -Vector3.forward, "bell");
        scene.Link(clearing, well);
        // The dialogue variable "bell" points at the Bell sound registered below.
        well.dialogue.variables.assets.Add(new BBVarAsset { key = "bell", value = new AssetReference("Bell") });
        Sound("Bell", 3);
        var environment = Env();
        Group("Cave");
        var cave = Proxy("Cave");
        scene.Start();
        Seconds(4);
        var display = well.dialogue.display.transform.position;
        // Each tap on the Well's dialogue display advances it. The first plays the bell under the
        // Clearing and moves Hum from 0 to -10 between 1 s and 2 s. The second loads Cave, and the
        // third unloads it.
        scene.Tap(display);
        Until(() => clearing.GetComponentInChildren<AudioGroup>());
        Assert.True(clearing.GetComponentInChildren<AudioGroup>().source.isPlaying);
        Seconds(1);
        Assert.Equal(0, Get(environment, "Hum"));
        Seconds(1);
        Assert.Equal(-10, Get(environment, "Hum"));
        scene.Tap(display);
        Seconds(2);
        Assert.True(cave.target);
        scene.Tap(display);
        Until(() => !cave.target);
        Assert.False(cave.target);
    }

    [Fact]
    public void ThoughtDisplayShowsChangesAndDismissesAThought()
    {
        var thoughts = Game().thoughts;
        var bubble = thoughts.headBubbles[0].transform;
        var button = thoughts.buttons[0].transform;
        thoughts.DisplayThought(new Thought { text = "Stay" });
        Assert.True(thoughts.appearance.activeSelf && thoughts.anim.isPlaying);
        Seconds(1);
        // The thought is shown in black at full size once its appearance animation has run.
        Assert.Equal(("Stay", Color.black), (thoughts.label.text, thoughts.label.color));
        Assert.Equal((Vector3.one, Vector3.one), (bubble.localScale, button.localScale));
        thoughts.DisplayThought(new Thought { text = "Go" });
        Seconds(0.4f);
        // Changing the thought first fades the old label: at 0.4 s "Stay" is still shown at under
        // half alpha, and "Go" is fully shown a second later.
        Assert.True(thoughts.label.text == "Stay" && thoughts.label.color.a < 0.5f);
        Seconds(1);
        Assert.Equal(("Go", Color.black), (thoughts.label.text, thoughts.label.color));
        thoughts.Dismiss();
        Seconds(0.45f);
        Assert.True(thoughts.appearance.activeSelf);
        // Dismissing shrinks bubble and button to zero by 0.45 s and deactivates the appearance by
        // 0.55 s.
        Assert.Equal((Vector3.zero, Vector3.zero), (bubble.localScale, button.localScale));
        Seconds(0.1f);
        Assert.False(thoughts.appearance.activeSelf);
    }

    [Fact]
    public void EventAndMotionUtilities()
    {
        var go = new GameObject("Utilities");
        int started = 0, timed = 0, changes = 0, moved = 0;
        go.AddComponent<EventOnStart>().onStart.AddListener(() => started++);
        go.AddComponent<UEventOnStart>().onStart.AddListener(() => started++);
        var timer = go.AddComponent<EventAfterTime>();
        timer.onStart.AddListener(() => timed++);
        var follower = go.AddComponent<MatchPos>();
        follower.target = new GameObject("Target").transform;
        var child = new GameObject("Child");
        child.transform.SetParent(go.transform);
        child.AddComponent<UnparentOnStart>();
        var shared = go.AddComponent<SharedInt>();
        shared.onValueChanged = go.AddComponent<IntEvent>();
        shared.onValueChanged.AddPersistentObserver(v => changes += v);
        var flag = go.AddComponent<SetAnimParamBool>();
        flag.animator = go.AddComponent<Animator>();
        flag.key = "open";
        var wanderer = new GameObject("Wanderer").AddComponent<RandomMovementInXZ>();
        wanderer.transform.position = new Vector3(5, 1, 5);
        wanderer.radius = 2;
        wanderer.waitIntervalMin = wanderer.waitIntervalMax = 0.2f;
        wanderer.speed = 10;
        wanderer.onMoved.AddListener(() => moved++);
        Frame();
        // Both start components fire once on the first frame, and UnparentOnStart has detached the
        // child.
        Assert.Equal(2, started);
        Assert.Null(child.transform.parent);
        follower.target.position = new Vector3(1, 2, 3);
        timer.FireEvent(1);
        Seconds(0.9f);
        // FireEvent(1) has not fired at 0.9 s but has at 1.1 s, and MatchPos has copied the
        // target's position.
        Assert.Equal((0, new Vector3(1, 2, 3)), (timed, go.transform.position));
        Seconds(0.2f);
        Assert.Equal(1, timed);
        timer.FireEvent(1);
        // Disabling the timer before its delay ends stops the second firing.
        timer.enabled = false;
        Seconds(1.1f);
        Assert.Equal(1, timed);
        shared.value = 3;
        shared.value = 3;
        // Assigning the same value twice notifies once, so changes is 3, not 6.
        Assert.Equal(3, changes);
        flag.Set(true);
        Assert.True(flag.animator.GetBool("open"));
        for (int i = 0; i < 300; i++, Frame())
            Assert.True(wanderer.transform.position.y == 1 && Vector3.Distance(wanderer.transform.position, new Vector3(5, 1, 5)) < 2.01f);
        Assert.True(moved > 20);
    }

    [Fact]
    public void TweensMoveAlongSplinesAndLocallyAndRotate()
    {
        var parent = new GameObject("Parent");
        parent.transform.position = new Vector3(0, 10, 0);
        var runner = parent.AddComponent<SharedInt>();
        var t = Enumerable.Range(0, 5).Select(i => new GameObject("T" + i).transform).ToArray();
        t[4].SetParent(parent.transform, false);
        var spline = new Spline();
        foreach (var knot in new[] { new float3(0, 0, 0), new float3(2, 0, 0), new float3(2, 0, 2) })
            spline.Add(new BezierKnot(knot));
        var container = new GameObject("Path").AddComponent<SplineContainer>();
        container.Spline = spline;
        container.transform.position = new Vector3(0, 5, 0);
        var turn = Quaternion.Euler(0, 90, 0);
        runner.Move(t[0], spline, 1).Start();
        // Runs the container's spline from 0.5 to 1 over 1 s, so at 0.5 s it is at spline position
        // 0.75, which the test expects near (2,5,1).
        runner.Move(t[1], container, 0.5f, 1, 1).Start();
        runner.Rotate(t[2], Quaternion.identity, turn, 1).Start();
        runner.RotateLocal(t[3], Quaternion.identity, turn, 1).Start();
        runner.MoveLocal(t[4], Vector3.zero, Vector3.right, 1).Start();
        Seconds(0.5f);
        Assert.True(Vector3.Distance(new Vector3(2, 5, 1), t[1].position) < 0.1f);
        Seconds(0.6f);
        // MoveLocal ends at local (1,0,0) under the parent at y = 10, i.e. world (1,10,0).
        Assert.Equal(new[] { new Vector3(2, 0, 2), new Vector3(2, 5, 2), new Vector3(1, 10, 0) }, new[] { t[0].position, t[1].position, t[4].position });
        Assert.True(turn == t[2].rotation && turn == t[3].localRotation);
    }

    [Fact]
    public void Float3AndNativeListHelpers()
    {
        float3 x = new float3(1, 0, 0), y = new float3(0, 1, 0), z = new float3(0, 0, 1), o = default;
        // Reading the arguments as point then direction: the line from o along x and the line from
        // 2x−z along z meet at 2x.
        Assert.True(float3Extensions.LineLineIntersection(out var hit, o, x, 2 * x - z, z));
        Assert.Equal(2 * x, hit);
        // Parallel lines (both along x) and skew lines (x and z directions, offset by y) give no
        // intersection.
        Assert.False(float3Extensions.LineLineIntersection(out _, o, x, y, x));
        Assert.False(float3Extensions.LineLineIntersection(out _, o, x, y, z));
        var points = new NativeArray<float3>(new[] { 5 * z, 3 * x, 4 * y + z }, Allocator.Temp);
        // Distances from 2x are √29, 1 and √21, so 3x is nearest.
        Assert.Equal(3 * x, float3Extensions.ClosestPointToPoints(2 * x, points));
        // Distances to the z axis through o are 0, 3 and 4, so 5z is nearest.
        Assert.Equal(5 * z, float3Extensions.ClosestPointToLine(o, z, points));
        // Lengths are 5, 3 and √17 ≈ 4.12, so only 3x and 4y+z fall within 4.2, in their original
        // order.
        var near = float3Extensions.PointsWithinRadius(o, points, 4.2f);
        Assert.Equal(new[] { 3 * x, 4 * y + z }, near);
        // Remove reports true when it removes a point and false once the point is gone.
        Assert.True(near.Remove(3 * x));
        Assert.False(near.Remove(3 * x));
        Assert.Equal(new[] { 4 * y + z }, near);
    }
}
