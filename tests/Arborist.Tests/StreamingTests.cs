using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using Xunit;

public class StreamingTests : World
{
    public StreamingTests()
    {
        SaveGroupProxy.all.Clear();
        FadeAndLoadProxy.resetSavesBeforeNextLoad = false;
    }

    // Frames until done (saves are written on the thread pool, their continuations run on the loop).
    internal static void Until(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            EngineHost.Frame();
            Thread.Sleep(1);
        }
    }

    string Saved(string file) => File.Exists(Path.Combine(saves, file)) ? File.ReadAllText(Path.Combine(saves, file)) : "";

    // A prefab holding a SaveGroup with a Blackboard, loadable by each guid.
    static GameObject Group(string name, params string[] guids)
    {
        var prefab = EngineHost.NewPrefab(name);
        var bb = prefab.AddComponent<Blackboard>();
        bb.strings.Add(new BBVarString { key = "mood", value = "calm" });
        var group = prefab.AddComponent<SaveGroup>();
        group.assetRef = new AssetReference(name + "-group");
        group.saveables = new List<Component> { bb };
        foreach (var guid in guids.Append(name))
            Addressables.Register(guid, prefab);
        return prefab;
    }

    static SaveGroupProxy Proxy(string id, string guid, SharedTag category = null)
    {
        var proxy = new GameObject(id + " Proxy").AddComponent<SaveGroupProxy>();
        proxy.identifier = id;
        proxy.assetRef = new AssetReference(guid);
        proxy.category = category;
        return proxy;
    }

    [Fact]
    public void ProxyStreamsItsGroupInUnderItAndOutWithItsSaves()
    {
        Group("Cave");
        var proxy = Proxy("Cave", "Cave");
        proxy.StreamIn();
        Until(() => Saved("Cave_proxy").Contains("true"));
        var group = proxy.target;
        Assert.Equal("Cave", group.name);
        Assert.Same(proxy.transform, group.transform.parent);
        group.GetComponent<Blackboard>().runtimeInstance.stringDictionary["mood"] = "grim";

        proxy.StreamOut();
        Until(() => Saved("Cave_proxy").Contains("false"));
        Assert.False(group);
        Assert.Contains("grim", Saved("Cave-group_0"));
    }

    [Fact]
    public void LoadFollowsTheSavedStateAlwaysLoadAndActiveByDefault()
    {
        Group("Cave", "a", "b", "c", "d", "e");
        var proxies = new[] { "a", "b", "c", "d", "e" }.Select(guid => Proxy(guid, guid)).ToArray();
        proxies[1].activeByDefault = true;
        proxies[4].alwaysLoad = true;
        File.WriteAllText(proxies[2].savePath, "{\"active\":true}");
        File.WriteAllText(proxies[3].savePath, "{\"active\":false}");
        File.WriteAllText(proxies[4].savePath, "{\"active\":false}");
        foreach (var proxy in proxies)
            proxy.Load();
        Assert.True(proxies[1].loading);
        EngineHost.Frames(2);
        Assert.Equal(new[] { false, true, true, false, true }, proxies.Select(p => (bool)p.target));
        Assert.False(proxies[1].loading);

        proxies[0].Load(true);
        EngineHost.Frames(2);
        Assert.True(proxies[0].target);
        Until(() => proxies.All(p => File.Exists(p.savePath)));
    }

    [Fact]
    public void BootstrapLoadsAndUnloadsACategoryAndClearsSaves()
    {
        Group("Cave", "Hut", "Menu");
        var chapter = new GameObject("Chapter").AddComponent<SharedTag>();
        var bootstrap = new GameObject("Bootstrap").AddComponent<LoadBootstrap>();
        bootstrap.onFinishedLoading = bootstrap.gameObject.AddComponent<TagEvent>();
        SharedTag loaded = null;
        bootstrap.onFinishedLoading.AddPersistentObserver(tag => loaded = tag);
        var cave = Proxy("Cave", "Cave", chapter);
        var hut = Proxy("Hut", "Hut", chapter);
        var menu = Proxy("Menu", "Menu", new GameObject("Menus").AddComponent<SharedTag>());
        cave.activeByDefault = hut.activeByDefault = menu.activeByDefault = true;

        bootstrap.Load(chapter);
        Assert.Same(chapter, loaded);
        Until(() => Saved("Hut_proxy").Contains("true"));
        Assert.True(cave.target && hut.target && !menu.target);

        bootstrap.Unload(chapter);
        Until(() => Saved("Cave_proxy").Contains("false") && Saved("Hut_proxy").Contains("false"));
        Assert.False(cave.target || hut.target);

        File.WriteAllText(Path.Combine(saves, "Player.log"), "");
        bootstrap.ClearSaves();
        Assert.Equal(new[] { "Player.log" }, Directory.GetFiles(saves).Select(Path.GetFileName));
    }

    // The scene with its fade plane, an Environment with a mixer, and a "Menu" group streamed in by its proxy:
    // a FadeAndLoadProxy with its queue and, below it, an AudioGroup of one clip of `clip` seconds.
    (Scene, FadeAndLoadProxy) Menu(float clip)
    {
        var scene = new Scene("ash");
        scene.AddCharacter("ash", Vector3.zero);
        scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
        AudioTests.Env();
        var prefab = EngineHost.NewPrefab("Menu");
        prefab.AddComponent<SaveGroup>().assetRef = new AssetReference("menu-group");
        var loader = prefab.AddComponent<FadeAndLoadProxy>();
        loader.queue = prefab.AddComponent<ActionQueue>();
        loader.unclampEvent = scene.playerInit;
        loader.audio = AudioTests.Sound("Menu Audio", clip);
        loader.audio.transform.SetParent(prefab.transform);
        Addressables.Register("Menu", prefab);
        scene.Start();
        var menu = Proxy("Menu", "Menu", new GameObject("Menus").AddComponent<SharedTag>());
        menu.StreamIn();
        EngineHost.Seconds(2);
        return (scene, menu.target.GetComponent<FadeAndLoadProxy>());
    }

    [Fact]
    public void LoadTagFadesPlaysLoadsWaitsThenFadesBackAndStreamsTheMenuOut()
    {
        Group("Cave");
        var (scene, loader) = Menu(2);
        var menu = loader.GetComponentInParent<SaveGroupProxy>();
        var chapter = new GameObject("Chapter").AddComponent<SharedTag>();
        var cave = Proxy("Cave", "Cave", chapter);
        cave.activeByDefault = true;
        File.WriteAllText(cave.savePath, "{\"active\":false}");
        FadeAndLoadProxy.resetSavesBeforeNextLoad = true;

        loader.LoadTag(chapter);
        Assert.Equal(1, scene.fadePlane.canvasGroup.alpha);
        Assert.True(loader.audio.source.isPlaying);
        EngineHost.Seconds(1);
        Assert.True(cave.target);
        Assert.Equal(1, scene.fadePlane.canvasGroup.alpha);
        Assert.True(menu.target);
        EngineHost.Seconds(2.5f);
        Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
        Until(() => !menu.target);
        Assert.False(menu.target);
    }

    [Fact]
    public void LoadIdLoadsThatProxyEvenWhenNotActiveByDefault()
    {
        Group("Cave");
        var (scene, loader) = Menu(0.5f);
        var cave = Proxy("Cave", "Cave", new GameObject("Chapter").AddComponent<SharedTag>());
        loader.LoadId("Cave");
        EngineHost.Seconds(2);
        Assert.True(cave.target);
        Until(() => !loader);
        Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
    }

    [Fact]
    public void CreditsReturnToTheMainMenuOnAPressOrOnceScrolledPast()
    {
        foreach (bool press in new[] { true, false })
        {
            EngineHost.Start(saves);
            SaveGroupProxy.all.Clear();
            var scene = new Scene("ash");
            scene.AddCharacter("ash", Vector3.zero);
            scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
            var prefab = EngineHost.NewPrefab("Credits");
            prefab.AddComponent<SaveGroup>().assetRef = new AssetReference("credits-group");
            var credits = prefab.AddComponent<CreditsScroll>();
            credits.target = new GameObject("Names").AddComponent<RectTransform>();
            credits.target.transform.SetParent(prefab.transform);
            credits.target.anchoredPosition = new Vector2(0, -10);
            credits.speed = 5;
            credits.proxiesToUnloadOnStart = new[] { "Chapter" };
            Group("Cave");
            Addressables.Register("Credits", prefab);
            scene.Start();
            EngineHost.Seconds(2);
            var menu = Proxy("Main Menu", "Cave");
            menu.activeByDefault = true;
            var chapter = Proxy("Chapter", "Chapter");
            var proxy = Proxy("Credits", "Credits");
            proxy.StreamIn();
            EngineHost.Frames(3);
            Assert.False(menu.target);
            if (press)
            {
                Pointer.current.Press();
                EngineHost.Frame();
                Pointer.current.Release();
            }
            EngineHost.Seconds(press ? 1.2f : 3.2f);
            Assert.True(menu.target);
            EngineHost.Seconds(1.1f);
            Assert.False(proxy.target);
            Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
        }
    }
}
