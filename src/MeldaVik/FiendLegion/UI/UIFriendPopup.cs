/*
 * Shows a friend alert from its code and name; only a friend request shows the answer buttons, and
 * every other alert shows close. Accept and Decline send a FriendInfo with that code and the
 * alert's friend id and name as a Friend message, then hide the popup.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    // SocialManager's friend alert: shows it; a friend request is answered with accept or decline.
    public class UIFriendPopup : MonoBehaviour
    {
        public TextMeshProUGUI message;
        public GameObject answer;
        public GameObject close;

        /// <summary>
        /// Kept so Answer replies to the alert shown last; each Show replaces it.
        /// </summary>
        private FriendReturnData _alert;

        public void Show(FriendReturnData alert)
        {
            _alert = alert;
            // Code is cast to byte to match the constants; unlisted codes get the generic text.
            switch ((byte)alert.Code)
            {
                case FriendInfo.ALERT_FRIEND_ONLINE:
                    message.text = alert.Name + " is online.";
                    break;
                case FriendInfo.ALERT_FRIEND_OFFLINE:
                    message.text = alert.Name + " is offline.";
                    break;
                case FriendInfo.ALERT_FRIEND_REQUEST:
                    message.text = alert.Name + " wants to be your friend.";
                    break;
                default:
                    message.text = "New message from " + alert.Name + ".";
                    break;
            }
            bool request = alert.Code == FriendInfo.ALERT_FRIEND_REQUEST;
            answer.SetActive(request);
            close.SetActive(!request);
            // Moved to the last sibling so it draws above the others.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
        }

        public void Accept()
        {
            Answer(FriendInfo.ACCEPT);
        }

        public void Decline()
        {
            Answer(FriendInfo.DECLINE);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void Answer(byte code)
        {
            NetworkManager.SendNetWorkMessage(new FriendInfo(code, _alert.FriendID, _alert.Name), NetworkMessageType.Friend);
            gameObject.SetActive(false);
        }
    }
}
