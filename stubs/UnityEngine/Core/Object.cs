// Stands in for the Unity engine: the base of every engine object, with destroy/instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] string _name = "";
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool pendingDestroy;

        public string name
        {
            get { return this is Component c ? c.gameObject._name : _name; }
            set
            {
                if (this is Component c)
                {
                    c.gameObject._name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        // Identity, so that destroyed objects stay apart as dictionary keys.
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        // Destroyed at the end of the frame (or after t seconds), as Unity does.
        public static void Destroy(Object obj, float t = 0)
        {
            if (IsNull(obj) || obj.pendingDestroy)
            {
                return;
            }
            obj.pendingDestroy = true;
            PlayerLoop.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else if (obj is Component c)
            {
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // A child's root is marked here, so the whole hierarchy is kept. Unity only keeps
                // root GameObjects this way and warns when it is given a child.
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, null);

        // The copy keeps its local placement under the parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Copy(original, null, t => { t.position = position; t.rotation = rotation; });

        // A deep copy of the whole hierarchy; references into it point at the copy, others stay.
        static Object Copy(Object original, Transform parent, Action<Transform> place)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                ScriptableObject clone = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Cloner.CopyFields(so, clone, new Dictionary<Object, Object>());
                clone.name = so.name + "(Clone)";
                return clone;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            else if (place == null && source.transform.parent != null)
            {
                copy.transform.position = source.transform.position;
                copy.transform.rotation = source.transform.rotation;
            }
            place?.Invoke(copy.transform);
            copy.ActivateTree();
            return map[original];
        }
    }
}
