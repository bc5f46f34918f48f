/*
 * Message announcing the end of a game, with the kind of ending and an IsMine flag.
 */
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class EndGameMessage : Message
   {
      public bool IsMine;
      public EndGameType EndGameType;

      public EndGameMessage(bool isMine, EndGameType endGameType)
      {
         IsMine = isMine;
         EndGameType = endGameType;
      }
   }
}
