/*
 * Message carrying the name of a loaded scene, marked CanBroadcast on construction.
 */
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
   public class LoadSceneCompleteMessage : Message
   {
      public string SceneName;

      public LoadSceneCompleteMessage(string name)
      {
         SceneName = name;
         CanBroadcast = true;
      }
   }
}
