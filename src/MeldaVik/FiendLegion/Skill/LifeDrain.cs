/*
 * Attacks every target with the enforcer's Atk, counts healable targets that are dead afterwards,
 * and heals the enforcer by healAmount for each of them.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/LifeDrain")]
    public class LifeDrain : OperationBase
    {
        public Effect healEffect;
        public byte healAmount = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            byte unitsKilled = 0;
            foreach (var target in targets)
            {
                target.OnAttacked(enforcer, enforcer.Atk);
                // Targets that cannot heal do not count toward the drain, even when they die.
                if (target.IsDead && target.CanHeal)
                {
                    unitsKilled++;
                }
            }

            if (unitsKilled > 0)
            {
                // Healing is a negative attack with no attacker: healAmount 1 and two kills send
                // -2. healEffect plays only when something was drained.
                enforcer.OnAttacked(null, -healAmount * unitsKilled);
                FXManager.Instance.AddEffectToPlay(healEffect, enforcer.UnitGameObject, false, null, false);
            }
        }
    }
}
