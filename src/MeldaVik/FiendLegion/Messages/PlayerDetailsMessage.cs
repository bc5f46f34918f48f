using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
    // The player's name is known or changed (sign-in, registration).
    public class PlayerDetailsMessage : Message
    {
        public string PlayerName;

        public PlayerDetailsMessage(string playerName)
        {
            PlayerName = playerName;
            // Marked broadcastable. The name is stored as passed, with no check for null or empty.
            CanBroadcast = true;
        }
    }
}
