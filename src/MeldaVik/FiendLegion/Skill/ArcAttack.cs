/*
 * Defines an area operation on a six-neighbour board. The reachable cells are the existing
 * neighbours of the start cell. The area for a selected cell is that cell plus every cell adjacent
 * to both it and the start cell, which forms an arc around the attacker.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Unit;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/ArcAttack")]
    public class ArcAttack : OperationAreaBase
    {
        public override List<Cell> GetValidCells(Cell startCell, Cell selectedCell, int range, int deadzone, byte splash)
        {
            List<Cell> requireAllyCells = new List<Cell>();
            requireAllyCells.Add(selectedCell);

            List<Cell> startNeighbours = new List<Cell>();
            List<Cell> selectedNeighbours = new List<Cell>();

            // Directions 0 to 5 are walked for both cells in one loop, and neighbours that do not
            // exist are skipped.
            for (byte i = 0; i < 6; i++)
            {
                Offset neighborOffset = GetNeighbor(startCell, i);
                Cell neighborCell = GetCellByOffset(BoardManager.Cells, startCell, neighborOffset);

                if (neighborCell != null)
                    startNeighbours.Add(neighborCell);

                neighborOffset = GetNeighbor(selectedCell, i);
                neighborCell = GetCellByOffset(BoardManager.Cells, selectedCell, neighborOffset);

                if (neighborCell != null)
                    selectedNeighbours.Add(neighborCell);
            }

            foreach (Cell startNeighbour in startNeighbours)
            {
                foreach (Cell selectedNeighbour in selectedNeighbours)
                {
                    // Only neighbours shared by both cells join the area; if the selected cell
                    // touches the start cell, the two shared cells flanking it are added.
                    if (selectedNeighbour == startNeighbour)
                        requireAllyCells.Add(startNeighbour);
                }
            }

            return requireAllyCells;
        }

        protected override List<Cell> GetReachableCells(List<Cell> allCells, Cell startCell, int range, int deadzone)
        {
            // 获取相邻的 6 个
            List<Cell> neighborCells = new List<Cell>();
            for (byte i = 0; i < 6; i++)
            {
                Offset neighborOffset = GetNeighbor(startCell, i);
                Cell neighborCell = GetCellByOffset(allCells, startCell, neighborOffset);
                neighborCells.Add(neighborCell);
            }

            // Missing neighbours come back as null and are stripped here, so a cell at the edge
            // yields fewer than six.
            while (neighborCells.Contains(null))
            {
                neighborCells.Remove(null);
            }

            // 复制
            List<Cell> cells = new List<Cell>();
            cells.AddRange(neighborCells);
            return cells;
        }
    }
}
