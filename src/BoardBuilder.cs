/*
 * Spawns tile prefabs in a staggered hexagonal layout under a new root object, collects their Cell
 * components in Cells, and later links each active cell to its adjacent active cells. CreateBoard
 * has to run before ConnectNeighbours, since the neighbour lookup reads Cells. DestroyBoard
 * removes the root and empties both Cells and heroCells. DebugColours repaints every cell and
 * every hero cell to show or hide placement areas.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.Utility;
using MeldaVik.FiendLegion.Configs;

public class BoardBuilder : MonoBehaviour
{
    public GameObject board;
    /// <summary>
    /// Columns by rows. The default 11 by 9 yields 94 tiles, because even rows hold one cell fewer.
    /// </summary>
    public Vector2 boardSize = new Vector2(11, 9);
    public List<Cell> Cells;
    public List<Cell> heroCells;
    public Board BoardConfig;
    public GameObject tilePrefab;

    public List<Cell> CreateBoard()
    {
        board = new GameObject("Board");
        GameObjectHelper.SetLayer(board, "Scene");
        sbyte side = -1; // -1 left, 1 right
        int rowIndent = 0;
        byte cellIndex = 0;
        for (byte i = 0; i < boardSize.y; i++)
        {
            // Even rows are shifted by half a column and drop their last cell, which gives the hex
            // stagger. With 11 columns, rows 0, 2, 4, 6 and 8 hold 10 cells and the odd rows hold
            // 11.
            if (i % 2 == 0)
            {
                rowIndent = 1;
            }
            else { rowIndent = 0; }
            for (byte j = 0; j < boardSize.x - rowIndent; j++)
            {
                GameObject newTile = Instantiate(tilePrefab, board.transform);
                newTile.name = "cell_" + cellIndex.ToString("D2");
                Cell cell = newTile.GetComponent<Cell>();
                cell.SetOwner(TileType.Neutral);
                // Index counts across the whole board in creation order, starting with row 0,
                // while X restarts at 0 in each row.
                cell.Index = cellIndex++;
                cell.X = j;
                cell.Y = i;
                // This start point centres the grid. With an 11 by 9 board, x starts at -5 column
                // offsets and z at -4.5 + 0.5 = -4 row offsets, so the rows sit from -4 to +4 row
                // offsets.
                Vector3 pos = new Vector3(side * ((boardSize.x - 1) / 2) * BoardConfig.ColOffSet, 0, -boardSize.y / 2 * BoardConfig.RowOffSet + BoardConfig.RowOffSet / 2);
                pos.x += j * BoardConfig.ColOffSet + rowIndent * (BoardConfig.ColOffSet / 2);
                pos.z += i * BoardConfig.RowOffSet;
                newTile.transform.position = pos;
                // Cells is only appended to here; DestroyBoard is what empties it.
                Cells.Add(cell);
            }
        }
        return Cells;
    }

    public void DestroyBoard()
    {
        GameObject.DestroyImmediate(board);
        Cells.Clear();
        heroCells.Clear();
        board = null;
    }

    public void DebugColours(bool show)
    {
        if (show) {
            foreach (var item in Cells)
            {
                item.ChangeTile(TileType.PlaceArea, true);
            }
        }
        else {
            foreach (var item in Cells)
            {
                item.ChangeTile(TileType.Neutral, false);
            }
        }
        ShowHeroes(show);
    }

    private void ShowHeroes(bool show) {
        if (show) {
            foreach (var item in heroCells)
            {
                item.ChangeTile(TileType.AtkRange, true);
            }
        }
        else {
            foreach (var item in heroCells)
            {
                item.ChangeTile(TileType.Neutral, false);
            }
        }
    }

    public void ConnectNeighbours()
    {
        // Only active tiles take part, so a hidden tile is never listed as a neighbour and keeps
        // whatever neighbour list it already had.
        List<Cell> cells = GetActiveCells();
        foreach (var cell in cells)
        {
            cell.neighbours.Clear();
            cell.neighbours.AddRange(GetNeighbouringCells(cells, cell));
        }
    }

    public List<Cell> GetActiveCells()
    {
        List<Cell> output = new List<Cell>();
        foreach (var item in Cells)
        {
            if (item.gameObject.activeSelf)
            {
                output.Add(item);
            }
        }
        return output;
    }

    public List<Cell> GetNeighbouringCells(List<Cell> cells, Cell cell)
    {
        List<Cell> neighbours = new List<Cell>();
        // Six directions, one per hex side. A direction with no matching cell is skipped, so cells
        // on the edge end up with fewer than six neighbours.
        for (byte i = 0; i < 6; i++)
        {
            OperationAreaBase.Offset neighbourOffset = OperationAreaBase.GetNeighbor(cell, i);
            Cell neighbourCell = OperationAreaBase.GetCellByOffset(cells, cell, neighbourOffset);
            if (neighbourCell != null)
            {
                neighbours.Add(neighbourCell);
            }
        }
        return neighbours;
    }
}
