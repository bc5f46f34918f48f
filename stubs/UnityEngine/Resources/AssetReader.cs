// Stands in for the Unity engine: reads the JSON form of assets and prefabs from Resources/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class AssetReader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        readonly string file;
        GameObject root;

        AssetReader(string file) { this.file = file; }

        // {"$type": ...} is a ScriptableObject; anything else a prefab, kept as a dormant template.
        public static Object Read(string file, string path)
        {
            AssetReader r = new AssetReader(file);
            try
            {
                JObject j = JObject.Parse(File.ReadAllText(file));
                string name = Path.GetFileName(path);
                if (j["$type"] != null)
                {
                    ScriptableObject so = (ScriptableObject)Activator.CreateInstance(r.FindType((string)j["$type"]), true);
                    so.name = name;
                    Resources.cache[path] = so;
                    r.SetMembers(so, j);
                    ScriptableObject.Message(so, "Awake");
                    ScriptableObject.Message(so, "OnEnable");
                    return so;
                }
                List<(Component, JObject)> fields = new List<(Component, JObject)>();
                r.root = r.Build(j, null, name, fields);
                Resources.cache[path] = r.root;
                foreach ((Component c, JObject data) in fields)
                {
                    r.SetMembers(c, data);
                }
                return r.root;
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot read " + file + ": " + e.Message);
                Resources.cache.Remove(path);
                return null;
            }
        }

        void Error(string message) => Debug.LogError("Resources: " + file + ": " + message);

        Type FindType(string name)
        {
            if (!types.TryGetValue(name, out Type t))
            {
                t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
                if (t == null)
                {
                    // The game's assembly may not be loaded yet: load those beside the program.
                    foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            t ??= Assembly.Load(AssemblyName.GetAssemblyName(dll)).GetType(name);
                        }
                        catch (Exception e) when (e is BadImageFormatException || e is FileNotFoundException)
                        {
                        }
                    }
                }
                types[name] = t ?? throw new TypeLoadException("unknown type " + name);
            }
            return t;
        }

        GameObject Build(JObject j, Transform parent, string name, List<(Component, JObject)> fields)
        {
            GameObject go = new GameObject((string)j["name"] ?? name, typeof(Transform), true);
            go.transform.SetParent(parent, false);
            foreach (JProperty p in j.Properties())
            {
                switch (p.Name)
                {
                    case "name":
                        break;
                    case "tag":
                        go.tag = (string)p.Value;
                        break;
                    case "layer":
                        go.layer = p.Value.Type == JTokenType.String ? LayerMask.NameToLayer((string)p.Value) : (int)p.Value;
                        break;
                    case "active":
                        go.activeField = (bool)p.Value;
                        break;
                    case "components":
                        foreach (JObject c in p.Value)
                        {
                            Type t = FindType((string)c["$type"]);
                            Component comp = go.components.FirstOrDefault(x => x.GetType() == t) ?? go.AddComponent(t);
                            fields.Add((comp, c));
                        }
                        break;
                    case "children":
                        foreach (JObject c in p.Value)
                        {
                            if (c["prefab"] != null)
                            {
                                // A nested prefab: a copy of that prefab's tree, its own references kept inside it.
                                GameObject nested = Cloner.CloneTree(Resources.Load<GameObject>((string)c["prefab"]), new Dictionary<Object, Object>());
                                nested.transform.SetParent(go.transform, false);
                                nested.activeField = c["active"] == null || (bool)c["active"];
                                continue;
                            }
                            Build(c, go.transform, null, fields);
                        }
                        break;
                    default:
                        Error("unknown key '" + p.Name + "' on object '" + go.name + "'");
                        break;
                }
            }
            return go;
        }

        // Fields by Unity's rules; engine-side types also take their public properties.
        void SetMembers(object target, JObject j)
        {
            Type type = target.GetType();
            foreach (JProperty p in j.Properties())
            {
                if (p.Name == "$type")
                {
                    continue;
                }
                FieldInfo f = Cloner.Fields(type).FirstOrDefault(x => x.Name == p.Name);
                PropertyInfo prop = f != null || type.Assembly != typeof(Object).Assembly ? null : type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType));
                }
                else if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, Convert(p.Value, prop.PropertyType));
                }
                else
                {
                    // A key that matches no field or writable property is logged as an error in
                    // this stub, while Unity drops serialized data that matches no field without a
                    // message.
                    Error("unknown key '" + p.Name + "' for " + type.FullName);
                }
            }
        }

        object Convert(JToken v, Type t)
        {
            if (v.Type == JTokenType.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t.IsEnum)
            {
                return v.Type == JTokenType.String ? Enum.Parse(t, (string)v) : Enum.ToObject(t, (long)v);
            }
            if (t.IsPrimitive || t == typeof(string))
            {
                return v.ToObject(t);
            }
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Quaternion) || t == typeof(Color))
            {
                float[] a = v.ToObject<float[]>();
                float At(int i, float d) => i < a.Length ? a[i] : d;
                if (t == typeof(Quaternion))
                {
                    return a.Length == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(a[0], a[1], a[2], a[3]);
                }
                if (t == typeof(Color))
                {
                    return new Color(a[0], a[1], a[2], At(3, 1));
                }
                return t == typeof(Vector2) ? new Vector2(a[0], a[1]) : (object)new Vector3(a[0], a[1], At(2, 0));
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Reference((string)v, t);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(t))
            {
                UnityEventBase e = (UnityEventBase)Activator.CreateInstance(t);
                foreach (JObject call in v)
                {
                    e.persistent.Add(Call(call));
                }
                return e;
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (JToken x in v)
                {
                    list.Add(Convert(x, item));
                }
                if (!t.IsArray)
                {
                    return list;
                }
                Array arr = Array.CreateInstance(item, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (v is JObject o)
            {
                object n = Cloner.New(t);
                SetMembers(n, o);
                return n;
            }
            return v.ToObject(t);
        }

        // "#A/B" is the object at A/B in this prefab ("#" its root); a plain string a Resources path;
        // art named by a plain string is a placeholder. The field's type picks the component.
        Object Reference(string s, Type t)
        {
            Object o;
            if (s.StartsWith("#"))
            {
                Transform at = root == null ? null : s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1));
                o = at == null ? null : Pick(at.gameObject, t);
            }
            else if (Resources.IsArt(t))
            {
                o = Resources.Placeholder(t, s);
            }
            else
            {
                Object loaded = Resources.Load(s);
                o = loaded is GameObject go ? Pick(go, t) : t.IsInstanceOfType(loaded) ? loaded : null;
            }
            if (o == null)
            {
                Error("no " + t.Name + " at '" + s + "'");
            }
            return o;
        }

        static Object Pick(GameObject go, Type t) => t == typeof(GameObject) || t == typeof(Object) ? go : go.GetComponent(t);

        // {"target": "#Path", "method": "Login", "arg": 1}: the component at Path that has the method.
        PersistentCall Call(JObject j)
        {
            GameObject go = (GameObject)Reference((string)j["target"], typeof(GameObject));
            string name = (string)j["method"];
            foreach (Component c in go.components)
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length == (j["arg"] != null ? 1 : 0) ? 0 : 1).FirstOrDefault();
                if (m != null)
                {
                    Type pt = m.GetParameters().FirstOrDefault()?.ParameterType;
                    bool hasArg = j["arg"] != null && pt != null;
                    object arg = hasArg ? Convert(j["arg"], pt) : pt != null && pt.IsValueType ? Activator.CreateInstance(pt) : null;
                    return new PersistentCall { target = c, method = m, hasArg = hasArg, arg = arg };
                }
            }
            throw new MissingMethodException("no component on '" + go.name + "' has a public method " + name);
        }
    }
}
