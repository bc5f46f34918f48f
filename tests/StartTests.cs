/*
 * Starts the game and checks what the main menu and the player info panel show, reading each
 * screen as text through a show command. Every test calls Game.Start first. The currency test
 * queues messages through MessageManager and steps the world so they reach the panel, then sends
 * the player's own balances back.
 */
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Items;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.MessagingSystem;
using Xunit;

namespace MeldaVik.Tests
{
    public class StartTests
    {
        private const string Info = "Managers/BaseUI/UIPlayerInfo";

        [Fact]
        public void TheStartReachesTheMainMenuWithThePlayersData()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            string screen = Game.Do("show " + Info);

            // The server names a guest after its id (a registered player after the alias); the menu shows what the server sent.
            Assert.Matches("^(Guest" + player.PlayerID + "|tester[0-9]+)$", player.Name);
            Assert.Contains("Name \"" + player.Name + "\"", screen);
            // The panel groups digits in the invariant culture, so a balance of 12345 appears as
            // 12,345.
            Assert.Contains("Value \"" + player.Coins.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "\"", screen);
            Assert.True(player.Coins > 0 && player.Shards > 0);
            Assert.Contains("Play", Game.Do("show " + Game.Menu));
        }

        [Fact]
        public void TextsAreLocalisedWithEnglishAsFallback()
        {
            Game.Start();
            // A key inside a longer text is replaced and the rest of the text is kept.
            Assert.Equal(new LanguageText("Jouer now", "French"), LocalizationManager.GetLocalization("%PLAY% now", "French"));
            // French is empty for STATISTICS, Italian has no line for PLAY: both fall back to English.
            Assert.Equal("Statistics", LocalizationManager.GetLocalization("%STATISTICS%", "French").Text);
            Assert.Equal(new LanguageText("Play", "English"), LocalizationManager.GetLocalization("%PLAY%", "Italian"));
            Assert.Equal("no key", LocalizationManager.GetLocalization("no key", "French").Text);
        }

        [Fact]
        public void PlayerInfoFollowsCurrencyChanges()
        {
            Game.Start();
            MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Coins, 12345));
            MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Shards, 67));
            // The messages are only queued; stepping 0.1 s, about six frames of 1/60 s, delivers
            // them before the screen is read.
            World.Step(0.1f);
            string screen = Game.Do("show " + Info);
            // Carriage returns are stripped so the match on the newline layout holds whatever the
            // line endings.
            Assert.Contains("Coins\n    Value \"12,345\"", screen.Replace("\r", ""));
            Assert.Contains("Shards\n    Value \"67\"", screen.Replace("\r", ""));

            PlayerEntity player = PlayerManager.MainPlayerEntity;
            // Puts the panel back to the player's own balances after the test values.
            MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Coins, player.Coins));
            MessageManager.AddMessage(new CurrencyChangedMessage(CurrencyType.Shards, player.Shards));
            World.Step(0.1f);
        }
    }
}
