/*
 * Waiting window shown while the server looks for an opponent. Its match and disconnect handlers
 * are added in Init and removed in CleanUp, not in OnOpen and OnClose. A successful match reply
 * fills both players' sessions, sets up a multiplayer game and loads the chosen map; Cancel sends
 * a Match message and closes the window, and a server disconnect closes it and turns the mask and
 * camera effects back on.
 */
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.MessagingSystem;
using MeldaVik.Network;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using StaticStrings = MeldaVik.FiendLegion.Miscs.StaticStrings;

namespace MeldaVik.FiendLegion.UI
{
    public class UIMatchingWindow : UIWindow
    {
        public Image _myAvatar;
        public Image _oppoAvatar;

        public TextMeshProUGUI _myName;
        public TextMeshProUGUI _oppoName;
        public TextMeshProUGUI _myLevel;
        public TextMeshProUGUI _oppoLevel;

        public MapList mapList;

        public override void Init()
        {
            NetworkManager.AddHandler(NetworkMessageType.Match, OnMatchSuccess);
            MessageManager.AddHandler(typeof(ServerDisconnectedMessage), OnServerDisconnected);
            // The player's own avatar is set once here, not on every open.
            PlayerManager.Instance.MainPlayerSession.SetSteamAvatar(_myAvatar);
            base.Init();
        }

        private bool OnServerDisconnected(Message msg)
        {
            UIManager.Instance.CloseWindow(this);
            UIManager.SetMask(true);
            UIManager.SetCameraEffects(true);

            return true;
        }

        public override void OnOpen()
        {
            PlayerSession myData = PlayerManager.Instance.MainPlayerSession;
            _myName.text = myData.Name;

            _myLevel.text = myData.GetLevel();
            base.OnOpen();
        }

        private void OnMatchSuccess(string returnData)
        {
            MatchReturnData data = JsonUtility.FromJson<MatchReturnData>(returnData);
            // A negative code only logs an error and leaves the window open.
            if (data.Code < 0)
            {
                Debug.LogError("An error occurred.");
                return;
            }

            //Init our data
            PlayerSession myData = PlayerManager.Instance.MainPlayerSession;
            // The player's session takes its ID, chosen hero, colour and side from the player
            // entity and the reply; the deck sequence is appended to whatever the list already
            // holds.
            myData.playerID = PlayerManager.MainPlayerEntity.PlayerID;
            myData.hero = PlayerManager.MainPlayerEntity.Heroes[PlayerManager.MainPlayerEntity.chosenHero];
            myData.colour = PlayerManager.GetColour(data.MyColour);

            myData.MySide = (Side)data.Side;
            myData.startOrder = data.Side;
            myData.UISide = 0;
            myData.CardsInDeckSequence.AddRange(PlayerManager.Instance.GetCurrentDeck().Sequence);

            PlayerSession oppoData = PlayerManager.Instance.GetOppoPlayerSession();
            oppoData.Level = data.OppoLevel;
            oppoData.playerID = data.OppoID;
            oppoData.Name = data.OppoName;
            oppoData.Avatar = data.OppoAvatar;
            oppoData.hero = new HeroEntity(PlayerManager.GetHeroConfigFromID(data.OppoHero.HeroID), data.OppoHero.Skill, data.OppoHero.Skin, data.OppoHero.XP);
            oppoData.colour = PlayerManager.GetColour(data.OppoColour);
            // The opponent takes the other side and uses it as its start order, so if the player
            // is Left the opponent is Right with startOrder equal to (int)Side.Right; UISide 0
            // marks the player, 1 the opponent.
            oppoData.MySide = myData.MySide == Side.Left ? Side.Right : Side.Left;
            oppoData.startOrder = (int)oppoData.MySide;
            oppoData.UISide = 1;
            // The opponent's deck is rebuilt from the reply's card data to obtain its card
            // sequence.
            Deck oppoDeck = new Deck();
            oppoDeck.AddCards(PlayerManager.GetPlayerCardsFromData(data.OppoDeck));
            oppoData.CardsInDeckSequence.AddRange(oppoDeck.Sequence);
            _oppoName.text = oppoData.Name;
            _oppoLevel.text = oppoData.GetLevel();
            oppoData.SetSteamAvatar(_oppoAvatar);

            // The game session, play type and player dictionary are set before the scene load
            // begins; MapID indexes mapList.maps and TimeOut is passed to LoadScene.
            GameManager.Setup(new MeldaVik.FiendLegion.Session.MultiPlayerSession());
            GameManager.PlayType = PlayType.MultiPlayer;
            PlayerManager.CreatePlayerDictionary();
            SceneManager.Instance.LoadScene(
                mapList.maps[data.MapID].Scene,
                true,
                data.TimeOut);
        }

        public override void OnClose()
        {
            base.OnClose();
        }

        public override void CleanUp()
        {
            NetworkManager.RemoveHandler(NetworkMessageType.Match, OnMatchSuccess);
            MessageManager.RemoveHandler(typeof(ServerDisconnectedMessage), OnServerDisconnected);
        }

        public void Cancel()
        {
            NetworkManager.SendNetWorkMessage(new UIMultiplayerWindow.MatchInfo(0, 1), NetworkMessageType.Match);
            UIManager.Instance.CloseWindow(this);
        }

        /// <summary>
        /// Reply read by JsonUtility.FromJson, which fills these public fields by matching JSON
        /// keys to field names; a Code below 0 means failure.
        /// </summary>
        public struct MatchReturnData
        {
            public sbyte Code;
            public int Side;
            public ulong OppoID;
            public string OppoName;
            public int OppoLevel;
            public string OppoAvatar;
            public PlayerColour MyColour;
            public PlayerColour OppoColour;
            public System.Collections.Generic.List<CardData> OppoDeck;
            public HeroData OppoHero;
            public byte MapID;
            public long ServerUnixTime;
            public byte TimeOut;
        }
    }
}
