// Stand-in for the Unity engine (coroutines, yield instructions, AsyncOperation, Invoke): coroutines step after Update on the frame clock; Invoke calls methods by name when due.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Scaled, Async, EndOfFrame, Fixed, Routine }
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal Coroutine m_Child;
        internal List<Coroutine> m_Waiters;
        internal Wait m_Kind;
        internal int m_Frame;
        internal float m_Until;
        internal object m_Wait;
        internal bool m_Done;
        internal Coroutine() { }
    }

    /// An operation that finishes on a later frame; the player loop ticks it at the start of each frame.
    public class AsyncOperation : YieldInstruction
    {
        internal float m_Progress;
        internal bool m_Done;
        internal bool m_Allow = true;
        /// <summary>
        /// Nothing here lets a caller add to this callback; Unity exposes it as the public
        /// completed event.
        /// </summary>
        Action<AsyncOperation> m_Completed;

        public bool isDone { get { return IsDoneNow(); } }
        public float progress { get { return m_Done ? 1f : m_Progress; } }
        public bool allowSceneActivation { get { return m_Allow; } set { m_Allow = value; } }

        internal virtual bool IsDoneNow() { return m_Done; }
        /// Called once per frame until it returns true.
        internal virtual bool Tick() { Complete(); return true; }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null)
            {
                try { c(this); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        internal void Enqueue() { AsyncOps.Add(this); }
    }

    /// <summary>
    /// This stub has no asset property, unlike Unity's ResourceRequest, which gives the loaded
    /// object through asset.
    /// </summary>
    public class ResourceRequest : AsyncOperation
    {
    }

    internal static class AsyncOps
    {
        static readonly List<AsyncOperation> s_Ops = new List<AsyncOperation>();
        internal static void Add(AsyncOperation op) { s_Ops.Add(op); }
        internal static void TickAll()
        {
            foreach (AsyncOperation op in s_Ops.ToArray())
            {
                bool finished;
                try { finished = op.Tick(); }
                catch (Exception e) { Debug.LogException(e); finished = true; }
                if (finished) s_Ops.Remove(op);
            }
        }
        internal static void Clear() { s_Ops.Clear(); }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        internal static int s_FixedStep;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null) return null;
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine '" + (methodName ?? routine.GetType().Name) + "' couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_All.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                bool more;
                try { more = c.m_Routine.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c, true);
                    return;
                }
                if (c.m_Done) return;
                if (!more) { Finish(c, true); return; }
                object y = c.m_Routine.Current;
                if (y is IEnumerator nested)
                {
                    Coroutine child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested };
                    s_All.Add(child);
                    c.m_Child = child;
                    Step(child);
                    if (child.m_Done) { c.m_Child = null; continue; }
                    WaitOn(c, child);
                    return;
                }
                SetWait(c, y);
                return;
            }
        }

        static void WaitOn(Coroutine c, Coroutine other)
        {
            c.m_Kind = Coroutine.Wait.Routine;
            c.m_Wait = other;
            if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
            other.m_Waiters.Add(c);
        }

        static void SetWait(Coroutine c, object y)
        {
            c.m_Wait = y;
            c.m_Frame = Time.frameCount + 1;
            if (y is WaitForSeconds w) { c.m_Kind = Coroutine.Wait.Scaled; c.m_Until = Time.time + w.m_Seconds; }
            else if (y is WaitForEndOfFrame) { c.m_Kind = Coroutine.Wait.EndOfFrame; c.m_Frame = PlayerLoop.s_InFrame ? Time.frameCount : Time.frameCount + 1; }
            else if (y is WaitForFixedUpdate) { c.m_Kind = Coroutine.Wait.Fixed; c.m_Frame = s_FixedStep + 1; }
            else if (y is AsyncOperation) c.m_Kind = Coroutine.Wait.Async;
            else if (y is Coroutine other && !other.m_Done) WaitOn(c, other);
            else c.m_Kind = Coroutine.Wait.Frame;
        }

        static void Finish(Coroutine c, bool natural)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            if (c.m_Child != null) { Finish(c.m_Child, false); c.m_Child = null; }
            List<Coroutine> waiters = c.m_Waiters;
            c.m_Waiters = null;
            if (waiters == null) return;
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done || w.m_Wait != c) continue;
                if (w.m_Child == c) w.m_Child = null;
                if (natural) Step(w);
                else { w.m_Kind = Coroutine.Wait.Frame; w.m_Frame = Time.frameCount + 1; }
            }
        }

        /// Resumes the coroutines whose wait is over for this phase of the frame.
        internal static void Resume(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                bool ready;
                switch (c.m_Kind)
                {
                    case Coroutine.Wait.Frame: ready = phase == Coroutine.Wait.Frame && Time.frameCount >= c.m_Frame; break;
                    case Coroutine.Wait.Scaled: ready = phase == Coroutine.Wait.Frame && Time.frameCount >= c.m_Frame && Time.time >= c.m_Until; break;
                    case Coroutine.Wait.Async: ready = phase == Coroutine.Wait.Frame && Time.frameCount >= c.m_Frame && ((AsyncOperation)c.m_Wait).isDone; break;
                    case Coroutine.Wait.EndOfFrame: ready = phase == Coroutine.Wait.EndOfFrame && Time.frameCount >= c.m_Frame; break;
                    case Coroutine.Wait.Fixed: ready = phase == Coroutine.Wait.Fixed && s_FixedStep >= c.m_Frame; break;
                    default: ready = false; break;
                }
                if (ready) Step(c);
            }
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && ReferenceEquals(c.m_Owner, owner)) Finish(c, false);
        }
        internal static void Compact() { s_All.RemoveAll(c => c.m_Done); }
        internal static void Clear() { s_All.Clear(); s_FixedStep = 0; }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour owner; public string name; public float due; public float rate; public bool cancelled; }
        static readonly List<Entry> s_List = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float rate)
        {
            s_List.Add(new Entry { owner = owner, name = name, due = Time.time + Math.Max(0f, time), rate = rate });
        }
        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Entry e in s_List)
                if (ReferenceEquals(e.owner, owner) && (name == null || e.name == name)) e.cancelled = true;
        }
        internal static void Run()
        {
            foreach (Entry e in s_List.ToArray())
            {
                if (e.cancelled || Object.IsDead(e.owner)) { e.cancelled = true; continue; }
                for (int n = 0; n < 100 && !e.cancelled && Time.time >= e.due; n++)
                {
                    System.Reflection.MethodInfo m = Messages.FindForCall(e.owner.GetType(), e.name, null);
                    if (m == null || m.GetParameters().Length != 0)
                    {
                        Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                        e.cancelled = true;
                        break;
                    }
                    if (e.rate > 0f) e.due += e.rate; else e.cancelled = true;
                    Messages.Call(e.owner, m, null);
                    if (Object.IsDead(e.owner)) e.cancelled = true;
                }
            }
            s_List.RemoveAll(e => e.cancelled);
        }
        internal static void Clear() { s_List.Clear(); }
    }
}
