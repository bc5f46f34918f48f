/*
 * For each target, strips Poison and Bleeding debuffs, then sends the skill's value through
 * OnAttacked. Other operations here heal through that same call by passing negative amounts.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Heal")]
    public class Heal : OperationBase
    {
        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                // Both debuffs are removed before the OnAttacked call.
                Buff.Remove(target, AttrType.Poison, StatusType.Debuff, true);
                Buff.Remove(target, AttrType.Bleeding, StatusType.Debuff, true);
                target.OnAttacked(enforcer, enforcer.GetSkillDamage(skill));
            }
        }
    }
}
