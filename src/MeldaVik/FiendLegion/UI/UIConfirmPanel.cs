/*
 * PopupArgs carries the message text and an arrangement code. On opening, the panel shows that
 * text and activates only the button group mapped to the code. Arguments that are null or not
 * PopupArgs leave the panel unchanged.
 */
using MeldaVik.UI;
using TMPro;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    public class PopupArgs
    {
        /// <summary>
        /// These byte codes become the int keys of the panel's arrangements map.
        /// </summary>
        public const byte ACCEPT = 1;
        public const byte YESNO = 2;

        public string Message;
        public int Arrangement;
        public PopupArgs(string message, int arrangement)
        {
            Message = message;
            Arrangement = arrangement;
        }
    }
    public class UIConfirmPanel : UIWindow
    {
        public TextMeshProUGUI message;
        public GameObject yesNo;
        public GameObject accept;
        /// <summary>
        /// Maps each arrangement code to its button group, filled in Init. Calling Init twice would
        /// add a duplicate key and throw.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, GameObject> arrangements = new System.Collections.Generic.Dictionary<int, GameObject>();
        public override void Init()
        {
            base.Init();
            arrangements.Add(PopupArgs.YESNO, yesNo);
            arrangements.Add(PopupArgs.ACCEPT, accept);
        }

        public override void OnOpen(object arguments)
        {
            base.OnOpen();
            if (arguments != null)
            {
                var args = arguments as PopupArgs;
                if (args != null)
                {
                    message.text = args.Message;
                    // Hides every group before showing one, so only one arrangement is visible at
                    // a time.
                    foreach (var arrangement in arrangements)
                    {
                        arrangement.Value.SetActive(false);
                    }
                    // Arrangement must be ACCEPT or YESNO. Any other value has no entry, and the
                    // indexer throws KeyNotFoundException.
                    arrangements[args.Arrangement].SetActive(true);
                }
            }
        }

        public void Confirm(bool confirmed)
        {

        }
    }
}
