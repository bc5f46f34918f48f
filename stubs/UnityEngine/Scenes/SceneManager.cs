// Stands in for the Unity engine: scenes, built from the table the host registers (stand-in only: AddScene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Holds only a name here; Unity's Scene also has a handle, path, build index and more.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in only: the host's table of scenes; the index is the order of registration.
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>
        /// Builds the scene at once, unlike Unity, where LoadScene finishes in the next frame; an
        /// unknown name logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(string sceneName) => Load(Index(sceneName));

        // Loads a frame later, and only once allowSceneActivation is set.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int index = Index(sceneName);
            if (index < 0)
            {
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            Action<float> tick = null;
            tick = dt =>
            {
                op.progress = 0.9f;
                if (op.allowSceneActivation)
                {
                    PlayerLoop.Frame -= tick;
                    Load(index);
                    op.progress = 1;
                    op.isDone = true;
                }
            };
            PlayerLoop.Frame += tick;
            return op;
        }

        static int Index(string name)
        {
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            }
            return index;
        }

        static void Load(int index)
        {
            if (index < 0 || index >= scenes.Count)
            {
                return;
            }
            foreach (GameObject root in GameObject.Roots.Where(g => !g.keepOnLoad).ToArray())
            {
                Object.DestroyImmediate(root);
            }
            scenes[index].build();
            sceneLoaded?.Invoke(new Scene { name = scenes[index].name }, LoadSceneMode.Single);
        }
    }
}
