/*
 * Defines an inspector-configured skill asset whose Trigger turns a target selection into board
 * cells and units. It then plays animation and effects and applies its operations after a delay.
 * TargetSelect picks the cells. Units are then collected from those cells, except for Tower, which
 * targets the current player's hero directly. When something is hit, or the skill is a summon,
 * Trigger queues the enforcer's animations, schedules the effects at 0.18 s and the Operation,
 * SelfOperation and AdditionalOperation at TimeBetween, and sets GameState.Wait at once.
 */
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Active Skill")]
    public class ActiveSkill : SkillBase
    {
        /// <summary>
        /// Runs after Operation on the same cells and units.
        /// </summary>
        public OperationBase AdditionalOperation;
        /// <summary>
        /// Applied only to the enforcer, with null cells.
        /// </summary>
        public OperationBase SelfOperation;

        public TargetSelectType TargetSelect;

        [Range(1, 5)] public byte TargetSelectionAmount = 1;

        /// <summary>
        /// Range only limits the inspector slider to 0–10.
        /// </summary>
        [Range(0, 10)] public byte manaCost;

        [Header("Animation")] public string StartAnimation = "SkillPerform";
        /// <summary>
        /// Seconds from the start of the skill until the end animation and every operation.
        /// </summary>
        [Range(0, 2f)] public float TimeBetween = 0.8f;

        public string EndAnimation = "FnishSkillPerform";

        [Header("Effect")] [Tooltip("Pre-attack effect, applied on self.")]
        public Effects.Effect StartEffect;

        [Tooltip("Dynamic effect, like an arrow.")]
        public Effects.Effect ProjectileEffect;

        [Tooltip("Applied on enemies.")]
        public Effects.Effect EndEffect;

        /// <summary>
        /// 是否触发成功，成功进行操作后由 `GameManager.ChangeState(GameState.Wait);` 结束游戏进程
        /// </summary>
        public bool Trigger(UnitBase enforcer, Cell startCell, List<Cell> targetCells, object data = null)
        {
            // 选中的区域
            List<Cell> cells = new List<Cell>();
            // 实际进行重新计算后的区域
            List<UnitBase> units = new List<UnitBase>();

            // Default and Summon use the chosen cells as given. Multiple expands each one into an
            // area, Global filters the whole board, and Tower adds a unit with no cells.
            switch (TargetSelect)
            {
                case TargetSelectType.Default:
                case TargetSelectType.Summon:
                    cells.AddRange(targetCells);
                    break;

                case TargetSelectType.Multiple:

                    // With no enforcer the area uses a range bonus of 0.
                    int enforcerRangeBonus = 0;
                    if (enforcer != null)
                    {
                        enforcerRangeBonus = enforcer.RangeBonus;
                    }
                    foreach (Cell target in targetCells)
                    {
                        // Areas from different targets are appended without removing duplicates,
                        // so overlapping cells appear more than once in cells.
                        List<Cell> attackableCells = GetAttackableCells(startCell, target, enforcerRangeBonus);

                        foreach (Cell cell in attackableCells)
                        {
                            cells.Add(cell);
                        }
                    }

                    break;

                // 获取全局范围
                case TargetSelectType.Global:
                    // When the skill affects neither side, it acts on the start cell alone.
                    // Operation runs immediately rather than on a timer, with an empty unit list,
                    // and Trigger returns true even if no Operation is set.
                    if (AffectsAllies || AffectsEnemies)
                    {
                        cells.AddRange(FilterCells(startCell, BoardManager.Cells));
                    }
                    else
                    {
                        if (Operation)
                        {
                            cells.Add(startCell);
                            Operation.Operate(enforcer, this, cells, units, data);
                        }

                        PlayFX(enforcer, targetCells, units);

                        GameManager.ChangeState(GameState.Wait);

                        return true;
                    }

                    break;

                case TargetSelectType.Tower:
                    // Tower adds the current player's hero but no cells, so units is not replaced
                    // below.
                    units.Add(GameManager.CurPlayer.heroUnit);
                    break;

                default:
                    break;
            }

            // Units are rebuilt from cells only when there are cells, which keeps the Tower hero
            // intact.
            if (cells.Count > 0)
            {
                units = BoardManager.GetUnitsFromCells(cells);
            }
            
            // A summon goes ahead even when no unit is found; every other type returns false with
            // no state change when nothing is hit.
            if (units.Count > 0 || TargetSelect == TargetSelectType.Summon)
            {
                BoardManager.Instance.HideAllExceptOperable();
                BoardManager.Instance.HidePointerCells(Cell.CurCellMouseIn);

                PlayAni(enforcer);
                // Effects fire at 0.18 s and operations at TimeBetween (0.8 s by default); a
                // TimeBetween below 0.18 makes the operations run first.
                TimeManager.Instance.RegisterTimer(0.18f, () => { PlayFX(enforcer, targetCells, units); });
                TimeManager.Instance.RegisterTimer(TimeBetween, () =>
                {
                    if (Operation)
                    {
                        Operation.Operate(enforcer, this, cells, units, data);
                    }
                    if (SelfOperation)
                    {
                        SelfOperation.Operate(enforcer, this, null, new List<UnitBase>() {enforcer}, data);
                    }

                    if (AdditionalOperation)
                    {
                        AdditionalOperation.Operate(enforcer, this, cells, units, data);
                    }
                });

                // The state changes to Wait right away, before the timed operations have run.
                GameManager.ChangeState(GameState.Wait);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Places StartEffect and ProjectileEffect once per target cell when the enforcer is on the
        /// board; otherwise StartEffect goes on each target cell's object. EndEffect goes on every
        /// hit unit, or on every target cell when no unit was hit.
        /// </summary>
        private void PlayFX(UnitBase enforcer, List<Cell> targetCells, List<UnitBase> targets)
        {
            if (enforcer != null && enforcer.IsOnBoard)
            {
                if (StartEffect != null)
                {
                    foreach (Cell target in targetCells)
                    {
                        // The rotation faces from the target toward the enforcer; for example,
                        // enforcer (0,0,0) and target (0,0,2) give a forward direction of -Z.
                        Quaternion rotation = Quaternion.LookRotation(enforcer.Position - target.Position);
                        Vector3 start = enforcer.Position;
                        // Attached start effects begin at the controller's base object instead of
                        // enforcer.Position and are passed the attached flag.
                        if (StartEffect.attached)
                        {
                            start = enforcer.Controller.baseObject.transform.position;
                        }

                        MovementInfo startMovement = new MovementInfo(start,
                            target.Position, rotation);
                        FXManager.Instance.AddEffectToPlay(StartEffect, enforcer.effectsContainer.gameObject,
                            false,
                            startMovement, 
                            StartEffect.attached);
                    }
                }

                if (ProjectileEffect != null)
                {
                    foreach (Cell target in targetCells)
                    {
                        Quaternion rotation = Quaternion.LookRotation(enforcer.Position - target.Position);
                        MovementInfo startMovement = new MovementInfo(
                            enforcer.Controller.baseObject.transform.position,
                            target.Position, rotation);
                        FXManager.Instance.AddEffectToPlay(ProjectileEffect, null, false, startMovement);
                    }
                }
            }
            else
            {
                if (StartEffect != null)
                {
                    foreach (Cell c in targetCells)
                    {
                        FXManager.Instance.AddEffectToPlay(StartEffect, c.gameObject, false);
                    }
                }
            }

            if (targets.Count == 0)
            {
                if (EndEffect != null)
                {
                    foreach (Cell c in targetCells)
                    {
                        FXManager.Instance.AddEffectToPlay(EndEffect, c.gameObject, false);
                    }
                }
            }

            foreach (UnitBase unit in targets)
            {
                if (EndEffect != null)
                {
                    FXManager.Instance.AddEffectToPlay(EndEffect, unit.UnitGameObject, false);
                }
            }
        }

        /// <summary>
        /// Queues StartAnimation with 0 and EndAnimation with TimeBetween, the same value that
        /// schedules the operations in Trigger. Nothing plays when the enforcer is absent or off
        /// the board, or has no animator.
        /// </summary>
        void PlayAni(UnitBase enforcer)
        {
            if (enforcer != null && enforcer.IsOnBoard)
            {
                var animator = enforcer.Controller.animator;

                if (animator)
                {
                    AnimationManager.Instance.AddAnimation(new AnimationBase(animator, StartAnimation, 0f));
                    AnimationManager.Instance.AddAnimation(new AnimationBase(animator,
                        EndAnimation,
                        TimeBetween));
                }
            }
        }
    }
}
