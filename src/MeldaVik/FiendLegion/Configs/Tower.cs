/*
 * Data asset created from the FiendLegion/Config/Tower menu that holds a tower's hit points and
 * attack, its death, pre-death, per-side summon and hit effects, and the attribute types it is
 * immune to.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.Effects;
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    [CreateAssetMenu(menuName = "FiendLegion/Config/Tower")]
    public class Tower : ScriptableObject
    {
        // CHARACTER STATS
        public int Hp;

        public sbyte Attack;

        public Effect DeathEffect;

        public Effect PreDeathEffect;

        public Effect RedSummonSkillEffect;

        public Effect BlueSummonSkillEffect;

        public Effect HitEffect;

        public List<AttrType> immunity;
    }
}
