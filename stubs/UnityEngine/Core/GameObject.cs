// Stands in for the Unity engine: GameObject, its components, activation and the scene's live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Plane = 4 }

    public sealed class GameObject : Object
    {
        // Live (scene) objects in creation order; prefab templates and half-built copies are not here.
        internal static readonly List<GameObject> live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeField = true;
        internal bool dormant;
        internal bool keepOnLoad;

        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public GameObject(string name) : this(name, typeof(Transform), false) { }

        internal GameObject(string name, Type transformType, bool dormant)
        {
            this.name = name;
            this.dormant = dormant;
            transformField = (Transform)AttachNew(transformType);
            if (!dormant)
            {
                live.Add(this);
            }
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        public bool activeSelf => activeField;
        public bool activeInHierarchy => !dormant && !destroyed && ActiveChain;

        // Active by the flags alone, as a prefab template's objects are too.
        internal bool ActiveChain => activeField && (transformField.parentField == null || transformField.parentField.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (activeField == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeField = value;
            if (was != activeInHierarchy)
            {
                Propagate(!was);
            }
        }

        // Awake/OnEnable or OnDisable down the tree for a change of activeInHierarchy.
        internal void Propagate(bool on)
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
            {
                if (on && activeInHierarchy)
                {
                    mb.DoAwake();
                    if (mb.enabledField && activeInHierarchy)
                    {
                        mb.DoEnable();
                    }
                }
                else if (!on)
                {
                    mb.DoDisable();
                    PlayerLoop.StopCoroutines(mb);
                }
            }
            foreach (Transform child in transformField.children.ToArray())
            {
                if (child.gameObject.activeField)
                {
                    child.gameObject.Propagate(on);
                }
            }
        }

        // A finished copy comes alive: Awake/OnEnable where active.
        internal void ActivateTree()
        {
            Wake(this);
            if (activeInHierarchy)
            {
                Propagate(true);
            }
        }

        static void Wake(GameObject go)
        {
            go.dormant = false;
            live.Add(go);
            foreach (Transform child in go.transformField.children)
            {
                Wake(child.gameObject);
            }
        }

        internal Component AttachNew(Type type)
        {
            Component c = (Component)Cloner.New(type);
            c.gameObjectField = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transformField))
                {
                    transformField.ReplaceWith((Transform)Activator.CreateInstance(type, true));
                }
                return transformField;
            }
            // Only the first required type of each RequireComponent attribute is added here, while
            // Unity also adds the second and third types it names.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            Component c = AttachNew(type);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.DoAwake();
                if (mb.enabledField && activeInHierarchy)
                {
                    mb.DoEnable();
                }
            }
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'.");
                return;
            }
            if (c is MonoBehaviour mb)
            {
                mb.Kill();
            }
            c.destroyed = true;
            components.Remove(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return Tree(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        // This object and its descendants, depth first; the inactive ones only if asked.
        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transformField.children.ToArray())
            {
                foreach (GameObject g in child.gameObject.Tree(includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal void DestroyTree()
        {
            if (destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Propagate(false);
            }
            Kill();
            transformField.parentField?.children.Remove(transformField);
        }

        void Kill()
        {
            foreach (Transform child in transformField.children.ToArray())
            {
                child.gameObject.Kill();
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.Kill();
                }
                c.destroyed = true;
            }
            destroyed = true;
            live.Remove(this);
        }

        internal static IEnumerable<GameObject> Roots => live.Where(g => g.transformField.parentField == null);

        public static GameObject Find(string name)
        {
            if (!name.Contains('/'))
            {
                return live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            }
            string[] parts = name.TrimStart('/').Split('/', 2);
            IEnumerable<GameObject> starts = name.StartsWith("/") ? Roots : Roots.Concat(live);
            foreach (GameObject g in starts.Where(g => g.name == parts[0] && g.activeInHierarchy))
            {
                Transform t = parts.Length == 1 ? g.transformField : g.transformField.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws for a tag
        /// missing from the tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => live.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().material = new Material { name = "Default-Material" };
            go.AddComponent<MeshCollider>();
            return go;
        }
    }
}
