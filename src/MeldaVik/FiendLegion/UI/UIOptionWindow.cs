/*
 * Builds and drives the options window, where each control applies its setting at once to Unity's
 * screen, quality and audio state. Init fills the resolution and quality dropdowns from the engine
 * and sets the full-screen and sleep indicators to match; the music and sound sliders get no setup
 * here. The Set methods read their control and write the setting. SetResolution depends on the
 * filtered list built by InitResolution, whose order matches the dropdown's options. Opening and
 * closing the window blurs and unblurs card models when a deck window exists, and both Cancel and
 * Confirm just close it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using MeldaVik.Effects;
using MeldaVik.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIOptionWindow : UIWindow
    {
        /// <summary>
        /// Groups the resolution dropdown with the minimum width and refresh rate a screen mode
        /// needs in order to be offered.
        /// </summary>
        [System.Serializable]
        public class OptionResolution
        {
            public TMP_Dropdown dropdown = null;
            public ushort       minScreenWidth;
            public byte         minScreenRefreshRate;
        }

        [System.Serializable]
        public class OptionQuality
        {
            public TMP_Dropdown dropdown = null;
        }

        [System.Serializable]
        public class OptionMusic
        {
            public Slider            slider = null;
            public TextMeshProUGUI   value  = null;
        }

        [System.Serializable]
        public class OptionSound
        {
            public Slider            slider = null;
            public TextMeshProUGUI   value  = null;
        }

        [System.Serializable]
        public class OptionFullScreen
        {
            public Button            button = null;
            public GameObject        value  = null;
        }

        [System.Serializable]
        public class OptionSleepTimeout
        {
            public Button            button = null;
            public GameObject        value  = null;
        }

        public OptionMusic          optionMusic       = null;
        public OptionSound          optionSound       = null;
        public OptionQuality        optionQuality     = null;
        public OptionResolution     optionRes         = null;
        public OptionFullScreen     optionFullScreen  = null;
        public OptionSleepTimeout   optionSleepTimeout = null;

        /// <summary>
        /// Filtered screen modes in dropdown order; SetResolution indexes it with the dropdown
        /// value, so InitResolution must build it before that call.
        /// </summary>
        private List<Resolution>    resListValid      = null;

        public override void Init()
        {
            base.Init();

            InitResolution();
            InitQuality();
            InitFullScreen();
            InitScreenSleep();
        }

        public void InitQuality()
        {
            optionQuality.dropdown.AddOptions(new List<string>(QualitySettings.names));
            // Selects the option whose index equals the current quality level; if none matches,
            // the dropdown keeps its previous value.
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                if (QualitySettings.GetQualityLevel() == i)
                {
                    optionQuality.dropdown.value = i;
                    break;
                }
            }
        }

        public void InitResolution()
        {
            resListValid = new List<Resolution>();
            List<string> resStrList = new List<string>();
            int index = 0;

            Resolution[] resList = Screen.resolutions;
            foreach (Resolution res in resList)
            {
                // A mode is kept only when both its refresh rate and its width reach the
                // configured minimums; with a 1280 width floor, 1024x768 is dropped.
                if (res.refreshRate >= optionRes.minScreenRefreshRate &&
                    res.width >= optionRes.minScreenWidth)
                {
                    resListValid.Add(res);
                }
            }

            for (int i = 0; i < resListValid.Count; i++)
            {
                Resolution res = resListValid[i];
                // Labels carry no refresh rate, so modes that differ only in refresh rate appear
                // as identical entries.
                resStrList.Add(res.width + "x" + res.height);

                // Matching both the window size and the current refresh rate picks the preselected
                // entry; a later match overwrites an earlier one, and with no match index stays 0.
                if (res.width == Screen.width && res.height == Screen.height)
                {
                    if (res.refreshRate == Screen.currentResolution.refreshRate)
                    {
                        index = i;
                    }
                }
            }

            Resolution currentRes = Screen.currentResolution;
            // AddOptions appends, so dropdown option i lines up with resListValid[i] only if the
            // dropdown held no options before.
            optionRes.dropdown.AddOptions(resStrList);
            optionRes.dropdown.value = index;
            // Reapplies the current window size and full-screen state at the display's current
            // refresh rate.
            Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen, currentRes.refreshRate);
        }

        public void InitFullScreen()
        {
            // value is already a GameObject, so .gameObject refers to the same object; the
            // indicator is shown while the game is full screen.
            optionFullScreen.value.gameObject.SetActive(Screen.fullScreen);
        }

        public void InitScreenSleep()
        {
            optionSleepTimeout.value.SetActive(Screen.sleepTimeout == SleepTimeout.NeverSleep);
        }

        public void SetMusicVolume()
        {
            // The slider is normalised by its maximum: with value 75 and maxValue 100, volume is
            // 0.75 and the label reads "75%".
            float volume = optionMusic.slider.value / optionMusic.slider.maxValue;

            // Music sets the global AudioListener volume, which scales all audio, while
            // SetSoundVolume goes through SoundManager.
            AudioListener.volume = volume;
            optionMusic.value.text = Mathf.Round(volume * 100) + "%";
        }

        public void SetSoundVolume()
        {
            float volume = optionSound.slider.value / optionSound.slider.maxValue;

            SoundManager.Volume = volume;
            optionSound.value.text = Mathf.Round(volume * 100) + "%";
        }

        public void SetQuality()
        {
            // Passing false tells Unity not to apply expensive changes, such as anti-aliasing,
            // immediately.
            QualitySettings.SetQualityLevel(optionQuality.dropdown.value, false);
        }

        public void SetResolution()
        {
            // The dropdown value indexes the filtered list; the full-screen state stays as it is.
            Resolution res = resListValid[optionRes.dropdown.value];
            Screen.SetResolution(res.width, res.height, Screen.fullScreen, res.refreshRate);
        }

        public void SetFullScreen()
        {
            // The new state is computed once and reused for the indicator, because Unity applies a
            // full-screen change only at the end of the frame, so reading Screen.fullScreen back
            // straight away would still give the old value.
            bool isFullScreen = !Screen.fullScreen;
            Screen.fullScreen = isFullScreen;
            optionFullScreen.value.SetActive(isFullScreen);
        }

        public void SetSleepTimeout()
        {
            // Any setting other than NeverSleep, including a fixed timeout, switches to
            // NeverSleep; NeverSleep switches back to the system setting.
            if (Screen.sleepTimeout != SleepTimeout.NeverSleep)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                optionSleepTimeout.value.SetActive(true);
            }
            else
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                optionSleepTimeout.value.SetActive(false);
            }
        }

        public override void OnOpen()
        {
            // The deck window is looked up only to see whether it exists; the blur is a static
            // call made before the base open and undone in OnClose.
            UIDeckWindow deckWindow = UIManager.Instance.FindWindow(typeof(UIDeckWindow)) as UIDeckWindow;
            if (deckWindow)
            {
                UIDeckWindow.BlurCardModels(null, true);
            }
            base.OnOpen();
        }

        public override void OnClose()
        {
            UIDeckWindow deckWindow = UIManager.Instance.FindWindow(typeof(UIDeckWindow)) as UIDeckWindow;
            if (deckWindow)
            {
                UIDeckWindow.BlurCardModels(null, false);
            }
            base.OnClose();
        }

        public void OnCancel()
        {
            // Cancel and Confirm both just close the window; every Set method has already applied
            // its change, so nothing is reverted or saved here.
            UIManager.Instance.CloseWindow(this);
        }

        public void OnConfirm()
        {
            UIManager.Instance.CloseWindow(this);
        }
    }
}
