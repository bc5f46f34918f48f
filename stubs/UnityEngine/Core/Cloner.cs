// Stands in for the Unity engine: the serialised-field rules and the deep copy Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // The fields Unity serialises: public or [SerializeField], not static/readonly/[NonSerialized],
        // of a serialisable type. Engine-side types (this assembly) keep all their non-[NonSerialized] fields.
        public static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || !engine && (f.IsInitOnly || f.Name.Contains('<')))
                        {
                            continue;
                        }
                        if (engine && !typeof(Delegate).IsAssignableFrom(f.FieldType) || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        public static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            return IsElement(t);
        }

        static bool IsElement(Type t)
        {
            // Any [Serializable] value type passes here, so fields such as DateTime or decimal are
            // copied, which Unity's serialiser skips.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType && t.Assembly == typeof(Object).Assembly
                || (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface
                   && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray && !(t.IsGenericType && t.Namespace == "System.Collections.Generic");
        }

        // As Unity, a class without a parameterless constructor is made without running one.
        public static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        public static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject copy = Build(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                if (from is Transform ft)
                {
                    ((Transform)to).CopyLocal(ft);
                }
                else
                {
                    CopyFields(from, to, map);
                    if (from is Behaviour b)
                    {
                        ((Behaviour)to).enabledField = b.enabledField;
                    }
                }
            }
            return copy;
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name, source.transform.GetType(), true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeField = source.activeField;
            map[source] = go;
            foreach (Component c in source.components)
            {
                Component n = c is Transform ? go.transform : go.AttachNew(c.GetType());
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in source.transform.children)
            {
                Build(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            }
            return go;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            // A null field of a serializable class type stays null here, whereas Unity, which has
            // no null for such classes, gives the clone a new default instance.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : o;
            }
            if (v is Array a)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    n.SetValue(CloneValue(a.GetValue(i), map), i);
                }
                return n;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                {
                    n.Add(CloneValue(item, map));
                }
                return n;
            }
            if (v is UnityEventBase e)
            {
                UnityEventBase n = (UnityEventBase)Activator.CreateInstance(v.GetType());
                n.persistent.AddRange(e.persistent.Select(p => p.Retarget(map)));
                return n;
            }
            if (v.GetType().IsValueType && v.GetType().Assembly == typeof(Object).Assembly)
            {
                return v;
            }
            // Nesting ends only at null here, where Unity stops serialising such classes after ten
            // levels.
            if ((v.GetType().Attributes & TypeAttributes.Serializable) != 0)
            {
                object n = v.GetType().IsValueType ? v : New(v.GetType());
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }
}
