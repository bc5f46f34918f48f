/*
 * Checks the client's network side. A message queued through MessageManager waits until a handler
 * for its type exists and is then delivered once. The login window's register and login forms show
 * the server's replies in popups and update the player's record. The handler test removes its
 * handler in finally, so later messages do not land in its list.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using Xunit;

namespace MeldaVik.Tests
{
    public class NetworkTests
    {
        private const string Login = Game.Menu + "/UILoginWindow/Content/";

        [Fact]
        public void ReceivedMessagesReachTheirHandlersAndWaitForOneWhenNoneIsThere()
        {
            Game.Start();
            List<string> received = new List<string>();
            // Records each delivered content string.
            NetworkManager.NetWorkMessageHandler handler = content => received.Add(content);

            MessageManager.AddMessage(new NetworkMessage { MessageType = NetworkMessageType.Reward, Content = "early" });
            World.Step(0.2f);
            // No handler for Reward exists yet; the message is held, not dropped, as its later
            // arrival shows.
            Assert.Empty(received);

            NetworkManager.AddHandler(NetworkMessageType.Reward, handler);
            try
            {
                World.Step(0.1f);
                // Once the handler is registered, the next step delivers the waiting message.
                Assert.Equal(new[] { "early" }, received);
                World.Step(0.1f);
                // A further step brings nothing more, so the message left the queue when it was
                // delivered.
                Assert.Single(received);
            }
            finally
            {
                NetworkManager.RemoveHandler(NetworkMessageType.Reward, handler);
            }
        }

        [Fact]
        public void RegisteringAndLoggingInShowTheServersAnswers()
        {
            Game.Start();
            // The tick count modulo 10^8 gives a different alias on most runs.
            string alias = "tester" + System.DateTime.Now.Ticks % 100000000;
            Game.Do("click " + Game.Menu + "/Buttons/Login");
            Game.Do("type " + Login + "Register/Alias " + alias);
            Game.Do("type " + Login + "Register/Email " + alias + "@mail.example");
            Game.Do("type " + Login + "Register/Password Secret-123");
            // The confirmation differs from the password, which the server refuses.
            Game.Do("type " + Login + "Register/ConfirmPassword Secret-321");
            Game.Do("click " + Login + "Register/Register");
            // The server's model-state error comes back as the popup's lines, "model." taken off.
            string mismatch = Game.Answer();
            Assert.Contains("\nThe password and confirmation password do not match.", mismatch);
            Assert.False(PlayerManager.MainPlayerEntity.registered);

            Game.Do("type " + Login + "Login/Alias " + alias);
            Game.Do("type " + Login + "Login/Password Secret-123");
            Game.Do("click " + Login + "Login/Login");
            // The alias has no account yet, so the login fails.
            Assert.DoesNotContain("successfully", Game.Answer());

            // Only the confirmation is retyped; the other register fields keep their earlier text.
            Game.Do("type " + Login + "Register/ConfirmPassword Secret-123");
            Game.Do("click " + Login + "Register/Register");
            Assert.Equal("Registered account successfully.", Game.Answer());
            Assert.True(PlayerManager.MainPlayerEntity.registered);
            // The player's record is read again from the server: it now bears the alias.
            World.Until(() => PlayerManager.MainPlayerEntity.Name == alias, 10, "the registered name");
        }
    }
}
