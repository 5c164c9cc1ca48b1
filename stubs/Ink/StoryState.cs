// Stand-in for Ink's runtime (ink-engine-runtime), written for this project: it implements only what the
// project calls. This file holds the story's mutable state (position, output, evaluation stack, variables,
// visit counts, choices) with ink's output-stream rules for newlines and glue, and its save format
// (ToJson / LoadJson; the JSON shape is this stand-in's own, not ink's).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Ink.Runtime
{
    public class StoryState
    {
        static readonly object Glue = new object(), BeginString = new object();

        readonly Story story;
        internal Pointer pointer, previousPointer, divertedPointer = Pointer.Null;
        internal List<object> output = new List<object>();       // strings, Glue, BeginString
        internal List<object> evalStack = new List<object>();
        internal Dictionary<string, object> globals = new Dictionary<string, object>();
        /// <summary>
        /// Temporaries are one flat dictionary and the position is a single pointer, with no call
        /// stack; ink's own StoryState keeps a call stack of threads and frames, and each frame
        /// holds its own temporaries.
        /// </summary>
        internal Dictionary<string, object> temps = new Dictionary<string, object>();
        internal Dictionary<string, int> visitCounts = new Dictionary<string, int>();
        internal Dictionary<string, int> turnIndices = new Dictionary<string, int>();
        internal List<Choice> choices = new List<Choice>();
        internal List<string> changedGlobals = new List<string>();  // assigned by the story during a Continue()
        internal int turnIndex = -1, storySeed;
        internal bool inExpressionEvaluation, didSafeExit;

        internal StoryState(Story story)
        {
            this.story = story;
            storySeed = new Random().Next(100);
        }

        internal StoryState Copy()
        {
            var s = (StoryState)MemberwiseClone();
            s.output = new List<object>(output);
            s.evalStack = new List<object>(evalStack);
            s.globals = new Dictionary<string, object>(globals);
            s.temps = new Dictionary<string, object>(temps);
            s.visitCounts = new Dictionary<string, int>(visitCounts);
            s.turnIndices = new Dictionary<string, int>(turnIndices);
            s.choices = new List<Choice>(choices);
            s.changedGlobals = new List<string>(changedGlobals);
            return s;
        }

        internal int VisitCount(Container c) => visitCounts.TryGetValue(c.path, out int n) ? n : 0;

        // ---- output stream ----

        internal string CurrentText
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var o in output) if (o is string s) sb.Append(s);
                return CleanWhitespace(sb.ToString());
            }
        }

        // Runs of spaces/tabs become one space; dropped at the start of a line and before a newline or the end.
        static string CleanWhitespace(string s)
        {
            var sb = new StringBuilder(s.Length);
            int spaceStart = -1, lineStart = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == ' ' || ch == '\t') { if (spaceStart < 0) spaceStart = i; continue; }
                if (ch != '\n' && spaceStart >= 0 && spaceStart != lineStart) sb.Append(' ');
                spaceStart = -1;
                if (ch == '\n') lineStart = i + 1;
                sb.Append(ch);
            }
            return sb.ToString();
        }

        static bool IsInlineWhitespace(string s) => s.All(ch => ch == ' ' || ch == '\t');
        static bool IsNonWhitespace(string s) => s != "\n" && !IsInlineWhitespace(s);

        internal bool InStringEvaluation => output.Contains(BeginString);

        internal bool OutputEndsInNewline
        {
            get
            {
                for (int i = output.Count - 1; i >= 0; i--)
                {
                    if (output[i] == BeginString) return false;
                    if (output[i] is string s)
                    {
                        if (s == "\n") return true;
                        if (IsNonWhitespace(s)) return false;
                    }
                }
                return false;
            }
        }

        internal void PushText(string s)
        {
            int glueAt = -1;
            for (int i = output.Count - 1; i >= 0 && output[i] != BeginString; i--)
                if (output[i] == Glue) { glueAt = i; break; }
            if (glueAt >= 0)
            {
                if (s == "\n") return;                          // glue swallows newlines
                if (IsNonWhitespace(s))                         // real text: the glue has done its job
                    for (int i = output.Count - 1; i >= 0 && output[i] != BeginString; i--)
                        if (output[i] == Glue) output.RemoveAt(i);
            }
            else if (s == "\n" && (OutputEndsInNewline || !output.Any(o => o is string))) return;
            output.Add(s);
        }

        internal void PushGlue()
        {
            // Glue removes the trailing newline(s) (and whitespace after them) already output.
            int from = -1;
            for (int i = output.Count - 1; i >= 0; i--)
            {
                if (output[i] == BeginString || output[i] is string t && IsNonWhitespace(t)) break;
                if (output[i] is string n && n == "\n") from = i;
            }
            if (from >= 0)
                for (int i = output.Count - 1; i >= from; i--)
                    if (output[i] is string) output.RemoveAt(i);
            output.Add(Glue);
        }

        internal void BeginStringEvaluation() => output.Add(BeginString);

        internal string EndStringEvaluation()
        {
            int start = output.LastIndexOf(BeginString);
            var sb = new StringBuilder();
            for (int i = start + 1; i < output.Count; i++) if (output[i] is string s) sb.Append(s);
            output.RemoveRange(start, output.Count - start);
            return sb.ToString();
        }

        // ---- evaluation stack ----

        internal void Push(object v) => evalStack.Add(v);
        internal object Peek() => evalStack[evalStack.Count - 1];
        internal object Pop()
        {
            if (evalStack.Count == 0) throw new StoryException("Ink: evaluation stack is empty");
            var v = Peek();
            evalStack.RemoveAt(evalStack.Count - 1);
            return v;
        }

        // ---- save / load ----

        /// <summary>Everything needed to carry on exactly where the story was, as JSON.</summary>
        public string ToJson()
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                WritePointer(w, "pointer", pointer);
                WritePointer(w, "previousPointer", previousPointer);
                w.WriteStartArray("output");
                foreach (var o in output) w.WriteStringValue(o == Glue ? "<>" : o == BeginString ? "str" : "^" + o);
                w.WriteEndArray();
                w.WriteStartArray("evalStack");
                foreach (var v in evalStack) WriteValue(w, v);
                w.WriteEndArray();
                WriteValues(w, "globals", globals);
                WriteValues(w, "temps", temps);
                WriteCounts(w, "visitCounts", visitCounts);
                WriteCounts(w, "turnIndices", turnIndices);
                w.WriteNumber("turnIndex", turnIndex);
                w.WriteNumber("storySeed", storySeed);
                w.WriteBoolean("inExpressionEvaluation", inExpressionEvaluation);
                w.WriteBoolean("didSafeExit", didSafeExit);
                w.WriteStartArray("choices");
                foreach (var c in choices)
                {
                    w.WriteStartObject();
                    w.WriteString("text", c.text);
                    w.WriteString("targetPath", c.targetPath);
                    w.WriteBoolean("isInvisibleDefault", c.isInvisibleDefault);
                    WriteValues(w, "temps", c.temps);
                    w.WriteEndObject();
                }
                w.WriteEndArray();
                w.WriteEndObject();
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>Restores a state written by ToJson (globals missing from it keep their declared values).</summary>
        public void LoadJson(string json)
        {
            // Reads no save-format version, and ToJson writes none; ink's own ToJson writes an
            // inkSaveVersion that its LoadJson requires, and it throws when that is missing or
            // older than it accepts.
            using var doc = JsonDocument.Parse(json);
            var r = doc.RootElement;
            pointer = ReadPointer(r.GetProperty("pointer"));
            previousPointer = ReadPointer(r.GetProperty("previousPointer"));
            divertedPointer = Pointer.Null;
            output = r.GetProperty("output").EnumerateArray().Select(e => e.GetString())
                .Select(s => s == "<>" ? Glue : s == "str" ? BeginString : (object)s.Substring(1)).ToList();
            evalStack = r.GetProperty("evalStack").EnumerateArray().Select(ReadValue).ToList();
            globals = new Dictionary<string, object>(story.defaultGlobals);
            foreach (var kv in ReadValues(r.GetProperty("globals"))) globals[kv.Key] = kv.Value;
            temps = ReadValues(r.GetProperty("temps"));
            visitCounts = ReadCounts(r.GetProperty("visitCounts"));
            turnIndices = ReadCounts(r.GetProperty("turnIndices"));
            turnIndex = r.GetProperty("turnIndex").GetInt32();
            storySeed = r.GetProperty("storySeed").GetInt32();
            inExpressionEvaluation = r.GetProperty("inExpressionEvaluation").GetBoolean();
            didSafeExit = r.GetProperty("didSafeExit").GetBoolean();
            choices = r.GetProperty("choices").EnumerateArray().Select(c => new Choice {
                text = c.GetProperty("text").GetString(),
                targetPath = c.GetProperty("targetPath").GetString(),
                isInvisibleDefault = c.GetProperty("isInvisibleDefault").GetBoolean(),
                temps = ReadValues(c.GetProperty("temps")) }).ToList();
            changedGlobals = new List<string>();
        }

        static void WritePointer(Utf8JsonWriter w, string name, Pointer p)
        {
            if (p.isNull) { w.WriteNull(name); return; }
            w.WriteStartObject(name);
            w.WriteString("container", p.container.path);
            w.WriteNumber("index", p.index);
            w.WriteEndObject();
        }

        Pointer ReadPointer(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Null) return Pointer.Null;
            string path = e.GetProperty("container").GetString();
            if (!story.containers.TryGetValue(path, out var c))
                throw new StoryException("Ink: saved state refers to '" + path + "', which this story doesn't have");
            return new Pointer(c, e.GetProperty("index").GetInt32());
        }

        static void WriteValue(Utf8JsonWriter w, object v)
        {
            w.WriteStartObject();
            switch (v)
            {
                case int i: w.WriteNumber("int", i); break;
                case float f: w.WriteNumber("float", f); break;
                case string s: w.WriteString("string", s); break;
                case bool b: w.WriteBoolean("bool", b); break;
                case Path p: w.WriteString("divert", p.componentsString); break;
                // Any value other than int, float, string, bool or Path is written as void and
                // reads back as VoidValue; ink's own save keeps list and variable-pointer values.
                default: w.WriteBoolean("void", true); break;
            }
            w.WriteEndObject();
        }

        static object ReadValue(JsonElement e)
        {
            var p = e.EnumerateObject().First();
            switch (p.Name)
            {
                case "int": return p.Value.GetInt32();
                case "float": return p.Value.GetSingle();
                case "string": return p.Value.GetString();
                case "bool": return p.Value.GetBoolean();
                case "divert": return new Path(p.Value.GetString());
                default: return VoidValue.Instance;
            }
        }

        static void WriteValues(Utf8JsonWriter w, string name, Dictionary<string, object> values)
        {
            w.WriteStartObject(name);
            foreach (var kv in values) { w.WritePropertyName(kv.Key); WriteValue(w, kv.Value); }
            w.WriteEndObject();
        }

        static Dictionary<string, object> ReadValues(JsonElement e) =>
            e.EnumerateObject().ToDictionary(p => p.Name, p => ReadValue(p.Value));

        static void WriteCounts(Utf8JsonWriter w, string name, Dictionary<string, int> counts)
        {
            w.WriteStartObject(name);
            foreach (var kv in counts) w.WriteNumber(kv.Key, kv.Value);
            w.WriteEndObject();
        }

        static Dictionary<string, int> ReadCounts(JsonElement e) =>
            e.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetInt32());
    }
}
