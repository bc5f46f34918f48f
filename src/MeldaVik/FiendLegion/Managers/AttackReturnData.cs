using System;
using System.Collections.Generic;

namespace MeldaVik.FiendLegion.Managers
{
    // The opponent's attack, relayed from its AttackInfo.
    [Serializable]
    public struct AttackReturnData
    {
        public int FromCell;
        public List<int> ToCells;
        public ushort CardID;
    }
}
