/*
 * Overwrites the enforcer's MoveCost with value instead of adding to it. Targets, cells and data
 * are unused.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/SetMoveCost")]
    public class SetMoveCost : OperationBase
    {
        public sbyte value;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            enforcer.MoveCost = value;
        }
    }
}
