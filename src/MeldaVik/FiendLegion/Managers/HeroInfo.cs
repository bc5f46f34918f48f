/*
 * Carries a Hero request: the hero, its XP, skill and skin, and the request code.
 */
using System;

namespace MeldaVik.FiendLegion.Managers
{
    // A Hero request: Code 2 adds XP to the hero, 3 equips its Skill.
    [Serializable]
    public struct HeroInfo
    {
        public int Code;
        public ushort HeroID;
        public uint XP;
        public byte Skill;
        public byte Skin;

        /// <summary>
        /// XP is left at 0. The arguments take skin before skill, while the other constructor takes
        /// skill before skin.
        /// </summary>
        public HeroInfo(int code, ushort heroID, byte skin, byte skill)
        {
            Code = code;
            HeroID = heroID;
            XP = 0;
            Skill = skill;
            Skin = skin;
        }

        public HeroInfo(int code, ushort heroID, uint xp, byte skill, byte skin)
        {
            Code = code;
            HeroID = heroID;
            XP = xp;
            Skill = skill;
            Skin = skin;
        }
    }
}
