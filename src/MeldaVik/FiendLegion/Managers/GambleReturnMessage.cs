using System;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Items;

namespace MeldaVik.FiendLegion.Managers
{
    // What a craft (Code 1) or a disenchant (Code 2) gave; negative when refused.
    [Serializable]
    public struct GambleReturnMessage
    {
        public sbyte Code;
        public List<Item> Items;
        public List<uint> Quantities;
    }
}
