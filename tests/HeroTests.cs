/*
 * Drives the hero skills window and the match setup window of the main menu and checks what they
 * show against the player's entity and the server's answers. The helpers build paths to the skill
 * slots and read which slot is marked selected. The first test equips another skill and puts the
 * old one back in its finally block. The second changes colour and back, then clicks the deck slot
 * once round the player's decks to the deck chosen at the start. The third hires a hero with
 * coupon shards and then has the server choose the earlier hero again.
 */
using System.Collections.Generic;
using System.Linq;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MeldaVik.Tests
{
    public class HeroTests
    {
        /// <summary>
        /// W is the match setup window's path prefix and H is the hero skills window's.
        /// </summary>
        private const string W = Game.Menu + "/UIMultiplayerWindow/";
        private const string H = "Managers/BaseUI/UIHeroSkills/";

        /// <summary>
        /// Names the i-th SkillSlot clone with a bracketed index; Equipped counts the same clones
        /// in child order.
        /// </summary>
        private static string Slot(int i)
        {
            return H + "Skills/SkillSlot(Clone)[" + i + "]";
        }

        private static bool Equipped(int i)
        {
            // ElementAt throws past the last slot; a slot counts as equipped when its Selected
            // child is active.
            Transform slot = GameObject.Find(H + "Skills").transform.Cast<Transform>().Where(t => t.name == "SkillSlot(Clone)").ElementAt(i);
            return slot.Find("Selected").gameObject.activeSelf;
        }

        private static void OpenHeroWindow()
        {
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            Game.Do("click " + W + "Hero");
            World.Until(() => GameObject.Find(H + "Equip") != null, 5, "the hero window");
        }

        private static void CloseWindows()
        {
            Game.Do("click " + H + "Close");
            Game.Do("click " + W + "Close");
        }

        [Fact]
        public void AnEquippedSkillIsKeptByTheServer()
        {
            Game.Start();
            HeroEntity hero = PlayerManager.MainPlayerEntity.Heroes[PlayerManager.MainPlayerEntity.chosenHero];
            byte skill = hero.Skill;
            // The skill number is 1-based and its slot index is one less; other is 2 when the
            // skill is 1, and 1 otherwise (skill 3 gives 1).
            int other = skill == 1 ? 2 : 1;
            List<string> answers = new List<string>();
            NetworkManager.NetWorkMessageHandler handler = answers.Add;
            // Added before the window opens, so the Equip answer is recorded.
            NetworkManager.AddHandler(NetworkMessageType.Hero, handler);
            OpenHeroWindow();
            try
            {
                Assert.Equal(hero.Config.Name, Game.Text(H + "Hero/Title"));
                Assert.True(Equipped(skill - 1));
                // The third skill needs level 3: it is locked and can't be equipped below that.
                if (int.Parse(Game.Text(H + "Hero/Level")) < 3)
                {
                    // Below level 3 the listing marks the third slot Locked with "Lv 3", and
                    // selecting it leaves Equip not interactable.
                    Assert.Contains("Locked\n      Level \"Lv 3\"", Game.Do("show " + H + "Skills"));
                    Game.Do("click " + Slot(2));
                    Assert.False(GameObject.Find(H + "Equip").GetComponent<Button>().interactable);
                }

                Game.Do("click " + Slot(other - 1));
                Game.Do("click " + H + "Equip");
                World.Until(() => answers.Count > 0, 10, "the server's answer");
                // The first Hero answer carries Code 3 and the new skill; the entity and the
                // selected markers follow it.
                HeroReturnData kept = JsonUtility.FromJson<HeroReturnData>(answers[0]);
                Assert.Equal(3, kept.Code);
                Assert.Equal(other, kept.Skill);
                Assert.Equal(other, hero.Skill);
                Assert.True(Equipped(other - 1));
                Assert.False(Equipped(skill - 1));
            }
            finally
            {
                // Back to the skill equipped before.
                if (hero.Skill != skill)
                {
                    // Runs only if the skill changed, and waits until the entity reports the old
                    // skill again.
                    Game.Do("click " + Slot(skill - 1));
                    Game.Do("click " + H + "Equip");
                    World.Until(() => hero.Skill == skill, 10, "the skill back");
                }
                // Removed only after the restore, whose answer also reaches the handler.
                NetworkManager.RemoveHandler(NetworkMessageType.Hero, handler);
                CloseWindows();
            }
        }

        [Fact]
        public void TheMatchSetupShowsTheServersColourAndDeckAndRefusesAnEmptyDeck()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            PlayerColour colour = player.colour;
            // Blue gives Red; any other colour gives Blue.
            PlayerColour other = colour == PlayerColour.Blue ? PlayerColour.Red : PlayerColour.Blue;
            Deck chosen = player.ChosenDeck;
            int decks = player.Decks.Count;
            Game.Do("click " + Game.Menu + "/Buttons/Decks");
            Game.Do("click " + Game.Menu + "/UIDeckWindow/Side/Decks/New");
            // A new empty deck is made through the deck window, and the wait ends when the entity
            // holds one deck more.
            World.Until(() => player.Decks.Count == decks + 1, 10, "the new, empty deck");
            Game.Do("click " + Game.Menu + "/UIDeckWindow/Close");
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            try
            {
                // The popup highlights the current colour; a slot asks the server for its colour and the answer shows.
                Game.Do("click " + W + "Colour");
                Assert.Contains("Name \"" + colour + "\"\n    Highlight", Game.Do("show " + W + "ColourPopup/Colours"));
                // Slots are picked by the colour's enum value, so the slot for Red is
                // ColourSlot(Clone)[(int)Red].
                Game.Do("click " + W + "ColourPopup/Colours/ColourSlot(Clone)[" + (int)other + "]");
                World.Until(() => player.colour == other, 10, "the new colour");
                Assert.Equal(other.ToString(), Game.Text(W + "Colour/Name"));
                Game.Do("click " + W + "Colour");
                Game.Do("click " + W + "ColourPopup/Colours/ColourSlot(Clone)[" + (int)colour + "]");
                // Waits until both the entity and the shown name are back to the starting colour.
                World.Until(() => player.colour == colour && Game.Text(W + "Colour/Name") == colour.ToString(), 10, "the colour back");

                // The deck slot has the server select the player's next deck, after the last the first; the empty one is refused for a match.
                for (int i = 0; i <= decks; i++)
                {
                    // The next index wraps with modulo: index 2 of 3 decks gives (2 + 1) % 3 = 0.
                    Deck next = player.Decks[(player.Decks.FindIndex(d => d.DeckID == player.ChosenDeck.DeckID) + 1) % player.Decks.Count];
                    Game.Do("click " + W + "Deck");
                    World.Until(() => player.ChosenDeck.DeckID == next.DeckID, 10, "the next deck");
                    Assert.Equal(next.Name, Game.Text(W + "Deck/Name"));
                    if (next.Size == 0)
                    {
                        Game.Do("click " + W + "QuickMatch");
                        // A deck of size 0 brings the confirm panel with this message instead of
                        // the matching panel.
                        Assert.Equal("You cannot play with an empty deck.", Game.Answer());
                        Assert.Null(GameObject.Find("Managers/BaseUI/P_MatchingPanel"));
                    }
                }
            }
            finally
            {
                Game.Do("click " + W + "Close");
            }
            Assert.Equal(chosen.DeckID, player.ChosenDeck.DeckID);
        }

        [Fact]
        public void AHeroIsHiredThroughTheServerWithTheShardsOfACoupon()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            ushort chosen = player.chosenHero;
            uint coins = player.Coins, shards = player.Shards;
            // Set inside the finally block and asserted after it, so the windows are closed before
            // the check can fail.
            bool shopBack = false;
            OpenHeroWindow();
            try
            {
                // Without a skill set the hero still shows, with no skill slots.
                Card archmage = AssetManager.Heroes[101];
                HeroSkillSet skills = archmage.skillSet;
                archmage.skillSet = null;
                try
                {
                    Game.Do("click " + H + "Heroes/Archmage");
                }
                finally
                {
                    archmage.skillSet = skills;
                }
                Assert.Equal("1", Game.Text(H + "Attributes/Movement"));
                Assert.DoesNotContain("SkillSlot", Game.Do("show " + H + "Skills"));

                // The Archmage (not owned) costs 300 shards, more than a new player has (stubs/GameServer/data.json): no hire.
                Game.Do("click " + H + "Heroes/Archmage");
                Assert.Equal("Archmage", Game.Text(H + "Hero/Title"));
                // Its three skills are laid out in place of the owned hero's.
                Assert.Equal(new[] { true, true, true }, GameObject.Find(H + "Skills").transform.Cast<Transform>()
                    .Where(t => t.name == "SkillSlot(Clone)").Select(t => t.gameObject.activeSelf));
                Assert.Equal("300", Game.Text(H + "Hire/Price"));
                // A red price and an off button show the hire can't be paid.
                Assert.Equal(Color.red, GameObject.Find(H + "Hire/Price").GetComponent<TextMeshProUGUI>().color);
                Assert.Contains("Button [button off]", Game.Do("show " + H + "Hire"));
                CloseWindows();

                // The shop's SHARDS coupon gives 500 shards; Play closes the shop, so the hire's answer is the hero window's alone.
                Game.Do("click " + Game.Menu + "/Buttons/Shop");
                Game.Do("click " + ShopTests.Shop + "/Tabs/Coupon");
                Game.Do("type " + ShopTests.Shop + "/Content/Coupon/Code SHARDS");
                Game.Do("click " + ShopTests.Shop + "/Content/Coupon/Submit");
                // The coupon opens no cards and adds exactly 500 shards.
                Assert.Empty(ShopTests.OpenedCards());
                Assert.Equal(shards + 500, player.Shards);
                OpenHeroWindow();
                Assert.Null(GameObject.Find(ShopTests.Shop));
                Game.Do("click " + H + "Heroes/Archmage");
                Assert.NotEqual(Color.red, GameObject.Find(H + "Hire/Price").GetComponent<TextMeshProUGUI>().color);
                Game.Do("click " + H + "Hire/Button");
                World.Until(() => player.OwnsHero(101) && player.chosenHero == 101, 10, "the hired hero");
                World.Step(1);
                // The 300-shard hire leaves 500 − 300 = 200 above the starting shards, and the
                // coins are untouched.
                Assert.Equal(shards + 200, player.Shards);
                Assert.Equal(coins, player.Coins);
                Assert.Null(GameObject.Find(ShopTests.Panel));
                // Once the hero is owned, the Hire object is gone and the match setup shows the
                // Archmage.
                Assert.Null(GameObject.Find(H + "Hire"));
                Assert.Equal("Archmage", Game.Text(W + "Hero/Name"));
            }
            finally
            {
                // The server chose the hired hero: asked to choose the one chosen before, it answers and the slot follows.
                NetworkManager.SendNetWorkMessage(new HeroInfo(1, chosen, 0, 0), NetworkMessageType.Hero);
                World.Until(() => player.chosenHero == chosen && Game.Text(W + "Hero/Name") == player.Heroes[chosen].Config.Name, 10, "the chosen hero");
                CloseWindows();
                // The shop the match setup closed comes back when it closes.
                shopBack = GameObject.Find(ShopTests.Shop) != null;
                // The shop is closed as well, since closing the match setup brings it back.
                Game.Do("click " + ShopTests.Shop + "/Close");
            }
            Assert.True(shopBack);
        }
    }
}
