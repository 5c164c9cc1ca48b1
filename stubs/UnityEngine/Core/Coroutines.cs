// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested, as Unity does).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int lastStepFrame = -1;
        internal double resumeTime = double.NaN;
        internal Coroutine waitingFor;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine() { }

        internal void Stop() { if (done) return; done = true; stack.Clear(); WakeWaiters(); }

        void WakeWaiters()
        {
            var list = waiters.ToArray();
            waiters.Clear();
            foreach (var w in list) if (!w.done && w.waitingFor == this) { w.waitingFor = null; w.Step(); }
        }

        // Runs until the next yield that waits; null waits a frame, WaitForSeconds its time, a Coroutine its end.
        internal void Step()
        {
            if (done) return;
            lastStepFrame = Time.frameCount;
            resumeTime = double.NaN;
            while (stack.Count > 0)
            {
                if (done || owner.destroyed) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: resumeTime = PlayerLoop.time + w.seconds; return;
                    case Coroutine c when !c.done: waitingFor = c; c.waiters.Add(this); return;
                    case Coroutine _: continue;
                    default: return; // null and anything else: the next frame
                }
            }
            done = true;
            WakeWaiters();
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            c.Step();
            return c;
        }

        // Stops the owner's coroutines started with this enumerator, or all of them when routine is null.
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.ToArray())
                if (c.owner == (object)owner && (routine == null || c.root == routine)) c.Stop();
        }

        // Each frame after Update: resumes those waiting a frame or whose seconds are up.
        internal static void Step()
        {
            foreach (var c in running.ToArray())
            {
                if (c.done || c.waitingFor != null || c.lastStepFrame >= Time.frameCount) continue;
                if (double.IsNaN(c.resumeTime) || c.resumeTime <= PlayerLoop.time + 1e-6) c.Step();
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Reset()
        {
            foreach (var c in running) c.done = true;
            running.Clear();
        }
    }
}
