// Stands in for the Unity engine: JsonUtility (Unity's field rules) on Newtonsoft.Json, and PlayerPrefs in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Public and [SerializeField] fields of serialisable types, no properties; enums as numbers.
        sealed class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) => Cloner.Fields(type).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        // Only objects serialise; anything else gives "{}" as in Unity.
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null || obj is string || obj.GetType().IsPrimitive)
            {
                return obj == null ? "" : "{}";
            }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentException("JSON parse error: The document is empty.");
            }
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> prefs;
        static string loadedFrom;

        /// <summary>
        /// Prefs live in a JSON file named by UNITY_PLAYERPREFS or under the user profile, unlike
        /// Unity, which uses each platform's own store, such as the registry or a plist; if the
        /// path changes, the file is read again on the next access.
        /// </summary>
        static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is string p && p != ""
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fiendlegion", "playerprefs.json");

        static Dictionary<string, JToken> Prefs
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) : new Dictionary<string, JToken>();
                }
                return prefs;
            }
        }

        /// <summary>
        /// Every Set writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until PlayerPrefs.Save or the application quits.
        /// </summary>
        static void Set(string key, JToken value)
        {
            Prefs[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }
    }
}
