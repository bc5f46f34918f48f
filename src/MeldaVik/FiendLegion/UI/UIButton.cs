using MeldaVik.FiendLegion.Messages;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    // A button that tells the game what it means: a click sends UIButtonClickedMessage with its Message.
    [RequireComponent(typeof(Button))]
    public class UIButton : MonoBehaviour
    {
        public SystemMessage Message;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            if (Message != SystemMessage.None)
            {
                MessageManager.AddMessage(new UIButtonClickedMessage(Message));
            }
        }
    }
}
