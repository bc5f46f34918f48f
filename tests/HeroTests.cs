using System.Collections.Generic;
using System.Linq;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MeldaVik.Tests
{
    public class HeroTests
    {
        private const string W = Game.Menu + "/UIMultiplayerWindow/";
        private const string H = "Managers/BaseUI/UIHeroSkills/";

        private static string Slot(int i)
        {
            return H + "Skills/SkillSlot(Clone)[" + i + "]";
        }

        private static bool Equipped(int i)
        {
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
            int other = skill == 1 ? 2 : 1;
            List<string> answers = new List<string>();
            NetworkManager.NetWorkMessageHandler handler = answers.Add;
            NetworkManager.AddHandler(NetworkMessageType.Hero, handler);
            OpenHeroWindow();
            try
            {
                Assert.Equal(hero.Config.Name, Game.Text(H + "Hero/Title"));
                Assert.True(Equipped(skill - 1));
                // The third skill needs level 3: it is locked and can't be equipped below that.
                if (int.Parse(Game.Text(H + "Hero/Level")) < 3)
                {
                    Assert.Contains("Locked\n      Level \"Lv 3\"", Game.Do("show " + H + "Skills"));
                    Game.Do("click " + Slot(2));
                    Assert.False(GameObject.Find(H + "Equip").GetComponent<Button>().interactable);
                }

                Game.Do("click " + Slot(other - 1));
                Game.Do("click " + H + "Equip");
                World.Until(() => answers.Count > 0, 10, "the server's answer");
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
                    Game.Do("click " + Slot(skill - 1));
                    Game.Do("click " + H + "Equip");
                    World.Until(() => hero.Skill == skill, 10, "the skill back");
                }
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
            PlayerColour other = colour == PlayerColour.Blue ? PlayerColour.Red : PlayerColour.Blue;
            Deck chosen = player.ChosenDeck;
            int decks = player.Decks.Count;
            Game.Do("click " + Game.Menu + "/Buttons/Decks");
            Game.Do("click " + Game.Menu + "/UIDeckWindow/Side/Decks/New");
            World.Until(() => player.Decks.Count == decks + 1, 10, "the new, empty deck");
            Game.Do("click " + Game.Menu + "/UIDeckWindow/Close");
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            try
            {
                // The popup highlights the current colour; a slot asks the server for its colour and the answer shows.
                Game.Do("click " + W + "Colour");
                Assert.Contains("Name \"" + colour + "\"\n    Highlight", Game.Do("show " + W + "ColourPopup/Colours"));
                Game.Do("click " + W + "ColourPopup/Colours/ColourSlot(Clone)[" + (int)other + "]");
                World.Until(() => player.colour == other, 10, "the new colour");
                Assert.Equal(other.ToString(), Game.Text(W + "Colour/Name"));
                Game.Do("click " + W + "Colour");
                Game.Do("click " + W + "ColourPopup/Colours/ColourSlot(Clone)[" + (int)colour + "]");
                World.Until(() => player.colour == colour && Game.Text(W + "Colour/Name") == colour.ToString(), 10, "the colour back");

                // The deck slot asks the server for the next deck; the empty one is refused for a match.
                for (int i = 0; i <= decks && player.ChosenDeck.Size > 0; i++)
                {
                    Deck deck = player.ChosenDeck;
                    Game.Do("click " + W + "Deck");
                    World.Until(() => player.ChosenDeck != deck, 10, "the next deck");
                }
                Assert.Equal("0/20", Game.Text(W + "Deck/Size"));
                Game.Do("click " + W + "QuickMatch");
                Assert.Equal("You cannot play with an empty deck.", Game.Answer());
                Assert.Null(GameObject.Find("Managers/BaseUI/P_MatchingPanel"));
            }
            finally
            {
                for (int i = 0; i <= decks && player.ChosenDeck.DeckID != chosen.DeckID; i++)
                {
                    Deck deck = player.ChosenDeck;
                    Game.Do("click " + W + "Deck");
                    World.Until(() => player.ChosenDeck != deck, 10, "the next deck");
                }
                Game.Do("click " + W + "Close");
            }
            Assert.Equal(chosen.DeckID, player.ChosenDeck.DeckID);
        }

        [Fact]
        public void HiringIsRefusedOnShortShardsAndTheServersHireIsApplied()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            ushort chosen = player.chosenHero;
            uint shards = player.Shards;
            OpenHeroWindow();
            try
            {
                // The Archmage (not owned) costs 300 shards: with 299 (the shards the window reads) the hire is refused.
                player.Shards = 299;
                Game.Do("click " + H + "Heroes/Archmage");
                Assert.Equal("Archmage", Game.Text(H + "Hero/Title"));
                // Its three skills are laid out in place of the owned hero's.
                Assert.Equal(new[] { true, true, true }, GameObject.Find(H + "Skills").transform.Cast<Transform>()
                    .Where(t => t.name == "SkillSlot(Clone)").Select(t => t.gameObject.activeSelf));
                Assert.Equal("300", Game.Text(H + "Hire/Price"));
                Assert.Equal(Color.red, GameObject.Find(H + "Hire/Price").GetComponent<TextMeshProUGUI>().color);
                Game.Do("click " + H + "Hire/Button");
                World.Step(0.5f);
                Assert.False(player.OwnsHero(101));
                Assert.Equal(299u, player.Shards);

                player.Shards = 300;
                Game.Do("click " + H + "Heroes/Warlord");
                Assert.Null(GameObject.Find(H + "Hire"));
                Game.Do("click " + H + "Heroes/Archmage");
                Assert.True(GameObject.Find(H + "Hire/Button").GetComponent<Button>().interactable);
                Assert.NotEqual(Color.red, GameObject.Find(H + "Hire/Price").GetComponent<TextMeshProUGUI>().color);

                // The server's answers to a hire: the purchase, then the hero now chosen.
                Game.Post(NetworkMessageType.Purchase, "{\"Code\":1,\"Items\":[{\"Type\":3,\"ItemID\":101,\"Name\":\"\",\"Price\":0,\"Currency\":0}],\"Quantities\":[1],\"Costs\":[300]}");
                Game.Post(NetworkMessageType.Hero, "{\"Code\":4,\"HeroID\":101,\"Skill\":1,\"Skin\":0,\"XP\":0}");
                Assert.True(player.OwnsHero(101));
                Assert.Equal(0u, player.Shards);
                Assert.Null(GameObject.Find(H + "Hire"));
                Assert.Equal(101, player.chosenHero);
                Assert.Equal("Archmage", Game.Text(W + "Hero/Name"));
            }
            finally
            {
                player.Heroes.Remove(101);
                player.Shards = shards;
                // The server still has the hero chosen before: asked to choose it, it answers and the slot follows.
                NetworkManager.SendNetWorkMessage(new HeroInfo(1, chosen, 0, 0), NetworkMessageType.Hero);
                World.Until(() => player.chosenHero == chosen && Game.Text(W + "Hero/Name") == player.Heroes[chosen].Config.Name, 10, "the chosen hero");
                CloseWindows();
            }
        }
    }
}
