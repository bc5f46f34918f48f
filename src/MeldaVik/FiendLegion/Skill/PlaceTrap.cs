/*
 * Places a trap on every given cell, built from the enforcer's Atk and MaxHp and owned by the
 * enforcer's side.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/PlaceTrap")]
    public class PlaceTrap : OperationBase
    {
        public Effect effect;
        public Effect triggerEffect;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var cell in cells)
            {
                // Atk and MaxHp are narrowed to sbyte and byte, so they must fit within -128 to
                // 127 and 0 to 255.
                cell.PlaceTrap((sbyte)enforcer.Atk, (byte)enforcer.MaxHp, enforcer.IsMine, effect, triggerEffect);
            }
        }
    }
}
