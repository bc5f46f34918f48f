/*
 * Straight-line attack on the board. GetReachableCells walks up to range steps from the start cell
 * in each of the six neighbour directions and stores each line in the directions field.
 * GetValidCells then returns the whole line that holds the selected cell, or just that cell when
 * no line does. directions is instance state on the asset, so GetValidCells depends on the
 * GetReachableCells call it makes just before reading it.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Managers;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/LineAttack")]
    public class LineAttack : OperationAreaBase
    {
        /// <summary>
        /// Entry i is the line in direction i, using the same order as the direction table in
        /// OperationAreaBase; each GetReachableCells call replaces all six entries.
        /// </summary>
        List<Cell>[] directions = new List<Cell>[6];

        public override List<Cell> GetValidCells(Cell startCell, Cell selectedCell, int range, int deadzone, byte splash = 0)
        {
            List<Cell> valids = new List<Cell>();
            valids.Add(selectedCell);

            // Called for its side effect of refilling directions; the returned list is not used.
            GetReachableCells(BoardManager.Cells, startCell, range, deadzone);

            for (int i = 0; i < 6; ++i)
            {
                if (directions[i].Count > 0)
                {
                    foreach (Cell cell in directions[i])
                    {
                        if (cell == selectedCell)
                        {
                            return directions[i];
                        }
                    }
                }
            }

            return valids;
        }

        protected override List<Cell> GetReachableCells(List<Cell> allCells, Cell startCell, int range, int deadzone)
        {
            List<List<Cell>> paths = new List<List<Cell>>();

            if (range <= 0) return new List<Cell>();
            // paths[r] holds, for each direction d at index d, the cell r+1 steps out, or null
            // once the line has left the board.
            for (byte i = 0; i <= range; ++i)
            {
                paths.Add(new List<Cell>());
            }

            Offset offset;
            Cell cell;
            for (byte i = 0; i < 6; ++i)
            {
                // GetNeighbor picks its offset from the row of the cell it is given, so each
                // further step takes the offset again from the last cell.
                offset = GetNeighbor(startCell, i);
                cell = GetCellByOffset(allCells, startCell, offset);
                // Nulls are kept here so that index d keeps meaning direction d in every row.
                paths[0].Add(cell);

                directions[i] = new List<Cell>();
                if (cell != null)
                {
                    directions[i].Add(cell);
                }
            }

            // Each pass adds one more step to every line. For range 3, step 1 comes from the loop
            // above and steps 2 and 3 come from r = 0 and r = 1. A line that reached null stays
            // null.
            for (byte r = 0; r < range - 1; ++r)
            {
                for (byte d = 0; d < 6; ++d)
                {
                    Cell last = paths[r][d];
                    if (last != null)
                    {
                        offset = GetNeighbor(last, d);
                        cell = GetCellByOffset(allCells, last, offset);
                    }
                    else
                    {
                        cell = null;
                    }

                    if (cell != null)
                    {
                        directions[d].Add(cell);
                    }

                    paths[r + 1].Add(cell);
                }
            }

            // Gaps where a line ran off the board are removed before the rows are flattened into
            // one list.
            foreach (List<Cell> layer in paths)
            {
                while (layer.Contains(null))
                {
                    layer.Remove(null);
                }
            }

            List<Cell> reachableCells = new List<Cell>();
            foreach (List<Cell> layer in paths)
            {
                reachableCells.AddRange(layer);
            }
            return reachableCells;
        }
    }
}
