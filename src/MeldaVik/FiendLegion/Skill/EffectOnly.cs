/*
 * Purely visual operation: plays effect once on the enforcer's unit object and changes no game
 * state. Targets and cells are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/EffectOnly")]
    public class EffectOnly : OperationBase
    {
        public Effect effect;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            // If effect is unset, the operation does nothing.
            if (effect != null)
            {
                FXManager.Instance.AddEffectToPlay(effect, enforcer.UnitGameObject, false, null, false);
            }
        }
    }
}
