// The example: the host's part. Starts the stand-in engine, builds the scene, plays the player's taps through
// the stand-in pointer device and lets the project's log print. `-- new` clears the saves first, as a new game does.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

EngineHost.Start();

var scene = new Scene("ash");
var clearing = scene.AddLocation("Clearing", Vector3.zero, Vector3.forward, "clearing");
var well = scene.AddLocation("Well", new Vector3(0, 0, 10), -Vector3.forward, "well");
scene.Link(clearing, well);
scene.AddCharacter("ash", Vector3.zero);

if (args.Contains("new"))
{
    scene.bootstrap.ClearSaves();
}

scene.Start();
EngineHost.Seconds(4);

var player = Player.current.character;
Console.WriteLine($"== {player.name} is at {player.location.name}");
var display = scene.locations.Select(location => location.dialogue.display).First(d => d.enabled);
Console.WriteLine($"== {display.dialogue.name}'s display shows: {display.label.text}");

for (int taps = 0; taps == 0 || display.dialogue.engaged && taps < 20; taps++)
{
    var dialogue = display.dialogue;
    if (scene.thoughts.appearance.activeSelf && dialogue.curThought != null)
    {
        bool first = dialogue.curThought == dialogue.allThoughts[0];
        Console.WriteLine($"== thought: {scene.thoughts.label.text} -> {(first ? "accept" : "reject")}");
        scene.Tap((first ? scene.acceptButton : scene.rejectButton).transform.position);
    }
    else
    {
        Console.WriteLine($"== tap {dialogue.name}'s display: {display.label.text}");
        scene.Tap(display.transform.position);
    }
    EngineHost.Seconds(4);
}

Console.WriteLine($"== the story ended; camera focused on {(scene.rig.focusedDisplay ? scene.rig.focusedDisplay.name : "nothing")}; {player.name} is at {player.location.name}");
foreach (var file in Directory.GetFiles(Application.persistentDataPath).OrderBy(f => f))
{
    Console.WriteLine($"== saved {Path.GetFileName(file)}: {File.ReadAllText(file)}");
}
