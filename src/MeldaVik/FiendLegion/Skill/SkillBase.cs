/*
 * Configures a board skill as a ScriptableObject: range, dead zone, splash size, which sides it
 * affects, the operation it applies and the area shape that supplies cells. Range queries ask the
 * area for candidate cells and pass them through FilterCells. That filter keeps empty cells and
 * those whose occupant fits the affect flags relative to the owning side. GetTargets serves
 * passive use, taking units from the area cells or, with no area, the enforcer and its current
 * attacker. SkillSet groups one active and six passive slots with a flat list of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Managers;
namespace MeldaVik.FiendLegion.Skill
{
    public abstract class SkillBase : ScriptableObject
    {
        public string Name;
        [Multiline]
        public string Description;
        /// <summary>
        /// The Range attribute only bounds the editor slider for this signed byte.
        /// </summary>
        [Range(-10f, 10f)]
        public sbyte damage;
        [Range(0f, 10f)]
        public byte Range = 1;
        [Range(0f, 10f)]
        public byte Deadzone;
        [Range(0f, 10f)]
        public byte SplashRange;
        public bool AffectsEnemies;
        public bool AffectsAllies;
        public bool AffectsSelf;
        public OperationBase Operation;
        public OperationAreaBase OperationArea;

        public List<Cell> FilterCells(Cell startCell, List<Cell> cells)
        {
            List<Cell> result = new List<Cell>();
            // The enforcer is the unit standing on the start cell; an active skill that is not
            // that unit's action skill is treated as having no enforcer.
            var enforcer = startCell.GetOccupyingUnit();

            var mainPlayer = GameManager.MainPlayer.playerID;
            var playerToCheck = mainPlayer;
            if (enforcer != null && this is ActiveSkill)
            {
                if (enforcer.Skills.Action != this) // Check if this active skill belongs to the enforcer
                {
                    enforcer = null;
                }
            }
            // Without an enforcer, sides are judged against the player whose turn it is.
            if (enforcer == null) // Always if enforcer is not a skill of the unit
            {
                playerToCheck = GameManager.CurPlayer.playerID;
            }

            foreach (var cell in cells)
            {
                var unit = cell.GetOccupyingUnit();
                if (unit != null)
                {
                    if (enforcer != null)
                    {
                        // The enforcer's own cell is kept only with AffectsSelf. The ally branch
                        // excludes it and the enemy branch cannot match it, so each cell is added
                        // at most once.
                        if (unit == enforcer && AffectsSelf)
                        {
                            result.Add(cell);
                        }
                        // With an enforcer, the reference side is set to its owner before the ally
                        // and enemy checks.
                        playerToCheck = enforcer.playerID;
                    }
                    if (unit.playerID == playerToCheck && AffectsAllies)
                    {
                        if (enforcer == null || unit != enforcer) // Do not attack yourself
                        {
                            // Only an operation whose exact type is Heal filters allies by
                            // CanHeal; subclasses of Heal take the plain branch.
                            if (this.Operation.GetType() == typeof(Heal)) // Only add unit to result if heal is applicable
                            {
                                if (unit.CanHeal)
                                {
                                    result.Add(cell);
                                }
                            }
                            else
                            {
                                result.Add(cell);
                            }
                        }
                    }
                    if (unit.playerID != playerToCheck && AffectsEnemies)
                    {
                        result.Add(cell);
                    }
                }
                else
                {
                    // Empty cells always pass, so callers still get unoccupied cells in range.
                    result.Add(cell);
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the cells for a passive skill
        /// for instance those triggered by other units.
        /// </summary>
        /// <seealso cref="GetCellsInRange"/>
        /// <returns>The targets.</returns>
        /// <param name="enforcer">Enforcer.</param>
        public List<UnitBase> GetTargets(UnitBase enforcer)
        {
            List<UnitBase> targets = new List<UnitBase>();
            List<Cell> cells = new List<Cell>();
            List<UnitBase> passiveTargets = new List<UnitBase>();

            if (OperationArea != null)
            {
                // With an area, targets are the units on the affected cells around the enforcer's
                // cell, with no selected cell.
                cells = GetAffectedCells(BoardManager.Instance.GetCellFromUnit(enforcer), null);

                foreach (Cell cell in cells)
                {
                    var unit = cell.GetOccupyingUnit();
                    if (unit != null)
                    {
                        targets.Add(unit);
                    }
                }
            }
            else
            {
                if (AffectsSelf)
                {
                    passiveTargets.Add(enforcer);
                }

                if (enforcer.CurAttacker != null)
                {
                    // && binds tighter than ||, so the attacker qualifies as an enemy with
                    // AffectsEnemies or as an ally with AffectsAllies. It must also be within
                    // Range: with Range 1, an attacker at distance 2 is excluded.
                    if (AffectsEnemies && enforcer.CurAttacker.playerID != enforcer.playerID
                        || AffectsAllies && enforcer.CurAttacker.playerID == enforcer.playerID)
                    {
                        if (BoardManager.Instance.GetUnitsDistance(enforcer, enforcer.CurAttacker) <= Range)
                        {
                            passiveTargets.Add(enforcer.CurAttacker);
                        }
                    }
                }

                targets = passiveTargets;
            }

            // Units off the board are dropped; stepping i back after each removal keeps the next
            // element from being skipped.
            for (int i = 0; i < targets.Count; i++)
            {
                if (!targets[i].IsOnBoard)
                {
                    targets.Remove(targets[i]);
                    i--;
                }
            }

            return targets;
        }
        public List<Cell> GetAffectedCells(Cell startCell, Cell selectedCell, int rangeMod = 0)
        {
            // The area gets Range plus rangeMod, and its result is filtered like every other
            // query.
            return FilterCells(startCell, this.OperationArea.GetValidCells(startCell, selectedCell, Range + rangeMod, Deadzone, SplashRange));
        }

        public List<Cell> GetAttackableCells(Cell startCell, Cell selectedCell, int rangeMod)
        {
            // Same computation as GetAffectedCells, with rangeMod required.
            return FilterCells(startCell, this.OperationArea.GetValidCells(startCell, selectedCell, Range + rangeMod, Deadzone, SplashRange));
        }

        /// <summary>
        /// Gets the cells that are considered in skill range.
        /// For instance that is used in info preview and turn reachable cells.
        /// </summary>
        /// <seealso cref="GetTargets"/>
        /// <returns>The cells that are not considered as splash cells.</returns>
        /// <param name="startCell">Start cell.</param>
        public List<Cell> GetCellsInRange(Cell startCell, int rangeMod)
        {
            // Uses the area's possible cells without splash; with no area assigned, the result is
            // empty.
            if (OperationArea)
            {
                return FilterCells(startCell, OperationArea.GetPossibleCells(startCell, Range + rangeMod, Deadzone));
            }
            return new List<Cell>();
        }

        public List<UnitBase> GetUnitsInRange(Cell startCell, int rangeMod)
        {
            // Maps the filtered in-range cells to units through the board manager.
            return BoardManager.GetUnitsFromCells(GetCellsInRange(startCell, rangeMod));
        }
    }


    /// <summary>
    /// Groups a unit's skill slots; SkillsList stays null until SetSkills runs.
    /// </summary>
    [Serializable]
    public class SkillSet
    {
        public ActiveSkill Action;
        public PassiveSkill Group;
        public PassiveSkill OnBoard;
        public PassiveSkill OnStartTurn;
        public PassiveSkill OnMove;
        public PassiveSkill OnAttacked;
        public PassiveSkill OnDead;
        public List<SkillBase> SkillsList { get; private set; }

        public void SetSkills(SkillSet skillSet)
        {
            // Copies the slot references, not the skill assets, then rebuilds the list in a fixed
            // order of seven entries, with empty slots included as null.
            Action = skillSet.Action;
            Group = skillSet.Group;
            OnBoard = skillSet.OnBoard;
            OnStartTurn = skillSet.OnStartTurn;
            OnMove = skillSet.OnMove;
            OnAttacked = skillSet.OnAttacked;
            OnDead = skillSet.OnDead;
            if (SkillsList == null)
            {
                SkillsList = new List<SkillBase>();
            }
            SkillsList.Clear();
            SkillsList.Add(Action);
            SkillsList.Add(Group);
            SkillsList.Add(OnBoard);
            SkillsList.Add(OnStartTurn);
            SkillsList.Add(OnMove);
            SkillsList.Add(OnAttacked);
            SkillsList.Add(OnDead);
        }

        public void ClearSkills()
        {
            // Empties every slot and the list, keeping the list object for reuse.
            Action = null;
            Group = null;
            OnBoard = null;
            OnStartTurn = null;
            OnMove = null;
            OnAttacked = null;
            OnDead = null;
            if (SkillsList != null)
            {
                SkillsList.Clear();
            }
        }
    }

}
