/*
 * Holds the local player's profile: name, level, experience, the two currencies, owned cards,
 * heroes and decks. SetUserData fills it from a login reply, replacing cards and heroes and
 * posting messages so listeners learn the name and currency values. ProcessDeckData rebuilds the
 * deck list through AddDeck, and GetDeckFromID looks decks up afterwards. Every write to Coins or
 * Shards, including the ones made during SetUserData, posts a CurrencyChangedMessage.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Items;
using MeldaVik.MessagingSystem;
using MeldaVik.FiendLegion.Messages;

namespace MeldaVik.FiendLegion.Entity
{
    public class PlayerEntity
    {
        public ulong PlayerID;
        public bool registered = false;
        public int Exp = 0;
        public string Avatar;
        /// <summary>
        /// Name and Level have private setters and are assigned only in SetUserData here, so they
        /// stay at their defaults until a login reply is applied.
        /// </summary>
        public string Name { get; private set; }
        public int Level { get; private set; }
        public List<PlayerCards> cards = new List<PlayerCards>();
        public Dictionary<ushort, HeroEntity> Heroes = new Dictionary<ushort, HeroEntity>();
        public List<Deck> Decks = new List<Deck>();
        public Deck ChosenDeck;
        public ushort chosenHero;
        /// <summary>
        /// The setter posts a CurrencyChangedMessage on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public uint Coins
        {
            get
            {
                return coins;
            }
            set
            {
                coins = value;
                MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Coins, value));
            }
        }
        private uint coins;
        public uint Shards
        {
            get
            {
                return shards;
            }
            set
            {
                shards = value;
                MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Shards, value));
            }
        }
        private uint shards;

        public PlayerColour colour = PlayerColour.Blue;

        /// <summary>
        /// Sums Quantity over unlocked cards only; e.g. entries with quantities 3 (unlocked) and 2
        /// (locked) give 3.
        /// </summary>
        public int CollectionSize
        {
            get
            {
                int count = 0;
                for (int i = 0, imax = cards.Count; i < imax; i++)
                {
                    if (cards[i].Config.Unlocked)
                        count += cards[i].Quantity;
                }
                return count;
            }
        }

        public void UpdateUserData(Dictionary<string, string> updates)
        {
            
        }

        /// <summary>
        /// Exp is assigned before Level because Level is derived from it through the experience
        /// config; cards and heroes are cleared first, so the reply fully replaces the earlier
        /// contents.
        /// </summary>
        public void SetUserData(ref AppManager.LoginReturn data)
        {
            Name = data.Name;
            Coins = data.Coins;
            Shards = data.SoulShards;
            PlayerID = data.PlayerID;
            Exp = data.Exp;
            Level = PlayerManager.ExpConfig.GetLevelFromTotalExp(Exp);
            cards.Clear();
            cards.AddRange(PlayerManager.GetPlayerCardsFromData(data.Cards));
            chosenHero = data.Hero;
            colour = data.Colour;

            Heroes.Clear();
            // A null hero list leaves Heroes empty and only logs a warning.
            if(data.Heroes != null)
            {
                foreach(HeroData heroData in data.Heroes)
                {
                    HeroEntity hero = new HeroEntity(PlayerManager.GetHeroConfigFromID(heroData.HeroID), heroData.Skill, heroData.Skin, heroData.XP);
                    // On a duplicate hero ID the first entry is kept and later ones are only
                    // logged.
                    if(!Heroes.ContainsKey(heroData.HeroID))
                    {
                        Heroes.Add(heroData.HeroID, hero);
                    }
                    else
                    {
                        Debug.LogWarning("The player has multiple instances of hero " + hero.Config.Name + " (ID: " + heroData.HeroID + ")");
                    }
                }
            }
            else
            {
                Debug.LogWarning("The player's heroes could not be retrieved.");
            }
            //initialize name
            MessageManager.AddMessage(new PlayerDetailsMessage(data.Name));
        }

        /// <summary>
        /// A new hero starts with skill 1, skin 0 and XP 0; if the card's ID is already owned the
        /// call does nothing.
        /// </summary>
        public void AddHero(Configs.Card config)
        {
            HeroEntity hero = new HeroEntity(PlayerManager.GetHeroConfigFromID(config.cardID), 1, 0, 0u);
            if(!Heroes.ContainsKey(config.cardID))
            {
                Heroes.Add(config.cardID, hero);
            }
        }

        /// <summary>
        /// Every deck is created through AddDeck, so each one gets capacity 20; a deck whose card
        /// list is null is kept but stays empty.
        /// </summary>
        public void ProcessDeckData(ref DeckReturnData data)
        {
            Decks.Clear();
            foreach (var deckData in data.Decks)
            {
                Deck deck = AddDeck(deckData.DeckID, deckData.Name);
                deck.Type = deckData.Type;
                if (deckData.Cards != null)
                {
                    deck.AddCards(PlayerManager.GetPlayerCardsFromData(deckData.Cards));
                }
            }
        }
        public bool OwnsHero(ushort heroID)
        {
            return Heroes.ContainsKey(heroID);
        }

        /// <summary>
        /// Appends without checking for an existing DeckID, so the same ID can appear twice;
        /// GetDeckFromID then returns the first one.
        /// </summary>
        public Deck AddDeck(ulong id, string name)
        {
            Deck deck = new Deck();
            deck.DeckID = id;
            deck.Name = name;
            deck.Capacity = 20;
            Decks.Add(deck);
            return deck;
        }

        /// <summary>
        /// Returns the first deck with a matching ID; an unknown ID falls back to the first deck
        /// with a warning, and an empty list returns null.
        /// </summary>
        public Deck GetDeckFromID(ulong id)
        {
            if (Decks.Count > 0)
            {
                foreach (Deck deck in Decks)
                {
                    if (deck.DeckID == id)
                    {
                        return deck;
                    }
                }
                Debug.LogWarning("Could not find deck with ID of " + id + "; defaulting to deck[0]");
                return Decks[0];
            }
            return null;
        }
    }
}
