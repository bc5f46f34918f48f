/*
 * Restores action and movement rights to targets as configured and removes the debuffs that block
 * them. It then highlights the local player's units that can act again.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Miscs;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/MoraleBoost")]
    public class MoraleBoost : OperationBase
    {
        public bool extraAttack;
        public bool extraMove;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                if (extraAttack)
                {
                    // The flag is set only when CanIAttack allows it, but the Action debuff is
                    // removed either way.
                    if (target.CanIAttack())
                    {
                        target.CanAttack = true;
                    }
                    Buff.Remove(target, AttrType.Action, StatusType.Debuff, true);
                }

                if (extraMove)
                {
                    if (target.CanIMove())
                    {
                        target.CanMove = true;
                    }
                    Buff.Remove(target, AttrType.Move, StatusType.Debuff, true);
                }

                // Turn debuffs block both rights, so they are removed only when both options are
                // enabled.
                if (extraMove && extraAttack)
                {
                    Buff.Remove(target, AttrType.Turn, StatusType.Debuff, true);
                }

                // Only locally owned units that can move or attack get the operable highlight.
                if (target.IsMine)
                {
                    if (target.CanMove || target.CanAttack)
                    {
                        target.HighlightOn(HighlightType.Operatable);
                    }
                }
            }
        }
    }
}
