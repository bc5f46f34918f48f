using System;

namespace MeldaVik.FiendLegion.Miscs
{
    // A card id and its count as the server sends and receives them
    [Serializable]
    public struct CardData
    {
        public ushort CardID;
        public ushort Quantity;

        public CardData(ushort id, ushort quantity)
        {
            CardID = id;
            Quantity = quantity;
        }
    }
}
