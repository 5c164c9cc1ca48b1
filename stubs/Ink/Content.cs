// Stand-in for Ink's runtime (ink-engine-runtime), written for this project: it implements only what the
// project calls. This file holds the story tree read from ink's compiled JSON (inkVersion 21), path
// resolution and the arithmetic/logic on values (int, float, string, bool, divert target).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Ink.Runtime
{
    /// <summary>A divert target value (`-> knot`), as ink's variablesState hands it out.</summary>
    public sealed class Path
    {
        /// <summary>
        /// Holds only the dotted string. Ink's own Path splits it into components and resolves
        /// relative paths itself; in this stub, Content.Resolve does that work.
        /// </summary>
        public readonly string componentsString;
        public Path(string componentsString) { this.componentsString = componentsString; }
        public override string ToString() => componentsString;
        public override bool Equals(object obj) => obj is Path p && p.componentsString == componentsString;
        public override int GetHashCode() => componentsString.GetHashCode();
    }

    public class StoryException : Exception
    {
        public StoryException(string message) : base(message) { }
    }

    internal sealed class VoidValue { public static readonly VoidValue Instance = new VoidValue(); }

    internal class Node { public Container parent; }

    internal sealed class Container : Node
    {
        public readonly List<Node> content = new List<Node>();
        public readonly Dictionary<string, Container> named = new Dictionary<string, Container>();
        public string name, path;
        public int flags, indexInParent = -1;
        public bool countVisits => (flags & 1) != 0;
        public bool countTurns => (flags & 2) != 0;
        public bool countStartOnly => (flags & 4) != 0;
    }

    internal sealed class Literal : Node { public object value; }          // "^text", "\n", numbers, bools, {"^->"}
    internal sealed class Command : Node { public string name; }           // control commands, "<>" glue, "void"
    internal sealed class NativeOp : Node { public string name; }          // + - * / ... MIN MAX
    internal sealed class Divert : Node { public string target; public bool isVariable, conditional; public Pointer? resolved; }
    internal sealed class ChoicePoint : Node { public string target; public int flags; public Container resolved; }
    internal sealed class VarAssign : Node { public string name; public bool global, isNew; }
    internal sealed class VarRef : Node { public string name; }
    internal sealed class ReadCount : Node { public string target; public Container resolved; }
    internal sealed class Unsupported : Node { public string what; }

    /// <summary>A position: an index into a container, or the container itself when index is -1.</summary>
    internal struct Pointer
    {
        public Container container;
        public int index;
        public Pointer(Container c, int i) { container = c; index = i; }
        public static readonly Pointer Null = new Pointer(null, -1);
        public bool isNull => container == null;
        public Node Resolve()
        {
            if (container == null) return null;
            if (index < 0) return container;
            return index < container.content.Count ? container.content[index] : null;
        }
        public string PathString => index < 0 ? container.path : Join(container.path, index.ToString(CultureInfo.InvariantCulture));
        public static string Join(string a, string b) => a.Length == 0 ? b : a + "." + b;
    }

    internal static class Content
    {
        static readonly HashSet<string> Commands = new HashSet<string> {
            "ev", "/ev", "out", "pop", "du", "str", "/str", "nop", "done", "end", "void", "choiceCnt",
            "visit", "turn", "turns", "readc", "seq", "<>" };
        static readonly HashSet<string> Ops = new HashSet<string> {
            "+", "-", "*", "/", "%", "_", "==", "!=", "<", ">", "<=", ">=", "!", "&&", "||", "MIN", "MAX",
            "?", "!?", "POW", "FLOOR", "CEILING", "INT", "FLOAT" };
        static readonly Dictionary<string, string> UnsupportedCommands = new Dictionary<string, string> {
            ["->->"] = "tunnel returns ('->->')", ["~ret"] = "function returns ('~ return')",
            ["thread"] = "threads ('<- knot')", ["rnd"] = "RANDOM()", ["srnd"] = "SEED_RANDOM()",
            ["#"] = "tags ('#')", ["/#"] = "tags ('#')", ["listInt"] = "lists (LIST)", ["range"] = "lists (LIST)",
            ["lrnd"] = "lists (LIST)", ["^"] = "lists (LIST intersection '^')" };

        public static Container ParseContainer(JsonElement array, string name, Container parent)
        {
            var c = new Container { name = name, parent = parent };
            int n = array.GetArrayLength();
            for (int i = 0; i < n; i++)
            {
                var e = array[i];
                if (i == n - 1 && (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Object && IsTerminator(e)))
                {
                    if (e.ValueKind == JsonValueKind.Null) break;
                    foreach (var prop in e.EnumerateObject())
                    {
                        if (prop.Name == "#f") c.flags = prop.Value.GetInt32();
                        else if (prop.Name == "#n") c.name = prop.Value.GetString();
                        else c.named[prop.Name] = ParseContainer(prop.Value, prop.Name, c);
                    }
                    break;
                }
                var node = ParseNode(e, c);
                if (node is Container child)
                {
                    child.indexInParent = c.content.Count;
                    if (child.name != null) c.named[child.name] = child;
                }
                c.content.Add(node);
            }
            return c;
        }

        // The trailing dictionary of a container holds only "#f", "#n" and named sub-containers (arrays).
        static bool IsTerminator(JsonElement e)
        {
            foreach (var prop in e.EnumerateObject())
                if (prop.Name != "#f" && prop.Name != "#n" && prop.Value.ValueKind != JsonValueKind.Array) return false;
            return true;
        }

        static Node ParseNode(JsonElement e, Container parent)
        {
            Node node = ParseNodeCore(e, parent);
            node.parent = parent;
            return node;
        }

        static Node ParseNodeCore(JsonElement e, Container parent)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array: return ParseContainer(e, null, parent);
                case JsonValueKind.True: return new Literal { value = true };
                case JsonValueKind.False: return new Literal { value = false };
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt32(out int i)) return new Literal { value = i };
                    return new Literal { value = (float)e.GetDouble() };
                case JsonValueKind.String:
                    string s = e.GetString();
                    if (s.StartsWith("^")) return new Literal { value = s.Substring(1) };
                    if (s == "\n") return new Literal { value = "\n" };
                    if (Commands.Contains(s)) return new Command { name = s };
                    if (Ops.Contains(s)) return new NativeOp { name = s };
                    if (UnsupportedCommands.TryGetValue(s, out var what)) return new Unsupported { what = what };
                    if (s.StartsWith("LIST_")) return new Unsupported { what = "lists (" + s + ")" };
                    return new Unsupported { what = "the command '" + s + "'" };
                case JsonValueKind.Object:
                    if (e.TryGetProperty("^->", out var dt)) return new Literal { value = new Path(dt.GetString()) };
                    if (e.TryGetProperty("->", out var dv))
                        return new Divert { target = dv.GetString(), isVariable = Flag(e, "var"), conditional = Flag(e, "c") };
                    if (e.TryGetProperty("*", out var cp))
                        return new ChoicePoint { target = cp.GetString(), flags = e.TryGetProperty("flg", out var f) ? f.GetInt32() : 0 };
                    if (e.TryGetProperty("VAR=", out var gv)) return new VarAssign { name = gv.GetString(), global = true, isNew = !Flag(e, "re") };
                    if (e.TryGetProperty("temp=", out var tv)) return new VarAssign { name = tv.GetString(), global = false, isNew = !Flag(e, "re") };
                    if (e.TryGetProperty("VAR?", out var vr)) return new VarRef { name = vr.GetString() };
                    if (e.TryGetProperty("CNT?", out var rc)) return new ReadCount { target = rc.GetString() };
                    if (e.TryGetProperty("f()", out var fc)) return new Unsupported { what = "function calls ('" + fc.GetString() + "()')" };
                    if (e.TryGetProperty("->t->", out var tt)) return new Unsupported { what = "tunnels ('-> " + tt.GetString() + " ->')" };
                    if (e.TryGetProperty("x()", out var xf)) return new Unsupported { what = "external functions ('" + xf.GetString() + "()')" };
                    if (e.TryGetProperty("^var", out _)) return new Unsupported { what = "variable pointers ('ref' parameters)" };
                    if (e.TryGetProperty("list", out _)) return new Unsupported { what = "lists (LIST values)" };
                    if (e.TryGetProperty("#", out _)) return new Unsupported { what = "tags ('#')" };
                    return new Unsupported { what = "the object " + e.GetRawText() };
                default:
                    return new Unsupported { what = "the JSON token " + e.GetRawText() };
            }
        }

        static bool Flag(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

        /// <summary>Gives every container its path (names where it has one, indices otherwise) and indexes them by path.</summary>
        public static void AssignPaths(Container c, string path, Dictionary<string, Container> byPath)
        {
            c.path = path;
            byPath[path] = c;
            for (int i = 0; i < c.content.Count; i++)
                if (c.content[i] is Container child)
                    AssignPaths(child, Pointer.Join(path, child.name ?? i.ToString(CultureInfo.InvariantCulture)), byPath);
            foreach (var kv in c.named)
                if (kv.Value.indexInParent < 0) AssignPaths(kv.Value, Pointer.Join(path, kv.Key), byPath);
        }

        /// <summary>
        /// Resolves an ink path: "a.b.3" from the root, or ".^.x" relative to the node's own container
        /// ("^" is the parent). A last component that is an index points into its container.
        /// </summary>
        public static Pointer Resolve(string path, Container root, Node from)
        {
            var parts = path.Split('.');
            Container c = root;
            int start = 0;
            if (path.StartsWith("."))
            {
                c = from is Container fc ? fc : from.parent;
                start = from is Container || parts.Length < 2 || parts[1] != "^" ? 1 : 2;
            }
            for (int k = start; k < parts.Length && c != null; k++)
            {
                string part = parts[k];
                if (int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out int idx))
                {
                    if (k == parts.Length - 1) return new Pointer(c, idx);
                    c = idx < c.content.Count ? c.content[idx] as Container : null;
                }
                else if (part == "^") c = c.parent;
                else c = c.named.TryGetValue(part, out var child) ? child : null;
            }
            if (c == null) throw new StoryException("Ink: content at path '" + path + "' not found");
            return new Pointer(c, -1);
        }

        // ---- values ----

        public static bool IsTruthy(object v)
        {
            switch (v)
            {
                case bool b: return b;
                case int i: return i != 0;
                case float f: return f != 0;
                case string s: return s.Length > 0;
                case Path p: throw new StoryException("Shouldn't use a divert target (to " + p + ") as a conditional value");
                default: return false;
            }
        }

        public static string ToText(object v)
        {
            switch (v)
            {
                case bool b: return b ? "true" : "false";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case Path p: return "DivertTargetValue(" + p + ")";
                default: return v?.ToString() ?? "";
            }
        }

        static int Rank(object v) => v is bool ? 0 : v is int ? 1 : v is float ? 2 : v is string ? 3 : 4;
        static int AsInt(object v) => v is bool b ? (b ? 1 : 0) : (int)v;
        static double AsNumber(object v) => v is float f ? f : AsInt(v);

        // Bools count as 0/1 in arithmetic; an int meeting a float gives a float; comparisons and logic give bools.
        public static object Unary(string op, object v)
        {
            if (v is bool b && op == "!") return !b;
            if (Rank(v) > 2) throw new StoryException("Ink: can't apply '" + op + "' to " + ToText(v));
            bool isFloat = v is float;
            double x = AsNumber(v);
            switch (op)
            {
                case "_": return isFloat ? (object)(float)-x : -AsInt(v);
                case "!": return x == 0;
                case "FLOOR": return isFloat ? (object)(float)Math.Floor(x) : AsInt(v);
                case "CEILING": return isFloat ? (object)(float)Math.Ceiling(x) : AsInt(v);
                case "INT": return (int)x;
                default: return (float)x;   // FLOAT
            }
        }

        public static object Binary(string op, object a, object b)
        {
            int rank = Math.Max(Rank(a), Rank(b));
            if (rank == 4 && (op == "==" || op == "!=")) return Equals(a, b) == (op == "==");
            if (rank == 3)
            {
                string x = ToText(a), y = ToText(b);
                switch (op)
                {
                    case "+": return x + y;
                    case "==": return x == y;
                    case "!=": return x != y;
                    case "?": return x.Contains(y);
                    case "!?": return !x.Contains(y);
                }
            }
            else if (rank < 3)
            {
                bool isFloat = rank == 2;
                double x = AsNumber(a), y = AsNumber(b);
                object Num(double r) => isFloat ? (object)(float)r : (int)r;
                switch (op)
                {
                    case "+": return Num(x + y);
                    case "-": return Num(x - y);
                    case "*": return Num(x * y);
                    case "/": return isFloat ? (object)(float)(x / y) : AsInt(a) / AsInt(b);
                    case "%": return isFloat ? (object)(float)(x % y) : AsInt(a) % AsInt(b);
                    // Always gives a float, even for two ints. Ink's runtime keeps POW of two ints
                    // an int, so 2 POW 3 is 8 there and 8.0 here.
                    case "POW": return (float)Math.Pow(x, y);
                    case "MIN": return Num(Math.Min(x, y));
                    case "MAX": return Num(Math.Max(x, y));
                    case "==": return x == y;
                    case "!=": return x != y;
                    case "<": return x < y;
                    case ">": return x > y;
                    case "<=": return x <= y;
                    case ">=": return x >= y;
                    case "&&": return x != 0 && y != 0;
                    case "||": return x != 0 || y != 0;
                }
            }
            throw new StoryException("Ink: can't apply '" + op + "' to " + ToText(a) + " and " + ToText(b));
        }

        /// <summary>Same type and same value (an int 1 and a float 1 differ).</summary>
        public static bool SameValue(object a, object b) => a != null && b != null && a.GetType() == b.GetType() && a.Equals(b);
    }
}
