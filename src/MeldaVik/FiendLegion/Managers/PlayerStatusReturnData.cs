using System;

namespace MeldaVik.FiendLegion.Managers
{
    // A player's new status (a PlayerStatus as a number), sent to both players of a match.
    [Serializable]
    public struct PlayerStatusReturnData
    {
        public ulong PlayerID;
        public byte Status;
    }
}
