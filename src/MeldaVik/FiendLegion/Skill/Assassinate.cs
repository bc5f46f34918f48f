/*
 * Skill operation that hits each target with the enforcer's Atk. A target low enough on Hp instead
 * takes damage equal to its whole Hp, after its damage range and defence are overwritten.
 */
using MeldaVik.FiendLegion.Unit;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Assassinate")]
    public class Assassinate : OperationBase
    {
        public byte limit;
        [Range(0, 100)]
        public byte percentage;
        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (UnitBase unit in targets)
            {
                int damage = enforcer.Atk;
                // A field set to 0 turns its test off. Example: percentage 30 and MaxHp 50 give
                // floor(15.0) = 15, so a target with Hp 15 qualifies.
                if ((limit > 0 && unit.Hp <= limit) || (percentage > 0 && unit.Hp <= Mathf.FloorToInt(unit.MaxHp * percentage / 100f)))
                {
                    damage = unit.Hp;
                    unit.DamageMax = 100;
                    unit.DamageMin = 1;
                    unit.Defence = 0;
                }
                unit.OnAttacked(enforcer, damage);
            }
        }
    }
}
