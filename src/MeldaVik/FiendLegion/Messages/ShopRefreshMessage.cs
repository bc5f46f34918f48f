/*
 * Message carrying display data for one shop entry: a byte index, plus a name, a description and a
 * price, all given as strings.
 */
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class ShopRefreshMessage : Message
   {
      public byte index;
      public string name;
      public string desc;
      public string price;

      public ShopRefreshMessage(byte index, string name, string desc, string price)
      {
         this.index = index;
         this.name = name;
         this.desc = desc;
         this.price = price;
      }
   }
}
