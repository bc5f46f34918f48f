/*
 * Message reporting a player's status under a numeric player ID. Both properties have private
 * setters, so they are fixed at construction.
 */
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class PlayerStatusMessage : Message
   {
      public ulong PlayerID { get; private set; }

      public PlayerStatus Status { get; private set; }

      public PlayerStatusMessage(ulong playerID, PlayerStatus status)
      {
         PlayerID = playerID;
         Status = status;
      }
   }
}
