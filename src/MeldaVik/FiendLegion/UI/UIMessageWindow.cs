/*
 * Text window that shows the string passed to OnOpen; if it contains "connecting" in any letter
 * case, a repeating 0.45 second timer animates trailing dots until OnClose cancels it.
 */
using MeldaVik.AssetManagement;
using MeldaVik.UI;
using MeldaVik.Utility;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    public class UIMessageWindow : UIWindow
    {
        public TMPro.TextMeshProUGUI Message;

        private string _originalText;
        private byte _dots = 0;
        private Timer _timer;

        public override void OnOpen(object message)
        {
            base.OnOpen();
            _originalText = message as string;
            Message.text = _originalText;
            if (Message.text.ToLower().Contains("connecting"))
            {
                _timer = TimeManager.Instance.RegisterTimer(0.45f, () => AnimateDots(), null, true);
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            if (_timer != null)
            {
                _timer.Cancel();
            }
        }

        /// <summary>
        /// Successive calls show 0, 1, 2 and 3 dots; at a count of 4 _dots resets, so the fifth
        /// call shows none and the cycle repeats.
        /// </summary>
        private void AnimateDots()
        {
            string dot = string.Empty;

            if (_dots < 4)
            {
                for (int i = 0; i < _dots; i++)
                {
                    dot += '.';
                }
            }
            else
            {
                _dots = 0;
            }

            _dots++;
            Message.text = _originalText + dot;
        }
    }
}
