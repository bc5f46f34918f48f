/*
 * Message describing a clicked deck card by its index, its card ID and a CardControllerType.
 */
using MeldaVik.MessagingSystem;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Messages
{
   public class DeckCardClickedMessage : Message
   {
      public int Index;
      public int CardID;
      public CardControllerType Type;

      public DeckCardClickedMessage(int index, int cardID, CardControllerType type)
      {
         Index = index;
         CardID = cardID;
         Type = type;
      }
   }
}
