/*
 * Movement area on the board: a breadth-first search over neighbours in which occupied cells stop
 * the search, unless ghost is set. GetReachableCells returns the unoccupied cells within range.
 * GetDistance counts the steps along the same kind of path.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Managers;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/CloseNeighbourMoveArea")]
    public class CloseNeighbourMoveArea : OperationAreaBase
    {
        /// <summary>
        /// When true, the search passes through occupied cells, but such cells are still never
        /// returned as places to move to.
        /// </summary>
        public bool ghost = false;


        /// <summary>
        /// Returns r when the target shows up as a neighbour of layer r-1. The target is checked
        /// before occupancy, so an occupied target still gets a distance. A result of 0 means
        /// either the same cell or out of reach within range.
        /// </summary>
        public override byte GetDistance(List<Cell> allCells, Cell from, Cell to, int range)
        {
            if (from == to) return 0;

            HashSet<Cell> visitedCells = new HashSet<Cell>();
            List<List<Cell>> layer = new List<List<Cell>>();
            layer.Add(new List<Cell> { from });
            visitedCells.Add(from);
            for (byte r = 1; r <= range; ++r)
            {
                layer.Add(new List<Cell>());

                foreach (Cell cell in layer[r - 1])
                {
                    foreach (Cell neighbour in cell.neighbours)
                    {
                        if (neighbour == to)
                        {
                            return r;
                        }
                        if (!visitedCells.Contains(neighbour))
                        {
                            // An occupied cell is neither marked visited nor expanded, so nothing
                            // behind it is reached through it.
                            if (neighbour.GetOccupyingUnit() == null || ghost)
                            {
                                visitedCells.Add(neighbour);
                                layer[r].Add(neighbour);
                            }
                        }
                    }
                }
            }

            return 0;
        }

        protected override List<Cell> GetReachableCells(List<Cell> allCells, Cell startCell, int range, int deadzone)
        {
            HashSet<Cell> visitedCells = new HashSet<Cell>();
            List<List<Cell>> layer = new List<List<Cell>>();
            layer.Add(new List<Cell> { startCell });
            visitedCells.Add(startCell);
            for (byte r = 1; r <= range; ++r)
            {
                layer.Add(new List<Cell>());

                foreach (Cell cell in layer[r - 1])
                {
                    foreach (Cell neighbour in cell.neighbours)
                    {
                        if (!visitedCells.Contains(neighbour))
                        {
                            if (neighbour.GetOccupyingUnit() == null || ghost)
                            {
                                visitedCells.Add(neighbour);
                                layer[r].Add(neighbour);
                            }
                        }
                    }
                }
            }

            // Layer 0 holds the start cell, so it is listed only when no unit stands on it.
            // Occupied cells that ghost walked through are filtered out here.
            List<Cell> visibles = new List<Cell>();
            foreach (List<Cell> nearby in layer)
            {
                List<Cell> emptyCells = new List<Cell>();

                foreach (Cell cell in nearby)
                {
                    if (cell.GetOccupyingUnit() == null)
                    {
                        emptyCells.Add(cell);
                    }
                }

                visibles.AddRange(emptyCells);
            }

            return visibles;
        }
    }
}
