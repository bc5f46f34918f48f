/*
 * Tests the pack shop, coupons and real-money items against the server's answers. Buying a pack or
 * redeeming a coupon opens the pack panel, and the cards it shows must equal the change in the
 * player's collection, name by name. Coins must move by the price or the reward. Collection takes
 * the snapshot before, OpenedCards reads and closes the panel, and AssertGained compares the two.
 * Tests that change coins or the registered flag restore them and close the shop in finally.
 */
using System.Collections.Generic;
using System.Linq;
using Billing;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Internal, so other test classes can reuse the shop and panel paths.
        /// </summary>
        internal const string Shop = Game.Menu + "/UIPackShopWindow";
        internal const string Panel = "Managers/BaseUI/PackOpenPanel";

        // The player's collection: card name -> copies.
        private static Dictionary<string, int> Collection()
        {
            // Grouped by name, since one name can appear in several entries, and their quantities
            // are summed.
            return PlayerManager.MainPlayerEntity.cards.GroupBy(c => c.Config.Name).ToDictionary(g => g.Key, g => g.Sum(c => (int)c.Quantity));
        }

        // Waits for the pack panel to lay out its cards, returns them (name -> copies shown) and closes it with a click on its mask.
        internal static Dictionary<string, int> OpenedCards()
        {
            World.Until(() => GameObject.Find(Panel) != null, 10, "the pack panel");
            World.Step(1.5f);
            // A card shows its count only while the quantity label is active; otherwise it stands
            // for one copy. Two cards with the same title would make ToDictionary throw.
            Dictionary<string, int> shown = GameObject.Find(Panel).GetComponentsInChildren<DragDropCard>().ToDictionary(
                c => c.title.text, c => c.Quantity.textMesh.gameObject.activeInHierarchy ? int.Parse(c.Quantity.textMesh.text) : 1);
            Game.Do("click " + Panel + "/Mask");
            Assert.Null(GameObject.Find(Panel));
            return shown;
        }

        private static void AssertGained(Dictionary<string, int> before, Dictionary<string, int> shown)
        {
            Dictionary<string, int> after = Collection();
            // The union covers names that are new after the purchase. GetValueOrDefault reads a
            // missing name as 0, so a new card with one copy gains 1, and that must equal the
            // panel's count, or 0 if the panel did not show it.
            foreach (string name in after.Keys.Union(before.Keys))
            {
                int gained = after.GetValueOrDefault(name) - before.GetValueOrDefault(name);
                Assert.Equal(shown.GetValueOrDefault(name), gained);
            }
        }

        [Fact]
        public void BuyingAPackChargesItsPriceAndAddsTheCardsTheServerSent()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            uint coins = player.Coins;
            Dictionary<string, int> before = Collection();
            Game.Do("click " + Game.Menu + "/Buttons/Shop");
            // Carriage returns are removed so the line breaks compare as "\n".
            Assert.Contains("Pack1 [button]\n    Name \"Common Pack\"\n    Price \"500\"", Game.Do("show " + Shop + "/Content/Packs").Replace("\r", ""));

            Game.Do("click " + Shop + "/Content/Packs/Pack1");
            Assert.Equal("Confirm purchase?", Game.Answer("YesNo/Yes"));
            Dictionary<string, int> shown = OpenedCards();
            Assert.Equal(3, shown.Values.Sum()); // a Common Pack holds 3 cards (stubs/GameServer/data.json)
            AssertGained(before, shown);
            Assert.Equal(coins - 500, player.Coins);
            // The coin label uses thousands separators: 12500 shows as "12,500".
            Assert.Contains("Value \"" + (coins - 500).ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "\"", Game.Do("show Managers/BaseUI/UIPlayerInfo/Coins"));
            Game.Do("click " + Shop + "/Close");
        }

        [Fact]
        public void PackButtonsTurnOffAndOnAsTheCoinsChange()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            uint coins = player.Coins;
            Game.Do("click " + Game.Menu + "/Buttons/Shop");
            try
            {
                // 999 coins afford the 500-coin Pack1 but neither of the other two. The step lets
                // the buttons refresh.
                player.Coins = 999;
                World.Step(0.1f);
                string packs = Game.Do("show " + Shop + "/Content/Packs");
                Assert.Contains("Pack1 [button]", packs);
                Assert.Contains("Pack2 [button off]", packs);
                Assert.Contains("Pack3 [button off]", packs);

                player.Coins = 2000;
                World.Step(0.1f);
                // At 2000 coins no pack is off, so Pack2 and Pack3 cost no more than that.
                Assert.DoesNotContain("off", Game.Do("show " + Shop + "/Content/Packs"));
            }
            finally
            {
                player.Coins = coins;
                Game.Do("click " + Shop + "/Close");
            }
        }

        [Fact]
        public void CouponsCreditTheirCardsAndCoinsAndAWrongOneIsRefused()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            uint coins = player.Coins;
            Dictionary<string, int> before = Collection();
            Game.Do("click " + Game.Menu + "/Buttons/Shop");
            Game.Do("click " + Shop + "/Tabs/Coupon");

            Game.Do("type " + Shop + "/Content/Coupon/Code NOPE");
            Game.Do("click " + Shop + "/Content/Coupon/Submit");
            Assert.Equal("This coupon code is not valid.", Game.Answer());
            Assert.Null(GameObject.Find(Panel));
            // A refused code opens no panel and leaves the coins unchanged.
            Assert.Equal(coins, player.Coins);

            // WELCOME gives 500 coins and a card (stubs/GameServer/data.json).
            Game.Do("type " + Shop + "/Content/Coupon/Code WELCOME");
            Game.Do("click " + Shop + "/Content/Coupon/Submit");
            Dictionary<string, int> shown = OpenedCards();
            Assert.Single(shown);
            AssertGained(before, shown);
            Assert.Equal(coins + 500, player.Coins);
            Game.Do("click " + Shop + "/Close");
        }

        [Fact]
        public void RealMoneyProductsNeedARegisteredPlayerAndAPaymentToGrantCoins()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            uint coins = player.Coins;
            // Count of billing requests so far, so the refused click below can be shown to send
            // none.
            int requests = BillingService.Requests.Count;
            // Registration is what the sign-in service's answer sets; the flag is put back so either test order works.
            bool registered = player.registered;
            Game.Do("click " + Game.Menu + "/Buttons/Shop");
            Game.Do("click " + Shop + "/Tabs/Items");
            try
            {
                player.registered = false;
                Game.Do("click " + Shop + "/Content/Items/Item1");
                // An unregistered player is stopped before any billing request.
                Assert.StartsWith("You must register your account", Game.Answer());
                Assert.Equal(requests, BillingService.Requests.Count);

                player.registered = true;
                Assert.Contains("Name \"Pouch of Coins\"", Game.Do("show " + Shop + "/Content/Items/Item1"));
                Game.Do("click " + Shop + "/Content/Items/Item1");
                Assert.Equal("The payment was not completed: nothing was bought.", Game.Answer());
                // The request went out under the product id, but without a payment nothing is
                // granted.
                Assert.Equal("coins.small", BillingService.Requests.Last());
                // A step of one second shows that no panel appears late.
                World.Step(1);
                Assert.Null(GameObject.Find(Panel));
                Assert.Equal(coins, player.Coins);

                // Once marked paid, the same click grants the coins. The panel opens with no
                // cards, and 1000 coins are added.
                BillingService.MarkPaid("coins.small");
                Game.Do("click " + Shop + "/Content/Items/Item1");
                Assert.Empty(OpenedCards());
                Assert.Equal(coins + 1000, player.Coins);
            }
            finally
            {
                player.registered = registered;
                Game.Do("click " + Shop + "/Close");
            }
        }
    }
}
