/*
 * Carries the SystemMessage that a UI button stands for, as a Message of the messaging system.
 */
using MeldaVik.FiendLegion.Messages;
using MeldaVik.MessagingSystem;

namespace MeldaVik.UI
{
    public class UIButtonClickedMessage : Message
    {
        public SystemMessage Message;

        public UIButtonClickedMessage(SystemMessage message)
        {
            Message = message;
        }
    }
}
