/*
 * An operation that turns a card unit into another card. It swaps the unit's card and
 * reinitializes it on its existing game object. It can then apply a second operation to the unit
 * and set its health. A condition can require the enforcer's max HP, HP or attack to reach a
 * threshold first. Only the enforcer changes; skill, cells and targets are not read.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Configs;
namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Transmute")]
    public class Transmute : OperationBase
    {
        public Card card;
        public OperationBase applyToTrans;
        public byte setTransHealth;
        public Condition condition;

        [System.Serializable]
        public class Condition
        {
            public UnitAttribute attribute;
            public int value;
        }
        public enum UnitAttribute { None, MaxHP, HP, Attack }

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            // Each condition is a minimum: with HP and value 5, an enforcer at 3 HP is left
            // unchanged.
            if (condition.attribute != UnitAttribute.None)
            {
                if (condition.attribute == UnitAttribute.MaxHP && enforcer.MaxHp < condition.value)
                {
                    return;
                }
                if (condition.attribute == UnitAttribute.HP)
                {
                    if (enforcer.Hp < condition.value)
                    {
                        return;
                    }
                }
                else if (condition.attribute == UnitAttribute.Attack && enforcer.Atk < condition.value)
                {
                    return;
                }
            }

            // Enforcers that are not card units are ignored.
            if (enforcer is CardUnit)
            {
                CardUnit cardUnit = enforcer as CardUnit;
                cardUnit.Card = card;
                cardUnit.Init(cardUnit.UnitGameObject);

                if (applyToTrans)
                {
                    // The follow-up operation runs on the transformed unit alone, with no skill or
                    // cells.
                    applyToTrans.Operate(cardUnit, null, null, new List<UnitBase>() { cardUnit });
                }

                // Zero keeps whatever health the reinitialization gave.
                if (setTransHealth > 0)
                    cardUnit.Hp = setTransHealth;
            }
        }
    }
}
