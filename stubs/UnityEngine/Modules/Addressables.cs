// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations): written for this project, only the members its scripts call.
// Assets come from a registry the host fills (Addressables.Register); a load or instantiation completes on the
// engine's next frame, and a Completed handler added after that is called at the end of the frame it was added in.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        string m_AssetGUID = "";
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public virtual string AssetGUID => m_AssetGUID;
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key}, Type={type}") { }
    }

    public static class Addressables
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        internal static void Install()
        {
            PlayerLoop.earlyUpdate += Operation.CompletePending;
            PlayerLoop.onReset += () => { registry.Clear(); Operation.Reset(); };
        }

        // Host-only: makes `asset` loadable by `guid` (the AssetReference's AssetGUID or a string key).
        public static void Register(string guid, Object asset) => registry[guid] = asset;

        static string KeyOf(object key) => key is AssetReference reference ? reference.AssetGUID : key?.ToString();

        static TObject Find<TObject>(object key)
        {
            registry.TryGetValue(KeyOf(key) ?? "", out var asset);
            if (asset && asset is TObject found) return found;
            if (asset is GameObject go && go.GetComponent(typeof(TObject)) is TObject component) return component;
            throw new InvalidKeyException(KeyOf(key), typeof(TObject));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            Operation<TObject>.Start(() => Find<TObject>(key));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null,
            bool instantiateInWorldSpace = false, bool trackHandle = true) =>
            Operation<GameObject>.Start(() =>
            {
                var prefab = Find<GameObject>(key);
                var instance = Object.Instantiate(prefab, parent);
                if (instantiateInWorldSpace)
                {
                    instance.transform.position = prefab.transform.position;
                    instance.transform.rotation = prefab.transform.rotation;
                }
                return instance;
            });

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid()) { Debug.LogError("Addressables.Release was called on an invalid operation handle."); return; }
            handle.op.released = true;
        }

        // Destroys the instance an InstantiateAsync handle made and releases the handle.
        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            if (!handle.IsValid()) return false;
            if (handle.op.done && handle.op.result) Object.Destroy(handle.op.result);
            handle.op.released = true;
            return true;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // The operation every copy of a handle shares.
    internal abstract class Operation
    {
        static readonly List<Operation> pending = new List<Operation>();
        internal bool done, released;

        protected static void Schedule(Operation op) => pending.Add(op);
        // Unity runs it in the LateUpdate of the current frame; here at the end of the frame's Update phase
        // (with the delayed work, just before LateUpdate), or in the next frame's when added after that.
        protected static void Defer(Action call) => PlayerLoop.AfterSeconds(call, 0);
        internal static void Reset() => pending.Clear();
        protected abstract void Complete();

        // At each frame's start: operations started before this frame complete.
        internal static void CompletePending()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var op in now)
                if (!op.released)
                    op.Complete();
        }

        protected static void Invoke(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogError(e.GetType().Name + " in an operation's Completed handler: " + e.Message + "\n" + e.StackTrace); }
        }
    }

    internal sealed class Operation<TObject> : Operation
    {
        readonly Func<TObject> work;
        internal readonly List<Action<AsyncOperationHandle<TObject>>> completed = new List<Action<AsyncOperationHandle<TObject>>>();
        internal TObject result;
        internal Exception exception;

        Operation(Func<TObject> work) { this.work = work; }

        internal static AsyncOperationHandle<TObject> Start(Func<TObject> work)
        {
            var op = new Operation<TObject>(work);
            Schedule(op);
            return new AsyncOperationHandle<TObject>(op);
        }

        protected override void Complete()
        {
            try { result = work(); }
            catch (Exception e)
            {
                exception = e;
                Debug.LogError("Operation failed: " + e.GetType().Name + ": " + e.Message);
            }
            done = true;
            var handle = new AsyncOperationHandle<TObject>(this);
            foreach (var call in completed.ToArray())
                Invoke(() => call(handle));
            completed.Clear();
        }

        internal void AddCompleted(Action<AsyncOperationHandle<TObject>> call)
        {
            if (!done) { completed.Add(call); return; }
            var handle = new AsyncOperationHandle<TObject>(this);
            Defer(() => Invoke(() => call(handle)));
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation<TObject> op;
        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        Operation<TObject> Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        // False for a default handle and once released.
        public bool IsValid() => op != null && !op.released;
        public bool IsDone => !IsValid() || op.done;
        public TObject Result => Op.result;
        public Exception OperationException => Op.exception;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Op.AddCompleted(value);
            remove => Op.completed.Remove(value);
        }
    }
}
