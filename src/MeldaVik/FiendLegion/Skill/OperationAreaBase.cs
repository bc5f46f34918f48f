/*
 * Base for area shapes on the board held in BoardManager.Cells. Subclasses supply
 * GetReachableCells. GetPossibleCells applies it to the whole board, and GetValidCells and
 * GetDistance are overridable defaults. The static helpers handle offset coordinates, in which the
 * six neighbour directions depend on whether a cell's row (Y) is odd or even.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Unit;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    public abstract class OperationAreaBase : ScriptableObject
    {
        protected abstract List<Cell> GetReachableCells(List<Cell> allCells, Cell startCell, int range, int deadzone);
        public List<Cell> GetPossibleCells(Cell startCell, int range, int deadzone = 0)
        {
            return GetReachableCells(BoardManager.Cells, startCell, range, deadzone);
        }

        public virtual List<Cell> GetValidCells(Cell startCell, Cell selectedCell, int range, int deadzone, byte splash = 0)
        {
            return GetPossibleCells(startCell, range, deadzone);
        }

        public virtual byte GetDistance(List<Cell> allCells, Cell from, Cell to, int range)
        {
            return GetDirectDistance(allCells, from, to);
        }

        /// <summary>
        /// A signed step in X and Y from one cell to a neighbour.
        /// </summary>
        public struct Offset
        {
            public Offset(sbyte x, sbyte y)
            {
                X = x;
                Y = y;
            }

            public sbyte X;
            public sbyte Y;
        }

        /// <summary>
        /// Row 0 serves odd Y and row 1 serves even Y. Direction 0 is +X and direction 3 is -X in
        /// both rows; the diagonals shift with row parity.
        /// </summary>
        private static Offset[,] Directions = new Offset[,]
        {
            {
                new Offset(1, 0),new Offset(0, 1),new Offset(-1, 1),new Offset(-1, 0),new Offset(-1, -1),new Offset(0, -1)
            },
            {
                new Offset(1, 0),new Offset(1, 1),new Offset(0, 1),new Offset(-1, 0),new Offset(0, -1),new Offset(1, -1)
            }
        };
        /// <summary>
        /// Example: a cell with Y = 2 gets index 1, so direction 1 gives (1, 1); with Y = 3 it gets
        /// index 0, giving (0, 1).
        /// </summary>
        public static Offset GetNeighbor(Cell cell, byte direction)
        {
            int index = 1 - cell.Y % 2;
            return Directions[index, direction];
        }

        /// <summary>
        /// A linear scan of the cells by coordinates; returns null when the target position has no
        /// cell.
        /// </summary>
        public static Cell GetCellByOffset(List<Cell> allCells, Cell cell, Offset offset)
        {
            int newX = cell.X + offset.X;
            int newY = cell.Y + offset.Y;
            foreach (Cell c in allCells)
            {
                if (c.X == newX && c.Y == newY)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Breadth-first search over neighbours, with occupancy ignored, returning the step count
        /// at which the target first shows up. It returns 0 when the target is not within the
        /// ten-step limit.
        /// </summary>
        public static byte GetDirectDistance(List<Cell> allCells, Cell from, Cell to)
        {
            HashSet<Cell> visitedCells = new HashSet<Cell>();
            List<List<Cell>> layer = new List<List<Cell>>();
            layer.Add(new List<Cell> { from });
            visitedCells.Add(from);

            const byte DISTANCE_LIMIT = 10;
                                                   // Distance from 0 to R
            for (byte r = 1; r <= DISTANCE_LIMIT; ++r)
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
                            visitedCells.Add(neighbour);
                            layer[r].Add(neighbour);
                        }
                    }
                }
            }

            return 0;
        }
    }
}
