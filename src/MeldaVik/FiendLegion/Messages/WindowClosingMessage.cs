/*
 * Message naming the UIWindow that is closing, so handlers can react to it.
 */
using MeldaVik.MessagingSystem;
using MeldaVik.UI;

namespace MeldaVik.FiendLegion.Messages
{
    public class WindowClosingMessage : Message
    {
        public UIWindow ClosingWindow;

        public WindowClosingMessage(UIWindow closingWindow)
        {
            ClosingWindow = closingWindow;
        }
    }
}
