/*
 * Attack area on the board, found by breadth-first steps over each cell's neighbours, with
 * occupancy ignored. Without splash it is the band of cells from range steps in to just past the
 * deadzone around the start cell. With splash it is every cell within splash steps of the selected
 * cell.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/CloseNeighbourAtkArea")]
    public class CloseNeighborAttackArea : OperationAreaBase
    {
        /// <summary>
        /// 邻近攻击区域
        /// </summary>
        public override List<Cell> GetValidCells(Cell startCell, Cell selectedCell, int range, int deadzone, byte splash = 0)
        {
            // A nonzero splash centres the area on the selected cell and uses splash as its range,
            // with no deadzone.
            if (splash == 0)
            {
                return GetPossibleCells(startCell, range, deadzone);
            }
            else
            {
                return GetPossibleCells(selectedCell, splash);
            }

        }
        protected override List<Cell> GetReachableCells(List<Cell> allCells, Cell startCell, int range, int deadzone)
        {
            // Clamps the deadzone so at least the outermost layer survives: range 3 with deadzone
            // 5 becomes deadzone 2, leaving only the cells 3 steps away.
            if (deadzone > 0 && deadzone >= range)
            {
                deadzone = range - 1;
            }

            HashSet<Cell> visitedCells = new HashSet<Cell>();
            List<List<Cell>> layer = new List<List<Cell>>();
            layer.Add(new List<Cell> { startCell });
            visitedCells.Add(startCell);
            // layer[r] ends up holding exactly the cells r steps from the start, since each cell
            // is added only the first time it is reached.
            for (byte r = 1; r <= range; ++r)
            {
                layer.Add(new List<Cell>());

                foreach (Cell cell in layer[r - 1])
                {
                    foreach (Cell neighbour in cell.neighbours)
                    {
                        if (!visitedCells.Contains(neighbour))
                        {
                            visitedCells.Add(neighbour);
                            layer[r].Add(neighbour);
                        }
                    }
                }
            }

            List<Cell> outside = new List<Cell>();
            // The start cell itself is part of the area only with no deadzone. Example: range 2
            // and deadzone 1 keep just layer 2.
            if (deadzone == 0)
            {
                outside.AddRange(layer[0]);
            }
            for (byte r = 1; r < layer.Count; ++r)
            {
                if (r > deadzone)
                {
                    outside.AddRange(layer[r]);
                }
            }

            return outside;
        }
    }
}
