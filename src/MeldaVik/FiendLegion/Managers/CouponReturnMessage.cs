using System;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Items;

namespace MeldaVik.FiendLegion.Managers
{
    // A coupon's items (Code 1), or the refusal's Message (Code 0 or less).
    [Serializable]
    public struct CouponReturnMessage
    {
        public sbyte Code;
        public string Message;
        public List<Item> Items;
        public List<uint> Quantities;
    }
}
