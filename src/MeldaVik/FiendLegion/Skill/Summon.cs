/*
 * Creates a new unit from card on every given cell for the current player, then applies
 * applyToSummoned to it.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Summon")]
    public class Summon : OperationBase
    {
        public Card card;
        public ChangeAttribute applyToSummoned;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var cell in cells)
            {
                var summoned = new CardUnit();
                summoned.Card = card;
                BoardManager.Instance.InitCard(summoned, cell, GameManager.CurPlayer, 0);
                // The summoned unit is both the enforcer and the sole target, so applyToSummoned
                // must be assigned.
                applyToSummoned.Operate(summoned, skill, null, new List<UnitBase>() { summoned });
            }
        }
    }
}
