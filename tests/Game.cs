using MeldaVik.FiendLegion.Managers;
using UnityEngine;

namespace MeldaVik.Tests
{
    // The game as the host starts it: splash, main menu, signed in to the servers' stand-in (started by tests/run).
    internal static class Game
    {
        public const string Menu = "Managers/BaseUI/UIMainMenuWindow";
        public const string Confirm = "Managers/BaseUI/P_ConfirmPanel";
        /// <summary>
        /// The host is started once per run, and later tests reuse the signed-in game.
        /// </summary>
        private static bool _started;

        public static void Start()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            MeldaVik.Host.Host.Start();
            // All three must hold: the menu exists, the player has an ID and a deck is loaded. The
            // limit is 30.
            World.Until(() => GameObject.Find(Menu) != null && PlayerManager.MainPlayerEntity.PlayerID != 0
                && PlayerManager.Instance.GetCurrentDeck() != null, 30, "the main menu signed in");
            World.Step(0.5f);
        }

        // Runs a host command as a player types it and returns what it printed.
        public static string Do(string command)
        {
            string printed = MeldaVik.Host.Host.Run(command);
            // The short step lets the command's effects settle before the caller asserts.
            World.Step(0.1f);
            return printed;
        }

        public static string Text(string path)
        {
            // GameObject.Find returns null for a missing path, so this throws instead of returning
            // text.
            return GameObject.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;
        }

        // Posts a server's answer as NetworkManager receives it from the socket.
        public static void Post(FiendLegion.Miscs.NetworkMessageType type, string content)
        {
            MessagingSystem.MessageManager.AddMessage(new FiendLegion.Messages.NetworkMessage { MessageType = type, Content = content });
            // AddMessage only queues, and the step lets the message be handled before this
            // returns.
            World.Step(0.1f);
        }

        // Waits for the confirm panel, returns its message and presses its OK/Yes button.
        public static string Answer(string button = "Accept/OK")
        {
            World.Until(() => GameObject.Find(Confirm) != null, 10, "the confirm panel");
            string message = Text(Confirm + "/Box/Message");
            Do("click " + Confirm + "/Box/" + button);
            return message;
        }
    }
}
