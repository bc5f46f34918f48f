using System;

namespace MeldaVik.FiendLegion.Managers
{
    // The opponent's placed (FromCell -1) or moved card, relayed from its CardMoveInfo.
    [Serializable]
    public struct CardMoveReturnData
    {
        public byte Type;
        public int FromCell;
        public int ToCell;
        public ushort CardID;
    }
}
