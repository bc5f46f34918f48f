/*
 * Damages each target through OnAttacked, using the enforcer's GetSkillDamage for this skill.
 * Cells and data are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/DirectAttack")]
    public class DirectAttack : OperationBase
    {
        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                // The damage is requested again for each target rather than computed once.
                target.OnAttacked(enforcer, enforcer.GetSkillDamage(skill));
            }
        }
    }
}
