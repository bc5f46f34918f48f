/*
 * Global operation that passes duration to GameManager.SiphonMana. None of its unit, cell or
 * target arguments are read.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Managers;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/Siphon")]
    public class Siphon : OperationBase
    {
        public byte duration = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            GameManager.SiphonMana(duration);
        }
    }
}
