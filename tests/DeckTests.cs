/*
 * Drives the main menu's deck window through host commands, as a player would, and checks its
 * texts against the player's entity and the server's answers. The helpers build paths to the
 * twelve card views of a collection page, read their copies left and the deck's size text, and
 * click cards until a size is reached. Each test starts the game once through Game.Start, opens
 * the window from the main menu and clicks Close in a finally block. One test fills a new deck
 * past capacity, thins, renames and saves it. Another pages the tiers and checks slot weights in
 * the starter deck without saving, and a third disenchants and crafts through the pack panel.
 */
using System.Collections.Generic;
using System.Linq;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class DeckTests
    {
        /// <summary>
        /// Path prefix of the deck window; it ends in a slash so child names append directly.
        /// </summary>
        private const string D = Game.Menu + "/UIDeckWindow/";
        private const string Pack = "Managers/BaseUI/PackOpenPanel";

        /// <summary>
        /// Indices are padded to two digits, so 3 gives ".../Collection/card_03" and 11 gives
        /// ".../Collection/card_11"; a page holds views 0 to 11.
        /// </summary>
        private static string At(int i)
        {
            return D + "Left/Collection/card_" + i.ToString("D2");
        }

        // The copies left that the collection shows on the i-th card of the page.
        private static int Count(int i)
        {
            // If the view at i is absent, Game.Text fails on the null found object, so callers
            // keep i within the views the page shows.
            return int.Parse(Game.Text(At(i) + "/Quantity/Text"));
        }

        // The page's card that shows the given card.
        private static int ModelOf(Card card)
        {
            // Matches by the Card reference held in each view's controller; First throws unless
            // the card is on the page currently shown.
            return Enumerable.Range(0, 12).First(i => GameObject.Find(At(i)).GetComponent<CardInDeckController>().Card == card);
        }

        private static int Size()
        {
            // The size text reads "used/capacity", for example "19/20", and only the part before
            // the slash is parsed, giving 19.
            return int.Parse(Game.Text(D + "Side/Cards/Size").Split('/')[0]);
        }

        // Clicks the page's cards that have copies left until the deck takes the given slots.
        private static void FillTo(int size)
        {
            // Each view is clicked until its copies run out or the size is reached, then the next
            // is tried. Both conditions are read again after every click because Game.Do steps the
            // world, so the UI is current; if the page's copies can't reach the size, the assert
            // below fails.
            for (int i = 0; i < 12 && Size() < size; i++)
            {
                while (Count(i) > 0 && Size() < size)
                {
                    Game.Do("click " + At(i));
                }
            }
            Assert.Equal(size, Size());
        }

        private static void ClosePackPanel()
        {
            // Lets a second of world time pass before the mask is clicked, then waits (limit 5)
            // until the panel object is gone.
            World.Step(1);
            Game.Do("click " + Pack + "/Mask");
            World.Until(() => GameObject.Find(Pack) == null, 5, "the pack panel closed");
        }

        [Fact]
        public void ADeckIsFilledPastCapacityThinnedRenamedAndSaved()
        {
            Game.Start();
            // The new deck's slot index is the deck count before it is made: with 3 decks, the new
            // one is deck_slot_03.
            int decks = PlayerManager.MainPlayerEntity.Decks.Count;
            string slot = D + "Side/Decks/View/Content/deck_slot_" + decks.ToString("D2");
            Game.Do("click " + Game.Menu + "/Buttons/Decks");
            Game.Do("click " + D + "Side/Decks/New");
            // The slot is clicked only once it exists.
            World.Until(() => GameObject.Find(slot) != null, 10, "the new deck's slot");
            Game.Do("click " + slot);

            FillTo(20);
            // Any earlier warning has to clear first, so the warning read after the next click is
            // the one that click raised.
            World.Until(() => GameObject.Find(D + "Left/DeckWarning") == null, 5, "no warning");
            int spare = Enumerable.Range(0, 12).First(i => Count(i) > 0);
            int copies = Count(spare);
            // At 20/20 this click is refused: the full warning shows, and both the size and the
            // view's copies stay as they were.
            Game.Do("click " + At(spare));
            Assert.Equal("Your deck is full.", Game.Text(D + "Left/DeckWarning"));
            Assert.Equal("20/20", Game.Text(D + "Side/Cards/Size"));
            Assert.Equal(copies, Count(spare));

            // Clicking the deck's first slot takes one copy back out: 20/20 becomes 19/20.
            Game.Do("click " + D + "Side/Cards/View/Content/card_slot_00");
            Assert.Equal("19/20", Game.Text(D + "Side/Cards/Size"));
            // The clock's ticks modulo 100000 give a number below 100000; ticks ending in 1234567
            // give "Deck 34567".
            string name = "Deck " + System.DateTime.Now.Ticks % 100000;
            Game.Do("type " + D + "Side/Cards/Name " + name);
            // The server's answer to the save is the deck as it kept it.
            List<string> answers = new List<string>();
            // Records the content of every Deck answer; it is added before Save so the save's
            // answer is caught, and it is removed in the finally block.
            NetworkManager.NetWorkMessageHandler handler = answers.Add;
            NetworkManager.AddHandler(NetworkMessageType.Deck, handler);
            try
            {
                Game.Do("click " + D + "Side/Cards/Save");
                // The wait ends once the deck list is back (its New button exists) and the slot
                // shows the typed name.
                World.Until(() => GameObject.Find(D + "Side/Decks/New") != null && Game.Text(slot + "/Name") == name, 10, "the saved deck");
                Assert.Equal("19/20", Game.Text(slot + "/Size"));
                // The last recorded answer is parsed, and its first deck is the one checked: its
                // name and quantities must match, 19 copies in all.
                DeckInfo kept = JsonUtility.FromJson<DeckReturnData>(answers.Last()).Decks[0];
                Assert.Equal(name, kept.Name);
                Assert.Equal(19, kept.Cards.Sum(c => c.Quantity));
            }
            finally
            {
                NetworkManager.RemoveHandler(NetworkMessageType.Deck, handler);
                Game.Do("click " + D + "Close");
            }
        }

        [Fact]
        public void TiersPageTheCollectionAndADeckCountsSlotWeightsAndCopiesLeft()
        {
            Game.Start();
            Game.Do("click " + Game.Menu + "/Buttons/Decks");
            try
            {
                // The Common tab is opened first so the page counts below are those of that tier.
                Game.Do("click " + D + "Left/Tabs/Common");
                // 13 unlocked Common cards at 12 a page (1920x1080): the 13th is alone on page 2.
                Assert.Equal("1 / 2", Game.Text(D + "Left/Page"));
                // The first page has no PreviousPage button, and the last has no NextPage button
                // and only view 0.
                Assert.Null(GameObject.Find(D + "Left/PreviousPage"));
                Game.Do("click " + D + "Left/NextPage");
                Assert.Equal("2 / 2", Game.Text(D + "Left/Page"));
                Assert.Equal("Squire", Game.Text(At(0) + "/Title"));
                Assert.Null(GameObject.Find(At(1)));
                Assert.Null(GameObject.Find(D + "Left/NextPage"));
                Game.Do("click " + D + "Left/PreviousPage");
                Assert.Equal("1 / 2", Game.Text(D + "Left/Page"));
                // Switching tier returns to page 1 and moves the tab highlight from Common to
                // Rare.
                Game.Do("click " + D + "Left/Tabs/Rare");
                Assert.Equal("1 / 1", Game.Text(D + "Left/Page"));
                Assert.NotNull(GameObject.Find(D + "Left/Tabs/Rare/Highlight"));
                Assert.Null(GameObject.Find(D + "Left/Tabs/Common/Highlight"));
                Assert.Equal("Venom", Game.Text(At(0) + "/Title"));

                // A card's details open on a right click and close with the mask.
                Game.Do("rclick " + At(0));
                // Waits for the details' first card view, then for the details object to disappear
                // after the mask is clicked.
                World.Until(() => GameObject.Find("Managers/BaseUI/CardDescription/card_00") != null, 5, "the card's details");
                Game.Do("click Managers/BaseUI/CardDescription/Mask");
                World.Until(() => GameObject.Find("Managers/BaseUI/CardDescription") == null, 5, "the details closed");
                Game.Do("click " + D + "Left/Tabs/Common");

                // In the starter deck, without saving: copies go in and out of the collection; an Epic card takes two slots.
                Game.Do("click " + D + "Side/Decks/View/Content/deck_slot_00");
                // The starter deck's size text, kept to compare with its slot after the changes
                // are discarded.
                string before = Game.Text(D + "Side/Cards/Size");
                int card = Enumerable.Range(0, 12).First(i => Count(i) > 0);
                int copies = Count(card);
                Game.Do("click " + At(card));
                Assert.Equal(copies - 1, Count(card));
                // The deck's first slot holds a card whose view is looked up on the page by
                // reference; taking it out gives that view one copy back.
                card = ModelOf(GameObject.Find(D + "Side/Cards/View/Content/card_slot_00").GetComponent<CardInDeckController>().Card);
                copies = Count(card);
                Game.Do("click " + D + "Side/Cards/View/Content/card_slot_00");
                Assert.Equal(copies + 1, Count(card));
                FillTo(19);
                // A view with no copies left adds nothing; First throws if every view still has
                // copies.
                Game.Do("click " + At(Enumerable.Range(0, 12).First(i => Count(i) == 0)));
                Assert.Equal(19, Size());

                World.Until(() => GameObject.Find(D + "Left/DeckWarning") == null, 5, "no warning");
                // The Epic tab's first view is used, so it must have copies left.
                Game.Do("click " + D + "Left/Tabs/Epic");
                int epics = Count(0);
                Game.Do("click " + At(0));
                // With 19 of 20 slots used, an Epic card's two slots don't fit: the warning shows,
                // and neither the size nor the copies change.
                Assert.Equal(19, Size());
                Assert.NotNull(GameObject.Find(D + "Left/DeckWarning"));
                Assert.Equal(epics, Count(0));
                Game.Do("click " + D + "Side/Cards/View/Content/card_slot_00");
                Game.Do("click " + At(0));
                // After the first slot's card is taken out, the Epic card fits: 19 − 1 + 2 = 20,
                // so the removed card took one slot.
                Assert.Equal(20, Size());
                Assert.Equal(epics - 1, Count(0));
                Game.Do("click " + D + "Left/Tabs/Common");

                // Leaving through Done discards the changes.
                Game.Do("click " + D + "Side/Cards/Done");
                // Done opens a slider whose Discard drops the unsaved changes, so the starter slot
                // shows its size from before.
                Game.Do("click " + D + "Side/Cards/DoneSlider/Discard");
                Assert.Equal(before, Game.Text(D + "Side/Decks/View/Content/deck_slot_00/Size"));
            }
            finally
            {
                Game.Do("click " + D + "Close");
            }
        }

        [Fact]
        public void CraftAndDisenchantTradeCardsThroughThePackPanel()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            Game.Do("click " + Game.Menu + "/Buttons/Decks");
            try
            {
                // Disenchant: each card shows its worth (mana cost + tier level cubed) as it is added or taken out.
                Game.Do("click " + D + "Left/Tabs/Common");
                // After NextPanel the side shows the Disenchant paths used below.
                Game.Do("click " + D + "NextPanel");
                // The first two views with copies left are staked; the loop checks the running
                // worth after each click.
                int[] cards = Enumerable.Range(0, 12).Where(i => Count(i) > 0).Take(2).ToArray();
                int worth = 0;
                foreach (int i in cards)
                {
                    Card c = GameObject.Find(At(i)).GetComponent<CardInDeckController>().Card;
                    // For example, a card costing 2 mana at tier level 2 is worth 2 + 2·2·2 = 10,
                    // and at level 1 it is worth 3.
                    worth += c.ManaCost + c.tier.level * c.tier.level * c.tier.level;
                    Game.Do("click " + At(i));
                    Assert.Equal("+" + worth, Game.Text(D + "Side/Disenchant/Shards"));
                }
                Game.Do("click " + D + "Side/Disenchant/View/Content/card_slot_00");
                Game.Do("click " + At(cards[0]));
                // Taking the first slot out and adding the same card back leaves the total
                // unchanged.
                Assert.Equal("+" + worth, Game.Text(D + "Side/Disenchant/Shards"));

                // Snapshots taken before disenchanting: afterwards shards rise by the worth, the
                // collection drops by the two cards, and the shards text resets to +0.
                uint shards = player.Shards;
                int collection = player.CollectionSize;
                Game.Do("click " + D + "Side/Disenchant/Disenchant");
                World.Until(() => GameObject.Find(Pack + "/Shard(Clone)") != null, 10, "the disenchanted shards");
                // The pack panel shows the gained shards as a Shard clone whose text is the worth.
                Assert.Equal(worth.ToString(), Game.Text(Pack + "/Shard(Clone)/Text"));
                Assert.Equal(shards + (uint)worth, player.Shards);
                Assert.Equal(collection - 2, player.CollectionSize);
                Assert.Equal("+0", Game.Text(D + "Side/Disenchant/Shards"));
                ClosePackPanel();

                // Craft: a card and the staked shards come back as a new card.
                Game.Do("click " + D + "PreviousPanel");
                // Two PreviousPanel clicks move the side to the Craft paths used next.
                Game.Do("click " + D + "PreviousPanel");
                int card = Enumerable.Range(0, 12).First(i => Count(i) > 0);
                int copies = Count(card);
                // The stake shown on the Craft panel is exactly what the craft takes from the
                // player's shards.
                uint stake = uint.Parse(Game.Text(D + "Side/Craft/Stake"));
                shards = player.Shards;
                Game.Do("click " + At(card));
                Game.Do("click " + D + "Side/Craft/Craft");
                World.Until(() => GameObject.Find(Pack + "/Card(Clone)") != null, 10, "the crafted card");
                Assert.Equal(shards - stake, player.Shards);
                // One card goes in and a new one comes back, so the collection size stays at its
                // value after disenchanting.
                Assert.Equal(collection - 2, player.CollectionSize);
                Card config = GameObject.Find(At(card)).GetComponent<CardInDeckController>().Card;
                // If the crafted card's title is the clicked card's name, the copies are
                // unchanged; otherwise one fewer remains: 3 copies become 3 or 2.
                Assert.Equal(copies - (Game.Text(Pack + "/Card(Clone)/Title") == config.Name ? 0 : 1), Count(card));
                ClosePackPanel();
            }
            finally
            {
                Game.Do("click " + D + "Close");
            }
        }
    }
}
