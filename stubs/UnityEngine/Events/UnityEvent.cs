// Stands in for the Unity engine: UnityEvent with persistent (prefab) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A listener set in a prefab: a public method (0 or 1 argument) on a component.
    internal sealed class PersistentCall
    {
        public Object target;
        public MethodInfo method;
        public object arg;
        public bool hasArg;

        public PersistentCall Retarget(Dictionary<Object, Object> map)
        {
            return new PersistentCall { target = map.TryGetValue(target, out Object t) ? t : target, method = method, arg = arg, hasArg = hasArg };
        }

        public void Invoke(object eventArg, bool hasEventArg)
        {
            if (target == null)
            {
                return;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { hasArg || !hasEventArg ? arg : eventArg };
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<PersistentCall> persistent = new List<PersistentCall>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (PersistentCall p in persistent.ToArray())
            {
                p.Invoke(null, false);
            }
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// Only calls set in the prefab run here: this class keeps no runtime listener list, unlike
        /// Unity's, which also has AddListener.
        /// </summary>
        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall p in persistent.ToArray())
            {
                p.Invoke(arg0, true);
            }
        }
    }
}
