using System;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Managers
{
    // A deck as sent to the server (Code 1 create, 2 save, DeckRequestStatusCode.Select) and as it comes back.
    [Serializable]
    public struct DeckInfo
    {
        public int Code;
        public ulong DeckID;
        public string Name;
        public byte Type;
        public List<CardData> Cards;

        public DeckInfo(int code, List<CardData> cards, ulong deckID, string name)
        {
            Code = code;
            DeckID = deckID;
            Name = name;
            Type = 0;
            Cards = cards;
        }
    }
}
