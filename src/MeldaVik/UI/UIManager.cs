/*
 * Keeps a registry of UI objects and opens, closes and restores windows through it. Windows come
 * from an AssetManager path or from a prefab. A registered window with the same name is reused; a
 * new one is parented under the manager's own object. Opening an exclusive window closes the other
 * open windows that are neither fixed nor popups, but first asks each of them to agree; one
 * refusal parks the window and its args until OpenTargetWindow. Windows closed this way with
 * KeepHistory set are stacked, and closing an exclusive window reopens the newest of them once
 * nothing replaceable is open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using UnityEngine;

namespace MeldaVik.UI
{
    public class UIManager : SingletonComponent<UIManager>
    {
        public GameObject maskUI;
        public GameObject cellHighlight;

        /// <summary>
        /// Every registered UI; Register ignores a duplicate, and the lookups skip null entries.
        /// </summary>
        private readonly List<UIBase> _uis = new List<UIBase>();
        /// <summary>
        /// Windows closed by an exclusive open, newest last; CloseWindow pops from the end.
        /// </summary>
        private readonly List<UIWindow> _history = new List<UIWindow>();
        /// <summary>
        /// The mask instance that SetMask(true) opened, so that SetMask(false) closes that same
        /// window.
        /// </summary>
        private UIWindow _maskWindow;
        /// <summary>
        /// A window whose open was held back because another window refused to close; its args wait
        /// in _targetArgs until OpenTargetWindow consumes them.
        /// </summary>
        private UIWindow _targetWindow;
        private object _targetArgs;

        public static UIManager Instance
        {
            get { return _Instance as UIManager; }
        }

        // The canvas the windows open under: the UIManager's own object, kept across scenes with the managers.
        public static GameObject BaseUI
        {
            get { return IsAlive ? Instance.gameObject : null; }
        }

        public static bool CameraEffects { get; private set; }

        public void Register(UIBase ui)
        {
            if (!_uis.Contains(ui))
            {
                _uis.Add(ui);
            }
        }

        public void UnRegister(UIBase ui)
        {
            _uis.Remove(ui);
            // A window is also purged from history so it cannot be reopened later; for a
            // non-window UI the cast gives null, which Remove simply does not find.
            _history.Remove(ui as UIWindow);
        }

        /// <summary>
        /// Returns the first registered UI of the type or a subtype; if that first match is not a
        /// UIWindow, the result is null rather than a later match.
        /// </summary>
        public UIWindow FindWindow(Type type)
        {
            foreach (UIBase ui in _uis)
            {
                if (ui != null && type.IsInstanceOfType(ui))
                {
                    return ui as UIWindow;
                }
            }
            return null;
        }

        private UIWindow FindWindow(string name)
        {
            foreach (UIBase ui in _uis)
            {
                if (ui != null && ui is UIWindow && ui.Name == name)
                {
                    return (UIWindow)ui;
                }
            }
            return null;
        }

        public UIWindow LoadAndOpenWindow(string path, object args = null)
        {
            // The window name is the path's last segment, so "Windows/Shop" gives "Shop"; with no
            // '/', LastIndexOf gives -1 and the whole path is kept.
            string name = path.Substring(path.LastIndexOf('/') + 1);
            // A registered window with that name is reused, so a second call reopens it instead of
            // loading another copy.
            UIWindow window = FindWindow(name) ?? Place(AssetManager.Instance.GetInstance(path), name);
            return OpenWindow(window, args);
        }

        public UIWindow LoadAndOpenWindow(GameObject prefab, object args = null)
        {
            UIWindow window = FindWindow(prefab.name) ?? Place(Instantiate(prefab), prefab.name);
            return OpenWindow(window, args);
        }

        private UIWindow Place(GameObject go, string name)
        {
            UIWindow window = go.GetComponent<UIWindow>();
            // The component's Name is overwritten only when it equals the object's current name; a
            // different Name is kept, and lookups by the path name then do not match it.
            if (window.Name == go.name)
            {
                window.Name = name;
            }
            go.name = name;
            // Passing false keeps the prefab's local layout under the canvas instead of preserving
            // its world position.
            go.transform.SetParent(BaseUI.transform, false);
            Register(window);
            return window;
        }

        public UIWindow OpenWindow(UIWindow window, object args = null)
        {
            if (window.IsExclusive)
            {
                List<UIWindow> others = OpenWindows(window);
                foreach (UIWindow other in others)
                {
                    // All the other windows are asked before any of them closes, so one refusal
                    // leaves every window as it was.
                    if (!other.CanClose())
                    {
                        // The window asks first (e.g. unsaved changes); OpenTargetWindow() comes back here.
                        _targetWindow = window;
                        _targetArgs = args;
                        return window;
                    }
                }
                // Windows are pushed in registration order before OnClose, so the last registered
                // of the replaced windows is the first that CloseWindow restores.
                foreach (UIWindow other in others)
                {
                    if (other.KeepHistory)
                    {
                        _history.Add(other);
                    }
                    other.OnClose();
                }
            }

            // Drawn above its siblings under the canvas, whether or not the window is exclusive.
            window.transform.SetAsLastSibling();
            // Null args select the parameterless OnOpen, so OnOpen(args) never receives null.
            if (args == null)
            {
                window.OnOpen();
            }
            else
            {
                window.OnOpen(args);
            }
            return window;
        }

        // The open windows an exclusive window replaces: not fixed, not popups.
        private List<UIWindow> OpenWindows(UIWindow except)
        {
            List<UIWindow> windows = new List<UIWindow>();
            foreach (UIBase ui in _uis)
            {
                UIWindow window = ui as UIWindow;
                if (window != null && window != except && window.State == UIState.Open && !window.IsFixed && !window.IsPopUp)
                {
                    windows.Add(window);
                }
            }
            return windows;
        }

        public void CloseWindow(UIWindow window)
        {
            // A missing window, a window that is not open, or one that refuses to close is left
            // alone; unlike OpenWindow, nothing is parked for later.
            if (window == null || window.State != UIState.Open || !window.CanClose())
            {
                return;
            }

            window.OnClose();

            // For example, open A with KeepHistory, then exclusive B: A goes to history, and
            // closing B reopens A, provided no other replaceable window is still open.
            if (window.IsExclusive && _history.Count > 0 && OpenWindows(null).Count == 0)
            {
                UIWindow previous = _history[_history.Count - 1];
                _history.RemoveAt(_history.Count - 1);
                OpenWindow(previous, null);
            }
        }

        public void CloseWindow(string name)
        {
            CloseWindow(FindWindow(name));
        }

        public void CloseAll()
        {
            // Iterates over a copy, so OnClose can register or unregister UIs without breaking the
            // loop; fixed windows stay open.
            foreach (UIBase ui in _uis.ToArray())
            {
                UIWindow window = ui as UIWindow;
                if (window != null && window.State == UIState.Open && !window.IsFixed)
                {
                    window.OnClose();
                }
            }
            _history.Clear();
        }

        // Destroys the windows that are not fixed (before a scene loads).
        public void CleanUp()
        {
            foreach (UIBase ui in _uis.ToArray())
            {
                UIWindow window = ui as UIWindow;
                if (window != null && !window.IsFixed)
                {
                    // The window cleans up and leaves the registry before its object is destroyed
                    // through AssetManager.
                    window.CleanUp();
                    _uis.Remove(window);
                    AssetManager.Instance.DestroyInstance(window.gameObject);
                }
            }
            _history.Clear();
            _maskWindow = null;
            _targetWindow = null;
        }

        public static void OpenTargetWindow()
        {
            // The target is cleared before it opens, so if that open is refused again it can park
            // itself once more without being wiped afterwards.
            UIWindow target = Instance._targetWindow;
            Instance._targetWindow = null;
            if (target != null)
            {
                Instance.OpenWindow(target, Instance._targetArgs);
            }
        }

        public static void SetMask(bool active)
        {
            if (active)
            {
                // Each activation finds the registered mask by its prefab name instead of creating
                // another one.
                Instance._maskWindow = Instance.LoadAndOpenWindow(Instance.maskUI);
            }
            else if (Instance._maskWindow != null)
            {
                Instance.CloseWindow(Instance._maskWindow);
            }
        }

        public static void SetCameraEffects(bool active)
        {
            CameraEffects = active;
        }

        public static string Colourize(string text, Color colour)
        {
            // Each channel becomes two hex digits, so (1, 0.5, 0) gives "FF8000"; alpha is
            // dropped.
            return Colourize(text, ToHex(colour.r) + ToHex(colour.g) + ToHex(colour.b));
        }

        public static string Colourize(string text, string hex)
        {
            // The hex digits are expected without '#', because the tag supplies it.
            return "<color=#" + hex + ">" + text + "</color>";
        }

        public static string GetReadableNumber(long value)
        {
            // Uses invariant-culture grouping, so 1234567 shows as "1,234,567" on any device.
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        private static string ToHex(float channel)
        {
            // Clamping first means channels outside 0 to 1 give "00" or "FF" rather than more than
            // two digits.
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255).ToString("X2");
        }
    }
}
