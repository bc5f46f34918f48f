/*
 * Holds the signed-in player's record in a static PlayerEntity and the two PlayerSession sides of
 * the current match, with helpers that turn server card data into collection entries and edit the
 * collection and decks. MainPlayerSession copies name, level and avatar from the record on each
 * read. CreatePlayerDictionary must run after both sessions have their playerID, or
 * GetPlayerFromID cannot find them. CleanUp replaces both sessions and empties that lookup, and
 * the experience config is loaded from Resources on first use and then kept.
 */
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using UnityEngine;

namespace MeldaVik.FiendLegion.Managers
{
    // The signed-in player's record, and the two sides of the match being played
    public class PlayerManager : SingletonComponent<PlayerManager>
    {
        // Filled at sign-in (SetUserData, ProcessDeckData)
        public static PlayerEntity MainPlayerEntity = new PlayerEntity();

        /// <summary>
        /// Filled by ExpConfig on its first read and null until then.
        /// </summary>
        private static PlayerExp _expConfig;
        /// <summary>
        /// Static lookup by player id, filled only by CreatePlayerDictionary; it holds the session
        /// objects themselves, so once CleanUp replaces them it is empty until rebuilt.
        /// </summary>
        private static readonly Dictionary<ulong, PlayerSession> _players = new Dictionary<ulong, PlayerSession>();

        private PlayerSession _mainPlayerSession = new PlayerSession();
        private PlayerSession _oppoPlayerSession = new PlayerSession();

        public static PlayerManager Instance => (_Instance as PlayerManager);

        public static PlayerExp ExpConfig
        {
            get
            {
                // If the load returns null, it is tried again on the next read.
                if (_expConfig == null)
                    _expConfig = Resources.Load<PlayerExp>(StaticStrings.GetFilePath(FilePath.LevelUp));
                return _expConfig;
            }
        }

        // The main player's side shows the main player's record
        public PlayerSession MainPlayerSession
        {
            get
            {
                // Copied on every read, so changes to MainPlayerEntity show here without being set
                // anywhere else.
                _mainPlayerSession.Name = MainPlayerEntity.Name;
                _mainPlayerSession.Level = MainPlayerEntity.Level;
                _mainPlayerSession.Avatar = MainPlayerEntity.Avatar;
                return _mainPlayerSession;
            }
        }

        public PlayerSession GetOppoPlayerSession()
        {
            return _oppoPlayerSession;
        }

        // Called once both sides of a match have their ids
        public static void CreatePlayerDictionary()
        {
            // Clearing first drops entries left from a former match; if both sessions share one
            // id, the opponent's entry overwrites the main player's.
            _players.Clear();
            _players[Instance._mainPlayerSession.playerID] = Instance._mainPlayerSession;
            _players[Instance._oppoPlayerSession.playerID] = Instance._oppoPlayerSession;
        }

        public static PlayerSession GetPlayerFromID(ulong playerID)
        {
            // An id not added by CreatePlayerDictionary, including any id after CleanUp, makes the
            // indexer throw KeyNotFoundException.
            return _players[playerID];
        }

        // Fresh sides for the next match
        public void CleanUp()
        {
            // New objects, so code still holding the old sessions keeps their old state.
            _mainPlayerSession = new PlayerSession();
            _oppoPlayerSession = new PlayerSession();
            _players.Clear();
        }

        public static Color GetColour(PlayerColour colour)
        {
            switch (colour)
            {
                case PlayerColour.Red:
                    return Color.red;
                // Blue and any value not listed fall through to blue.
                case PlayerColour.Blue:
                default:
                    return Color.blue;
            }
        }

        public static Card GetHeroConfigFromID(ushort heroID)
        {
            return AssetManager.Heroes[heroID];
        }

        public static List<PlayerCards> GetPlayerCardsFromData(List<CardData> data)
        {
            List<PlayerCards> cards = new List<PlayerCards>();
            foreach (CardData cd in data)
            {
                // One entry per CardData, in order; repeated CardIDs give separate entries and are
                // not merged.
                cards.Add(new PlayerCards(CardManager.GetCardFromID(cd.CardID), cd.Quantity));
            }
            return cards;
        }

        // Adds cards to the main player's collection
        public static void AddCards(List<PlayerCards> cards)
        {
            List<PlayerCards> collection = MainPlayerEntity.cards;
            foreach (PlayerCards pc in cards)
            {
                // Matched by Config reference: an incoming entry adds its count to the first owned
                // entry for that card, or is added as a new PlayerCards so the caller's object is
                // not shared; owning 2 and adding 3 gives 5.
                PlayerCards owned = collection.Find(c => c.Config == pc.Config);
                if (owned == null)
                    collection.Add(new PlayerCards(pc.Config, pc.Quantity));
                else
                    owned.Quantity += pc.Quantity;
            }
        }

        // Takes cards out of the main player's collection
        public static void RemoveCards(List<PlayerCards> cards)
        {
            List<PlayerCards> collection = MainPlayerEntity.cards;
            foreach (PlayerCards pc in cards)
            {
                PlayerCards owned = collection.Find(c => c.Config == pc.Config);
                if (owned == null)
                    continue;

                // Owning 5 and removing 2 leaves 3; removing 5 or 7 drops the entry, so a count
                // never reaches zero or wraps below it. Cards not owned are skipped.
                if (owned.Quantity > pc.Quantity)
                    owned.Quantity -= pc.Quantity;
                else
                    collection.Remove(owned);
            }
        }

        // A copy whose cards can be changed without touching the original
        public static Deck GetCopiedDeck(Deck deck)
        {
            Deck copy = new Deck();
            copy.DeckID = deck.DeckID;
            copy.Name = deck.Name;
            copy.Type = deck.Type;
            copy.Capacity = deck.Capacity;
            copy.Saved = deck.Saved;
            // Deck.AddCard makes a new PlayerCards for each card, so changing counts in the copy
            // leaves the original's entries as they were; CardMap is rebuilt for the copy.
            copy.AddCards(deck.Cards);
            return copy;
        }

        public List<PlayerCards> GetCards()
        {
            return MainPlayerEntity.cards;
        }

        public Deck GetCurrentDeck()
        {
            return MainPlayerEntity.ChosenDeck;
        }

        public void SetDeck(Deck deck)
        {
            // Kept by reference, so later edits to this deck are edits to ChosenDeck.
            MainPlayerEntity.ChosenDeck = deck;
        }

        public void SetDeckFromID(ulong deckID)
        {
            SetDeck(MainPlayerEntity.GetDeckFromID(deckID));
        }
    }
}
