/*
 * Runs an Ink story for one scene object and turns its lines, tags and choices into display
 * updates, camera moves, audio and queued actions. Story variables are linked both ways to
 * blackboard values by Inject, which runs whenever ContinueStory finds no links, and
 * ClearInjections removes them again. ContinueStory advances the story, and OnContinueCompleted
 * strips the ">>" tags from the text, runs EvaluateTags and turns any choices into Thoughts.
 * PickRandomChoice, OnCurChoiceAccepted and OnCurChoiceRejected then pick among those Thoughts.
 * Most tag effects go through the player's action queue, so they run in order after earlier queued
 * work, and Finish saves the story state through ISaveable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class Dialogue : MonoBehaviour, ISaveable
{
	/// <summary>
	/// Splits Ink variable names into path segments in RescopePath, so "player_chief_angry" becomes
	/// "player", "chief" and "angry".
	/// </summary>
	private const char pathDelimiter = '_';

	/// <summary>
	/// Separates the comma-delimited parameters inside one tag, as in "follow: A, B".
	/// </summary>
	private const char tagDelimiter = ',';

	/// <summary>
	/// Marks the start of each tag in a line or a choice; everything from its first occurrence to
	/// the end of the text is treated as tags.
	/// </summary>
	private const string tagSymbol = ">>";

	public TextAsset script;

	/// <summary>
	/// Created lazily by the story property, or rebuilt by Init on load, so any access through
	/// story creates it on first use.
	/// </summary>
	private Story _story;

	public DialogueDisplay display;

	public SharedRandom random;

	public Event onPlayerCharacterInitialized;

	[NonSerialized]
	public string currentLine;

	public GameObjectByName[] targets;

	public EventInvocation[] events;

	/// <summary>
	/// Index into allThoughts and into story.currentChoices; -1 means no thought is current.
	/// </summary>
	private int _curThoughtIndex;

	private const float defaultRejectionCost = 0.1f; // how much concentration to lose each time the player rejects the NPCs spontaneous choice

	/// <summary>
	/// Set by Focus and cleared by Finish; while true, OnUnfocused leaves the story where it is
	/// unless resetToDescOnUnfocus is also set.
	/// </summary>
	public bool engaged;

	public UnityEvent onEngaged;

	public UnityEvent onFinished;

	public Blackboard variables;

	/// <summary>
	/// Sometimes other dialogue will try to set this dialogue to a new focus.  In the action queue, this dialogue is asked
	/// to reset back to the description before that happens, but if we're in the middle of doing something like talking
	/// to this character, we don't want to interrupt that.
	/// </summary>
	[NonSerialized]
	public bool resetToDescOnUnfocus;

	/// <summary>
	/// Builds the Story from the script asset on first access, so callers never see null as long as
	/// script is assigned.
	/// </summary>
	public Story story
	{
		get
		{
			if (_story == null)
			{
				Init();
			}
			return _story;
		}
	}

	/// <summary>
	/// Returns null while curThoughtIndex is -1, which ResetThoughts sets whenever the choice set
	/// is rebuilt or consumed.
	/// </summary>
	public Thought curThought
	{
		get
		{
			if (curThoughtIndex != -1)
			{
				return allThoughts[curThoughtIndex];
			}
			return null;
		}
	}

	/// <summary>
	/// Built in the same order as story.currentChoices, so an index here is also a valid Ink choice
	/// index in OnCurChoiceAccepted.
	/// </summary>
	[NonSerialized]
	public List<Thought> allThoughts = new List<Thought>();

	/// <summary>
	/// Indices into allThoughts of non-default thoughts not yet shown; PickRandomChoice removes
	/// each one it picks, so thoughts do not repeat until the list is regenerated.
	/// </summary>
	[NonSerialized]
	public List<int> thoughtCandidates = new List<int>();

	/// <summary>
	/// Starts at 1, drops by defaultRejectionCost on each rejection and returns to 1 once the
	/// default thought is taken; see OnCurChoiceRejected for the odds.
	/// </summary>
	[NonSerialized]
	public float concentration = 1;

	private int curThoughtIndex
	{
		get { return _curThoughtIndex; }
		set { _curThoughtIndex = value; }
	}

	/// <summary>
	/// Default tag definition (this MUST match the tag as defined in the ink script!)
	/// </summary>
	private const string defaultTagFull = ">>default";

	/// <summary>
	/// Pairs an Ink variable name with the observer registered for it, so the same delegate can
	/// later be removed from the story.
	/// </summary>
	[Serializable]
	class Injection
	{
		public string key;
		public Story.VariableObserver observer;
	}
	
	/// <summary>
	/// Resolved on each access from the current player, so the property cannot be read before
	/// Player.current is set.
	/// </summary>
	private static ActionQueue actionQueue
	{
		get { return Player.current.actionQueue; }
	}

	private List<Injection> injections = new();

	/// <summary>
	/// Replaces any existing story with a fresh one parsed from the script, dropping its state;
	/// Load relies on this before applying saved state.
	/// </summary>
	void Init()
	{
		_story = new Story(script.text);
	}

	private void OnDisable()
	{
		onPlayerCharacterInitialized.RemoveTemporaryObserver(Init);
	}

	private void OnDestroy()
	{
		variables.OnDestroy();
	}

	public void Activate(bool state)
	{
		if (state)
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	/// <summary>
	/// Registers the reveal as a temporary observer of onPlayerCharacterInitialized, so the
	/// location check below reads the player character through that event rather than at call time.
	/// </summary>
	public void Activate()
	{
		onPlayerCharacterInitialized.AddTemporaryObserver(() =>
		{
			if (Player.current.character.location.gameObject == gameObject)
			{
				// if this is the character's CURRENT location, we don't want to
				// reveal anything, since we ARE at that location already!
				return;
			}
			display.visibleToPlayer = true;
			display.TryReveal();
		});
	}

	/// <summary>
	/// Adds actions to the dialogue queue in order to focus the dialogue starting now and
	/// ending once the dialogue display is visible.
	/// </summary>
	public void Focus()
	{
		// The reveal goes into the queue with a completion condition, so the camera focus queued
		// next waits until both fade and size tweens are finished.
		if (!display.visibleToPlayer)
		{
			actionQueue.AddToQueue(Activate,
				() => display.fadeTween.isFinished && display.sizeTween.isFinished);
		}
		actionQueue.AddToQueue(() => CameraRig.current.FocusOnDialogue(display));
		// engaged is set right away, before the queued steps run, so an OnUnfocused during the
		// transition does not reset this dialogue.
		engaged = true;
		onEngaged.Invoke();
	}

	/// <summary>
	/// evenIfEngaged is passed on to TryConceal; as with Activate, the work is registered with
	/// onPlayerCharacterInitialized.
	/// </summary>
	public void Deactivate(bool evenIfEngaged = false)
	{
		onPlayerCharacterInitialized.AddTemporaryObserver(() =>
		{
			Debug.Log("Deactivating " + name);
			display.visibleToPlayer = false;
			display.TryConceal(evenIfEngaged);
		});
	}

	public void ResetToDescription()
	{
		Debug.Log("Resetting to description on " + name + " from line " + display.label.text);
		// Dropping the links first means the next ContinueStory, which injects whenever none
		// exist, copies fresh blackboard values into the story.
		ClearInjections();

		if (!story) Init();
		this.story.ChoosePathString("Description");
		ContinueStory();
		// Input is only enabled when the Description knot has more text or choices to offer after
		// its first line.
		if (!this.story.canContinue && this.story.currentChoices.Count == 0)
		{
			display.DisableInput();
		}
		else
		{
			display.EnableInput();
		}
	}
	/// <summary>
	/// Called when focus moves away; it resets unless the character is still engaged, and
	/// resetToDescOnUnfocus overrides the engagement check.
	/// </summary>
	public void OnUnfocused()
	{
		if (!engaged || resetToDescOnUnfocus)
		{
			// don't reset dialogue back to description if this character
			// is still "engaged" --- that engagement is usually a sign
			// we're still getting info from them, just at 10,000 ft, as
			// when the player is asking someone about a 3rd party
			ResetToDescription();
		}

		// The override lasts for one unfocus, so each deferDesc tag applies to the next unfocus
		// only.
		resetToDescOnUnfocus = false;
	}

	/// <summary>
	/// Chooses the starting blackboard for an underscore path: a leading "player" (any case)
	/// switches to the player character's blackboard and is removed, otherwise startingBB is used.
	/// The remaining segments go to RescopeDVar, which sets the final blackboard and key. For
	/// "player_chief_angry" the player blackboard receives ["chief", "angry"].
	/// </summary>
	public static void RescopePath(string term, Blackboard startingBB, out Blackboard blackboard, out string key)
	{
		var brokenTerm = term.Split(pathDelimiter).ToList();
		blackboard = null;

		if (string.Equals("player", brokenTerm[0], StringComparison.CurrentCultureIgnoreCase))
		{
			blackboard = Player.current.character.variables.runtimeInstance;
			brokenTerm.RemoveAt(0);
		}
		else
		{
			blackboard = startingBB;
		}

		key = "";
		blackboard.RescopeDVar(brokenTerm, out blackboard, out key);
	}

	public void Inject(Story story)
	{
		// The Ink variablesState regards its strings as variable names in the compiled program; ie
		// "player_chief_angry" is an actual variable in the bytecode. We can't simply locate player
		// blackboards based on that fact, however; it requires dedicated code (see dvars.cs).
		foreach (string term in story.variablesState.ToList())
		{
			// Each Ink variable name is resolved to a blackboard and key; an empty key skips the
			// variable.
			RescopePath(term, variables.runtimeInstance, out var blackboard, out var key);

			if (!string.IsNullOrEmpty(key))
			{
				// The blackboard value overwrites the story's value, and the observer writes later
				// story changes back to the same blackboard key. A key found in more than one
				// typed dictionary gets one link per type.
				if (blackboard.stringDictionary.TryGetValue(key, out var str))
				{
					story.variablesState[term] = str;
					var injection = new Injection()
					{
						key = term,
						observer = (string _, object o) => { blackboard.SetString(key, (string) o); }
					};
					injections.Add(injection);
					story.ObserveVariable(injection.key, injection.observer);
				}
				
				if (blackboard.intDictionary.TryGetValue(key, out var i))
				{
					story.variablesState[term] = i;
					var injection = new Injection()
					{
						key = term,
						observer = (string _, object o) => { blackboard.SetInt(key, (int) o); }
					};
					injections.Add(injection);
					story.ObserveVariable(injection.key, injection.observer);
				}

				if (blackboard.floatDictionary.TryGetValue(key, out var f))
				{
					story.variablesState[term] = f;
					var injection = new Injection()
					{
						key = term,
						observer = (string _, object o) => { blackboard.SetFloat(key, (float) o); }
					};
					injections.Add(injection);
					story.ObserveVariable(injection.key, injection.observer);
				}

				if (blackboard.boolDictionary.TryGetValue(key, out var b))
				{
					story.variablesState[term] = b;
					var injection = new Injection()
					{
						key = term,
						observer = (string _, object o) => { blackboard.SetBool(key, (bool) o); }
					};
					injections.Add(injection);
					story.ObserveVariable(injection.key, injection.observer);
				}
			}
		}

		// Removing before adding keeps exactly one subscription however many times Inject runs.
		variables.runtimeInstance.onAnyVarChanged -= OnBBVarChanged;
		variables.runtimeInstance.onAnyVarChanged += OnBBVarChanged;
	}

	/// <summary>
	/// Pushes a blackboard change into the story. The lookup compares the changed key with the Ink
	/// variable name, so only keys equal to that name match.
	/// </summary>
	void OnBBVarChanged(string key, object value)
	{
		var inj = injections.FirstOrDefault(injection => injection.key == key);
		if (inj == null) return;
		// The observer is removed while the value is written, so the story change does not run it
		// and push the same value back into the blackboard.
		story.RemoveVariableObserver(inj.observer);
		story.variablesState[key] = value;
		story.ObserveVariable(inj.key, inj.observer);
		Debug.Log("Changing bool variable " + key + " on " + name);
		// An unfocused dialogue restarts its description so the new value can change the text it
		// shows.
		if (!display.focused)
		{
			ResetToDescription();
		}
	}

	/// <summary>
	/// Removes each registered observer with its variable name, then unsubscribes from the
	/// blackboard, so no link survives until the next Inject.
	/// </summary>
	void ClearInjections()
	{
		foreach (var injection in injections)
		{
			story.RemoveVariableObserver(injection.observer, injection.key);
		}
		injections.Clear();
		variables.runtimeInstance.onAnyVarChanged -= OnBBVarChanged;
	}

	/// <summary>
	/// Attempts to continue the story and update the local state of the dialogue
	/// </summary>
	/// <param name="continueImmediately">whether the dialogue should immediately search for the next line, or whether Ink's automatic advance system should be preserved</param>
	public void ContinueStory(bool continueImmediately = true)
	{
		// Injection happens lazily here; after ClearInjections or on first use the list is empty
		// and the links are rebuilt.
		if (injections.Count == 0)
		{
			Inject(story);
		}
		if (!story.canContinue)
		{
			if (story.currentChoices.Count == 0)
			{
				// With nothing left to show, Finish is queued behind pending actions when the
				// queue is running, so their effects happen before the dialogue closes.
				if (actionQueue.running)
				{
					actionQueue.AddToQueue(Finish);
				}
				else
				{
					Finish();
				}
			}
			else if (story.currentChoices.Count == 1 && string.Equals(story.currentChoices[0].text, defaultTagFull, StringComparison.Ordinal))
			{
				story.ChooseChoiceIndex(0);
				ContinueStory();
			}
			return;
		}

		// With continueImmediately false, the current text is processed without advancing, leaving
		// Ink's own advance in control.
		if (story.canContinue && continueImmediately)
		{
			story.Continue();
		}

		OnContinueCompleted();
	}

	/// <summary>
	/// A callback that the dialogue system's animator will send whenever it finished
	/// advancing the dialogue state
	/// </summary>
	public void  OnContinueCompleted()
	{
		currentLine = story.currentText;
		// Width goes back to default before tags run, so a size tag affects only the line that
		// carries it.
		display.curWidth = DialogueDisplay.defaultWidth;
		var tags = ProcessTags(ref currentLine);
		EvaluateTags(tags);
		currentLine = currentLine.Trim();
		if (string.IsNullOrEmpty(currentLine))
		{
			// Empty text with choices falls through so the choices still become thoughts.
			if (story.currentChoices.Count == 0)
			{
				// there are cases where we can have a continue with no text for that continue,
				// particularly where Ink has placed a condition for the text on the line and
				// skip it because of that!
				ContinueStory();
				return;
			}
		}
		else
		{
			display.UpdateDisplay();
		}

		// Each choice becomes a Thought in the same order, keeping Thought indices equal to Ink
		// choice indices.
		if (story.currentChoices.Count > 0)
		{
			ResetThoughts();
			foreach (var choice in story.currentChoices)
			{
				// Backticks around choice text are trimmed before tags are split off, so
				// ">>default" inside them is still found.
				var thoughtText = choice.text.Trim('`');
				tags = ProcessTags(ref thoughtText);
				var thought = new Thought() { choice = choice, text = thoughtText };
				EvaluateThoughtTags(tags, thought);
				allThoughts.Add(thought);
			}
			RegenerateThoughtCandidates();

			if (string.IsNullOrEmpty(currentLine))
			{
				// the NPC will only "talk" if this instance of dialogue reveals
				// new text, e.g. the ### was at the end of the last block.  We
				// do this so that you can screen off large blocks of text behind
				// boolean variables that check that the NPC hasn't been talked
				// to under the same conditions before.
				PickRandomChoice();
			}
		}
	}

	/// <summary>
	/// This should be called anytime the set of non-default thoughts changes; making inputs like
	/// rejecting a thought will be unresponsive otherwise!
	/// </summary>
	void RegenerateThoughtCandidates()
	{
		for (int i = 0; i < allThoughts.Count; i++)
		{
			if (allThoughts[i].isDefault)
			{
				continue;
			}

			thoughtCandidates.Add(i);
		}

		if (curThoughtIndex != -1 && thoughtCandidates.Count > 1)
		{
			thoughtCandidates.Remove(curThoughtIndex);
		}
	}

	/// <summary>
	/// Chooses the next thought to show from the candidates, falling back to the default thought
	/// when no non-default candidate remains.
	/// </summary>
	public void PickRandomChoice()
	{
		// if all the thoughts are taken up and there's a default one available (e.g. "lock on character"), it gets picked
		// before the player has any chance of seeing or even getting to reject it! We always want to make sure there
		// are non-default thought candidates before we go with a default in the cases where one exists.
		if (thoughtCandidates.Count == 0)
		{
			RegenerateThoughtCandidates();
		}
		if (thoughtCandidates.Count == 0)
		{
			// Accepting a default thought advances the story at once, so this return skips the
			// random pick below.
			var defaultIndex = allThoughts.FindIndex(thought => thought.isDefault);
			if (defaultIndex != -1)
			{
				curThoughtIndex = defaultIndex;
				OnCurChoiceAccepted();
				return;
			}
		}

		// The pick is removed from the candidates, so consecutive calls show different thoughts
		// until the list is rebuilt.
		int randomIndex = random.rng.Next(thoughtCandidates.Count);
		curThoughtIndex = thoughtCandidates[randomIndex];
		thoughtCandidates.RemoveAt(randomIndex);

		// The thought is only shown when this display has focus; otherwise it is still chosen as
		// the current thought.
		if (display.focused)
			CameraRig.current.thoughtDisplay.DisplayThought(curThought);

	}

	/// <summary>
	/// Commits the current thought as the Ink choice, so curThoughtIndex must be a valid index
	/// here.
	/// </summary>
	public void OnCurChoiceAccepted()
	{
		story.ChooseChoiceIndex(curThoughtIndex);

		ResetThoughts();
		// The Continue call passes the empty wait-point line that follows a choice, so
		// ContinueStory shows the next real line.
		story.Continue(); // skip the current line, which is an empty string wait point
		ContinueStory();
	}

	void ResetThoughts()
	{
		curThoughtIndex = -1;
		allThoughts.Clear();
		thoughtCandidates.Clear();
	}

	/// <summary>
	/// Rejection can make the NPC fall back to the default thought with probability 1 -
	/// concentration. NextDouble is below 1, so with concentration at 1 the first rejection never
	/// falls back. After one rejection concentration is 0.9 and the next has about a 10% chance,
	/// then about 20%.
	/// </summary>
	public void OnCurChoiceRejected()
	{
		var defaultIndex = allThoughts.FindIndex(thought => thought.isDefault);

		if (defaultIndex != -1
		    && (float) random.rng.NextDouble() > concentration)
		{
			curThoughtIndex = defaultIndex;
			OnCurChoiceAccepted();
			CameraRig.current.thoughtDisplay.Dismiss();
			// Falling back restores full concentration for the next round of thoughts.
			concentration = 1f;
			return;
		}

		concentration -= defaultRejectionCost;
		PickRandomChoice();
	}

	/// <summary>
	/// The null check uses Unity's object comparison, so a queued Finish on a destroyed object does
	/// nothing.
	/// </summary>
	void Finish()
	{
		if (this == null)
		{
			return;
		}
		
		engaged = false;
		ClearInjections();
		// The camera is released only when this dialogue owns the focused display, so finishing
		// does not unfocus another dialogue.
		if (CameraRig.current.focusedDisplay && CameraRig.current.focusedDisplay.dialogue == this)
			CameraRig.current.Unfocus();
		onFinished.Invoke();
		((ISaveable)this).SaveToDisk();
	}

	/// <summary>
	/// Cuts the text at the first "&gt;&gt;" and returns the pieces between markers. For "Hello
	/// &gt;&gt;size: small &gt;&gt;event: door" the text becomes "Hello " and the tags are "size:
	/// small" and "event: door". Text without a marker is left as is, and an empty list is
	/// returned.
	/// </summary>
	public static List<string> ProcessTags(ref string storyText)
	{
		List<string> tags = new List<string>();
		int index = storyText.IndexOf(tagSymbol, StringComparison.Ordinal);
		if (index != -1)
		{
			string tagText = storyText.Substring(index, storyText.Length - index);   // compose the full "tag" group
			storyText = storyText.Substring(0, index);  // truncate the storyText so it doesnt include the tags

			index = 0;
			while (index != -1)
			{
				// The search starts after the current marker, so each tag runs up to the next
				// marker or to the end of the text.
				int nextIndex = tagText.IndexOf(tagSymbol, index + tagSymbol.Length, StringComparison.Ordinal);
				string tag;
				if (nextIndex != -1)
				{
					int length = nextIndex - index - tagSymbol.Length;
					tag = tagText.Substring(index + tagSymbol.Length, length).Trim();
				}
				else
				{
					tag = tagText.Substring(index + tagSymbol.Length);
				}
				
				tags.Add(tag);
				index = nextIndex;
			}
		}
		return tags;
	}
	
	/// <summary>
	/// Runs each tag's effect in order. A keyword is found anywhere in the tag, but the parameter
	/// is cut at the keyword's length, so the keyword must begin the tag. Checks use plain
	/// substring tests, so their order matters where one keyword contains another.
	/// </summary>
	private void EvaluateTags(List<string> tags)
	{
		foreach (var tag in tags)
		{
			string parameter;
			if (tag.IndexOf("size:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("size:".Length, tag.Length - "size:".Length).Trim();
				
				if (String.Equals(parameter, "small", StringComparison.CurrentCultureIgnoreCase))
				{
					// Only "small" and "large" change the width; any other value keeps the default
					// set in OnContinueCompleted.
					display.curWidth = 1f;
				}
				else if (String.Equals(parameter, "large", StringComparison.CurrentCultureIgnoreCase))
				{
					display.curWidth = 3f;
				}

				continue;
			}
			if (tag.IndexOf("follow:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("follow:".Length, tag.Length - "follow:".Length);
				var parameters = parameter.Split(tagDelimiter);
				// Needs two comma-separated character names, follower first; a missing name only
				// logs a warning.
				Character.list.TryGetValue(parameters[0].Trim(), out var follower);
				Character.list.TryGetValue(parameters[1].Trim(), out var followed);
				if (follower)
				{
					if (followed)
					{
						follower.Follow(followed);
					}
					else
					{
						Debug.LogWarning($"Looking for character {parameters[1]} to follow but couldn't find them in character list");
					}
				}
				else
				{
					Debug.LogWarning($"Looking for character {parameters[0]} to follow others but couldn't find them in character list");
				}

				continue;
			}
			
			if (tag.IndexOf("look:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("look:".Length, tag.Length - "look:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var targetButton = targets.FirstOrDefault(goByName => (String.Equals(goByName.name, parameters[0].Trim(), StringComparison.CurrentCultureIgnoreCase)));
				if (targetButton != null)
				{
					Debug.Log("Looking at " + targetButton.name);
					// Sets the rotation used when unfocused to the named target's own rotation; an
					// optional second parameter sets the rotation duration.
					CameraRig.current.unfocusedRot = targetButton.gameObject.transform.rotation;
					
				}
				
				if (parameters.Length > 1)
				{
					float.TryParse(parameters[1].Trim(), out CameraRig.current.rotDuration);
				}

				continue;
			}
			if (tag.IndexOf("lookAt:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("lookAt:".Length, tag.Length - "lookAt:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var targetButton = targets.FirstOrDefault(goByName => (String.Equals(goByName.name, parameters[0].Trim(), StringComparison.CurrentCultureIgnoreCase)));
				if (targetButton != null)
				{
					// Unlike look, this aims from this object toward the target's position,
					// keeping world up.
					Quaternion rot = Quaternion.LookRotation(targetButton.gameObject.transform.position - transform.position, Vector3.up);
					CameraRig.current.unfocusedRot = rot;
					
				}
				
				if (parameters.Length > 1)
				{
					float.TryParse(parameters[1].Trim(), out CameraRig.current.rotDuration);
				}

				continue;
			}
			
			if (tag.IndexOf("teleport:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("teleport:".Length, tag.Length - "teleport:".Length);
				var parameters = parameter.Split(tagDelimiter);
				// The player character is the default, so an unknown character name teleports the
				// player.
				var validChar = Player.current.character;
				var charParam = parameters[0].Trim();
				if (String.Equals(charParam, "player"))
				{
					validChar = Player.current.character;
				}
				else if (Character.list.TryGetValue(charParam, out var charByName))
				{
					validChar = charByName;
				}

				Location validLocation;
				var locParam = parameters[1].Trim();
				// The location is found by "here", then by target name, then as a blackboard
				// variable of this dialogue; when nothing resolves, nothing is queued.
				if (locParam == "here")
				{
					validLocation = GetComponent<Location>();
				}
				else
				{
					var targetButton = targets.FirstOrDefault(target => (String.Equals(target.name, locParam, StringComparison.CurrentCultureIgnoreCase)));
					validLocation = targetButton?.gameObject.GetComponent<Location>();

				}

				if (!validLocation)
				{
					var bbTarget = variables.GetBBVar(locParam);
					if (bbTarget)
					{
						validLocation = bbTarget.GetComponent<Location>();
					}
				}

				if (validChar && validLocation)
				{
					actionQueue.AddToQueue(() => validChar.TeleportTo(validLocation));
				}
				
				continue;
			}

			if (tag.IndexOf("move:", StringComparison.Ordinal) != -1)
			{
				// Parameters can be "location", "character, location", "location, duration" or
				// "character, location, duration". A first parameter that is neither "player" nor
				// a known character is taken as the location, as in "move: kitchen, 2", which
				// moves the player with a 2 second duration.
				parameter = tag.Substring("move:".Length, tag.Length - "move:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var validChar = Player.current.character;
				int locationIndex = 1;
				var charParam = "";
				float duration;
				if (parameters.Length == 1)
				{
					locationIndex = 0;
				}
				else
				{
					charParam = parameters[0].Trim();
					if (String.Equals(charParam, "player"))
					{
						validChar = Player.current.character;
					}
					else if (Character.list.TryGetValue(charParam, out var charByName))
					{
						validChar = charByName;
					}
					else
					{
						locationIndex = 0;
					}
				}

				// Default duration when none parses; for "player, kitchen" the second parameter
				// fails to parse and 0.75 stays. For three parameters a failed parse sets 0, since
				// TryParse writes its out value either way.
				duration = 0.75f;
				
				if (parameters.Length == 3)
				{
					float.TryParse(parameters[2].Trim(), out duration);
				}
				else if (parameters.Length == 2 && float.TryParse(parameters[1].Trim(), out var time))
				{
					duration = time;
				}

				// The camera focus duration changes at once, not when the queued move runs.
				CameraRig.current.focusDuration = duration;
				
				Location validLocation;
				var locParam = parameters[locationIndex].Trim();
				if (locParam == "here")
				{
					validLocation = GetComponent<Location>();
				}
				else
				{
					var targetButton = targets.FirstOrDefault(target => (String.Equals(target.name, locParam, StringComparison.CurrentCultureIgnoreCase)));
					validLocation = targetButton?.gameObject.GetComponent<Location>();

				}

				if (!validLocation)
				{
					var bbTarget = variables.GetBBVar(locParam);
					if (bbTarget)
					{
						validLocation = bbTarget.GetComponent<Location>();
					}
				}

				if (validChar && validLocation)
				{
					actionQueue.AddToQueue(() =>
					{
						Debug.Log($"Character {validChar.name} moving to {validLocation.name}");
						validChar.MoveTo(validLocation);
					});
				}
				
				continue;
			}
			
			if (tag.IndexOf("audio:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("audio:".Length, tag.Length - "audio:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var assetParam = parameters[0].Trim();

				// Sound plays at this object unless a second parameter names "player" (the main
				// camera), a target, or a blackboard path.
				var playLoc = transform;
				if (parameters.Length > 1)
				{
					var posParam = parameters[1].Trim();
					if (posParam != "here" && posParam != "this")
					{
						if (posParam == "player")
						{
							playLoc = CameraRig.current.mainCam.transform;
						}
						else
						{
							var targetButton = targets.FirstOrDefault(target =>
								string.Equals(target.name, posParam, StringComparison.CurrentCultureIgnoreCase));
							if (targetButton != null)
							{
								playLoc = targetButton.gameObject.transform;
							}
							else
							{
								Debug.Log("Rescoping position paramater " + posParam);
								RescopePath(posParam, variables.runtimeInstance, out var bb, out var key);
								var bbTarget = bb.GetBBVar(key);
								if (bbTarget)
								{
									playLoc = bbTarget.transform;
								}
							}
						}
					}
				}

				float waitTime = 0;
				if (parameters.Length > 2)
				{
					float.TryParse(parameters[2].Trim(), out waitTime);
				}

				// Runs when the audio asset is available: it instantiates the AudioGroup at the
				// chosen transform and queues a random clip. A positive third parameter also holds
				// the queue for that fraction of the clip, so 0.5 on a 4 second clip waits 2
				// seconds.
				Action<AsyncOperationHandle<GameObject>> loadAction = handle =>
				{
					if (!handle.IsValid())
					{
						Debug.LogWarning("Invalid asset handle when trying to play audio asset " + assetParam + " on " + name);
						return;
					}
					
					var audioGroup = Instantiate(handle.Result.GetComponent<AudioGroup>(), playLoc);
					actionQueue.AddToQueue(audioGroup.PlayRandom);

					if (waitTime > 0)
					{
						// Without a clip yet, the wait is set up on the handle's Completed event
						// instead of right away.
						if (audioGroup.source.clip == null)
						{
							handle.Completed += asyncOp =>
							{
								if (audioGroup.source.clip)
								{
									actionQueue.Wait(audioGroup.source.clip.length * waitTime);
								}
							};
						}
						else
						{
							actionQueue.Wait(audioGroup.source.clip.length * waitTime);
						}
					}
				};

				// The asset name is a blackboard path, resolved the same way as story variables,
				// and the loading blackboard runs the action on the asset.
				RescopePath(assetParam, variables.runtimeInstance, out var assetCollection, out var bbKey);

				if (assetCollection)
				{
					assetCollection.runtimeInstance.ExecuteOnAsset(bbKey, loadAction);
				}

				continue;
			}
			if (tag.IndexOf("event:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("event:".Length, tag.Length - "event:".Length).Trim();
				// Events are invoked at once, when the line is processed, not through the queue.
				var evt = events.FirstOrDefault(evt => String.Equals(evt.identifier, parameter, StringComparison.CurrentCultureIgnoreCase));
				if (evt != null)
				{
					evt.@event.Invoke();
				}

				continue;
			}
			if (tag.IndexOf("audioParam:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("audioParam:".Length, tag.Length - "audioParam:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var paramName = parameters[0].Trim();
				// The second parameter is the target value; the optional third is the transition
				// length, 1 second by default.
				var targetValue = float.Parse(parameters[1].Trim());
				var transitionDuration = 1.0f;
				if (parameters.Length > 2)
				{
					float.TryParse(parameters[2].Trim(), out transitionDuration);
				}
				actionQueue.AddToQueue(() => Environment.current.SetParameter(paramName, targetValue, transitionDuration));
				continue;
			}
			
			if (tag.IndexOf("background:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("background:".Length, tag.Length - "background:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var colorID = parameters[0].Trim();
				var duration = 1.0f;
				if (parameters.Length > 1)
				{
					duration = float.Parse(parameters[1].Trim());
				}
				actionQueue.AddToQueue(() => CameraRig.current.SetBackgroundColor(colorID, duration));
				continue;
			}

			if (tag.IndexOf("fadeOut", StringComparison.Ordinal) != -1)
			{
				// The fade object is created now, but the queue starts it and holds later actions
				// until it reports finished.
				var fade = FadePlane.main.FadeIn();
				actionQueue.AddToQueue(fade.Start, () => fade.isFinished);
				continue;
			}
			if (tag.IndexOf("fadeIn", StringComparison.Ordinal) != -1)
			{
				var fade = FadePlane.main.FadeOut();
				actionQueue.AddToQueue(() =>
				{
					Debug.Log("Fading in");
					fade.Start();
				}, () => fade.isFinished);
				continue;
			}

			if (tag.IndexOf("focus:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("focus:".Length, tag.Length - "focus:".Length).Trim();
				// Looks up the target first as a blackboard path, then by target name; with
				// neither, this dialogue stays the target. The queued step finishes this dialogue
				// before focusing the found one.
				var foundDialogue = this;
				
				RescopePath(parameter, variables.runtimeInstance, out var bb, out var key);
				var bbTarget = bb.GetBBVar(key);
				
				Debug.Log("Processing focus command with parameter " + parameter);
				if (bbTarget)
				{
					foundDialogue = bbTarget.GetComponent<Dialogue>();
				}
				else
				{
					var targetButton = targets.FirstOrDefault(target =>
						String.Equals(target.name, parameter, StringComparison.CurrentCultureIgnoreCase));
					if (targetButton != null)
					{
						foundDialogue = targetButton.gameObject.GetComponent<Dialogue>();
						Debug.Log("Looking for found dialogue on " + targetButton.gameObject.name);
					}
				}
				
				if (foundDialogue)
				{
					Debug.Log("Focusing on " + foundDialogue.name);
					actionQueue.AddToQueue(() =>
					{
						Finish();
						foundDialogue.Focus();
					});
					continue;
				}
			}

			// From here on each tag matches at most one branch of a single else-if chain.
			if (tag.IndexOf("unfocus", StringComparison.Ordinal) != -1)
			{
				actionQueue.AddToQueue(() => CameraRig.current.Unfocus());

			}else if (tag.IndexOf("wait:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("wait:".Length, tag.Length - "wait:".Length);

				// A wait value that fails to parse gives 0 through TryParse.
				float.TryParse(parameter, out var waitTime);
				actionQueue.Wait(waitTime);
			}else if (tag.IndexOf("show:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("show:".Length, tag.Length - "show:".Length).Trim();
				Blackboard validBB;

				// "this" means this object's blackboard; otherwise a blackboard path is tried
				// first and then a target name. The queued write clears the invisible flag.
				if (parameter == "this")
				{
					validBB = variables;
				}
				else
				{
					RescopePath(parameter, variables.runtimeInstance, out var bb, out var key);
					validBB = bb.GetBBVar(key);
					if (!validBB)
					{
						var targetButton = targets.FirstOrDefault(t =>
							string.Equals(t.name, parameter, StringComparison.CurrentCultureIgnoreCase));
						if (targetButton != null)
						{
							validBB = targetButton.gameObject.GetComponent<Blackboard>();
						}
					}
				}
				
				if (validBB)
				{
					actionQueue.AddToQueue(() => validBB.SetBool(DialogueDisplay.invisibleKey, false, true));
				}
				else
				{
					Debug.LogWarning($"{name} couldn't find target to show based on parameter {parameter}");
				}
			}else if (tag.IndexOf("hide:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("hide:".Length, tag.Length - "hide:".Length).Trim();
				Blackboard validBB;

				if (parameter == "this")
				{
					validBB = variables;
				}
				else
				{
					RescopePath(parameter, variables.runtimeInstance, out var bb, out var key);
					validBB = bb.GetBBVar(key);
					if (!validBB)
					{
						var targetButton = targets.FirstOrDefault(t =>
							string.Equals(t.name, parameter, StringComparison.CurrentCultureIgnoreCase));
						if (targetButton != null)
						{
							validBB = targetButton.gameObject.GetComponent<Blackboard>();
						}
					}
				}
				
				if (validBB)
				{
					// Same lookup as show, setting the invisible flag instead; a missing target is
					// skipped without a warning.
					actionQueue.AddToQueue(() => validBB.SetBool(DialogueDisplay.invisibleKey, true, true));
				}
			}else if (tag.IndexOf("switchChar:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("switchChar:".Length, tag.Length - "switchChar:".Length).Trim();
				// This dialogue is finished first in the queue, so the character switch comes
				// after it closes.
				actionQueue.AddToQueue(Finish);
				actionQueue.AddToQueue(() =>
				{
					Player.current.SwitchCharacter(parameter);
				});

			}else if (tag.IndexOf("aside:", StringComparison.Ordinal) != -1)
			{
				// Runs another dialogue at a knot, "Description" by default, with an optional
				// second parameter naming the knot. A blackboard target runs RunDialogue now,
				// which queues the work, while a named target queues the RunDialogue call itself.
				parameter = tag.Substring("aside:".Length, tag.Length - "aside:".Length);
				var parameters = parameter.Split(tagDelimiter);
				var bbPath = parameters[0].Trim();
				Dialogue targetDialogue;
				
				RescopePath(bbPath, variables.runtimeInstance, out var bb, out var key);
				var bbTarget = bb.GetBBVar(key);
				
				if (bbTarget)
				{
					targetDialogue = bbTarget.GetComponent<Dialogue>();
					if (targetDialogue)
					{
						RunDialogue(targetDialogue);
					}
				}
				else
				{
					var targetButton = targets.FirstOrDefault(t =>
						string.Equals(t.name, bbPath, StringComparison.CurrentCultureIgnoreCase));
					if (targetButton != null)
					{
						targetDialogue = targetButton.gameObject.GetComponent<Dialogue>();
						if (!targetDialogue)
						{
							Debug.Log("Could not find dialogue component on target " + targetButton.name);
						}
						else
						{
							actionQueue.AddToQueue(() => RunDialogue(targetDialogue));
						}
					}
					else
					{
						Debug.LogWarning("Could not find blackboard or target at path " + bbPath);
					}
				}
				
				void RunDialogue(Dialogue dialogue)
				{
					var knotName = "Description";
					if (parameters.Length > 1)
					{
						knotName = parameters[1].Trim();
					}
					
					actionQueue.AddToQueue(() =>
					{
						CameraRig.current.Unfocus();
						Debug.Log("Focusing on dialogue " + dialogue.name);
						CameraRig.current.focusedDisplay = dialogue.display;
						dialogue.story.ChoosePathString(knotName);
						dialogue.Focus();
						dialogue.ContinueStory(true);
						// Input is turned on only if the knot left more text or choices after its
						// first line.
						if (dialogue.story.canContinue || dialogue.story.currentChoices.Count > 0)
						{
							dialogue.display.EnableInput();
						}
					});
				}
			}
			else if (tag.IndexOf("setTitle:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("setTitle:".Length, tag.Length - "setTitle:".Length).Trim();
				actionQueue.AddToQueue(() => FadePlane.main.SetTitle(parameter));
			}
			else if (tag.IndexOf("resetDesc:", StringComparison.Ordinal) != -1)
			{
				// The target can be "this", a blackboard path or a target name, through GetTarget;
				// the reset itself is queued.
				parameter = tag.Substring("resetDesc:".Length, tag.Length - "resetDesc:".Length).Trim();
				Dialogue targetDialogue = null;
				var target = GetTarget(parameter);
				if (target)
				{
					targetDialogue = target.GetComponent<Dialogue>();
				}
				if (targetDialogue)
				{
					actionQueue.AddToQueue(targetDialogue.ResetToDescription);
				}
				else
				{
					Debug.LogWarning($"Could not reset description on {name} because it couldn't find target dialogue based on parameter {parameter}");
				}
			}
			else if (tag.IndexOf("deferDesc:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("deferDesc:".Length, tag.Length - "deferDesc:".Length).Trim();
				Dialogue targetDialogue = null;
				var target = GetTarget(parameter);
				if (target)
				{
					targetDialogue = target.GetComponent<Dialogue>();
				}

				if (targetDialogue)
				{
					// Takes effect right away, so the target's next OnUnfocused resets it even
					// while engaged.
					targetDialogue.resetToDescOnUnfocus = true;
				}
			}
			else if (tag.IndexOf("unload:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("unload:".Length, tag.Length - "unload:".Length).Trim();
				var proxyToUnload =
					SaveGroupProxy.all.Find(proxy => proxy.identifier == parameter);

				if (proxyToUnload)
				{
					actionQueue.AddToQueue(() => proxyToUnload.StreamOut());
				}
				else
				{
					Debug.LogWarning(
						$"Couldn't unload proxy with identifier {parameter} from script {script.name} because that id couldn't be found in the all-proxies list");
				}
			}
			else if (tag.IndexOf("load:", StringComparison.Ordinal) != -1)
			{
				parameter = tag.Substring("load:".Length, tag.Length - "load:".Length).Trim();
				var proxyToLoad =
					SaveGroupProxy.all.FirstOrDefault(proxy => proxy.identifier == parameter);

				if (proxyToLoad)
				{
					actionQueue.AddToQueue(() => proxyToLoad.StreamIn());
				}
				else
				{
					Debug.LogWarning(
						$"Couldn't load proxy with identifier {parameter} from script {script.name} because that id couldn't be found in the all-proxies list");
				}
			}
			else if (tag.IndexOf("resetSaves", StringComparison.Ordinal) != -1)
			{
				// Only sets a static flag; the reset happens on the next load that reads it.
				FadeAndLoadProxy.resetSavesBeforeNextLoad = true;
			}
		}
	}

	/// <summary>
	/// Resolves a path to a scene object: "this" in any case, then a blackboard path, then a target
	/// whose name matches exactly, including case; returns null when none match.
	/// </summary>
	private GameObject GetTarget(string path)
	{
		if (String.Equals(path, "this", StringComparison.CurrentCultureIgnoreCase))
		{
			return gameObject;
		}

		RescopePath(path, variables.runtimeInstance, out var bb, out var key);
		var bbTarget = bb.GetBBVar(key);
		if (bbTarget)
		{
			return bbTarget.gameObject;
		}

		var targetButton = targets.FirstOrDefault(t => (t.name == path));
		if (targetButton != null)
		{
			return targetButton.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Any tag containing "default" marks the thought as default, which keeps it out of the random
	/// candidates.
	/// </summary>
	private void EvaluateThoughtTags(List<string> tags, Thought thought)
	{
		foreach (var tag in tags)
		{
			if (tag.IndexOf("default", StringComparison.Ordinal) != -1)
			{
				thought.isDefault = true;
			}
		}
	}

	/// <summary>
	/// Each link in the chain is checked in turn, so this is false whenever the player or the
	/// character's location is not set.
	/// </summary>
	public bool isCurrentLocation => Player.current != null && Player.current.character != null &&
	                                 Player.current.character.location != null &&
	                                 Player.current.character.location.gameObject == gameObject;

	const float reasonableViewingDistance = 2f;
	/// <summary>
	/// Draws the viewing radius as a half-transparent green sphere when the object is selected in
	/// the editor.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		var c = Color.green;
		c.a = 0.5f;
		Gizmos.color = c;
		Gizmos.DrawWireSphere(transform.position, reasonableViewingDistance);
	}

	private class SaveData
	{
		public string storyState;
	}
	
	/// <summary>
	/// Stores only the Ink state as JSON; the thought list and concentration are not part of it.
	/// </summary>
	public string SaveToJson()
    {
	    SaveData data = new SaveData();
	    data.storyState = story.state.ToJson();
	    return JsonUtility.ToJson(data);
    }

	public bool loading { get; set; }

	/// <summary>
	/// The JSON is parsed at once, but the story is rebuilt and its state applied through
	/// onPlayerCharacterInitialized; Init drops any story that existed before.
	/// </summary>
	public void Load(string json)
	{
		SaveData loaded = JsonUtility.FromJson<SaveData>(json);
		onPlayerCharacterInitialized.AddTemporaryObserver(() =>
		{
			Init();
			story.state.LoadJson(loaded.storyState);
		});
	}

    public string path { get; set; }
}
