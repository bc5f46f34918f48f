using System;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Managers
{
    // The server's answer to a PlayerData change (Code: a PlayerRequestStatusCode).
    [Serializable]
    public struct PlayerReturnData
    {
        public sbyte Code;
        public PlayerColour Colour;
    }
}
