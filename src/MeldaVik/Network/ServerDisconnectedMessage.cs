using MeldaVik.MessagingSystem;

namespace MeldaVik.Network
{
    // Posted by SocketManager when the connection to a server fails or drops.
    public class ServerDisconnectedMessage : Message
    {
    }
}
