using MeldaVik.FiendLegion.Configs;

namespace MeldaVik.FiendLegion.Entity
{
    // A hero the player owns: its card, the skill equipped, its skin and its experience
    public class HeroEntity
    {
        public Card Config;
        public byte Skill;
        public byte Skin;
        public uint XP;

        public HeroEntity(Card config, byte skill, byte skin, uint xp)
        {
            Config = config;
            Skill = skill;
            Skin = skin;
            XP = xp;
        }
    }
}
