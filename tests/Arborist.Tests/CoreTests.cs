/*
 * Exercises the game's core scripts through the engine host: each test builds objects, advances
 * simulated time with EngineHost.Seconds, Frame or Frames, and then asserts the resulting state or
 * a log of callbacks. The tweening, queue and event tests drive timing and callback order, and the
 * blackboard tests cover value lookup and JSON round trips. The scene tests share the scene,
 * location and character fields, which Build fills, so each of those tests calls Build before
 * scene.Start. The save tests write under the inherited saves path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using Object = UnityEngine.Object;

public class CoreTests : World
{
    [Fact]
    public void TweenWaitsItsDelayFollowsItsEasingAndStopsWhenCanceled()
    {
        float value = -1;
        int finished = 0, canceled = 0;
        // The tween's curve is two keyframes with zero tangents, so it eases rather than running
        // linearly: 0.25s into its 1s run, 3t²−2t³ gives about 0.16 of the 0→10 span, about 1.6,
        // inside the asserted 0.5–1.8.
        var tween = new Tween().Set(v => value = v, 1, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)), 0, 10);
        tween.delay = 0.5f;
        tween.onFinished += () => finished++;
        tween.onCanceled += () => canceled++;
        tween.Start();
        // At 0.45s the tween is still inside its 0.5s delay, so the setter has not run and value
        // keeps its -1.
        EngineHost.Seconds(0.45f);
        Assert.Equal(-1, value);
        EngineHost.Seconds(0.3f);
        Assert.InRange(value, 0.5f, 1.8f);
        tween.Cancel();
        float frozen = value;
        EngineHost.Seconds(1);
        // Cancel raises onCanceled once, never raises onFinished, and leaves value where it
        // stopped, even after a further second.
        Assert.Equal((frozen, 1, 0, true), (value, canceled, finished, tween.isFinished));

        tween.Set(v => value = v, 0.5f, AnimationCurve.Linear(0, 0, 1, 1), 0, 10).onFinished += () => finished++;
        tween.Start();
        EngineHost.Seconds(0.25f);
        // No delay is set on this run. The test expects none to carry over from the canceled run:
        // 0.25s into a linear 0.5s run over 0→10 gives about 5.
        Assert.InRange(value, 4, 6);
        EngineHost.Seconds(0.5f);
        // A further 0.5s passes the run's end, so value lands exactly on 10 and onFinished has
        // been counted once.
        Assert.Equal((10f, 1, 1), (value, finished, canceled));

        // set anew while waiting out its delay: the old delay neither starts it nor doubles its pace
        tween.Set(v => value = v, 0.5f, AnimationCurve.Linear(0, 0, 1, 1), 0, 10).delay = 0.5f;
        tween.Start();
        EngineHost.Seconds(0.25f);
        // Calling Set during the pending 0.5s delay, without calling Start, must stop that pending
        // start. Value therefore stays at the 10 left by the previous run.
        tween.Set(v => value = v, 0.5f, AnimationCurve.Linear(0, 0, 1, 1), 20, 30);
        EngineHost.Seconds(1);
        Assert.Equal(10f, value);
        tween.delay = 0.5f;
        tween.Start();
        EngineHost.Seconds(0.75f);
        // The new 0.5s delay then 0.25s of a 0.5s run over 20→30 gives about 25. A pace doubled by
        // the earlier delay would overshoot the 24–26 range.
        Assert.InRange(value, 24, 26);

        // a repeat waits its repeat delay only, not the start delay again
        tween.Set(v => value = v, 0.5f, AnimationCurve.Linear(0, 0, 1, 1), 0, 10).onFinished += () => finished++;
        tween.delay = 0.5f;
        tween.repeat = 1;
        tween.Start();
        // 1.7s covers the 0.5s delay, a 0.5s run and a 0.5s repeat, which is 1.5s. It does not
        // cover a second 0.5s start delay, which would need 2.0s.
        EngineHost.Seconds(1.7f);
        Assert.Equal(2, finished);
    }

    [Fact]
    public void ActionQueueHoldsEachActionUntilItsConditionAndWaitsInTurn()
    {
        var queue = new GameObject("Queue").AddComponent<ActionQueue>();
        var log = new List<string>();
        bool open = false;
        // Action a runs at once. Its completion, which logs "a done", waits until the condition
        // returns true, and every later entry waits behind it.
        queue.AddToQueue(() => log.Add("a"), () => open, () => log.Add("a done"));
        queue.Wait(1);
        queue.Wait(0.5f);
        queue.AddToQueue(() => log.Add("b"));
        EngineHost.Frames(10);
        Assert.Equal(new[] { "a" }, log);
        open = true;
        // Once open is true, "a done" is logged. The two waits then run in turn (1 + 0.5 = 1.5s),
        // so b is still held at 1.3s.
        EngineHost.Seconds(1.3f);
        Assert.Equal(new[] { "a", "a done" }, log);
        EngineHost.Seconds(0.5f);
        // By 1.8s the 1.5s of waits have passed and b has run.
        Assert.Equal(new[] { "a", "a done", "b" }, log);
        EngineHost.Frame();

        queue.AddToQueue(() => log.Add("c"), () => false);
        queue.AddToQueue(() => log.Add("d"));
        queue.Cancel();
        EngineHost.Frames(3);
        // c runs, but its condition never becomes true. Cancel then drops d, so three frames later
        // c is still the last entry logged.
        Assert.Equal("c", log.Last());
    }

    [Fact]
    public void EventQueueRunsActionsInOrderAndHoldsThoseBehindOneWithAContinueEvent()
    {
        var queue = new GameObject("Events").AddComponent<EventQueue>();
        var log = new List<int>();
        queue.AddToQueue(() => log.Add(1));
        queue.AddToQueue(() => log.Add(2));
        var third = queue.AddToQueue(() => log.Add(3), () => log.Add(30));
        queue.AddToQueue(() => log.Add(4));
        // Adding to the queue runs entries immediately, with no frames passing. Entry 3 carries a
        // continue action, so entry 4 stays queued behind it and Count is 1.
        Assert.Equal(new[] { 1, 2, 3 }, log);
        Assert.Equal(1, queue.Count);
        // continueEvent runs 3's continue action (30) and then releases 4, which empties the
        // queue.
        third.continueEvent();
        Assert.Equal(new[] { 1, 2, 3, 30, 4 }, log);
        Assert.Equal(0, queue.Count);
    }

    [Fact]
    public void ClampedEventRunsLateObserversAtOnceUntilItsUnclampEventFires()
    {
        var events = new GameObject("Events");
        var init = events.AddComponent<Event>();
        var unclamp = events.AddComponent<Event>();
        init.clamp = true;
        init.unclampEvent = unclamp;
        int temporary = 0, persistent = 0, nested = 0;
        init.AddTemporaryObserver(() => { temporary++; init.AddTemporaryObserver(() => nested++); });
        init.AddPersistentObserver(() => persistent++);
        // While init is clamped, an observer added during the raise runs at once, so nested counts
        // 1 within this first Raise.
        init.Raise();
        Assert.Equal((1, 1, 1), (temporary, persistent, nested));
        init.Raise();
        // The temporary observer was removed after its first run, so only the persistent one runs
        // again.
        Assert.Equal((1, 2, 1), (temporary, persistent, nested));
        init.AddTemporaryObserver(() => temporary++);
        init.AddPersistentObserver(() => persistent++);
        // An observer added to a clamped event after it has been raised runs immediately on being
        // added.
        Assert.Equal((2, 3), (temporary, persistent));

        unclamp.Raise();
        init.AddTemporaryObserver(() => temporary++);
        // After unclamp is raised, init reports clamped false, and a newly added observer waits
        // for the next raise.
        Assert.Equal((false, 2), (init.clamped, temporary));
        init.Raise();
        // The raise after unclamping runs the temporary observer added since, while persistent
        // stays at 3.
        Assert.Equal((3, 3), (temporary, persistent));

        var plain = events.AddComponent<Event>();
        plain.AddTemporaryObserver(() => plain.AddTemporaryObserver(() => nested++));
        plain.Raise();
        // Without clamping, an observer added during a raise does not run in that raise, so nested
        // stays 1 until the next Raise.
        Assert.Equal(1, nested);
        plain.Raise();
        Assert.Equal(2, nested);

        var typed = events.AddComponent<StrEvent>();
        var seen = new List<string>();
        typed.AddTemporaryObserver(s => seen.Add("once " + s));
        typed.AddPersistentObserver(s => seen.Add(s));
        typed.Raise("a");
        typed.Raise("b");
        // Persistent observers run before temporary ones, which is why "a" precedes "once a". The
        // temporary observer is gone by the second raise.
        Assert.Equal(new[] { "a", "once a", "b" }, seen);
    }

    [Fact]
    public void BlackboardKeepsItsOwnValuesOverImportsRescopesDVarsAndRoundTripsThroughJson()
    {
        var template = new GameObject("Template").AddComponent<Blackboard>();
        template.strings.Add(new BBVarString { key = "mood", value = "calm" });
        template.ints.Add(new BBVarInt { key = "coins", value = 3 });
        template.bools.Add(new BBVarBool { key = "seen", value = true });
        var home = new GameObject("Home").AddComponent<Blackboard>();
        var board = new GameObject("Ash").AddComponent<Blackboard>();
        board.strings.Add(new BBVarString { key = "mood", value = "grim" });
        board.floats.Add(new BBVarFloat { key = "speed", value = 1 });
        board.dvars.Add(new BBVarBB { key = "home", value = home });
        board.imports.Add(template);
        var vars = board.runtimeInstance;
        // The board's own "grim" wins over the imported "calm". Coins and seen come only from the
        // import.
        Assert.Equal(("grim", 3, true, 1f), (vars.GetString("mood"), vars.GetInt("coins"), vars.GetBool("seen"), vars.GetFloat("speed")));

        var changed = new List<string>();
        vars.onAnyVarChanged += (key, value) => changed.Add(key + "=" + value);
        vars.SetInt("coins", 3);
        vars.SetFloat("speed", 2.5f);
        vars.SetBool("seen", false);
        vars.SetString("name", "ash", false);
        // Setting coins to its current 3 raises no change. A SetString whose third argument is
        // false stays silent too. Values are logged in their ToString form, such as "2.5" and
        // "False".
        Assert.Equal(new[] { "speed=2.5", "seen=False" }, changed);

        // The path's first key names the dvar that leads to home, leaving "door" as the key within
        // it. An unknown first key yields null and an empty name.
        vars.RescopeDVar(new List<string> { "home", "door" }, out var last, out var name);
        Assert.Equal((home, "door"), (last, name));
        vars.RescopeDVar(new List<string> { "nowhere", "door" }, out last, out name);
        Assert.Equal((null, ""), (last, name));

        string json = vars.SaveToJson();
        template.floats.Add(new BBVarFloat { key = "depth", value = 4 });
        var copy = new GameObject("Copy").AddComponent<Blackboard>();
        copy.imports.Add(template);
        copy.Load(json);
        // The JSON restores the saved name "Ash" and the saved values. "depth" was added to the
        // template after saving, yet it still comes through the import.
        Assert.Equal(("Ash", "ash", "grim", 3, 2.5f, false, 4f), (copy.name, copy.GetString("name"), copy.GetString("mood"), copy.GetInt("coins"), copy.GetFloat("speed"), copy.GetBool("seen"), copy.GetFloat("depth")));

        // initialized before its save group loads it, sharing an asset key with its template
        Addressables.Register("bucket", EngineHost.NewPrefab("Bucket"));
        template.assets.Add(new BBVarAsset { key = "bucket", value = new AssetReference("bucket") });
        var saved = new GameObject("Saved").AddComponent<Blackboard>();
        saved.assets.Add(new BBVarAsset { key = "bucket", value = new AssetReference("bucket") });
        saved.imports.Add(template);
        ISaveable saveable = saved;
        saveable.path = Path.Combine(saves, "saved");
        File.WriteAllText(saveable.path, json);
        // The asset key lives on both the board and its template. The runtime instance must be
        // valid before the save file is loaded.
        Assert.True(saved.runtimeInstance.GetAsset("bucket").IsValid());
        EngineHost.Frame();
        saveable.LoadFromDisk();
        // After loading, saved values, template-only values and the asset all resolve, and the
        // asset loads the registered "Bucket" prefab.
        Assert.Equal(("grim", 4f, "Bucket"), (saved.GetString("mood"), saved.GetFloat("depth"), saved.GetAsset("bucket").Result.name));
    }

    [Fact]
    public void HelpersDropDestroyedItemsMatchDataByNameAndSortComponentsByType()
    {
        var kept = new GameObject("kept");
        var gone = new GameObject("gone");
        Object.Destroy(gone);
        // Object.Destroy takes effect at the end of the frame, so Validate sees the object as
        // destroyed only after this Frame.
        EngineHost.Frame();
        var objects = new List<GameObject> { kept, gone, null };
        Assert.Equal(new[] { kept }, objects.Validate());
        // Validate on a null list returns an empty result rather than throwing.
        Assert.Empty(((List<GameObject>)null).Validate());
        objects.RemoveAt(2);
        objects.Swap(0, 1);
        Assert.Equal((gone, kept), (objects[0], objects.Last()));
        var numbers = new List<int> { 1, 2, 3, 4 };
        Assert.Equal(numbers, numbers.Shuffle(new System.Random(3)).OrderBy(n => n));
        // Asking for more items (9) than the list holds (4) returns every item once.
        Assert.Equal(numbers, numbers.RandomSelection(9).OrderBy(n => n));
        Assert.Equal(2, numbers.RandomSelection(2).Distinct().Count());
        // Format ends each item with ", ", including the last one.
        Assert.Equal("kept, ", new[] { kept }.Format());

        var original = ScriptableObject.CreateInstance<SharedRandom>();
        original.name = "dice";
        var clone = new List<SharedRandom> { original }.CreateInstances()[0];
        var data = new List<SharedRandom> { null, original };
        // The clone's name gets "(Clone)" appended. ContainsData and IndexOfData find the original
        // at index 1, past the null entry.
        Assert.Equal(("dice(Clone)", true, 1), (clone.name, data.ContainsData(original), data.IndexOfData(original)));
        var other = ScriptableObject.CreateInstance<SharedRandom>();
        other.name = "coin";
        // Data with a different name is not found, which gives false and -1.
        Assert.Equal((false, -1), (data.ContainsData(other), data.IndexOfData(other)));

        var parent = new GameObject("Parent");
        parent.AddComponent<Blackboard>();
        var child = new GameObject("Child");
        child.transform.SetParent(parent.transform);
        child.AddComponent<ActionQueue>();
        parent.AddComponent<ActionQueue>();
        // Components come back ordered by type name, not by the order they were added:
        // ActionQueue, added last, comes before Blackboard.
        Assert.Equal(new[] { "ActionQueue", "Blackboard" }, parent.transform.GetComponentsSorted<MonoBehaviour>().Select(c => c.GetType().Name));
        // The children variant adds the child's ActionQueue, giving three components.
        Assert.Equal(3, parent.transform.GetComponentsInChildrenSorted<MonoBehaviour>().Length);
        Assert.True(new[] { typeof(int), typeof(Event) }.ContainsType(typeof(Event)));
        Assert.False(new[] { typeof(int) }.ContainsType(typeof(string)));
    }

    Scene scene;
    Location clearing, well;
    Character ash, bo, cat;

    /// <summary>
    /// The clearing sits at the origin and the well 10 units along z, and the two face each other.
    /// Characters named in atWell start at the well, the rest at the origin.
    /// </summary>
    void Build(params string[] atWell)
    {
        scene = new Scene("ash");
        clearing = scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
        well = scene.AddLocation("Well", new Vector3(0, 0, 10), -Vector3.forward, "well");
        scene.Link(clearing, well);
        var c = new[] { "ash", "bo", "cat" }.Select(id => scene.AddCharacter(id, atWell.Contains(id) ? well.transform.position : Vector3.zero)).ToArray();
        (ash, bo, cat) = (c[0], c[1], c[2]);
    }

    /// <summary>
    /// Adds T to the location's object and subscribes to T's first public field, read as a
    /// CharacterEvent, logging the label followed by the character's identifier.
    /// </summary>
    static void Listen<T>(Location location, List<string> log, string label) where T : MonoBehaviour
    {
        var listener = location.gameObject.AddComponent<T>();
        ((CharacterEvent)typeof(T).GetFields()[0].GetValue(listener)).AddListener(c => log.Add(label + c.identifier));
    }

    [Fact]
    public void CharactersMoveBetweenOccupantsRaiseArrivalsFollowAndRevealLinkedDialogues()
    {
        Build("bo", "cat");
        var hill = scene.AddLocation("Hill", new Vector3(10, 3, 0), Vector3.forward, "clearing");
        var said = new GameObject("Said");
        said.transform.SetParent(bo.transform);
        said.AddComponent<Dialogue>().onPlayerCharacterInitialized = said.AddComponent<Event>();
        var log = new List<string>();
        Listen<UEventOnCharArrivedAtLoc>(clearing, log, "at clearing: ");
        Listen<UEventOnPlayerDepartedLoc>(clearing, log, "player left clearing: ");
        Listen<UEventOnPlayerArrivedAtLoc>(well, log, "player at well: ");
        well.onCharacterArrived += c => log.Add("at well: " + c.identifier);
        scene.Start();
        // Four seconds let the scene finish starting: occupants are assigned from start positions,
        // and the well's dialogue display is shown for the player, who is at the clearing.
        EngineHost.Seconds(4);
        Assert.Equal(new[] { ash }, clearing.occupants);
        Assert.Equal(new[] { bo, cat }, well.occupants);
        Assert.True(well.dialogue.display.enabled);
        Assert.Equal("An old stone well stands past the birches.", well.dialogue.display.label.text);

        cat.Follow(bo);
        bo.MoveTo(clearing);
        // MoveTo takes effect without time passing, and cat, following bo, arrives at the clearing
        // in the same call.
        Assert.Equal(new[] { ash, bo, cat }, clearing.occupants);
        Assert.Equal(clearing.transform.position, cat.transform.position);
        scene.Tap(well.dialogue.display.transform.position);
        EngineHost.Seconds(2);
        Assert.Equal(well.dialogue.display, scene.rig.focusedDisplay);
        ash.TeleportTo(well);
        EngineHost.Seconds(2);
        // Arrival events for the start come first, then the follow move, then the player's
        // teleport: departure from the clearing precedes arrival at the well.
        Assert.Equal(new[] { "at clearing: ash", "at well: bo", "at well: cat", "at clearing: bo", "at clearing: cat", "player left clearing: ash", "at well: ash", "player at well: ash" }, log);
        // Teleporting clears the tapped display's focus and brings the camera to the well.
        Assert.False(scene.rig.focusedDisplay);
        Assert.Equal(well.transform.position, scene.camera.transform.position);
        Assert.Equal((well, well), (ash.location, Location.list[ash.transform.position]));
        Assert.Equal(new[] { ash }, well.occupants);
        Assert.Equal(new[] { bo, cat }, clearing.occupants);
        Assert.True(clearing.dialogue.display.enabled);
        Assert.Equal("A clearing ringed with birches.", clearing.dialogue.display.label.text);

        // a character's dialogues stand at its height above a raised location
        bo.MoveTo(hill);
        // The dialogue child sits 3 units up at the hill plus five times bo's height, checked to
        // three decimals.
        Assert.Equal(3 + bo.height * 5, said.transform.position.y, 3);
    }

    [Fact]
    public void SwitchingCharacterMovesTheViewAndPlayerPathsAndMatchesOnTheSwitchedEvent()
    {
        Build("bo");
        var watcher = new GameObject("Watcher");
        watcher.SetActive(false);
        var switched = watcher.AddComponent<UEventOnPlayerCharSwitched>();
        switched.onPlayerCharSwitched = watcher.AddComponent<Event>();
        switched.matches = new List<string> { "bo" };
        var log = new List<string>();
        switched.onValueMatched.AddListener(() => log.Add("bo"));
        switched.onValueNotMatched.AddListener(() => log.Add("other"));
        scene.Start();
        watcher.SetActive(true);
        EngineHost.Seconds(4);
        // Raised while ash is still the player, which logs "other". The raise after switching to
        // bo logs "bo".
        switched.onPlayerCharSwitched.Raise();

        Player.current.SwitchCharacter("bo");
        switched.onPlayerCharSwitched.Raise();
        EngineHost.Seconds(2);
        Assert.Equal(new[] { "other", "bo" }, log);
        Assert.Equal(bo, Player.current.character);
        Assert.Equal(well.transform.position, scene.camera.transform.position);
        Assert.True(clearing.dialogue.display.enabled);
        // With bo at the well, the clearing's display is shown and the well's own is hidden.
        Assert.False(well.dialogue.display.enabled);
        Dialogue.RescopePath("player_mood", well.dialogue.variables.runtimeInstance, out var board, out var key);
        // The "player_" prefix resolves to the current player character's board, with the
        // remaining key "mood".
        Assert.Equal((bo.variables, "mood"), (board, key));
    }

    [Fact]
    public void SaveGroupWritesEachSaveableAndAFreshSceneLoadsThem()
    {
        Build();
        scene.Start();
        EngineHost.Seconds(4);
        bo.Follow(cat);
        cat.MoveTo(well);
        Player.current.SwitchCharacter(bo);
        ash.variables.runtimeInstance.SetString("mood", "brave");
        bo.variables.runtimeInstance.SetInt("coins", 5);
        EngineHost.Seconds(1);
        // The state saved here is bo following cat at the well, bo as player, and the two
        // blackboard values.
        scene.saveGroup.SaveSync();

        EngineHost.Start(saves);
        Build();
        scene.Start();
        EngineHost.Seconds(4);
        // A fresh Build after restarting the host recovers the player, the follow link, positions,
        // occupants and blackboard values from the save files.
        Assert.Equal((bo, cat), (Player.current.character, bo.followingCharacter));
        Assert.Equal(well.transform.position, bo.transform.position);
        Assert.Equal(new[] { bo, cat }, well.occupants.OrderBy(c => c.identifier));
        Assert.Equal(new[] { ash }, clearing.occupants);
        Assert.Equal(("brave", 5), (ash.variables.runtimeInstance.GetString("mood"), bo.variables.runtimeInstance.GetInt("coins")));
        cat.MoveTo(clearing);
        // The restored follow link still works: moving cat also moves bo.
        Assert.Equal(clearing, bo.location);

        File.WriteAllText(Path.Combine(saves, "Player.log"), "");
        SaveGroup.ClearSceneSaveData();
        // Clearing the scene save data removes the saves but leaves Player.log in the directory.
        Assert.Equal(new[] { "Player.log" }, Directory.GetFiles(saves).Select(Path.GetFileName));
    }

    [Fact]
    public void StartAtLocPlacesThePlayerAndBlackboardStringEventsAndSettersFollowTheBoard()
    {
        Build();
        var start = new GameObject("Start");
        start.transform.position = well.transform.position;
        start.AddComponent<StartAtLoc>().playerCharInitDependency = scene.playerCharInit;
        scene.Start();
        EngineHost.Seconds(4);
        // StartAtLoc placed at the well's position puts the player character there once the scene
        // starts.
        Assert.Equal(well, ash.location);

        var watcher = new GameObject("Watcher");
        watcher.SetActive(false);
        var log = new List<string>();
        var equals = watcher.AddComponent<UEventOnBBStringEquals>();
        var contains = watcher.AddComponent<UEventOnBBStringContains>();
        equals.blackboard = contains.blackboard = ash.variables;
        equals.key = contains.key = "location";
        equals.stringsToCompare.Add("WELL");
        contains.stringsToCompare.Add("ell");
        equals.eventOnMatch.AddListener(() => log.Add("is well"));
        equals.eventOnNoMatch.AddListener(() => log.Add("not well"));
        contains.eventOnMatch.AddListener(() => log.Add("has ell"));
        contains.eventOnNoMatch.AddListener(() => log.Add("no ell"));
        watcher.SetActive(true);
        var setString = watcher.AddComponent<SetBBVarString>();
        setString.bb = ash.variables;
        setString.key = "mood";
        setString.Set("calm");
        ash.MoveTo(clearing);
        // The first pair reflects the well and the second the move to the clearing. Matching
        // "WELL" and "ell" is checked against ash's "location" value.
        Assert.Equal(new[] { "is well", "has ell", "not well", "no ell" }, log);
        Assert.Equal("calm", ash.variables.GetString("mood"));

        var door = new GameObject("Door").AddComponent<Blackboard>();
        var setBool = watcher.AddComponent<SetBBVarBool>();
        setBool.bb = setString.bb = door;
        setBool.key = "open";
        setString.Set("oak");
        setBool.Set(true);
        // Pointing both setters at a new board redirects later Set calls to it.
        Assert.Equal((true, "oak"), (door.GetBool("open"), door.GetString("mood")));
    }
}
