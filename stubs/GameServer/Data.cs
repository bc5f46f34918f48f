// Stands in for the game's servers: the data file (cards, starter collection, shop, coupons) and the accounts and players kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameServer
{
    // The numbers the client's enums give (ItemType, CurrencyType, PlayerStatus and the request codes).
    public static class Codes
    {
        public const int ItemCard = 0, ItemCurrency = 1, ItemCardPack = 2, ItemHero = 3;
        public const int CurrencyCoins = 1, CurrencyShards = 2;
        public const int StatusNone = 0, StatusDisconnect = 3;
        public const int HeroUpdate = 1, HeroXP = 2, HeroSkill = 3, HeroPurchase = 4;
        public const int DeckCreate = 1, DeckSave = 2, DeckSelect = 3;
        public const int PlayerUpdate = 1;
        public const int Gamble = 1, Disenchant = 2;
        public const int FriendOnline = 1, FriendOffline = 2, FriendRequestAlert = 3;
        public const int FriendRequest = 11, FriendAccept = 12, FriendDecline = 13;
    }

    public class CardEntry
    {
        public ushort Id;
        public string Name;
        public byte CardTypeId;
        public byte RarityId;
        public byte Cost;
        public int Tier;
    }

    public class HeroEntry
    {
        public ushort HeroID;
        public uint HirePrice;
    }

    public class CardCount
    {
        public ushort CardID;
        public ushort Quantity;
    }

    public class HeroState
    {
        public ushort HeroID;
        public byte Skill = 1;
        public byte Skin;
        public uint XP;
    }

    public class DeckState
    {
        public ulong DeckID;
        public string Name;
        public byte Type;
        public List<CardCount> Cards = new List<CardCount>();
    }

    public class PackEntry
    {
        public uint Id;
        public uint Price;
        public int Count;
        public List<ushort> CardIds;
    }

    public class ItemEntry
    {
        public int Type;
        public uint ItemID;
        public uint Quantity;
    }

    public class CouponEntry
    {
        public string Code;
        public List<ItemEntry> Items;
    }

    public class StarterEntry
    {
        public uint Coins;
        public uint SoulShards;
        public ushort Hero;
        public byte Colour;
        public List<CardCount> Cards;
        public List<HeroState> Heroes;
        public List<DeckState> Decks;
    }

    public class GameData
    {
        public int ExpRate;
        public int MapCount;
        public byte MatchTimeOut;
        public List<CardEntry> Cards;
        public List<HeroEntry> Heroes;
        public StarterEntry Starter;
        public List<PackEntry> Packs;
        public List<CouponEntry> Coupons;

        public CardEntry Card(uint id)
        {
            return Cards.Find(c => c.Id == id);
        }

        // What a card is worth in shards, as the deck window counts it
        public int Value(CardEntry card)
        {
            return card.Cost + card.Tier * card.Tier * card.Tier;
        }

        // The level a total experience reaches, as the client's PlayerExp counts it
        public int Level(int exp)
        {
            int level = 1;
            while (exp >= ExpRate * (level + 1) * level / 2)
            {
                level++;
            }
            return level;
        }
    }

    public class Player
    {
        public ulong PlayerID;
        public string Name;
        public string Avatar = string.Empty;
        public string Uid;
        public int Exp;
        public uint Coins;
        public uint SoulShards;
        public ushort Hero;
        public byte Colour;
        public ulong ChosenDeck;
        public Dictionary<ushort, int> Cards = new Dictionary<ushort, int>();
        public List<HeroState> Heroes;
        public List<DeckState> Decks;
        public HashSet<string> Coupons = new HashSet<string>();
        public HashSet<ulong> Friends = new HashSet<ulong>();
        public List<ulong> FriendRequests = new List<ulong>();

        public int Owned(uint cardID)
        {
            return Cards.TryGetValue((ushort)cardID, out int n) ? n : 0;
        }

        public void AddCards(uint cardID, int quantity)
        {
            Cards[(ushort)cardID] = Owned(cardID) + quantity;
        }

        public HeroState GetHero(ushort heroID)
        {
            return Heroes.Find(h => h.HeroID == heroID);
        }

        public DeckState GetDeck(ulong deckID)
        {
            return Decks.Find(d => d.DeckID == deckID);
        }
    }

    public class Account
    {
        public string Uid;
        public string Alias;
        public string Email;
        public string Password;
        public string Token;
        public ulong PlayerID;
    }

    // Everything the servers keep, behind one lock that every request takes.
    public static class Store
    {
        public static readonly object Lock = new object();
        public static readonly Random Random = new Random();
        public static GameData Data;
        public static readonly Dictionary<ulong, Player> Players = new Dictionary<ulong, Player>();
        public static readonly List<Account> Accounts = new List<Account>();
        private static ulong _nextPlayerID = 1001;
        private static ulong _nextDeckID = 1;

        public static void Load(string path)
        {
            Data = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(path));
        }

        // A new player with the starter collection, heroes and decks
        public static Player NewPlayer(string name)
        {
            StarterEntry s = Clone(Data.Starter);
            Player player = new Player
            {
                PlayerID = _nextPlayerID++,
                Coins = s.Coins,
                SoulShards = s.SoulShards,
                Hero = s.Hero,
                Colour = s.Colour,
                Heroes = s.Heroes,
                Decks = s.Decks,
            };
            player.Name = name ?? "Guest" + player.PlayerID;
            foreach (CardCount c in s.Cards)
            {
                player.AddCards(c.CardID, c.Quantity);
            }
            foreach (DeckState deck in player.Decks)
            {
                deck.DeckID = NewDeckID();
            }
            player.ChosenDeck = player.Decks.Count > 0 ? player.Decks[0].DeckID : 0;
            Players.Add(player.PlayerID, player);
            return player;
        }

        public static ulong NewDeckID()
        {
            return _nextDeckID++;
        }

        public static Player FindPlayer(string name)
        {
            foreach (Player p in Players.Values)
            {
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }
            return null;
        }

        public static T Clone<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }
}
