/*
 * Message with a NetworkMessageType and string content, both assigned as fields after the empty
 * constructor.
 */
using MeldaVik.MessagingSystem;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Messages
{
   public class NetworkMessage : Message
   {
      public NetworkMessageType MessageType;
      public string Content;

      public NetworkMessage()
      {
      }
   }
}
