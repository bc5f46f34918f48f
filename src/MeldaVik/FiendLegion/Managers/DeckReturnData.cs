using System;
using System.Collections.Generic;

namespace MeldaVik.FiendLegion.Managers
{
    // The server's answer about decks: Type is the request's code (1 create, 2 save), Code is negative on
    // error or DeckRequestStatusCode.Select with the chosen deck in Selection; all decks at sign-in.
    [Serializable]
    public struct DeckReturnData
    {
        public sbyte Code;
        public byte Type;
        public ulong Selection;
        public List<DeckInfo> Decks;
    }
}
