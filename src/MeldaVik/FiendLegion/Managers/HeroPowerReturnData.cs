using System;

namespace MeldaVik.FiendLegion.Managers
{
    // A hero power used by either player, sent back to both.
    [Serializable]
    public struct HeroPowerReturnData
    {
        public ulong PlayerID;
        public short CellID;
    }
}
