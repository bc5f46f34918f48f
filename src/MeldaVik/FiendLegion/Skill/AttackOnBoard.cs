/*
 * Operation that sets CanAttack on the enforcer again and, when its IsMine flag is set, highlights
 * it as operatable; the cells, targets and data are ignored.
 */
using MeldaVik.FiendLegion.Unit;
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/AttackOnBoard")]
    public class AttackOnBoard : OperationBase
    {
        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            enforcer.CanAttack = true;
            if (enforcer.IsMine)
            {
                enforcer.HighlightOn(HighlightType.Operatable);
            }
        }
    }
}
