/*
 * While open, this window blurs the deck window's card models. Init turns the blur on, and Close
 * closes the window and turns the blur off again.
 */
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UISaveDeckWindow : MeldaVik.UI.UIWindow
    {
        public override void Init()
        {
            base.Init();

            // The blur is applied here in Init.
            UIDeckWindow.BlurCardModels(null, true);
        }

        public override void OnOpen()
        {
            base.OnOpen();
        }

        public void Close()
        {
            MeldaVik.UI.UIManager.Instance.CloseWindow(this);

            UIDeckWindow.BlurCardModels(null, false);
        }
    }
}
