/*
 * Heals every target by healAmount, passing it negated to OnAttacked with the enforcer as the
 * source; healAmount 3 sends -3.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/SecondWind")]
    public class SecondWind : OperationBase
    {
        public byte healAmount;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                target.OnAttacked(enforcer, -healAmount);
            }
        }
    }
}
