using System;

namespace MeldaVik.Network
{
    // Passed to the handler SocketManager.ConnectToServer calls once connected.
    public class SocketEventArgs : EventArgs
    {
    }
}
