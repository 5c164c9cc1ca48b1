// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfState = true;
        internal bool isAsset; // root of a prefab asset (EngineHost.NewPrefab): outside the world, gets no messages
        public int layer { get; set; }
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }
        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            transform = (Transform)Activator.CreateInstance(transformType, true);
            transform.gameObject = this;
            components.Add(transform);
            PlayerLoop.Register(this);
        }

        internal GameObject Root { get { var t = transform; while (t.parentTransform != null) t = t.parentTransform; return t.gameObject; } }
        internal bool InWorld => !destroyed && !Root.isAsset;

        public bool activeSelf => activeSelfState;
        public bool activeInHierarchy => activeSelfState && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfState) return;
            activeSelfState = value;
            PlayerLoop.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Components listed in [RequireComponent] on the added type are not added here, unlike
        /// Unity, which adds them along with it.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var c = AddComponentQuiet(componentType);
            SerializedFields.FillNulls(c);
            PlayerLoop.Refresh(c);
            return c;
        }

        // Creates the component without sending messages (Instantiate copies fields first).
        internal Component AddComponentQuiet(Type type)
        {
            if (type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: can't add " + type);
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            PlayerLoop.Register(c);
            return c;
        }

        // AddComponent<RectTransform>() replaces the Transform, as in Unity.
        Transform ReplaceTransform(Type type)
        {
            var old = transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            t.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (var child in t.children) child.parentTransform = t;
            old.children.Clear();
            old.destroyed = true;
            components[0] = t;
            transform = t;
            return t;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var list = new List<T>(); foreach (var c in components) if (c is T t) list.Add(t); return list.ToArray(); }

        // The object itself is always searched; children only when active unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            foreach (var c in go.components) if (c is T t) list.Add(t);
            foreach (var child in go.transform.children)
                if (includeInactive || child.gameObject.activeSelfState) Collect(child.gameObject, list, includeInactive);
        }

        // The object itself is always searched; parents only when active unless includeInactive.
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var found = GetComponent<T>();
            if (found != null) return found;
            for (var p = transform.parentTransform; p != null; p = p.parentTransform)
            {
                if (!includeInactive && !p.gameObject.activeInHierarchy) continue;
                found = p.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }
}
