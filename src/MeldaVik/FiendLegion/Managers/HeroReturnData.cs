using System;

namespace MeldaVik.FiendLegion.Managers
{
    // The server's answer about a hero (Code: a HeroRequestStatusCode or the request's code; negative on error).
    [Serializable]
    public struct HeroReturnData
    {
        public sbyte Code;
        public ushort HeroID;
        public byte Skill;
        public byte Skin;
        public uint XP;
    }
}
