using System.Collections.Generic;
using System.Linq;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class BoardTests
    {
        // The map's own board, laid by BoardBuilder as the map scene lays it.
        internal static BoardBuilder LayBoard()
        {
            // The board is built from a fresh copy of the map prefab, so tests do not share cells.
            BoardBuilder builder = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Maps/Map_01")).GetComponent<BoardBuilder>();
            builder.CreateBoard();
            // Neighbour lists are read by every assertion here, so linking must follow the cells'
            // creation.
            builder.ConnectNeighbours();
            return builder;
        }

        /// <summary>
        /// Single throws on a missing or doubled coordinate, so either fails the test rather than
        /// picking a cell.
        /// </summary>
        private static Cell At(List<Cell> cells, int x, int y) => cells.Single(c => c.X == x && c.Y == y);

        [Fact]
        public void HexNeighboursFollowTheRowOffset()
        {
            BoardBuilder builder = LayBoard();
            List<Cell> cells = builder.Cells;
            try
            {
                // Even rows are one cell shorter and shifted right: their neighbours above and below are x and x+1.
                Cell even = At(cells, 3, 2);
                // Both sides are sorted, so the order in which ConnectNeighbours adds neighbours
                // does not matter.
                Assert.Equal(new[] { (2, 2), (4, 2), (3, 1), (4, 1), (3, 3), (4, 3) }.OrderBy(p => p),
                    even.neighbours.Select(c => ((int)c.X, (int)c.Y)).OrderBy(p => p));
                // Odd rows: x-1 and x.
                Cell odd = At(cells, 3, 3);
                Assert.Equal(new[] { (2, 3), (4, 3), (2, 2), (3, 2), (2, 4), (3, 4) }.OrderBy(p => p),
                    odd.neighbours.Select(c => ((int)c.X, (int)c.Y)).OrderBy(p => p));
                // The board's edge is not wrapped: the first cells of a row have three neighbours.
                Assert.Equal(3, At(cells, 0, 1).neighbours.Count);
                Assert.Equal(3, At(cells, 0, 0).neighbours.Count);

                Assert.Equal(1, OperationAreaBase.GetDirectDistance(cells, even, odd));
                Assert.Equal(3, OperationAreaBase.GetDirectDistance(cells, At(cells, 0, 1), At(cells, 3, 1)));
                // Two steps: (0,1) is odd, so (0,2) lies below; (0,2) is even, so (1,3) lies below
                // that.
                Assert.Equal(2, OperationAreaBase.GetDirectDistance(cells, At(cells, 0, 1), At(cells, 1, 3)));
            }
            finally
            {
                // In finally, so a failed assertion still leaves no board behind for the next
                // test.
                builder.DestroyBoard();
                Object.DestroyImmediate(builder.gameObject);
            }
        }
    }
}
