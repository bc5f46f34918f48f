// Stands in for the Unity engine: Component, Behaviour and MonoBehaviour with their messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField.transformField;

        public T GetComponent<T>() => gameObjectField.GetComponent<T>();
        public T[] GetComponents<T>() => gameObjectField.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        mb.DoEnable();
                    }
                    else
                    {
                        mb.DoDisable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        [NonSerialized] internal bool awoken, started, enabledNow;

        // Finds a message by name on the most-derived type first, private ones included.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (messages)
            {
                if (!messages.TryGetValue((type, name), out MethodInfo m))
                {
                    for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    messages[(type, name)] = m;
                }
                return m;
            }
        }

        internal void Send(string message)
        {
            MethodInfo m = FindMethod(GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object r = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message that returns an IEnumerator is run as a coroutine in this stub,
                // while Unity does not run Awake or OnEnable as coroutines.
                if (r is IEnumerator e)
                {
                    StartCoroutine(e);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        internal void DoAwake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
        }

        internal void DoEnable()
        {
            if (!enabledNow && !destroyed)
            {
                enabledNow = true;
                Send("OnEnable");
            }
        }

        internal void DoDisable()
        {
            if (enabledNow)
            {
                enabledNow = false;
                Send("OnDisable");
            }
        }

        internal void Kill()
        {
            DoDisable();
            PlayerLoop.StopCoroutines(this);
            if (awoken && !destroyed)
            {
                Send("OnDestroy");
            }
            destroyed = true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(this, routine);
        }
    }
}
