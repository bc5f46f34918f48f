/*
 * Main menu window holding a reference to the multiplayer button's text; initialisation and
 * opening are left entirely to UIWindow.
 */
using MeldaVik.UI;
using TMPro;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    public class UIMainMenuWindow : UIWindow
    {
        public TextMeshProUGUI MultiplayerButton;

        #region UI Methods
        public override void Init()
        {
            base.Init();
        }

        public override void OnOpen()
        {
            base.OnOpen();
        }
        #endregion
    }
}
