using System;

namespace MeldaVik.FiendLegion.Miscs
{
    // A player's hero as the server sends it
    [Serializable]
    public struct HeroData
    {
        /// <summary>
        /// The field types set the ranges: HeroID goes up to 65535, and Skill and Skin go up to
        /// 255.
        /// </summary>
        public ushort HeroID;
        public byte Skill;
        public byte Skin;
        public uint XP;
    }
}
