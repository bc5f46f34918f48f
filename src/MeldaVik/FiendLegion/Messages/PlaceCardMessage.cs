/*
 * Message asking to place a card unit on a target cell. GameSession's base handler accepts it and
 * does nothing.
 */
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class PlaceCardMessage : Message
   {
      public CardUnit Card;
      public Cell TargetCell;

      public PlaceCardMessage(CardUnit card, Cell targetCell)
      {
         Card = card;
         TargetCell = targetCell;
      }
   }
}
