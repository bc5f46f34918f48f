/*
 * Each target takes counter damage from the enforcer, equal to the int carried in data times
 * damageMultiplier. For example, 3 with a multiplier of 2 gives 6.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Counter")]
    public class Counter : OperationBase
    {
        public int damageMultiplier = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                // data must be a boxed int. Null or any other type throws when unboxed.
                target.OnAttacked(enforcer, (int)data * damageMultiplier);
            }
        }
    }
}
