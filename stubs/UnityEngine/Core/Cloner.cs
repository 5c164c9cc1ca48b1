// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // Instantiate: a copy of the GameObject tree with new components whose serialized fields are copied;
    // references to objects inside the tree point at their clones, others are kept; serializable class
    // instances, arrays and lists are copied deeply; UnityEvents keep their listeners (remapped likewise).
    internal sealed class Cloner
    {
        readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        readonly List<(Component from, Component to)> pairs = new List<(Component, Component)>();

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var cloner = new Cloner();
            switch (original)
            {
                case GameObject go: return cloner.CloneTree(go, parent);
                case Component c: cloner.CloneTree(c.gameObject, parent); return cloner.map[c];
                case ScriptableObject so:
                    var copy = (ScriptableObject)SerializedFields.Create(so.GetType());
                    cloner.map[so] = copy;
                    cloner.CopyFields(so, copy, 0);
                    copy.name = so.name + "(Clone)";
                    return copy;
                // Any other Object type throws here, whereas Unity's Instantiate also copies
                // assets such as materials and meshes.
                default: throw new NotSupportedException("Instantiate of " + original.GetType());
            }
        }

        GameObject CloneTree(GameObject original, Transform parent)
        {
            var root = CloneObject(original);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour b) ((Behaviour)to).enabledState = b.enabledState;
                CopyFields(from, to, 0);
            }
            var t = root.transform;
            if (parent != null) { t.parentTransform = parent; parent.children.Add(t); } // keeps local values
            else { t.localPosition = original.transform.position; t.localRotation = original.transform.rotation; t.localScale = original.transform.lossyScale; }
            PlayerLoop.Refresh(root);
            return root;
        }

        GameObject CloneObject(GameObject original)
        {
            var go = new GameObject(original.name, original.transform.GetType()) { layer = original.layer };
            go.activeSelfState = original.activeSelfState;
            Transform from = original.transform, to = go.transform;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            map[original] = go;
            map[from] = to;
            pairs.Add((from, to));
            foreach (var c in original.components)
            {
                if (c is Transform) continue;
                var copy = go.AddComponentQuiet(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in original.transform.children)
            {
                var childCopy = CloneObject(child.gameObject).transform;
                childCopy.parentTransform = to;
                to.children.Add(childCopy);
            }
            return go;
        }

        void CopyFields(object from, object to, int depth)
        {
            foreach (var f in SerializedFields.Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), depth));
        }

        object Copy(object value, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case string _: return value;
                case Delegate d: return Remap(d);
                case UnityEventBase e:
                    var ev = (UnityEventBase)SerializedFields.Create(e.GetType());
                    ev.calls = new List<Delegate>();
                    foreach (var call in e.calls) ev.calls.Add(Remap(call));
                    CopyFields(e, ev, depth + 1);
                    return ev;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), depth + 1), i);
                    return array;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (SerializedFields.IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Copy(item, depth + 1));
                return list;
            }
            if (type.IsValueType)
            {
                if (type.Assembly != typeof(Object).Assembly) CopyFields(value, value, depth + 1); // a boxed copy already
                return value;
            }
            if (!SerializedFields.IsSerializable(type, false) || depth > 10) return value;
            var copy = SerializedFields.Create(type);
            CopyFields(value, copy, depth + 1);
            return copy;
        }

        Delegate Remap(Delegate d)
        {
            Delegate result = null;
            foreach (var single in d.GetInvocationList())
                result = Delegate.Combine(result, single.Target is Object o && map.TryGetValue(o, out var clone)
                    ? Delegate.CreateDelegate(single.GetType(), clone, single.Method)
                    : single);
            return result;
        }
    }
}
