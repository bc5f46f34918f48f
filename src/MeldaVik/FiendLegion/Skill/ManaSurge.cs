/*
 * Adjusts the mana of the enforcer's owner, first adding incAmount and then multiplying by ratio.
 * effect plays on each target, and the targets receive only that visual.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/ManaSurge")]
    public class ManaSurge : OperationBase
    {
        public sbyte incAmount;
        public byte ratio = 1;
        public Effect effect;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            var player = PlayerManager.GetPlayerFromID(enforcer.playerID);

            GameManager.ChangeMana(player, incAmount);
            // player.Mana is read after ChangeMana, so ratio scales whatever value that call left.
            // For example, if the call left 5, ratio 2 sets 10.
            GameManager.SetMana(player, player.Mana * ratio);

            foreach (var target in targets)
            {
                if (effect != null)
                {
                    FXManager.Instance.AddEffectToPlay(effect, target.UnitGameObject, false, null, false);
                }
            }
        }
    }
}
