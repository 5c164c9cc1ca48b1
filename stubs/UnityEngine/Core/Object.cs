// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;

namespace UnityEngine
{
    // Base of everything the engine owns. A destroyed object compares equal to null, as in Unity.
    public class Object
    {
        static int nextId;
        /// <summary>
        /// IDs here count up from 1 for every object, whereas Unity gives objects created at
        /// runtime negative IDs.
        /// </summary>
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : objectName;
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else objectName = value ?? ""; }
        }

        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent);

        // Deferred to the end of the current frame inside a frame; immediate outside one (or after t seconds).
        public static void Destroy(Object obj) => PlayerLoop.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => PlayerLoop.Destroy(obj, t);
        // The stand-in has one world and loads no scenes, so every object already outlives a scene load.
        public static void DontDestroyOnLoad(Object target) { }
    }
}
