/*
 * Global operation that ignores its unit, cell and target arguments and passes duration and
 * blockType straight to GameManager.BlockHand.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Global/Block")]
    public class Block : OperationBase
    {
        /// <summary>
        /// Card type handed to BlockHand together with duration.
        /// </summary>
        public CardType blockType;
        public byte duration = 1;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            GameManager.BlockHand(duration, blockType);
        }
    }
}
