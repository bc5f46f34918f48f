// Stands in for the game's servers: the game server, one Session per connected client, answering each message type.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameServer
{
    // The client's NetworkMessageType numbers
    public enum Msg
    {
        Heartbeat = 0, Connect = 1, PlayerRegister = 2, PlayerData = 3, Deck = 4, Hero = 5, Purchase = 6,
        Gamble = 7, Coupon = 8, Reward = 9, Friend = 10, FriendList = 11, Match = 12, GameReady = 13,
        GameMoveCard = 14, GameAttack = 15, HeroPower = 16, EndTurn = 17, PlayerStatus = 18, GameOver = 19,
    }

    // The requests, with the client's field names
    public class Request
    {
        public int Code;
        public string UID;
        public string Alias;
        public ulong PlayerID;
        public byte Colour;
        public ulong DeckID;
        public string Name;
        public List<CardCount> Cards;
        public ushort HeroID;
        public uint XP;
        public byte Skill;
        public List<ItemEntry> Items;
        public List<uint> Quantities;
        public ulong FriendID;
        public uint Coin;
        public int Exp;
        public uint Shards;
        public int GameMode;
        public short CellID;
        public int Status;
    }

    public class CouponRequest
    {
        public string Code;
    }

    public class Match
    {
        public Session[] Players = new Session[2];
    }

    public class Session
    {
        private static readonly List<Session> Online = new List<Session>();
        private static readonly List<Session> Queue = new List<Session>();

        private readonly Connection _connection;
        private Player _player;
        private Match _match;
        private int _side;
        private int _mode;
        private bool _ready;

        public Session(Connection connection)
        {
            _connection = connection;
        }

        // The player on this connection: a new guest until the client says who it is
        private Player Player
        {
            get { return _player ?? (_player = Store.NewPlayer(null)); }
        }

        private Session Opponent
        {
            get { return _match == null ? null : _match.Players[1 - _side]; }
        }

        public void Run()
        {
            lock (Store.Lock)
            {
                Online.Add(this);
            }
            int type;
            string content;
            while ((content = _connection.Read(out type)) != null)
            {
                lock (Store.Lock)
                {
                    try
                    {
                        Handle((Msg)type, content);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Message " + (Msg)type + " failed: " + e.Message);
                    }
                }
            }
            lock (Store.Lock)
            {
                Leave();
            }
            _connection.Close();
        }

        private void Send(Msg type, object content)
        {
            _connection.Send((int)type, content);
        }

        private void Handle(Msg type, string content)
        {
            if (type == Msg.Coupon)
            {
                OnCoupon(JsonConvert.DeserializeObject<CouponRequest>(content).Code);
                return;
            }
            Request r = content.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject<Request>(content) : new Request();
            switch (type)
            {
                case Msg.PlayerData: OnPlayerData(r); break;
                case Msg.PlayerRegister: OnPlayerRegister(r); break;
                case Msg.Deck: OnDeck(r); break;
                case Msg.Hero: OnHero(r); break;
                case Msg.Purchase: OnPurchase(r); break;
                case Msg.Gamble: OnGamble(r); break;
                case Msg.Reward: OnReward(r); break;
                case Msg.Friend: OnFriend(r); break;
                case Msg.FriendList: Send(Msg.FriendList, FriendList(2)); break;
                case Msg.Match: OnMatch(r); break;
                case Msg.GameReady: OnGameReady(); break;
                case Msg.GameMoveCard:
                case Msg.GameAttack:
                case Msg.EndTurn:
                    if (Opponent != null)
                    {
                        Opponent._connection.Send((int)type, JsonConvert.DeserializeObject(content));
                    }
                    break;
                case Msg.HeroPower: ToMatch(Msg.HeroPower, new { PlayerID = Player.PlayerID, r.CellID }); break;
                case Msg.PlayerStatus: OnPlayerStatus(r.Status); break;
            }
        }

        #region Player
        // Code 1 (PlayerRequestStatusCode.Update) changes the colour; any other identifies the client by its
        // account's UID, else by a guest PlayerID, else as a new guest, and answers with the player's record.
        private void OnPlayerData(Request r)
        {
            if (r.Code == Codes.PlayerUpdate)
            {
                Player.Colour = r.Colour;
                Send(Msg.PlayerData, new { Code = Codes.PlayerUpdate, Colour = Player.Colour });
                return;
            }

            Account account = string.IsNullOrEmpty(r.UID) ? null : Store.Accounts.Find(a => a.Uid == r.UID);
            Player player;
            if (account != null)
            {
                player = Store.Players[account.PlayerID];
            }
            else if (!Store.Players.TryGetValue(r.PlayerID, out player) || player.Uid != null)
            {
                player = _player ?? Store.NewPlayer(null);
            }
            if (_player != player)
            {
                Leave();
                _player = player;
                Online.Add(this);
                AlertFriends(Codes.FriendOnline);
            }

            Send(Msg.PlayerData, new
            {
                Code = 0,
                player.PlayerID,
                player.Name,
                player.Exp,
                player.Coins,
                player.SoulShards,
                player.Hero,
                player.Colour,
                Cards = player.Cards.Select(c => new CardCount { CardID = c.Key, Quantity = (ushort)c.Value }).ToList(),
                player.Heroes,
            });
            Send(Msg.Deck, new { Code = 0, Type = 0, Selection = player.ChosenDeck, player.Decks });
            if (player.FriendRequests.Count > 0)
            {
                Send(Msg.FriendList, FriendList(1));
            }
        }

        // After the sign-in service registered an account: the account is this connection's player, named by its alias.
        private void OnPlayerRegister(Request r)
        {
            Account account = Store.Accounts.Find(a => a.Uid == r.UID);
            if (account == null)
            {
                Send(Msg.PlayerRegister, new { Code = -1, r.UID, r.Alias });
                return;
            }
            account.PlayerID = Player.PlayerID;
            Player.Uid = account.Uid;
            Player.Name = account.Alias;
            Send(Msg.PlayerRegister, new { Code = 1, UID = account.Uid, account.Alias });
        }

        private void OnReward(Request r)
        {
            Player.Coins = r.Coin;
            Player.Exp = r.Exp;
            Player.SoulShards = r.Shards;
            Send(Msg.Reward, new { Coin = Player.Coins, Player.Exp, Shards = Player.SoulShards });
        }
        #endregion

        #region Decks and heroes
        private void OnDeck(Request r)
        {
            DeckState deck = Player.GetDeck(r.DeckID);
            switch (r.Code)
            {
                case Codes.DeckCreate:
                    deck = new DeckState { DeckID = Store.NewDeckID(), Name = string.IsNullOrEmpty(r.Name) ? "New Deck" : r.Name };
                    Player.Decks.Add(deck);
                    break;
                case Codes.DeckSave:
                    List<CardCount> cards = r.Cards ?? new List<CardCount>();
                    if (deck == null || cards.Any(c => Player.Owned(c.CardID) < c.Quantity))
                    {
                        deck = null;
                        break;
                    }
                    deck.Name = r.Name;
                    deck.Cards = cards;
                    break;
                case Codes.DeckSelect:
                    if (deck != null)
                    {
                        Player.ChosenDeck = deck.DeckID;
                    }
                    break;
                default:
                    deck = null;
                    break;
            }
            if (deck == null)
            {
                Send(Msg.Deck, new { Code = -1, Type = r.Code, Selection = 0, Decks = new List<DeckState>() });
                return;
            }
            Send(Msg.Deck, new { r.Code, Type = r.Code, Selection = deck.DeckID, Decks = new List<DeckState> { deck } });
        }

        // Code 1 chooses the hero, 2 adds experience, 3 equips a skill; the answer echoes the code.
        private void OnHero(Request r)
        {
            HeroState hero = Player.GetHero(r.HeroID);
            int code = r.Code;
            if (hero == null)
            {
                code = -1;
            }
            else if (code == Codes.HeroUpdate)
            {
                Player.Hero = hero.HeroID;
            }
            else if (code == Codes.HeroXP)
            {
                hero.XP += r.XP;
            }
            else if (code == Codes.HeroSkill)
            {
                hero.Skill = r.Skill;
            }
            else
            {
                code = -1;
            }
            Send(Msg.Hero, HeroReturn(code, hero ?? new HeroState { HeroID = r.HeroID }));
        }

        private static object HeroReturn(int code, HeroState hero)
        {
            return new { Code = code, hero.HeroID, hero.Skill, hero.Skin, hero.XP };
        }
        #endregion

        #region Shop, craft, coupons
        private static object Item(int type, uint id, string name)
        {
            return new { Type = type, ItemID = id, Name = name ?? string.Empty, Price = 0, Currency = 0 };
        }

        private static object CardItem(uint id)
        {
            CardEntry card = Store.Data.Card(id);
            return Item(Codes.ItemCard, id, card == null ? null : card.Name);
        }

        // Packs are paid in coins and heroes in shards; the whole purchase is refused when one item can't be had.
        private void OnPurchase(Request r)
        {
            List<ItemEntry> items = r.Items ?? new List<ItemEntry>();
            uint coins = 0, shards = 0;
            bool valid = items.Count > 0;
            for (int i = 0; i < items.Count && valid; i++)
            {
                uint quantity = Quantity(r, i);
                if (items[i].Type == Codes.ItemCardPack)
                {
                    PackEntry pack = Store.Data.Packs.Find(p => p.Id == items[i].ItemID);
                    valid = pack != null;
                    coins += valid ? pack.Price * quantity : 0;
                }
                else if (items[i].Type == Codes.ItemHero)
                {
                    HeroEntry hero = Store.Data.Heroes.Find(h => h.HeroID == items[i].ItemID);
                    valid = hero != null && Player.GetHero(hero.HeroID) == null;
                    shards += valid ? hero.HirePrice : 0;
                }
                else
                {
                    // Coins bought with real money: the client asks for them once its billing service answered paid.
                    valid = items[i].Type == Codes.ItemCurrency && items[i].ItemID == Codes.CurrencyCoins;
                }
            }
            if (!valid || coins > Player.Coins || shards > Player.SoulShards)
            {
                Send(Msg.Purchase, new { Code = -1, Items = new object[0], Quantities = new uint[0], Costs = new uint[0] });
                return;
            }

            Player.Coins -= coins;
            Player.SoulShards -= shards;
            Dictionary<uint, uint> drawn = new Dictionary<uint, uint>();
            List<object> bought = new List<object>();
            List<uint> quantities = new List<uint>();
            List<uint> costs = new List<uint>();
            List<ushort> hired = new List<ushort>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Type == Codes.ItemCardPack)
                {
                    PackEntry pack = Store.Data.Packs.Find(p => p.Id == items[i].ItemID);
                    for (int n = 0; n < pack.Count * Quantity(r, i); n++)
                    {
                        uint id = pack.CardIds[Store.Random.Next(pack.CardIds.Count)];
                        drawn[id] = (drawn.TryGetValue(id, out uint q) ? q : 0) + 1;
                    }
                    costs.Add(pack.Price * Quantity(r, i));
                }
                else if (items[i].Type == Codes.ItemCurrency)
                {
                    Player.Coins += Quantity(r, i);
                    bought.Add(Item(Codes.ItemCurrency, Codes.CurrencyCoins, null));
                    quantities.Add(Quantity(r, i));
                    costs.Add(0);
                }
                else
                {
                    HeroEntry hero = Store.Data.Heroes.Find(h => h.HeroID == items[i].ItemID);
                    Player.Heroes.Add(new HeroState { HeroID = hero.HeroID });
                    Player.Hero = hero.HeroID;
                    hired.Add(hero.HeroID);
                    bought.Add(Item(Codes.ItemHero, hero.HeroID, null));
                    quantities.Add(1);
                    costs.Add(hero.HirePrice);
                }
            }
            foreach (KeyValuePair<uint, uint> card in drawn)
            {
                Player.AddCards(card.Key, (int)card.Value);
                bought.Add(CardItem(card.Key));
                quantities.Add(card.Value);
            }
            Send(Msg.Purchase, new { Code = 1, Items = bought, Quantities = quantities, Costs = costs });
            foreach (ushort id in hired)
            {
                Send(Msg.Hero, HeroReturn(Codes.HeroPurchase, Player.GetHero(id)));
            }
        }

        private static uint Quantity(Request r, int index)
        {
            return r.Quantities != null && index < r.Quantities.Count ? r.Quantities[index] : 1;
        }

        // Code 1 (craft) trades cards and staked shards for as many cards, each worth at most their mean value;
        // code 2 (disenchant) trades cards for their worth in shards.
        private void OnGamble(Request r)
        {
            List<ItemEntry> items = r.Items ?? new List<ItemEntry>();
            int cards = 0, value = 0;
            uint stake = 0;
            bool valid = r.Code == Codes.Gamble || r.Code == Codes.Disenchant;
            for (int i = 0; i < items.Count && valid; i++)
            {
                uint quantity = Quantity(r, i);
                CardEntry card = Store.Data.Card(items[i].ItemID);
                if (items[i].Type == Codes.ItemCard && card != null && Player.Owned(card.Id) >= quantity)
                {
                    cards += (int)quantity;
                    value += Store.Data.Value(card) * (int)quantity;
                }
                else if (items[i].Type == Codes.ItemCurrency && items[i].ItemID == Codes.CurrencyShards && r.Code == Codes.Gamble)
                {
                    stake += quantity;
                }
                else
                {
                    valid = false;
                }
            }
            if (!valid || cards == 0 || stake > Player.SoulShards)
            {
                Send(Msg.Gamble, new { Code = -1, Items = new object[0], Quantities = new uint[0] });
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Type == Codes.ItemCard)
                {
                    Player.AddCards(items[i].ItemID, -(int)Quantity(r, i));
                }
            }
            if (r.Code == Codes.Disenchant)
            {
                Player.SoulShards += (uint)value;
                Send(Msg.Gamble, new { r.Code, Items = new[] { Item(Codes.ItemCurrency, Codes.CurrencyShards, null) }, Quantities = new[] { (uint)value } });
                return;
            }

            Player.SoulShards -= stake;
            int budget = (value + (int)stake) / cards;
            List<CardEntry> pool = Store.Data.Packs.SelectMany(p => p.CardIds).Distinct().Select(id => Store.Data.Card(id)).ToList();
            List<CardEntry> affordable = pool.Where(c => Store.Data.Value(c) <= budget).ToList();
            if (affordable.Count == 0)
            {
                affordable = pool.OrderBy(c => Store.Data.Value(c)).Take(1).ToList();
            }
            Dictionary<uint, uint> drawn = new Dictionary<uint, uint>();
            for (int n = 0; n < cards; n++)
            {
                uint id = affordable[Store.Random.Next(affordable.Count)].Id;
                drawn[id] = (drawn.TryGetValue(id, out uint q) ? q : 0) + 1;
            }
            foreach (KeyValuePair<uint, uint> card in drawn)
            {
                Player.AddCards(card.Key, (int)card.Value);
            }
            Send(Msg.Gamble, new { r.Code, Items = drawn.Keys.Select(CardItem).ToList(), Quantities = drawn.Values.ToList() });
        }

        private void OnCoupon(string code)
        {
            CouponEntry coupon = Store.Data.Coupons.Find(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
            if (coupon == null || Player.Coupons.Contains(coupon.Code))
            {
                Send(Msg.Coupon, new
                {
                    Code = coupon == null ? -1 : 0,
                    Message = coupon == null ? "This coupon code is not valid." : "This coupon has already been redeemed.",
                    Items = new object[0],
                    Quantities = new uint[0],
                });
                return;
            }

            Player.Coupons.Add(coupon.Code);
            foreach (ItemEntry item in coupon.Items)
            {
                if (item.Type == Codes.ItemCard)
                {
                    Player.AddCards(item.ItemID, (int)item.Quantity);
                }
                else if (item.Type == Codes.ItemCurrency && item.ItemID == Codes.CurrencyCoins)
                {
                    Player.Coins += item.Quantity;
                }
                else if (item.Type == Codes.ItemCurrency && item.ItemID == Codes.CurrencyShards)
                {
                    Player.SoulShards += item.Quantity;
                }
            }
            Send(Msg.Coupon, new
            {
                Code = 1,
                Message = string.Empty,
                Items = coupon.Items.Select(i => i.Type == Codes.ItemCard ? CardItem(i.ItemID) : Item(i.Type, i.ItemID, null)).ToList(),
                Quantities = coupon.Items.Select(i => i.Quantity).ToList(),
            });
        }
        #endregion

        #region Friends
        private static Session Find(ulong playerID)
        {
            return Online.Find(s => s._player != null && s._player.PlayerID == playerID);
        }

        private object Alert(int code, Player about)
        {
            return new { Code = code, FriendID = about.PlayerID, about.Name };
        }

        private void AlertFriends(int code)
        {
            foreach (ulong id in _player.Friends)
            {
                Session friend = Find(id);
                if (friend != null)
                {
                    friend.Send(Msg.Friend, Alert(code, _player));
                }
            }
        }

        private object FriendList(int code)
        {
            return new { Code = code, RequestData = Player.FriendRequests.Select(id => Alert(Codes.FriendRequestAlert, Store.Players[id])).ToList() };
        }

        // 11 asks a player (by id or name) to be friends, 12 accepts a request, 13 declines it.
        private void OnFriend(Request r)
        {
            if (r.Code == Codes.FriendRequest)
            {
                Player target = r.FriendID != 0 && Store.Players.ContainsKey(r.FriendID) ? Store.Players[r.FriendID] : Store.FindPlayer(r.Name);
                if (target == null || target == Player)
                {
                    Send(Msg.Friend, new { Code = -1, FriendID = r.FriendID, r.Name });
                    return;
                }
                if (!target.FriendRequests.Contains(Player.PlayerID) && !target.Friends.Contains(Player.PlayerID))
                {
                    target.FriendRequests.Add(Player.PlayerID);
                    Session other = Find(target.PlayerID);
                    if (other != null)
                    {
                        other.Send(Msg.Friend, Alert(Codes.FriendRequestAlert, Player));
                    }
                }
                Send(Msg.Friend, Alert(Codes.FriendRequest, target));
            }
            else if ((r.Code == Codes.FriendAccept || r.Code == Codes.FriendDecline) && Player.FriendRequests.Remove(r.FriendID) && r.Code == Codes.FriendAccept)
            {
                Player friend = Store.Players[r.FriendID];
                Player.Friends.Add(friend.PlayerID);
                friend.Friends.Add(Player.PlayerID);
                Session other = Find(friend.PlayerID);
                if (other != null)
                {
                    other.Send(Msg.Friend, Alert(Codes.FriendOnline, Player));
                }
            }
        }
        #endregion

        #region Match
        // GameMode 0 leaves the queue; another joins it, and two clients asking for one mode are paired.
        private void OnMatch(Request r)
        {
            Queue.Remove(this);
            if (r.GameMode == 0 || _match != null)
            {
                return;
            }
            Session other = Queue.Find(s => s._mode == r.GameMode);
            if (other == null)
            {
                _mode = r.GameMode;
                Queue.Add(this);
                return;
            }

            Queue.Remove(other);
            Match match = new Match();
            match.Players[0] = other;
            match.Players[1] = this;
            byte mapID = (byte)Store.Random.Next(Math.Max(1, Store.Data.MapCount));
            byte firstColour = other.Player.Colour;
            byte secondColour = Player.Colour == firstColour ? (byte)(firstColour == 0 ? 1 : 0) : Player.Colour;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            for (int side = 0; side < 2; side++)
            {
                Session s = match.Players[side];
                Player oppo = match.Players[1 - side].Player;
                DeckState deck = oppo.GetDeck(oppo.ChosenDeck);
                s._match = match;
                s._side = side;
                s._ready = false;
                s.Send(Msg.Match, new
                {
                    Code = 1,
                    Side = side,
                    OppoID = oppo.PlayerID,
                    OppoName = oppo.Name,
                    OppoLevel = Store.Data.Level(oppo.Exp),
                    OppoAvatar = oppo.Avatar,
                    MyColour = side == 0 ? firstColour : secondColour,
                    OppoColour = side == 0 ? secondColour : firstColour,
                    OppoDeck = deck == null ? new List<CardCount>() : deck.Cards,
                    OppoHero = oppo.GetHero(oppo.Hero),
                    MapID = mapID,
                    ServerUnixTime = now,
                    TimeOut = Store.Data.MatchTimeOut,
                });
            }
        }

        // Both clients hear GameReady, with one time to seed their randomness, once both have loaded the map.
        private void OnGameReady()
        {
            _ready = true;
            if (Opponent != null && Opponent._ready)
            {
                ToMatch(Msg.GameReady, new { ServerUnixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            }
        }

        // Both clients hear a player's new status; any status but None ends the match.
        private void OnPlayerStatus(int status)
        {
            if (_match == null)
            {
                return;
            }
            ToMatch(Msg.PlayerStatus, new { PlayerID = Player.PlayerID, Status = status });
            if (status != Codes.StatusNone)
            {
                ToMatch(Msg.GameOver, new { PlayerID = Player.PlayerID, Status = status });
                foreach (Session s in _match.Players)
                {
                    s._match = null;
                }
            }
        }

        private void ToMatch(Msg type, object content)
        {
            if (_match != null)
            {
                foreach (Session s in _match.Players)
                {
                    s.Send(type, content);
                }
            }
        }
        #endregion

        // The client went away or became another player: leave the queue and the match, tell the friends.
        private void Leave()
        {
            Queue.Remove(this);
            if (_match != null)
            {
                Session other = Opponent;
                _match = null;
                other._match = null;
                other.Send(Msg.PlayerStatus, new { PlayerID = Player.PlayerID, Status = Codes.StatusDisconnect });
                other.Send(Msg.GameOver, new { PlayerID = Player.PlayerID, Status = Codes.StatusDisconnect });
            }
            if (Online.Remove(this) && _player != null)
            {
                AlertFriends(Codes.FriendOffline);
            }
        }
    }
}
