/*
 * Changes the move points of the enforcer's owner and clamps them between 0 and staminaLimit. It
 * then highlights that player's field units that can still move.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/Sprint")]
    public class Sprint : OperationBase
    {
        public sbyte incAmount;
        public byte ratio = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            var player = PlayerManager.GetPlayerFromID(enforcer.playerID);

            // Add first, then multiply, then clamp: 2 points with incAmount 3 and ratio 2 give 10,
            // which a limit of 6 caps to 6.
            player.MovePoint += incAmount;
            player.MovePoint *= ratio;
            player.MovePoint = Mathf.Min(player.MovePoint, player.staminaLimit);
            player.MovePoint = Mathf.Max(player.MovePoint, 0);
            GameManager.UpdateMovementPoint(player, -1);
            foreach (var unit in player.CardsInField)
            {
                if (unit.CanMove)
                {
                    unit.HighlightOn(HighlightType.Operatable);
                }
            }
        }
    }
}
