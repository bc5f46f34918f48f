/*
 * A triggered skill asset. It resolves targets from the enforcer and plays the self and projectile
 * effects at once. After the projectile's duration, it applies the operation and a hit effect on
 * each target.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.Effects;
using MeldaVik.Utility;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.AssetManagement;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Passive Skill")]
    public class PassiveSkill : SkillBase
    {
        public bool useActionSkillDamage;
        public Effect effectSelf;
        public Effect efxProjectile;
        public Effect effectTargets;

        public virtual void Trigger(UnitBase enforcer, object data = null)
        {
            // Without an operation or without any target, nothing plays, not even the effects.
            if (Operation == null)
                return;

            List<UnitBase> targets = GetTargets(enforcer);
            if (targets.Count == 0)
                return;

            if (effectSelf != null)
            {
                FXManager.Instance.AddEffectToPlay(effectSelf, enforcer.UnitGameObject, true, null, false);
            }

            if (efxProjectile != null)
            {
                foreach (var target in targets)
                {
                    // Each projectile faces along the target-to-enforcer direction and travels
                    // from the enforcer to half a unit above the target.
                    Quaternion rot = Quaternion.LookRotation(enforcer.Position - target.Position);
                    MovementInfo info = new MovementInfo(enforcer.Position, target.Position + Vector3.up * 0.5f, rot);
                    FXManager.Instance.AddEffectToPlay(efxProjectile, null, false, info, false);
                }
            }

            float delay = 0f;
            if (efxProjectile)
            {
                // Delaying by the projectile duration makes the operation land as the projectile
                // arrives; with no projectile the timer is registered with zero delay.
                delay = efxProjectile.Duration;
            }
            TimeManager.Instance.RegisterTimer(delay, delegate {
                // The targets are those resolved at trigger time; the skill passes itself and no
                // cells to the operation.
                Operation.Operate(enforcer, this, null, targets, data);

                foreach (var target in targets)
                {
                    if (effectTargets != null)
                    {
                        FXManager.Instance.AddEffectToPlay(effectTargets, target.UnitGameObject, false, null, false);
                    }
                }
            });
        }
    }
}
