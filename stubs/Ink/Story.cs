// Stand-in for Ink's runtime (ink-engine-runtime), written for this project: it implements only what the
// project calls (Dialogue.cs and friends). It runs the JSON that ink's compiler writes (inkVersion 21) for
// text, newlines, glue, knots/stitches, diverts (plain, conditional, variable), choices and gathers,
// global and temporary variables, divert targets, read/turn counts, sequences, arithmetic and logic,
// done/end. Anything else (functions, tunnels, threads, lists, tags, RANDOM...) throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Ink.Runtime
{
    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        internal readonly Container root;
        internal readonly Dictionary<string, Container> containers = new Dictionary<string, Container>();
        internal Dictionary<string, object> defaultGlobals;
        readonly Dictionary<string, List<VariableObserver>> observers = new Dictionary<string, List<VariableObserver>>();
        StoryState _state, snapshotAtNewline;
        bool continuing;

        public Story(string json)
        {
            if (json.Length > 0 && json[0] == '\uFEFF') json = json.Substring(1);
            using (var doc = JsonDocument.Parse(json))
            {
                int version = doc.RootElement.GetProperty("inkVersion").GetInt32();
                // Rejects every version below 20 with NotSupportedException. Ink's runtime still
                // loads older formats, down to its minimum compatible version.
                if (version < 20 || version > 21)
                    throw new NotSupportedException("Ink stand-in: inkVersion " + version + " is not supported (expects 21)");
                root = Content.ParseContainer(doc.RootElement.GetProperty("root"), null, null);
            }
            Content.AssignPaths(root, "", containers);
            _state = new StoryState(this);
            variablesState = new VariablesState(this);
            if (root.named.TryGetValue("global decl", out var decl))
            {
                _state.pointer = new Pointer(decl, 0);
                while (canContinue) Step();
            }
            _state.pointer = new Pointer(root, 0);
            _state.previousPointer = Pointer.Null;
            _state.output.Clear();
            _state.evalStack.Clear();
            _state.choices.Clear();
            _state.temps.Clear();
            _state.inExpressionEvaluation = _state.didSafeExit = false;
            defaultGlobals = new Dictionary<string, object>(_state.globals);
        }

        /// <summary>Lets callers write `if (!story)` as with Unity objects: true when not null.</summary>
        public static implicit operator bool(Story story) => !ReferenceEquals(story, null);

        public StoryState state => _state;
        public VariablesState variablesState { get; }
        public bool canContinue => !_state.pointer.isNull;
        /// <summary>The text of the line the last Continue() produced.</summary>
        public string currentText => _state.CurrentText;

        /// <summary>The choices on offer (invisible default choices are never listed).</summary>
        public List<Choice> currentChoices
        {
            get
            {
                var list = new List<Choice>();
                foreach (var c in _state.choices)
                    if (!c.isInvisibleDefault) { c.index = list.Count; list.Add(c); }
                return list;
            }
        }

        /// <summary>Runs the story up to the end of the next line and returns that line (with its newline).</summary>
        public string Continue()
        {
            if (!canContinue) throw new StoryException("Can't continue - should check canContinue before calling Continue");
            _state.didSafeExit = false;
            _state.output.Clear();
            _state.changedGlobals.Clear();
            snapshotAtNewline = null;
            continuing = true;
            try
            {
                while (canContinue && !ContinueSingleStep()) { }
                if (snapshotAtNewline != null) { _state = snapshotAtNewline; snapshotAtNewline = null; }
            }
            finally { continuing = false; }
            bool ranOut = !canContinue && _state.choices.Count == 0 && !_state.didSafeExit;
            _state.didSafeExit = false;
            var changed = _state.changedGlobals.ToList();
            _state.changedGlobals.Clear();
            foreach (var name in changed) Notify(name, _state.globals[name]);
            if (ranOut) throw new StoryException("Ink: ran out of content. Do you need a '-> DONE' or '-> END'?");
            return currentText;
        }

        // One step; true once a complete line is known (the content after its newline has been looked at, so
        // that glue can still join the next line on, then rolled back).
        bool ContinueSingleStep()
        {
            Step();
            if (!canContinue) TryFollowDefaultChoice();
            if (_state.InStringEvaluation) return false;
            if (snapshotAtNewline != null)
            {
                string before = snapshotAtNewline.CurrentText, now = _state.CurrentText;
                bool newlineKept = now.Length >= before.Length && before.Length > 0 && now[before.Length - 1] == '\n';
                if (!newlineKept) snapshotAtNewline = null;     // glue removed it: the line goes on
                else if (now.Skip(before.Length).Any(ch => ch != ' ' && ch != '\t'))
                {
                    _state = snapshotAtNewline;                 // the next line has started: roll back to the newline
                    snapshotAtNewline = null;
                    return true;
                }
            }
            if (_state.OutputEndsInNewline)
            {
                if (!canContinue) snapshotAtNewline = null;
                else if (snapshotAtNewline == null) snapshotAtNewline = _state.Copy();
            }
            return false;
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            var choices = currentChoices;
            if (choiceIdx < 0 || choiceIdx >= choices.Count) throw new StoryException("choice out of range");
            TakeChoice(choices[choiceIdx], incrementTurn: true);
        }

        /// <summary>Jumps to a knot or "knot.stitch", dropping the current flow (temporaries, choices) as ink does.</summary>
        public void ChoosePathString(string path)
        {
            var target = Content.Resolve(path, root, null);
            _state.temps.Clear();
            _state.choices.Clear();
            _state.pointer = _state.previousPointer = Pointer.Null;
            _state.inExpressionEvaluation = false;
            _state.didSafeExit = true;
            ChoosePath(target, incrementTurn: true);
        }

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            if (!_state.globals.ContainsKey(variableName))
                throw new StoryException("Cannot observe variable '" + variableName + "' because it wasn't declared in the ink story.");
            if (!observers.TryGetValue(variableName, out var list)) observers[variableName] = list = new List<VariableObserver>();
            list.Add(observer);
        }

        /// <summary>Removes the observer from one variable or from all; with no observer, removes all of that variable's.</summary>
        public void RemoveVariableObserver(VariableObserver observer = null, string specificVariableName = null)
        {
            if (specificVariableName != null)
            {
                if (observer == null) observers.Remove(specificVariableName);
                else if (observers.TryGetValue(specificVariableName, out var list)) RemoveLast(list, observer);
            }
            else if (observer != null)
                foreach (var list in observers.Values) RemoveLast(list, observer);
        }

        static void RemoveLast(List<VariableObserver> list, VariableObserver observer)
        {
            int i = list.LastIndexOf(observer);
            if (i >= 0) list.RemoveAt(i);
        }

        // ---- variables ----

        internal void SetGlobal(string name, object value, bool fromStory)
        {
            _state.globals.TryGetValue(name, out var old);
            _state.globals[name] = value;
            if (old == null || Content.SameValue(old, value)) return;
            if (continuing && fromStory) { if (!_state.changedGlobals.Contains(name)) _state.changedGlobals.Add(name); }
            else Notify(name, value);
        }

        void Notify(string name, object value)
        {
            if (observers.TryGetValue(name, out var list))
                foreach (var observer in list.ToList()) observer(name, value);
        }

        object GetVariable(string name)
        {
            if (_state.globals.TryGetValue(name, out var v) || _state.temps.TryGetValue(name, out v)) return v;
            return 0;   // ink warns and uses 0 for a variable it can't find
        }

        // ---- flow ----

        void ChoosePath(Pointer target, bool incrementTurn)
        {
            _state.choices.Clear();
            if (target.index < 0) target.index = 0;
            _state.pointer = target;
            if (incrementTurn) _state.turnIndex++;
            VisitContainersEnteredByDivert();
        }

        void TakeChoice(Choice choice, bool incrementTurn)
        {
            _state.temps = new Dictionary<string, object>(choice.temps);
            _state.inExpressionEvaluation = false;
            ChoosePath(new Pointer(containers[choice.targetPath], -1), incrementTurn);
        }

        // When the flow stops with only invisible default choices, the first is taken straight away.
        void TryFollowDefaultChoice()
        {
            var all = _state.choices;
            if (all.Count == 0 || all.Any(c => !c.isInvisibleDefault)) return;
            TakeChoice(all[0], incrementTurn: false);
        }

        void Step()
        {
            var p = _state.pointer;
            if (p.isNull) return;
            var obj = p.Resolve();
            while (obj is Container c)
            {
                Visit(c, atStart: true);
                if (c.content.Count == 0) break;
                p = new Pointer(c, 0);
                obj = c.content[0];
            }
            _state.pointer = p;
            if (!Perform(obj)) return;   // flow ended
            NextContent();
        }

        void NextContent()
        {
            _state.previousPointer = _state.pointer;
            if (!_state.divertedPointer.isNull)
            {
                _state.pointer = _state.divertedPointer;
                _state.divertedPointer = Pointer.Null;
                VisitContainersEnteredByDivert();
                return;
            }
            var p = _state.pointer;
            p.index++;
            while (p.index >= p.container.content.Count)
            {
                if (p.container.parent == null || p.container.indexInParent < 0) { _state.pointer = Pointer.Null; return; }
                p = new Pointer(p.container.parent, p.container.indexInParent + 1);
            }
            _state.pointer = p;
        }

        void Visit(Container c, bool atStart)
        {
            if (c.countStartOnly && !atStart) return;
            if (c.countVisits) _state.visitCounts[c.path] = _state.VisitCount(c) + 1;
            if (c.countTurns) _state.turnIndices[c.path] = _state.turnIndex;
        }

        // After a jump, count visits to the containers newly entered (those not around the previous position).
        void VisitContainersEnteredByDivert()
        {
            var p = _state.pointer;
            if (p.isNull || p.index < 0) return;
            var previous = new HashSet<Container>();
            if (!_state.previousPointer.isNull)
                for (var a = _state.previousPointer.Resolve() as Container ?? _state.previousPointer.container; a != null; a = a.parent)
                    previous.Add(a);
            Node child = p.Resolve();
            if (child == null) return;
            bool allAtStart = true;
            for (var a = child.parent; a != null && (!previous.Contains(a) || a.countStartOnly); a = a.parent)
            {
                bool atStart = allAtStart && a.content.Count > 0 && a.content[0] == child;
                allAtStart = atStart;
                Visit(a, atStart);
                child = a;
            }
        }

        // Executes one object; false when the flow has stopped (done/end).
        bool Perform(Node obj)
        {
            var s = _state;
            switch (obj)
            {
                case Literal lit:
                    if (s.inExpressionEvaluation)
                        s.Push(lit.value is Path path ? new Path(Content.Resolve(path.componentsString, root, lit).PathString) : lit.value);
                    else if (lit.value is string text) s.PushText(text);
                    break;
                case Divert d:
                    if (d.conditional && !Content.IsTruthy(s.Pop())) break;
                    if (d.isVariable)
                    {
                        if (!(GetVariable(d.target) is Path target))
                            throw new StoryException("Ink: variable '" + d.target + "' holds no divert target");
                        s.divertedPointer = Content.Resolve(target.componentsString, root, null);
                    }
                    else s.divertedPointer = d.resolved ??= StartOf(Content.Resolve(d.target, root, d));
                    break;
                case ChoicePoint cp:
                    ProcessChoicePoint(cp);
                    break;
                case VarAssign a:
                    var value = s.Pop();
                    if (a.isNew ? a.global : s.globals.ContainsKey(a.name)) SetGlobal(a.name, value, fromStory: true);
                    else s.temps[a.name] = value;
                    break;
                case VarRef r:
                    s.Push(GetVariable(r.name));
                    break;
                case ReadCount rc:
                    rc.resolved ??= ContainerAt(Content.Resolve(rc.target, root, rc));
                    s.Push(s.VisitCount(rc.resolved));
                    break;
                case NativeOp op:
                    if (op.name == "_" || op.name == "!" || op.name == "FLOOR" || op.name == "CEILING" || op.name == "INT" || op.name == "FLOAT")
                        s.Push(Content.Unary(op.name, s.Pop()));
                    else { var b = s.Pop(); s.Push(Content.Binary(op.name, s.Pop(), b)); }
                    break;
                case Command cmd:
                    return PerformCommand(cmd);
                case Unsupported u:
                    throw new NotSupportedException("Ink stand-in: " + u.what + " not supported (at '" + u.parent.path + "')");
            }
            return true;
        }

        bool PerformCommand(Command cmd)
        {
            var s = _state;
            switch (cmd.name)
            {
                case "ev": s.inExpressionEvaluation = true; break;
                case "/ev": s.inExpressionEvaluation = false; break;
                case "<>": s.PushGlue(); break;
                case "out":
                    if (s.evalStack.Count == 0) break;
                    var shown = s.Pop();
                    if (!(shown is VoidValue)) s.PushText(Content.ToText(shown));
                    break;
                case "pop": s.Pop(); break;
                case "du": s.Push(s.Peek()); break;
                case "str": s.BeginStringEvaluation(); s.inExpressionEvaluation = false; break;
                case "/str": s.Push(s.EndStringEvaluation()); s.inExpressionEvaluation = true; break;
                case "nop": break;
                case "void": s.Push(VoidValue.Instance); break;
                case "choiceCnt": s.Push(s.choices.Count); break;
                case "visit": s.Push(s.VisitCount(s.pointer.container) - 1); break;
                case "turn": s.Push(s.turnIndex + 1); break;
                case "turns":
                    var c = TargetContainer(s.Pop());
                    s.Push(s.turnIndices.TryGetValue(c.path, out int t) ? s.turnIndex - t : -1);
                    break;
                case "readc": s.Push(s.VisitCount(TargetContainer(s.Pop()))); break;
                case "seq": s.Push(ShuffleIndex()); break;
                case "done":
                    s.didSafeExit = true;
                    s.pointer = Pointer.Null;
                    return false;
                case "end":
                    s.choices.Clear();
                    s.temps.Clear();
                    s.inExpressionEvaluation = false;
                    s.didSafeExit = true;
                    s.pointer = s.previousPointer = Pointer.Null;
                    return false;
            }
            return true;
        }

        void ProcessChoicePoint(ChoicePoint cp)
        {
            var s = _state;
            bool show = (cp.flags & 1) == 0 || Content.IsTruthy(s.Pop());
            string choiceOnly = (cp.flags & 4) != 0 ? Content.ToText(s.Pop()) : "";
            string start = (cp.flags & 2) != 0 ? Content.ToText(s.Pop()) : "";
            cp.resolved ??= ContainerAt(Content.Resolve(cp.target, root, cp));
            if ((cp.flags & 16) != 0 && s.VisitCount(cp.resolved) > 0) show = false;
            if (!show) return;
            s.choices.Add(new Choice {
                text = (start + choiceOnly).Trim(' ', '\t'),
                targetPath = cp.resolved.path,
                isInvisibleDefault = (cp.flags & 8) != 0,
                temps = new Dictionary<string, object>(s.temps) });
        }

        Container TargetContainer(object v)
        {
            if (!(v is Path p)) throw new StoryException("Ink: expected a divert target, got " + Content.ToText(v));
            return ContainerAt(Content.Resolve(p.componentsString, root, null));
        }

        // A plain divert to a container goes to its first element (so re-entering a knot from inside it isn't
        // a new visit); variable diverts and ChoosePath go to the container itself, as ink does.
        static Pointer StartOf(Pointer p) => p.index < 0 ? new Pointer(p.container, 0) : p;

        static Container ContainerAt(Pointer p) =>
            p.Resolve() as Container ?? throw new StoryException("Ink: no container at " + p.PathString);

        // {~a|b|c}: each element once per round, in an order fixed by the story seed, the sequence and the round.
        int ShuffleIndex()
        {
            int count = (int)_state.Pop(), seen = (int)_state.Pop();
            // The order differs from Ink's runtime for the same seed. Ink seeds Random with the
            // sum of the path's characters plus the round and storySeed; this mixes them with
            // multiplications, so shuffles won't match a run of the same story in Ink.
            int round = seen / count, step = seen % count, hash = _state.storySeed + round * 7919;
            foreach (char ch in _state.pointer.container.path) hash = hash * 31 + ch;
            var rng = new Random(hash);
            var left = Enumerable.Range(0, count).ToList();
            for (int i = 0; ; i++)
            {
                int pick = left[rng.Next(left.Count)];
                if (i == step) return pick;
                left.Remove(pick);
            }
        }
    }
}
