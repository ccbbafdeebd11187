// Stand-in for Unity's UnityEvent/UnityAction: listeners invoked in order (listeners the host adds are copied by Instantiate, retargeted to the clone).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners run in the order added, and each exception is logged so later listeners still run;
    /// UnityEvent&lt;T0&gt; has no RemoveListener here, unlike Unity's.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        protected void Fire(Action<Delegate> invoke)
        {
            foreach (var d in calls.ToArray())
                try { invoke(d); } catch (Exception e) { Debug.LogException(e); }
        }
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() => Fire(d => ((UnityAction)d)());
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 a) => Fire(d => ((UnityAction<T0>)d)(a));
    }
}
