/*
 * Message with no payload; its type alone is the signal.
 */
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class ServerTimedOutMessage : Message
   {
      public ServerTimedOutMessage()
      {
      }
   }
}
