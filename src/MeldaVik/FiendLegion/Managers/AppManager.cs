/*
 * Initialises the managers in a fixed order, registers the message and network handlers, starts
 * the connection and the heartbeat, then opens the menu. Sign-in is a chain: connection triggers a
 * token login, the auth answer triggers a PlayerData request, and the answer fills
 * PlayerManager.MainPlayerEntity. Deck answers are handled the same way. Scene-load messages
 * switch between starting a match and going back to the menu, and Update pumps messages, effects
 * and animations once per frame.
 */
using System;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using UnityEngine;

namespace MeldaVik.FiendLegion.Managers
{
    // Kept across scenes with the other managers: sets them up, drives the per-frame pieces and signs the player in.
    public class AppManager : SingletonComponent<AppManager>
    {
        /// <summary>
        /// Any loaded scene with a different name is treated as a match.
        /// </summary>
        private const string MENU_SCENE = "Menu_UI";
        private const string MAIN_MENU = "UIMainMenuWindow";
        private const string PLAYER_INFO = "UIPlayerInfo";
        /// <summary>
        /// PlayerPrefs key: OnUserAuth writes the token on success and OnServerConnected reads it,
        /// or an empty string if none is stored.
        /// </summary>
        private const string AUTH_TOKEN = "auth.token";

        public static AppState AppState;

        /// <summary>
        /// Set on each connection and cleared once a PlayerData request is sent, so a failed
        /// sign-in asks for guest data only once per connection.
        /// </summary>
        private static bool _requestPlayerData;
        /// <summary>
        /// Whether a match scene was loaded, so GameManager.CleanUp runs only when the menu is
        /// reached after a match.
        /// </summary>
        private static bool _matchLoaded;

        // Asks the game server for the player's record: by account UID, else by guest PlayerID (Code 0).
        [Serializable]
        private struct LoginInfo
        {
            public sbyte Code;
            public string UID;
            public ulong PlayerID;
        }

        // The game server's answer to the sign-in PlayerData request (Code 0): the player's record.
        [Serializable]
        public class LoginReturn
        {
            public sbyte Code;
            public ulong PlayerID;
            public string Name;
            public int Exp;
            public uint Coins;
            public uint SoulShards;
            public ushort Hero;
            public PlayerColour Colour;
            public List<CardData> Cards;
            public List<HeroData> Heroes;
        }

        private void Start()
        {
            DontDestroyOnLoad(gameObject);

            LocalizationManager.Initialize();
            AssetManager.Instance.Initialize();
            DataManager.Instance.Initialize();
            SceneManager.Instance.Initialize();
            NetworkManager.Instance.Initialize();
            AuthManager.Instance.Initialize();
            AuthManager.Instance.SetTargetServer(NetworkManager.balancerTarget);

            MessageManager.AddHandler(typeof(ServerConnectedMessage), OnServerConnected);
            MessageManager.AddHandler(typeof(UserAuthMessage), OnUserAuth);
            MessageManager.AddHandler(typeof(LoadSceneCompleteMessage), OnLoadSceneComplete);
            NetworkManager.AddHandler(NetworkMessageType.PlayerData, OnPlayerData);
            NetworkManager.AddHandler(NetworkMessageType.Deck, OnDeckData);

            // OpenMenu is called right after the connection is started and does not wait for
            // OnServerConnected.
            NetworkManager.Instance.StartConnection();
            NetworkManager.StartHeartbeat();
            OpenMenu();
        }

        private void Update()
        {
            // Queued messages are handled before effects and animations advance in the same frame.
            MessageManager.Update();
            FXManager.Instance.OnUpdate();
            AnimationManager.Instance.OnUpdate();
        }

        private static void OpenMenu()
        {
            // The window path is the UI prefab folder plus the system language as a subfolder.
            string path = StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/";
            UIManager.Instance.LoadAndOpenWindow(path + MAIN_MENU);
            UIManager.Instance.LoadAndOpenWindow(path + PLAYER_INFO);
        }

        // Signs in with the stored token; OnUserAuth then asks for the player's record.
        private static bool OnServerConnected(Message msg)
        {
            UIManager.Instance.CloseWindow(StaticStrings.GetFilePath(FilePath.UI_MessageWindow));
            _requestPlayerData = true;
            AuthManager.Instance.LoginWithToken(PlayerPrefs.GetString(AUTH_TOKEN, string.Empty));
            return true;
        }

        private static bool OnUserAuth(Message msg)
        {
            UserAuthMessage auth = (UserAuthMessage)msg;
            // Code above 0 means the sign-in worked: the player is marked registered and the new
            // token is stored for the next start.
            if (auth.Code > 0)
            {
                PlayerManager.MainPlayerEntity.registered = true;
                PlayerPrefs.SetString(AUTH_TOKEN, auth.Token);
            }

            // && binds before ||: a success always asks for data, a failure (Code below 0) asks
            // only while the connection flag is set, and Code 0 asks nothing. Only a success sends
            // the UID; otherwise the UID is empty and the guest PlayerID is used.
            if (auth.Code > 0 || _requestPlayerData && auth.Code < 0)
            {
                _requestPlayerData = false;
                LoginInfo info = new LoginInfo { UID = auth.Code > 0 ? auth.UID : string.Empty, PlayerID = PlayerManager.MainPlayerEntity.PlayerID };
                NetworkManager.SendNetWorkMessage(info, NetworkMessageType.PlayerData);
            }
            return true;
        }

        private static void OnPlayerData(string data)
        {
            LoginReturn player = JsonUtility.FromJson<LoginReturn>(data);
            // Only Code 0 fills the player; any other answer is dropped.
            if (player.Code == 0)
            {
                PlayerManager.MainPlayerEntity.SetUserData(ref player);
            }
        }

        private static void OnDeckData(string data)
        {
            DeckReturnData decks = JsonUtility.FromJson<DeckReturnData>(data);
            // Only error-free answers of Type 0, the deck list sent at sign-in, are used, and
            // their Selection becomes the current deck; answers to create or save requests are
            // ignored here.
            if (decks.Code == 0 && decks.Type == 0)
            {
                PlayerManager.MainPlayerEntity.ProcessDeckData(ref decks);
                PlayerManager.Instance.SetDeckFromID(decks.Selection);
            }
        }

        // A map: the match begins. The menu: the last match is cleaned up and the menu opens again.
        private static bool OnLoadSceneComplete(Message msg)
        {
            if (((LoadSceneCompleteMessage)msg).SceneName == MENU_SCENE)
            {
                // The first arrival at the menu, with no match before it, skips the cleanup.
                if (_matchLoaded)
                {
                    _matchLoaded = false;
                    GameManager.CleanUp();
                }
                OpenMenu();
            }
            else
            {
                _matchLoaded = true;
                // Initialize runs before Begin each time a match scene loads.
                GameManager.Instance.Initialize();
                GameManager.Instance.Begin();
            }
            return true;
        }
    }
}
