// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // Player-loop bookkeeping (see PlayerLoop).
        internal bool awoken, enableCalled, started;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual bool WantsEnabled => true;
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;

        // Setting it sends OnEnable / OnDisable when the object is active in the hierarchy.
        public bool enabled
        {
            get => enabledState;
            set { if (value == enabledState) return; enabledState = value; PlayerLoop.Refresh(this); }
        }
        public bool isActiveAndEnabled => enabledState && awoken && gameObject.activeInHierarchy;
        internal override bool WantsEnabled => enabledState;
    }

    public class MonoBehaviour : Behaviour
    {
        // The first step runs at once; the rest on the player loop. Not startable on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.Stop(this, null);
    }
}
