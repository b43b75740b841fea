// Stand-in for UnityEngine.Events (UnityAction, UnityEvent and generic forms): listener lists that AddListener/RemoveListener edit and Invoke really calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time: unlike Unity's UnityEventBase, this stub keeps no
        /// persistent listeners set up in the editor, so Invoke calls just these.
        /// </summary>
        readonly List<Delegate> listeners = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) listeners.Add(call); }
        protected void RemoveCall(Delegate call) { listeners.RemoveAll(d => d.Equals(call)); }
        // A copy, so listeners added or removed during Invoke take effect from the next Invoke.
        protected Delegate[] GetCalls() { return listeners.ToArray(); }

        public void RemoveAllListeners() { listeners.Clear(); }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (Delegate d in GetCalls()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in GetCalls()) ((UnityAction<T0>)d)(arg0); }
    }
}
