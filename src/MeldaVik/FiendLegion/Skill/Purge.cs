/*
 * Removes buffs from each target. If removeEverything is set, it first removes all buffs of
 * removeType. It then applies each RemoveSpecific entry in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Purge")]
    public class Purge : OperationBase
    {
        /// <summary>
        /// One targeted removal rule: which attribute, which status kind, and whether all matching
        /// buffs are removed.
        /// </summary>
        [Serializable]
        public class RemoveSpecific
        {
            [SerializeField] public StatusType statusType = StatusType.None;
            public AttrType attrType = AttrType.Action;
            public bool all;
        }

        /// <summary>
        /// Applied to every target in turn. An empty list removes nothing beyond the blanket
        /// removal.
        /// </summary>
        public List<RemoveSpecific> removeSpecific;

        [Space(18)]
        public bool removeEverything;
        public StatusType removeType;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (var target in targets)
            {
                if (removeEverything)
                {
                    Buff.Remove(target, removeType);
                }

                foreach (var rs in removeSpecific)
                {
                    Buff.Remove(target, rs.attrType, rs.statusType, rs.all);
                }
            }
        }
    }
}
