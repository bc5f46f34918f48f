using System;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Items;

namespace MeldaVik.FiendLegion.Managers
{
    // What a Purchase bought (Code 1; negative when refused) and what each item cost.
    [Serializable]
    public struct PurchaseReturnMessage
    {
        public sbyte Code;
        public List<Item> Items;
        public List<uint> Quantities;
        public List<uint> Costs;
    }
}
