/*
 * Applies a stat change or status to each eligible target as a Buff, and DeOperate reverses it
 * when called with the same enforcer. Operate filters targets by stacking rule, immunity and the
 * AppliesTo rule, records a Buff pointing back at this asset, optionally attaches a looping
 * visual, and then edits the target's fields. Numeric attributes are multiplied by Ratio and then
 * shifted by Offset. DeOperate subtracts Offset and then divides by Ratio, so both calls must see
 * the same Ratio and Offset for values to return. Flag attributes clear movement or action rights,
 * and description is rewritten to match whichever attribute ran last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/ChangeAttribute")]
    public class ChangeAttribute : OperationBase
    {
        /// <summary>
        /// Scratch slot for the effect made for the current target. It is reset to null on every
        /// iteration, so a target that gets no new effect receives a Buff with none.
        /// </summary>
        private EffectInstance efxInstance;

        public string Name = string.Empty;
        public AttrType Attr;
        public AppliesTo AppliesTo;
        /// <summary>
        /// No refreshes an existing buff from this asset instead of adding a second one.
        /// DifferentUnitsOnly skips targets for which Buff.Contains(target, enforcer) is true.
        /// </summary>
        public Stacks stacks;
        public StatusType StatusType = StatusType.None;
        /// <summary>
        /// Multiplier applied before Offset. DeOperate divides by it, so a Ratio of 0 cannot be
        /// undone.
        /// </summary>
        public int Ratio = 1;
        public short Offset;
        public byte Turns = 1;
        public byte Durability;
        public Effect effect;
        /// <summary>
        /// Unity does not save NonSerialized fields with the asset. Operate overwrites this with a
        /// template that may contain {0} and {1} format slots.
        /// </summary>
        [NonSerialized]
        public string description = string.Empty;
        [Multiline]
        public string DescriptionOverride = string.Empty;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            foreach (UnitBase target in targets)
            {
                // Dead or off-board units are skipped before any stacking or buff bookkeeping.
                if (target.IsDead || !target.IsOnBoard) continue;

                // Non-stacking: if this asset already has a buff on the target, only its duration
                // is reset to Turns * 2 (Turns 3 gives 6), and the stat is not applied a second
                // time.
                if (stacks == Stacks.No)
                {
                    var buff = Buff.GetBuff(target, this);
                    if (buff != null)
                    {
                        buff.duration = (byte)(Turns * 2);
                        continue;
                    }
                }
                else if (stacks == Stacks.DifferentUnitsOnly && Buff.Contains(target, enforcer))
                {
                    continue;
                }

                // Immunity is checked after the refresh above, so an existing buff is still
                // renewed on a target that is immune to Attr.
                if (target.immunity.Contains(Attr))
                    continue;

                if (AppliesTo == AppliesTo.MatchingUnits)
                {
                    if (target.Name != enforcer.Name)
                        continue;
                }
                else if (AppliesTo == AppliesTo.MatchingClasses)
                {
                    // Class matching only filters when both units are CardUnits. If either cast
                    // fails, the target passes.
                    var my = enforcer as CardUnit;
                    var their = target as CardUnit;
                    if (my != null && their != null && my.Card.Type != their.Card.Type)
                        continue;
                }
                else if (AppliesTo == AppliesTo.RangedUnits)
                {
                    // Ranged means a BaseActionRange above 1. A range of 1 or less is skipped.
                    if (target.BaseActionRange <= 1)
                        continue;
                }

                efxInstance = null;
                // The visual is attached only for the first buff from this asset on a target, so
                // stacked copies do not spawn duplicate effects.
                if (effect != null && !Buff.Contains(target, this))
                {
                    efxInstance = FXManager.Instance.AddEffectToPlay(effect, target.effectsContainer.gameObject, false, null, true);
                    efxInstance.Duration = -1;
                }

                // The Buff is recorded before the stat edits below. It carries Turns, Durability
                // and the effect instance, which may be null.
                target.buffs.Add(new Buff(this, enforcer, efxInstance, Turns, Durability));

                if (Attr == AttrType.Hp)
                {
                    if (target.CanHeal)
                    {
                        // Units that cannot heal get the Buff but no HP change. With MaxHp 10,
                        // Ratio 1 and Offset 3, MaxHp becomes 13 and DirectlyModifyHP receives 10
                        // - 13 = -3.
                        var curMax = target.MaxHp;
                        target.MaxHp *= this.Ratio;
                        target.MaxHp += this.Offset;
                        this.description = "{0}{1} Health";
                        target.DirectlyModifyHP(curMax - target.MaxHp);
                    }
                }
                else if (Attr == AttrType.Atk)
                {
                    target.Atk *= this.Ratio;
                    // Offset follows the sign of BaseAtk: with BaseAtk -2 and Offset 3, Atk drops
                    // by 3, and with BaseAtk 0 Offset has no effect. Atk 4 with Ratio 2 and Offset
                    // 1 gives 9, and DeOperate gives (9 - 1) / 2 = 4.
                    target.Atk += this.Offset * Math.Sign(target.BaseAtk);
                    this.description = "{0}{1} Attack";
                }
                else if (Attr == AttrType.Def)
                {
                    target.Defence *= this.Ratio;
                    target.Defence += this.Offset;
                    this.description = "{0}{1} Defence";
                }
                else if (Attr == AttrType.Dmg)
                {
                    target.DamageMod *= this.Ratio;
                    target.DamageMod += this.Offset;
                    this.description = "{0}{1} Incoming Damage";
                }
                else if (Attr == AttrType.Movement)
                {
                    target.Move *= Ratio;
                    target.Move += Offset;
                    this.description = "{0}{1} Movement";
                }
                else if (Attr == AttrType.Range)
                {
                    target.RangeBonus *= this.Ratio;
                    target.RangeBonus += this.Offset;
                    this.description = "{0}{1} Range";
                }
                else if (Attr == AttrType.Phase)
                {
                    // Swaps in the ghost move area and adds Offset, narrowed to sbyte, to
                    // MoveCost. DeOperate restores CardManager.moveArea.
                    target.MoveArea = CardManager.moveAreaGhost;
                    target.MoveCost += (sbyte)Offset;
                    this.description = "Freedom of movement";
                }
                else if (Attr == AttrType.Conceal)
                {
                    this.description = "Unit is invisible to enemies";
                    // Hiding runs only when GameManager.MyTurn is false: the first child of the
                    // unit's object is deactivated and the current board display is hidden.
                    if (!GameManager.MyTurn)
                    {
                        target.UnitGameObject.transform.GetChild(0).gameObject.SetActive(false);
                        BoardManager.Instance.HideCurrent();
                        target.Visible = false;
                    }
                }
                else if (Attr == AttrType.Move)
                {
                    target.CanMove = false;
                    // After a right is cleared, the board refreshes which units are shown as
                    // operable.
                    BoardManager.Instance.HideAllExceptOperable();
                    this.description = "Cannot move";
                }
                else if (Attr == AttrType.Action)
                {
                    target.CanAttack = false;
                    BoardManager.Instance.HideAllExceptOperable();
                    this.description = "Cannot use action";
                }
                else if (Attr == AttrType.Turn)
                {
                    target.CanAttack = false;
                    target.CanMove = false;
                    BoardManager.Instance.HideAllExceptOperable();
                    this.description = "Cannot move or use action";
                }
                else if (Attr == AttrType.Poison)
                {
                    // Poison and Bleeding change no stats here. Only the Buff added above and the
                    // description record them.
                    this.description = "Takes {1} DMG per turn";
                }
                else if (Attr == AttrType.Bleeding)
                {
                    this.description = "Takes {1} DMG per tile moved";
                }
            }
        }

        /// <summary>
        /// Reverses Operate for each target. The enforcer itself is never filtered. Other targets
        /// pass the same AppliesTo checks as in Operate, but not the dead, stacking or immunity
        /// checks.
        /// </summary>
        public void DeOperate(UnitBase enforcer, List<UnitBase> targets)
        {
            foreach (UnitBase target in targets)
            {
                if (target != enforcer)
                {
                    if (AppliesTo == AppliesTo.MatchingUnits)
                    {
                        if (target.Name != enforcer.Name)
                            continue;
                    }
                    else if (AppliesTo == AppliesTo.MatchingClasses)
                    {
                        var my = enforcer as CardUnit;
                        var their = target as CardUnit;
                        if (my != null && their != null && my.Card.Type != their.Card.Type)
                            continue;
                    }
                    else if (AppliesTo == AppliesTo.RangedUnits)
                    {
                        if (target.BaseActionRange <= 1)
                            continue;
                    }
                }

                if (Attr == AttrType.Hp)
                {
                    if (target.CanHeal)
                    {
                        // Undo runs in the reverse order of Operate: subtract Offset, then divide
                        // by Ratio.
                        target.MaxHp -= this.Offset;
                        target.MaxHp /= this.Ratio;
                    }
                }
                else if (Attr == AttrType.Atk)
                {
                    target.Atk -= this.Offset * Math.Sign(target.BaseAtk);
                    target.Atk /= this.Ratio;
                }
                else if (Attr == AttrType.Def)
                {
                    target.Defence -= this.Offset;
                    target.Defence /= this.Ratio;
                }
                else if (Attr == AttrType.Dmg)
                {
                    target.DamageMod -= this.Offset;
                    target.DamageMod /= this.Ratio;
                }
                else if (Attr == AttrType.Movement)
                {
                    target.Move -= this.Offset;
                    target.Move /= this.Ratio;
                }
                else if (Attr == AttrType.Range)
                {
                    target.RangeBonus -= this.Offset;
                    target.RangeBonus /= this.Ratio;
                }
                else if (Attr == AttrType.Phase)
                {
                    target.MoveArea = CardManager.moveArea;
                    target.MoveCost -= (sbyte)Offset;
                }
                else if (Attr == AttrType.Move)
                {
                    // Movement is restored only for the local player's units. Other units keep
                    // CanMove false.
                    if (target.IsMine)
                    {
                        target.CanMove = true;
                        BoardManager.SetOperable(target);
                    }
                }
                else if (Attr == AttrType.Action)
                {
                    // Attack is restored only if CanIAttack allows it.
                    if (target.CanIAttack())
                    {
                        target.CanAttack = true;
                        BoardManager.SetOperable(target);
                    }
                }
                else if (Attr == AttrType.Turn)
                {
                    // Each right is restored under its own condition. SetOperable runs only in the
                    // IsMine branch.
                    if (target.CanIAttack())
                    {
                        target.CanAttack = true;
                    }

                    if (target.IsMine)
                    {
                        target.CanMove = true;
                        BoardManager.SetOperable(target);
                    }
                }
                else if (Attr == AttrType.Conceal)
                {
                    // The reveal runs whatever GameManager.MyTurn is, unlike the hide in Operate.
                    target.UnitGameObject.transform.GetChild(0).gameObject.SetActive(true);
                    target.Visible = true;
                }
            }
        }
    }
}
