/*
 * Asset listing a hero's skills, each with its icon, the minimum level that unlocks it, and its
 * SkillType.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Hero Skill Set")]
    public class HeroSkillSet : ScriptableObject
    {
        [System.Serializable]
        public class HeroSkill
        {
            public SkillBase skill;
            public Sprite icon;
            public byte levelRequirement = 1;
            public SkillType type;
        }
        public List<HeroSkill> skills;
    }
}
