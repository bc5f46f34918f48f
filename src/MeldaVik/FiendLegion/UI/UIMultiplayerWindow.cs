/*
 * Sets up the pre-match screen where the main player checks hero, colour and deck, picks a game
 * mode and an opponent, and starts a match. Init sets game mode 1 as the default and builds one
 * map slot per map. OnOpen reloads the player's choices into the slots and registers network
 * handlers, which OnClose and CleanUp remove. Server replies for hero, player data and deck update
 * both the player entity and the matching slot. QuickMatch shows the deck error stored by
 * CheckValidDeck, sends a match request to the server, or opens the CPU window.
 */
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIMultiplayerWindow : UIWindow
    {
        /// <summary>
        /// Payload sent with a Match network message; QuickMatch fills GameMode with the selected
        /// mode's index plus one and Map with the general match type.
        /// </summary>
        public struct MatchInfo
        {
            public int GameMode;
            public int Map;

            public MatchInfo(int gameMode, int map)
            {
                GameMode = gameMode;
                Map = map;
            }
        }

        private enum OpponentType
        {
            Human,
            CPU
        }

        /// <summary>
        /// Toggled by ChangeOpponent and read by QuickMatch to choose between an online match and
        /// the CPU window; starts as Human.
        /// </summary>
        private OpponentType opponent = OpponentType.Human;
        private PlayerEntity player = null;
        /// <summary>
        /// Empty when the current deck may be used, otherwise the text shown instead of matching;
        /// set by CheckValidDeck.
        /// </summary>
        private string deckMessage = null;

        public UIHeroSlot heroSlot = null;
        public UIColourSlot colourSlot = null;
        public UIDeckSlot deckSlot = null;
        public UIMapSlot mapSlot = null;
        public GameSettings gameModes = null;
        public MapList mapList = null;

        public Button matchButton = null;

        public TextMeshProUGUI opponentText = null;

        public GameObject aiWindow = null;

        public override void Init()
        {
            base.Init();

            // Index 1 is the default mode; OnOpen repeats it through ChangeGameMode(1), which also
            // stamps the index that QuickMatch sends.
            GameManager.GameMode = gameModes.gameModes[1];
            GameManager.GameSettings = gameModes;

            foreach (Level level in mapList.maps)
            {
                // mapSlot serves as a template: each map gets a clone under the same parent, and
                // the template itself is hidden afterwards.
                UIMapSlot slot = Instantiate(mapSlot, mapSlot.transform.parent);
                slot.SetMap(level);
            }
            mapSlot.gameObject.SetActive(false);

            opponentText.text = "VS. " + opponent.ToString();
        }

        public override void OnOpen()
        {
            base.OnOpen();
            player = PlayerManager.MainPlayerEntity;

            // The slots are refreshed before the handlers are added; UpdateDeck runs
            // CheckValidDeck, so deckMessage is set before QuickMatch reads it.
            ChangeGameMode(1);
            UpdateHero(player.chosenHero);
            UpdateColour(player.colour);
            UpdateDeck(player.ChosenDeck);

            AddHandlers();
        }

        public override void OnClose()
        {
            base.OnClose();
            RemoveHandlers();
        }

        protected virtual void AddHandlers()
        {
            NetworkManager.AddHandler(NetworkMessageType.Hero, OnHero);
            NetworkManager.AddHandler(NetworkMessageType.PlayerData, OnPlayerData);
            NetworkManager.AddHandler(NetworkMessageType.Deck, OnDeck);
        }

        protected virtual void RemoveHandlers()
        {
            NetworkManager.RemoveHandler(NetworkMessageType.Hero, OnHero);
            NetworkManager.RemoveHandler(NetworkMessageType.PlayerData, OnPlayerData);
            NetworkManager.RemoveHandler(NetworkMessageType.Deck, OnDeck);
        }

        public override void CleanUp()
        {
            // Unregisters the same network handlers as OnClose, without the base close step.
            RemoveHandlers();
        }

        public void ChangeGameMode(int mode)
        {
            // The mode's index is written into its own entry so QuickMatch can recover it later;
            // for mode 2 the match request carries GameMode 3.
            gameModes.gameModes[mode].index = mode;
            GameManager.GameMode = gameModes.gameModes[mode];
            GameManager.GameSettings = gameModes;
        }

        public void ChangeOpponent()
        {
            if (opponent == OpponentType.CPU)
            {
                opponent = OpponentType.Human;
            }
            else
            {
                opponent = OpponentType.CPU;
            }

            // The label shows the enum name, e.g. "VS. CPU" after switching from Human.
            opponentText.text = "VS. " + opponent.ToString();
        }

        public void CheckValidDeck()
        {
            // Reset first, so a deck that has gained cards clears an earlier error.
            deckMessage = string.Empty;
            Deck matchDeck = PlayerManager.Instance.GetCurrentDeck();
            if (matchDeck.Size == 0)
            {
                deckMessage = "You cannot play with an empty deck.";
            }

            // The same text goes to the match button's popup, empty when the deck is playable.
            matchButton.GetComponent<UIPopup>().Message = deckMessage;
        }

        public void QuickMatch()
        {
            // Any non-empty message blocks matching: a confirm panel from the system-language UI
            // prefab folder shows it with PopupArgs.ACCEPT, and nothing is sent.
            if (deckMessage != string.Empty)
            {
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage
                                                         + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel),
                                                     new PopupArgs(deckMessage, PopupArgs.ACCEPT));
                return;
            }

            switch (opponent)
            {
                case OpponentType.Human:
                {
                    UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage
                                                             + "/" + StaticStrings.GetFilePath(FilePath.UI_MatchingPanel));
                    // Example: with game mode index 1 selected, the server receives MatchInfo(2,
                    // (int)MatchType.General), and the app state then switches to Matching.
                    NetworkManager.SendNetWorkMessage(new MatchInfo(GameManager.GameMode.index + 1, (int)MatchType.General), NetworkMessageType.Match);
                    AppManager.AppState = Miscs.AppState.Matching;
                }
                    break;
                case OpponentType.CPU:
                {
                    // CPU games skip the server and open the AI window, passing a list that holds
                    // the Selection game mode type.
                    UIManager.Instance.LoadAndOpenWindow(aiWindow, new System.Collections.Generic.List<int>() { (int)GameModeType.Selection });
                }
                    break;
            }
        }

        private void UpdateHero(ushort heroID)
        {
            // heroID is used directly as an index into the main player's Heroes collection.
            heroSlot.SetHero(PlayerManager.MainPlayerEntity.Heroes[heroID]);
        }

        private void OnHero(string returnData)
        {
            var data = JsonUtility.FromJson<HeroReturnData>(returnData);

            // Only Update and Purchase replies change the chosen hero; other codes are ignored.
            if (data.Code == (int)HeroRequestStatusCode.Update
                || data.Code == (int)HeroRequestStatusCode.Purchase)
            {
                PlayerManager.MainPlayerEntity.chosenHero = data.HeroID;
                UpdateHero(data.HeroID);
            }
        }

        private void UpdateColour(PlayerColour colour)
        {
            colourSlot.SetColour(colour, PlayerManager.GetColour(colour));
        }

        private void OnPlayerData(string returnData)
        {
            var data = JsonUtility.FromJson<PlayerReturnData>(returnData);

            // Only Update replies change the colour; the entity and the slot are both set so they
            // stay in step.
            if (data.Code == (int)PlayerRequestStatusCode.Update)
            {
                PlayerManager.MainPlayerEntity.colour = data.Colour;
                UpdateColour(data.Colour);
            }
        }

        private void UpdateDeck(Deck deck)
        {
            deckSlot.SetDeck(deck);
            CheckValidDeck();
        }

        private void OnDeck(string returnData)
        {
            var data = JsonUtility.FromJson<DeckReturnData>(returnData);

            // Only Select replies act; the selection is a deck ID resolved through the main player
            // entity.
            if (data.Code == (int)DeckRequestStatusCode.Select)
            {
                PlayerEntity entity = PlayerManager.MainPlayerEntity;
                Deck deck = entity.GetDeckFromID(data.Selection);
                // SetDeck must come before UpdateDeck, because CheckValidDeck checks
                // PlayerManager's current deck rather than the deck given to the slot.
                PlayerManager.Instance.SetDeck(deck);
                UpdateDeck(deck);
            }
        }
    }
}
