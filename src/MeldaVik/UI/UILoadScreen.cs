/*
 * Loading screen that looks up the level by scene name in levelData and shows its localized name
 * and background. A non-negative timeOut starts a one-second repeating timer that counts
 * TimeOutDuration down to zero, and OnClose cancels it; the default of -1 hides the countdown.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.Utility;
using UnityEngine;
using UnityEngine.UI;


namespace MeldaVik.UI
{
    public class UILoadScreen : UIWindow
    {
        public TMPro.TextMeshProUGUI levelName;
        public TMPro.TextMeshProUGUI levelDesc;
        public TMPro.TextMeshProUGUI txtTimeOut;
        public Image background;

        private int timeOutDuration;
        private Timer timer;

        public List<Level> levelData;

        /// <summary>
        /// Setting the value also redraws the label as minutes and seconds, e.g. 125 becomes
        /// "02:05".
        /// </summary>
        private int TimeOutDuration
        {
            get => timeOutDuration;
            set
            {
                timeOutDuration = value;
                string seconds = (value % 60).ToString("00");
                string minutes = (value / 60).ToString("00");
                txtTimeOut.text = minutes + ":" + seconds;
            }
        }

        public Level Setup(string name, int timeOut = -1)
        {
            if (timeOut >= 0)
            {
                timer = TimeManager.Instance.RegisterTimer(1, () => UpdateTimeOut(), null, true);
                txtTimeOut.transform.parent.gameObject.SetActive(true);
                TimeOutDuration = timeOut;
            }
            else
            {
                txtTimeOut.transform.parent.gameObject.SetActive(false);
            }

            Level thisLevel = null;
            // The first level whose Scene equals name is used.
            foreach (Level level in levelData)
            {
                if (level.Scene == name)
                {
                    thisLevel = level;
                    break;
                }
            }

            // An unknown scene returns null without touching the labels, though any countdown has
            // already started.
            if (thisLevel == null)
            {
                return null;
            }

            TextMeshProHelper.Localize(levelName, thisLevel.Name);
            background.sprite = thisLevel.LoadBackground;

            return thisLevel;
        }

        public void UpdateTimeOut()
        {
            // Stops at zero, so the label never shows negative time.
            if (TimeOutDuration > 0)
                TimeOutDuration -= 1;
        }

        public override void OnClose()
        {
            base.OnClose();
            if (timer != null)
            {
                timer.Cancel();
            }
        }
    }
}
