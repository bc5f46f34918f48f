// Stands in for the Unity engine: Resources over the JSON/text files in Resources/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Message(so, "Awake");
            Message(so, "OnEnable");
            return so;
        }

        internal static void Message(ScriptableObject so, string name)
        {
            try
            {
                MonoBehaviour.FindMethod(so.GetType(), name)?.Invoke(so, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (!cache.TryGetValue(path, out Object obj))
            {
                string file = Path.Combine(Root, path);
                if (File.Exists(file + ".json"))
                {
                    obj = AssetReader.Read(file + ".json", path);
                }
                else if (File.Exists(file + ".txt") || File.Exists(file + ".ini"))
                {
                    obj = cache[path] = new TextAsset(File.ReadAllText(File.Exists(file + ".txt") ? file + ".txt" : file + ".ini")) { name = Path.GetFileName(path) };
                }
            }
            // A missing art asset gives a blank placeholder with the asked name here, unlike
            // Unity, where Resources.Load gives null for a missing asset.
            if (obj == null && IsArt(type))
            {
                return Placeholder(type, Path.GetFileName(path));
            }
            return type.IsInstanceOfType(obj) ? obj : null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // Loads at once and returns a request that is already done, unlike Unity, which loads
            // over later frames.
            return new ResourceRequest { asset = Load(path), progress = 1, isDone = true };
        }

        // Loaded assets stay cached, so a later Load gives the same object.
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { progress = 1, isDone = true };

        // Art (sprites, meshes, materials, clips, fonts...) is a blank placeholder named as asked.
        internal static bool IsArt(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type)
                && !typeof(Component).IsAssignableFrom(type) && type != typeof(TextAsset) && type != typeof(ScriptableObject) && !type.IsAbstract;
        }

        internal static Object Placeholder(Type type, string name)
        {
            if (!placeholders.TryGetValue((type, name), out Object o))
            {
                o = placeholders[(type, name)] = (Object)Activator.CreateInstance(type, true);
                o.name = name;
            }
            return o;
        }
    }
}
