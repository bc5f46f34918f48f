// The host example: does the Unity player's part for Fiend Legion — the scenes' roots, the frames and the input device.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MeldaVik.Host
{
    /// <summary>
    /// Stateless apart from one pointer and one frame clock, which every command shares, so that
    /// enter, exit and drag state carry over from one Run call to the next.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Start registers every scene before loading this one, so this must be a registered scene
        /// name.
        /// </summary>
        public const string FirstScene = "Splash";
        /// <summary>
        /// 1/60 s, about 16.7 ms: the delta of the first frame and the pace Wait aims for between
        /// frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        // Scene name -> the project prefabs its root objects are made from. A root already there (kept across scenes) is not made twice.
        public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
        {
            { "Splash", new[] { "Prefabs/Scenes/Splash" } },
            { "Menu_UI", new[] { "Prefabs/Managers", "Prefabs/Social" } },
        };

        /// <summary>
        /// Made on the first pointer command in Run and reused after that; MoveTo, Click and Drag
        /// read and write its pointerEnter, button and pointerDrag, so the object under the pointer
        /// is kept from one command to the next.
        /// </summary>
        private static PointerEventData _pointer;
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// A value of 0 means no frame has run yet, and Frame uses this to choose FrameTime as the
        /// first delta.
        /// </summary>
        private static double _lastFrame;

        /// <summary>
        /// Each scene's builder closes over that scene's own roots array; the map scenes are added
        /// after these.
        /// </summary>
        public static void RegisterScenes()
        {
            foreach (KeyValuePair<string, string[]> scene in Scenes)
            {
                string[] roots = scene.Value;
                UnityEngine.SceneManagement.SceneManager.AddScene(scene.Key, () => Build(roots));
            }
            MapScenes.Register();
        }

        /// <summary>
        /// The "/" prefix makes GameObject.Find look at scene roots only, so a root kept from an
        /// earlier scene is reused rather than copied.
        /// </summary>
        private static void Build(string[] roots)
        {
            foreach (string path in roots)
            {
                GameObject prefab = Resources.Load<GameObject>(path);
                if (GameObject.Find("/" + prefab.name) == null)
                {
                    // The copy is renamed to the prefab's name, dropping the "(Clone)" suffix
                    // Unity adds, so the root check above and PATH lookups match it.
                    Object.Instantiate(prefab).name = prefab.name;
                }
            }
        }

        // Sets up the input device and loads the first scene.
        public static void Start()
        {
            // Run builds its pointer from EventSystem.current, so this object is kept across every
            // scene load.
            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            Object.DontDestroyOnLoad(eventSystem);
            RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene(FirstScene);
        }

        // One frame, with the real time since the last one (at most a third of a second, as Unity's maximumDeltaTime).
        public static void Frame()
        {
            double now = _clock.Elapsed.TotalSeconds;
            // After a stall the delta is capped: a 2 s gap gives 0.333 s, and a 10 ms gap gives
            // 0.01 s.
            float deltaTime = _lastFrame == 0 ? FrameTime : Mathf.Min((float)(now - _lastFrame), 1f / 3f);
            _lastFrame = now;
            PlayerLoop.Step(deltaTime);
        }

        // Runs frames in real time for the given seconds.
        public static void Wait(float seconds)
        {
            // The do-while runs at least one frame, even for 0 seconds.
            double end = _clock.Elapsed.TotalSeconds + seconds;
            do
            {
                double next = _clock.Elapsed.TotalSeconds + FrameTime;
                Frame();
                // The target time is taken before the frame, so only what is left of the 16.7 ms
                // is slept, cut to whole ms: a 5 ms frame sleeps 11 ms, and a 20 ms frame does not
                // sleep.
                int sleep = (int)((next - _clock.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0)
                {
                    Thread.Sleep(sleep);
                }
            }
            while (_clock.Elapsed.TotalSeconds < end);
        }

        // Executes one command line and returns what it printed.
        public static string Run(string command)
        {
            // A path with spaces is written in double quotes; TEXT is the rest of the line.
            string[] words = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            // Everything after PATH is joined back with single spaces: type /Form/Name big   red
            // dog gives the words type, /Form/Name and "big red dog". Runs of spaces and any
            // quotes in the text are lost.
            if (words.Length > 3 && words[0] == "type")
            {
                words = new[] { words[0], words[1], string.Join(" ", words.Skip(2)) };
            }
            // An empty or blank line prints nothing.
            if (words.Length == 0)
            {
                return string.Empty;
            }
            if (words[0] == "show")
            {
                // Without a PATH, every active root is printed.
                return Show(words.Length > 1 ? words[1] : null);
            }
            if (words[0] == "wait" && words.Length > 1)
            {
                // The number is read with invariant culture, so 0.5 is accepted and 0,5 is not; a
                // bad number throws, and Program prints the exception.
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                return string.Empty;
            }
            // Program stops the loop on quit before calling Run, so here quit only prints nothing.
            if (words[0] == "quit")
            {
                return string.Empty;
            }
            // From here on, every command needs a PATH.
            if (words.Length < 2)
            {
                return "usage: click|rclick|enter|exit PATH, drag FROM TO, type PATH TEXT, wait SECONDS, show [PATH], quit\n";
            }
            _pointer ??= new PointerEventData(EventSystem.current);
            GameObject target = Find(words[1]);
            if (target == null)
            {
                return "not found: " + words[1] + "\n";
            }
            // Only the first path is checked here; the drop target of a drag is checked inside
            // Drag.
            if (!Hit(target))
            {
                return "not hit: " + words[1] + "\n";
            }
            switch (words[0])
            {
                case "click":
                    Click(target, PointerEventData.InputButton.Left);
                    break;
                case "rclick":
                    Click(target, PointerEventData.InputButton.Right);
                    break;
                case "enter":
                    MoveTo(target);
                    break;
                case "exit":
                    // The exit is sent to the target even if the pointer was not over it, and
                    // afterwards nothing counts as entered.
                    ExecuteEvents.ExecuteHierarchy(target, _pointer, ExecuteEvents.pointerExitHandler);
                    _pointer.pointerEnter = null;
                    break;
                case "drag":
                    GameObject to = words.Length > 2 ? Find(words[2]) : null;
                    if (to == null)
                    {
                        return "not found: " + (words.Length > 2 ? words[2] : "TO") + "\n";
                    }
                    // A drop target that is found but not hit still ends the drag before this
                    // message is printed.
                    if (!Drag(target, to))
                    {
                        return "not hit: " + words[2] + "\n";
                    }
                    break;
                case "type":
                    TMP_InputField field = target.GetComponent<TMP_InputField>();
                    if (field == null)
                    {
                        return "not an input field: " + words[1] + "\n";
                    }
                    // The pointer enters the field first, then the text is set and onEndEdit is
                    // raised with it, as if editing had finished.
                    MoveTo(target);
                    field.text = words.Length > 2 ? words[2] : string.Empty;
                    field.onEndEdit.Invoke(field.text);
                    break;
                default:
                    return "unknown command: " + words[0] + "\n";
            }
            return string.Empty;
        }

        // As with a mouse, an object whose collider is off is not hit.
        private static bool Hit(GameObject target)
        {
            // Only a 3D Collider is looked at; an object with no Collider always counts as hit.
            Collider collider = target.GetComponent<Collider>();
            return collider == null || collider.enabled;
        }

        // A path as GameObject.Find takes it; "PATH[N]" is the N-th (from 0) of the same-named children there.
        private static GameObject Find(string path)
        {
            // "/Board/Cell[2]" gives parent /Board, name Cell and index 2. A path with no slash
            // before the brackets does not match and goes to GameObject.Find unchanged.
            Match indexed = Regex.Match(path, @"^(.*)/([^/]+)\[(\d+)\]$");
            if (!indexed.Success)
            {
                return GameObject.Find(path);
            }
            GameObject parent = GameObject.Find(indexed.Groups[1].Value);
            // An index past the last same-named child gives null, which Run reports as not found.
            return parent?.transform.Cast<Transform>().Where(t => t.name == indexed.Groups[2].Value)
                .Select(t => t.gameObject).ElementAtOrDefault(int.Parse(indexed.Groups[3].Value));
        }

        // As with a mouse: the object the pointer leaves gets exit, the new one enter.
        private static void MoveTo(GameObject target)
        {
            // Entering the object already under the pointer sends nothing.
            if (_pointer.pointerEnter == target)
            {
                return;
            }
            if (_pointer.pointerEnter != null)
            {
                ExecuteEvents.ExecuteHierarchy(_pointer.pointerEnter, _pointer, ExecuteEvents.pointerExitHandler);
            }
            // A null target, as Drag passes after a miss, sends exit to the old object and leaves
            // the pointer over nothing.
            _pointer.pointerEnter = target;
            if (target != null)
            {
                ExecuteEvents.ExecuteHierarchy(target, _pointer, ExecuteEvents.pointerEnterHandler);
            }
        }

        /// <summary>
        /// Enter, then down, up and click, in the order of a mouse press; the button is set back to
        /// Left afterwards, so later events default to the left button.
        /// </summary>
        private static void Click(GameObject target, PointerEventData.InputButton button)
        {
            MoveTo(target);
            _pointer.button = button;
            ExecuteEvents.ExecuteHierarchy(target, _pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, _pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, _pointer, ExecuteEvents.pointerClickHandler);
            _pointer.button = PointerEventData.InputButton.Left;
        }

        // The drop target is hit as the drag ends (beginning a drag may turn colliders on or off).
        private static bool Drag(GameObject from, GameObject to)
        {
            MoveTo(from);
            _pointer.button = PointerEventData.InputButton.Left;
            // pointerDrag becomes the object that handled beginDrag, or null if none did; endDrag
            // then goes to it, or to from as a fallback.
            _pointer.pointerDrag = ExecuteEvents.ExecuteHierarchy(from, _pointer, ExecuteEvents.beginDragHandler);
            ExecuteEvents.ExecuteHierarchy(from, _pointer, ExecuteEvents.dragHandler);
            bool hit = Hit(to);
            // On a miss the pointer leaves from and enters nothing, and no drop is sent.
            MoveTo(hit ? to : null);
            if (hit)
            {
                ExecuteEvents.ExecuteHierarchy(to, _pointer, ExecuteEvents.dropHandler);
            }
            ExecuteEvents.ExecuteHierarchy(_pointer.pointerDrag ?? from, _pointer, ExecuteEvents.endDragHandler);
            _pointer.pointerDrag = null;
            return hit;
        }

        // The screen: the active hierarchy below PATH (or every active root), indented, with each object's texts and values.
        public static string Show(string path)
        {
            StringBuilder text = new StringBuilder();
            if (path != null)
            {
                GameObject root = GameObject.Find(path);
                if (root == null)
                {
                    return "not found: " + path + "\n";
                }
                Print(root.transform, 0, text);
            }
            else
            {
                // FindObjectsOfType returns active objects only; roots come out in the order Unity
                // returns them, not sorted.
                foreach (Transform root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
                {
                    Print(root, 0, text);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// An inactive object is skipped together with all its children; each level is indented two
        /// more spaces.
        /// </summary>
        private static void Print(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            text.Append(' ', depth * 2).Append(t.name);
            foreach (Component c in t.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_Text label:
                        // Line breaks are written as \n, so each object stays on one output line.
                        text.Append(" \"").Append((label.text ?? string.Empty).Replace("\n", "\\n")).Append('"');
                        break;
                    case TMP_InputField field:
                        text.Append(" [input \"").Append(field.text).Append("\"]");
                        break;
                    case TMP_Dropdown dropdown:
                        // Shows the text of the selected option, or "-" when the dropdown has no
                        // options.
                        text.Append(" [dropdown ").Append(dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "-").Append(']');
                        break;
                    case Slider slider:
                        // Invariant culture, so 0.5 always prints with a dot.
                        text.Append(" [slider ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append(']');
                        break;
                    case Button button:
                        text.Append(button.IsInteractable() ? " [button]" : " [button off]");
                        break;
                }
            }
            text.Append('\n');
            foreach (Transform child in t)
            {
                Print(child, depth + 1, text);
            }
        }
    }
}
