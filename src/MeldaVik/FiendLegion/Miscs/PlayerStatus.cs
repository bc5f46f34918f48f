namespace MeldaVik.FiendLegion.Miscs
{
    // Crosses the network as a byte (PlayerStatusInfo / PlayerStatusReturnData). None: still playing.
    public enum PlayerStatus : byte
    {
        None = 0,
        Win = 1,
        Loss = 2,
        Disconnect = 3,
        Abort = 4,
    }
}
