// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

#pragma warning disable SYSLIB0050 // IsNotSerialized / TypeAttributes.Serializable: how [NonSerialized] and [Serializable] are read

namespace UnityEngine
{
    // Which fields Unity's serializer keeps (used by Instantiate, JsonUtility and new components):
    // instance fields, not readonly / const / [NonSerialized], that are public or [SerializeField]
    // (in the engine stand-ins: every field of their data classes and structs, and in their components
    // also the backing fields of public auto-properties), of a serializable type:
    // primitives, enums, strings, UnityEngine.Object references, [Serializable] classes and structs
    // (not System's), and one-dimensional arrays or List<> of those. Dictionaries, delegates, interfaces: no.
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        static bool StopsWalk(Type t) => t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object)
            || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)
            || t == typeof(Transform) || t == typeof(UnityEventBase);

        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var found)) return found;
                var list = new List<FieldInfo>();
                for (var t = type; !StopsWalk(t); t = t.BaseType)
                {
                    var declared = new List<FieldInfo>();
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsNotSerialized && Kept(t, f) && IsSerializable(f.FieldType, true)) declared.Add(f);
                    list.InsertRange(0, declared);
                }
                return cache[type] = list.ToArray();
            }
        }

        static bool Kept(Type t, FieldInfo f)
        {
            if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) return true;
            if (t.Assembly != engine) return false;
            if (!typeof(Object).IsAssignableFrom(t)) return true;
            if (!f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField")) return false;
            var p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            return p != null && p.SetMethod != null && p.SetMethod.IsPublic;
        }

        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (IsList(t)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        // Unity's serializer has no null for these: strings become "", arrays and lists empty, serializable
        // classes default instances (as on a component added by AddComponent or an asset made by CreateInstance).
        internal static void FillNulls(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (depth < 7) v = Create(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (!(v is string) && !(v is IList)) FillNulls(v, depth + 1);
            }
        }
    }
}
