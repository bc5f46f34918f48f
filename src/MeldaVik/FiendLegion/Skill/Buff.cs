/*
 * Buff records one ChangeAttribute applied to a unit: the unit that applied it, an optional visual
 * effect, and remaining duration and durability counters. The static helpers work on unit.buffs.
 * Every removal goes through Clear, which undoes the attribute, stops the effect and drops the
 * entry from the list. The Reduce methods tick the counters down, and the Check methods then clear
 * whatever has run out. Removal loops break out right after one Clear and recurse to start over,
 * because changing a List while foreach enumerates it makes the next step throw
 * InvalidOperationException.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Managers;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    public class Buff
    {
        public ChangeAttribute attribute;
        public UnitBase enforcer;
        public EffectInstance effect;
        public byte duration;
        public byte durability;

        public Buff(ChangeAttribute attr, UnitBase enf, EffectInstance efx, byte duration, byte durability)
        {
            this.attribute = attr;
            this.enforcer = enf;
            this.effect = efx;
            // The duration is stored doubled, so it counts ReduceDuration calls: a duration of 3
            // needs six calls to reach 0.
            this.duration = (byte)(duration * 2);
            this.durability = durability;
        }

        public static void ClearAll(UnitBase unit)
        {
            // Nothing is removed during this loop: every attribute is undone first, then the list
            // is emptied once.
            foreach (Buff buff in unit.buffs)
            {
                buff.attribute.DeOperate(unit, new List<UnitBase> { unit });
                if (buff.effect != null)
                {
                    buff.effect.Stop();
                }
            }
            unit.buffs.Clear();
        }


         /// <summary>
         /// This is the single path that takes a buff off a unit. A caller that is enumerating
         /// unit.buffs must stop enumerating after calling it.
         /// </summary>
         public static void Clear(UnitBase unit, Buff buff)
         {
            buff.attribute.DeOperate(unit, new List<UnitBase> { unit });
            if (buff.effect != null)
            {
                buff.effect.Stop();
            }
            unit.buffs.Remove(buff);
        }

        /// <summary>
        /// Counters stop at 0 instead of wrapping round to 255. Expired buffs are cleared only by
        /// the CheckDuration call at the end.
        /// </summary>
        public static void ReduceDuration(UnitBase unit)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.duration > 0)
                {
                    buff.duration -= 1;
                }
            }

            CheckDuration(unit);
        }

        public static void ReduceDuration(UnitBase unit, Buff buff)
        {
            if (buff.duration > 0)
            {
                buff.duration -= 1;
            }
            CheckDuration(unit);
        }

        /// <summary>
        /// Clears one expired buff, then recurses so the search starts over on the changed list,
        /// repeating until none is left. A buff whose attribute has Turns 0 never expires here,
        /// even at duration 0.
        /// </summary>
        public static void CheckDuration(UnitBase unit)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.duration == 0 && buff.attribute.Turns > 0)
                {
                    Clear(unit, buff);
                    CheckDuration(unit);
                    break;
                }

            }
        }

        /// <summary>
        /// Same scheme as ReduceDuration, but for hit-based durability: each call ticks every
        /// nonzero counter by one.
        /// </summary>
        public static void ReduceDurability(UnitBase unit)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.durability > 0)
                {
                    buff.durability -= 1;
                }
            }
            CheckDurability(unit);

        }

        public static void CheckDurability(UnitBase unit)
        {
            foreach (Buff buff in unit.buffs)
            {
                // An attribute with Durability 0 marks a buff that this check never removes.
                if (buff.durability == 0 && buff.attribute.Durability > 0)
                {
                    Clear(unit, buff);
                    CheckDurability(unit);
                    break;
                }

            }
        }

        /// <summary>
        /// Removes the first buff with the given attribute type; StatusType.None matches any
        /// status. With all set, it recurses until no match is left.
        /// </summary>
        public static void Remove(UnitBase unit, AttrType attrType, StatusType statusType, bool all)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.attribute.Attr == attrType)
                {
                    if (buff.attribute.StatusType == statusType || statusType == StatusType.None)
                    {
                        Clear(unit, buff);

                        if (all)
                        {
                            Remove(unit, attrType, statusType, all);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// There is no all flag here: every buff with the status is removed, and None removes every
        /// buff.
        /// </summary>
        public static void Remove(UnitBase unit, StatusType statusType)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.attribute.StatusType == statusType || statusType == StatusType.None)
                {
                    Clear(unit, buff);
                    Remove(unit, statusType);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches on the unit that applied the buff, for example to strip everything a given
        /// caster placed on this unit.
        /// </summary>
        public static void Remove(UnitBase unit, UnitBase enforcer, bool all)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.enforcer == enforcer)
                {
                    Clear(unit, buff);
                    if (all)
                    {
                        Remove(unit, enforcer, all);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Removes every buff built from the given attribute, one Clear and restart per match.
        /// </summary>
        public static void Remove(UnitBase unit, ChangeAttribute attribute)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.attribute == attribute)
                {
                    Clear(unit, buff);
                    Remove(unit, attribute);
                    break;
                }
            }
        }

        public static bool Contains(UnitBase unit, ChangeAttribute attribute)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.attribute == attribute)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool Contains(UnitBase unit, UnitBase enforcer)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.enforcer == enforcer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Buff declares no == operator, so this tests whether the very same Buff object is in the
        /// list.
        /// </summary>
        public static bool Contains(UnitBase unit, Buff buff)
        {
            foreach (Buff buf in unit.buffs)
            {
                if (buf == buff)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any one of the given buffs is on the unit; an empty list gives
        /// false.
        /// </summary>
        public static bool Contains(UnitBase unit, List<Buff> buffs)
        {
            foreach (Buff source in unit.buffs)
            {
                foreach (Buff dest in buffs)
                {
                    if (source == dest)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first buff with that attribute, or null when the unit has none.
        /// </summary>
        public static Buff GetBuff(UnitBase unit, ChangeAttribute attribute)
        {
            foreach (Buff buff in unit.buffs)
            {
                if (buff.attribute == attribute)
                {
                    return buff;
                }
            }
            return null;
        }

        /// <summary>
        /// Buffs match by attribute name and equal remaining duration, so separate attribute
        /// objects that share a name count together. The buff passed in is counted too if it is in
        /// the list.
        /// </summary>
        public static byte CountBuffs(List<Buff> buffs, Buff buff)
        {
            byte count = 0;
            foreach (Buff each in buffs)
            {
                if (each.attribute.name == buff.attribute.name && each.duration == buff.duration)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
