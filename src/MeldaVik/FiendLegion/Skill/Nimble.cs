/*
 * Scales and then raises both staminaLimit and MovePoint for the enforcer's owner, then reports
 * the change through UpdateMovementPoint.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/Nimble")]
    public class Nimble : OperationBase
    {
        public sbyte incAmount;
        public byte ratio = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            var player = PlayerManager.GetPlayerFromID(enforcer.playerID);

            // Multiply first, then add: a limit of 5 with ratio 2 and incAmount 1 gives 11.
            player.staminaLimit *= ratio;
            player.staminaLimit += incAmount;
            player.MovePoint *= ratio;
            player.MovePoint += incAmount;
            GameManager.UpdateMovementPoint(player, -1);
        }
    }
}
