/*
 * Listens for friend and friend-list network messages once started, and turns them into popups,
 * confirmation windows and a notification badge count. FriendInfo carries a message code with the
 * friend's ID and name, and its constants are the codes OnFriend compares against. The component
 * survives scene loads, so its handlers and count persist across scenes. Assigning Notifications
 * through its setter is what refreshes the badge.
 */
using UnityEngine;
using TMPro;
using MeldaVik.Core;
using MeldaVik.UI;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.UI;

namespace MeldaVik.FiendLegion.Managers
{
    /// <summary>
    /// Codes 1 to 4 are alerts that fall in OnFriend's 1 to 10 popup range; codes from 11 up name
    /// requests, answers, removal, messages and blocking.
    /// </summary>
    public struct FriendInfo
    {
        public const byte ALERT_FRIEND_ONLINE = 1;
        public const byte ALERT_FRIEND_OFFLINE = 2;
        public const byte ALERT_FRIEND_REQUEST = 3;
        public const byte ALERT_FRIEND_MESSAGE = 4;

        public const byte REQUEST = 11;
        public const byte ACCEPT = 12;
        public const byte DECLINE = 13;
        public const byte DELETE = 14;
        public const byte MESSAGE = 15;
        public const byte BLOCK = 21;
        public const byte UNLOCK = 22;

        public byte Code;
        public ulong FriendID;
        public string Name;

        public FriendInfo(byte code, ulong friendID, string name)
        {
            Code = code;
            FriendID = friendID;
            Name = name;
        }
    }

    public class SocialManager : SingletonComponent<SocialManager>
    {
        public GameObject friendPopup;
        public GameObject socialButton;
        public GameObject socialNotificationIcon;
        public TextMeshProUGUI socialNotificationValue;

        private UIFriendPopup actualPopup;
        private int notifications;
        public int Notifications
        {
            get { return notifications; }
            set
            {
                // Every assignment through the property refreshes the badge; writing the field
                // directly does not.
                notifications = value;
                UpdateNotification();
            }
        }

        // Use this for initialization
        void Start()
        {
            AddHandlers();
            DontDestroyOnLoad(this.gameObject);
        }

        private void AddHandlers()
        {
            NetworkManager.AddHandler(NetworkMessageType.Friend, OnFriend);
            NetworkManager.AddHandler(NetworkMessageType.FriendList, OnFriendList);
        }

        public void UpdateNotification()
        {
            // The badge and its number are updated only when the icon is assigned, and a zero or
            // negative count hides the icon.
            if (socialNotificationIcon != null)
            {
                socialNotificationValue.text = notifications.ToString();
                socialNotificationIcon.SetActive(notifications > 0);
            }
        }

        private void OnFriend(string data)
        {
            var serializeData = JsonUtility.FromJson<FriendReturnData>(data);
            // Codes 1 to 10 are alerts shown in the friend popup; the -1 check below relies on the
            // code being signed.
            if (serializeData.Code >= 1 && serializeData.Code <= 10)
            {
                if (UIManager.BaseUI != null)
                {
                    // The popup is created once under the base UI and reused. Overriding sorting
                    // makes its canvas use its own sort order instead of the parent's. When no
                    // base UI exists, the alert is dropped along with any count increase.
                    if (actualPopup == null)
                    {
                        actualPopup = Instantiate(friendPopup, UIManager.BaseUI.transform).GetComponent<UIFriendPopup>();
                        actualPopup.GetComponent<Canvas>().overrideSorting = true;
                    }
                    // Only friend requests and messages raise the count; online and offline alerts
                    // are just shown.
                    if (serializeData.Code == FriendInfo.ALERT_FRIEND_REQUEST || serializeData.Code == FriendInfo.ALERT_FRIEND_MESSAGE)
                    {
                        Notifications++;
                    }
                    actualPopup.Show(serializeData);
                }
            }
            else if (serializeData.Code == FriendInfo.REQUEST)
            {
                // The confirm panel path is the UI prefab root, then the system language folder,
                // then the panel's file path.
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs("A friend request has been sent to " + serializeData.Name + ".", PopupArgs.ACCEPT));
            }
            else if (serializeData.Code == -1)
            {
                // A code of -1 means the named player was not found.
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs("The specified player could not be found.", PopupArgs.ACCEPT));
            }
        }

        private void OnFriendList(string data)
        {
            var serializeData = JsonUtility.FromJson<FriendListReturnData>(data);
            // Code 1 adds the pending requests to the current count, e.g. 2 plus a list with 3
            // requests gives 5; any other code resets it to zero.
            if (serializeData.Code == 1)
            {
                if (serializeData.RequestData.Count > 0)
                {
                    Notifications += serializeData.RequestData.Count;
                }
            }
            else
            {
                Notifications = 0;
            }
        }
    }
}
