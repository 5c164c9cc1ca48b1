/*
 * Drives scripted dialogue scenes end to end. Each test builds a two-location scene with Play,
 * taps the far location's display and accepts or rejects thoughts, then asserts on label text,
 * focus, engagement and save files. Play, Tap and Think each wait a fixed number of engine seconds
 * after acting, so every assertion reads the state after the story's transition has settled. The
 * dialogue and display properties resolve through far on every read, so they only work once Play
 * has assigned it. AddPond reads dialogue, so it runs inside Play's setup callback after far
 * exists.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class DialogueTests : World
{
    Scene scene;
    Location home, far, pond;
    /// <summary>
    /// Expression-bodied, so each read goes through the current far; reading it before Play
    /// dereferences a null field and throws.
    /// </summary>
    Dialogue dialogue => far.dialogue;
    DialogueDisplay display => far.dialogue.display;

    /// <summary>
    /// Builds Home at the origin facing +z and Far ten units ahead facing back toward it, both on
    /// the same story, then links them and adds the player character ash. setup runs before Start,
    /// so blackboard entries, characters or events it adds are already visible to the story's first
    /// line. The four seconds let that opening line appear.
    /// </summary>
    void Play(string story, Action setup = null)
    {
        scene = new Scene("ash");
        home = scene.AddLocation("Home", Vector3.zero, Vector3.forward, story);
        far = scene.AddLocation("Far", new Vector3(0, 0, 10), -Vector3.forward, story);
        scene.Link(home, far);
        scene.AddCharacter("ash", Vector3.zero);
        setup?.Invoke();
        scene.Start();
        EngineHost.Seconds(4);
    }

    // A third location linked to Home, reached from Far's blackboard as the dvar "pond".
    void AddPond(string story)
    {
        pond = scene.AddLocation("Pond", new Vector3(10, 0, 0), -Vector3.right, story);
        scene.Link(home, pond);
        dialogue.variables.dvars.Add(new BBVarBB { key = "pond", value = pond.dialogue.variables });
    }

    /// <summary>
    /// Taps the given display, or Far's when none is given, and then waits. Tests pass a shorter
    /// wait when they need to catch a fade partway through.
    /// </summary>
    void Tap(DialogueDisplay tapped = null, float seconds = 3)
    {
        (tapped ?? display).OnPointerTap(null);
        EngineHost.Seconds(seconds);
    }

    void Think(bool accept)
    {
        if (accept) scene.thoughts.OnAcceptedThought();
        else scene.thoughts.OnRejectedThought();
        EngineHost.Seconds(2);
    }

    [Fact]
    public void ConversationShowsThoughtsAndFinishes()
    {
        Play("talk");
        bool finished = false;
        dialogue.onFinished.AddListener(() => finished = true);
        Assert.Equal("A heron stands in the reeds.", display.label.text);
        // the resize eases the icons from where they are, not from the display's height in the world
        float from = display.iconContainer.localPosition.y, highest = from;
        display.OnPointerTap(null);
        for (int i = 0; i < 180; i++, EngineHost.Frame())
        {
            highest = Mathf.Max(highest, display.iconContainer.localPosition.y);
        }
        // The peak may exceed the larger of the start and final heights by at most 0.01. A jump
        // toward the display's world height would break this.
        Assert.InRange(highest, from, Mathf.Max(from, display.iconContainer.localPosition.y) + 0.01f);
        Assert.Equal(display, scene.rig.focusedDisplay);
        Assert.Equal("It tilts its head.", display.label.text);
        Tap();
        var first = dialogue.curThought.text;
        Assert.StartsWith("Ask about", first);
        Assert.Equal(first, scene.thoughts.label.text);
        // Rejecting brings up a different thought and costs concentration. After this one
        // rejection it reads 0.9.
        Think(false);
        var second = dialogue.curThought.text;
        Assert.NotEqual(first, second);
        Assert.Equal(second, scene.thoughts.label.text);
        Assert.Equal(0.9f, dialogue.concentration);
        Think(true);
        // After an accepted thought, the story's reply contains the last word of that thought.
        Assert.Contains(second.Split(' ').Last(), display.label.text);
        // Nothing is written mid-conversation. The file only appears once the dialogue finishes on
        // the next tap.
        Assert.False(File.Exists(((ISaveable)dialogue).path));
        Tap();
        Assert.True(finished);
        Assert.False(dialogue.engaged);
        Assert.Null(scene.rig.focusedDisplay);
        Assert.True(File.Exists(((ISaveable)dialogue).path));
    }

    [Fact]
    public void RejectingUntilConcentrationFailsTakesTheDefaultThought()
    {
        Play("talk");
        Tap();
        Tap();
        // Rejects until no thought is pending. The cap of 20 makes a story that never runs out of
        // concentration fail the assertions instead of looping forever.
        for (int i = 0; i < 20 && dialogue.curThought != null; i++)
        {
            Think(false);
        }
        Assert.Equal("It flies off.", display.label.text);
        // Once the default thought is taken, concentration is back at 1 and the thought UI is
        // hidden.
        Assert.Equal(1f, dialogue.concentration);
        Assert.False(scene.thoughts.appearance.activeSelf);
    }

    [Fact]
    public void BlackboardsAreSharedWithTheStoryBothWays()
    {
        // A standalone blackboard that the dialogue's blackboard references under the key pond, so
        // the story reads and writes its depth indirectly.
        var depth = new GameObject("pond").AddComponent<Blackboard>();
        Play("bb", () =>
        {
            dialogue.variables.strings.Add(new BBVarString { key = "mood", value = "calm" });
            dialogue.variables.dvars.Add(new BBVarBB { key = "pond", value = depth });
            depth.ints.Add(new BBVarInt { key = "depth", value = 7 });
            scene.characters[0].variables.ints.Add(new BBVarInt { key = "coins", value = 3 });
        });
        Assert.Equal("A calm heron, 3 coins, 7 feet.", display.label.text);
        Tap();
        // Accepting pays. The story sets mood, takes coins from 3 to 2 on the character's
        // blackboard and raises the nested depth from 7 to 8, which shows that writes reach every
        // blackboard involved.
        Think(true);
        Assert.Equal("Paid.", display.label.text);
        Assert.Equal("pleased", dialogue.variables.GetString("mood"));
        Assert.Equal(2, scene.characters[0].variables.GetInt("coins"));
        Assert.Equal(8, depth.GetInt("depth"));
        Tap();
        // Writing through the runtime instance works the other way. The next line shows sleepy
        // together with the updated coins and depth.
        dialogue.variables.runtimeInstance.SetString("mood", "sleepy");
        EngineHost.Seconds(3);
        Assert.Equal("A sleepy heron, 2 coins, 8 feet.", display.label.text);
    }

    [Fact]
    public void StoryStateSavedThroughTheSaveGroupLoadsIntoANewScene()
    {
        Play("talk");
        Tap();
        Tap();
        var asked = dialogue.curThought.text;
        Think(true);
        // SaveSync writes the story state before EngineHost.Start restarts the engine over the
        // same saves folder, so the second Play loads it.
        scene.saveGroup.SaveSync();

        EngineHost.Start(saves);
        Play("talk");
        Assert.Equal("The heron knows you.", display.label.text);
        Tap();
        Tap();
        // Two thoughts remain, and the one accepted before saving is not among them.
        Assert.Equal(2, dialogue.allThoughts.Count);
        Assert.DoesNotContain(dialogue.allThoughts, thought => thought.text == asked);
    }

    [Fact]
    public void CommandsMoveAndSwitchCharacters()
    {
        Character bo = null, cy = null;
        Play("chars", () =>
        {
            bo = scene.AddCharacter("bo", Vector3.zero);
            cy = scene.AddCharacter("cy", new Vector3(5, 0, 0));
        });
        // The first command moves cy to Far and drops camera focus. The second brings ash and bo
        // there. The third makes cy the player's character and ends the dialogue.
        Tap();
        Assert.Equal(far, cy.location);
        Assert.Null(scene.rig.focusedDisplay);
        Tap();
        Assert.Equal(far, scene.characters[0].location);
        Assert.Equal(far, bo.location);
        Tap();
        Assert.Equal(cy, Player.current.character);
        Assert.False(dialogue.engaged);
    }

    [Fact]
    public void CommandsMoveTheCameraAndHandOverToOtherDialogues()
    {
        Play("cam", () => AddPond("cam"));
        Tap();
        // The first command points the rig's unfocused rotation along -z, widens the display to 3
        // and turns the background black.
        Assert.True(scene.rig.unfocusedRot * Vector3.forward == -Vector3.forward);
        Assert.Equal(3f, display.curWidth);
        Assert.Equal(Color.black, scene.camera.backgroundColor);
        Tap();
        Assert.Null(scene.rig.focusedDisplay);
        Assert.True(scene.camera.transform.forward == Vector3.forward);
        // The handover focuses the pond's dialogue while Far's stays engaged. Only after Far's
        // next tap is Far's released and the pond's left engaged and focused.
        Tap();
        Assert.Equal(pond.dialogue.display, scene.rig.focusedDisplay);
        Assert.Equal("A ripple.", pond.dialogue.display.label.text);
        Assert.True(dialogue.engaged);
        Tap(pond.dialogue.display);
        Assert.Equal("A tall stone.", pond.dialogue.display.label.text);
        Tap();
        Assert.Equal(pond.dialogue.display, scene.rig.focusedDisplay);
        Assert.True(pond.dialogue.engaged);
        Assert.False(dialogue.engaged);
    }

    [Fact]
    public void CommandsFadeWaitShowHideAndReset()
    {
        bool rang = false;
        Play("flow", () =>
        {
            AddPond("flow");
            // Cleared before Start, so seeing it true later proves the story set it.
            FadeAndLoadProxy.resetSavesBeforeNextLoad = false;
            // Registers an event under the identifier bell, which the story can invoke by name.
            dialogue.events = new[] { new EventInvocation { identifier = "bell", @event = new UnityEvent() } };
            dialogue.events[0].@event.AddListener(() => rang = true);
        });
        // At 2.5 seconds the fade plane is fully opaque and shows the title. Three more seconds
        // bring its alpha back to 0.
        Tap(seconds: 2.5f);
        Assert.Equal(1, scene.fadePlane.canvasGroup.alpha);
        Assert.Equal("Two", scene.fadePlane.titleLabel.text);
        EngineHost.Seconds(3);
        Assert.Equal(0, scene.fadePlane.canvasGroup.alpha);
        Tap();
        Assert.False(pond.dialogue.display.appearance.gameObject.activeSelf);
        Assert.True(rang);
        Assert.True(FadeAndLoadProxy.resetSavesBeforeNextLoad);
        // Reset again because the flag is static and would otherwise carry into later loads.
        FadeAndLoadProxy.resetSavesBeforeNextLoad = false;
        Assert.Equal("Dusk.", home.dialogue.display.label.text);
        Tap();
        Assert.True(pond.dialogue.display.appearance.gameObject.activeSelf);
        Assert.True(dialogue.engaged);
        Assert.Equal("Dusk.", display.label.text);
    }

    [Fact]
    public void MissingTargetsWarnAndUnsupportedInkFailsClearly()
    {
        // Captures console output during the two taps that are expected to log warnings, then
        // restores stdout before asserting.
        var log = new StringWriter();
        var stdout = Console.Out;
        Play("bad", () => dialogue.targets = dialogue.targets.Append(new GameObjectByName { name = "stump", gameObject = new GameObject("Stump") }).ToArray());
        Console.SetOut(log);
        Tap();
        Tap();
        Console.SetOut(stdout);
        Assert.Equal("Still here.", display.label.text);
        // Missing targets are reported as warnings and the line still advances. None of them
        // surfaces as an exception.
        Assert.DoesNotContain("Exception", log.ToString());
        foreach (var warning in new[] { "nobody to follow", "show based on parameter nowhere", "find target dialogue based on parameter nowhere", "target at path nowhere" })
        {
            Assert.Matches("Warning: .*" + warning, log.ToString());
        }
        // The third tap reaches a function the story runner does not support. It fails with
        // NotSupportedException, and the message names the knot where it happened.
        var error = Assert.Throws<NotSupportedException>(() => display.OnPointerTap(null));
        Assert.Equal("Ink stand-in: RANDOM() not supported (at 'Description')", error.Message);
    }
}
