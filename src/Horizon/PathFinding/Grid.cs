/*
 * Init turns a GridData into a precisionX by precisionZ array of cells plus a flat list for
 * iteration, with null where the data has no cell. SetNeighborsData must run after Init, since it
 * links cells found through GetCell. World positions become indices by dividing the offset from
 * the corner by cellLength and truncating. A position outside the grid or over a hole gives a null
 * cell, and GetHeight then falls back to the grid's own height. Portals join one at a time through
 * InitPortalNeighbors, which links them with all earlier portals of the grid.
 */
using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// precisionX by precisionZ cells of cellLength from the min-x, min-z corner positionInWorld,
    /// between heightBottom and heightTop. Cell (i, j) is centred at (i + 0.5, j + 0.5) cell
    /// lengths from the corner.
    /// </summary>
    public class Grid
    {
        public class IndexPair
        {
            /// <summary>
            /// Holds the z index, despite its name.
            /// </summary>
            public short x;
            public short y;
        }

        public short id;
        public Vector3 positionInWorld;
        public short precisionX;
        public short precisionZ;
        public short cellPrecision;
        public float cellHalfLength;
        /// <summary>
        /// Derived in Init as 2 * cellHalfLength: a half length of 1 gives cells 2 long.
        /// </summary>
        public float cellLength;
        public float height;
        public float heightTop;
        public float heightBottom;
        public List<Portal> portalList = new List<Portal>();

        /// <summary>
        /// Null wherever the data has no cell, such as a hole.
        /// </summary>
        private Cell[,] _cells;
        private List<Cell> _cellList = new List<Cell>();

        public void Init(GridData data)
        {
            id = data.id;
            positionInWorld = data.positionInWorld;
            precisionX = data.precisionX;
            precisionZ = data.precisionZ;
            cellPrecision = data.cellPrecision;
            cellHalfLength = data.cellHalfLength;
            cellLength = 2 * cellHalfLength;
            height = data.height;
            heightTop = data.heightTop;
            heightBottom = data.heightBottom;
            // Every CellData index must lie inside precisionX by precisionZ, or the store below
            // throws.
            _cells = new Cell[precisionX, precisionZ];
            for (int i = 0; i < data.cellList.Count; i++)
            {
                CellData cellData = data.cellList[i];
                // Grid corner x 20, cellLength 2, cell (3, 4): centre x = 20 + 3.5 * 2 = 27, z = 0
                // + 4.5 * 2 = 9, y = height.
                Vector3 center = new Vector3(positionInWorld.x + (cellData.indexXInGrid + 0.5f) * cellLength, height, positionInWorld.z + (cellData.indexZInGrid + 0.5f) * cellLength);
                Cell cell = new Cell();
                cell.Init(cellData, center, this);
                // A repeated index overwrites the array slot, yet both cells stay in _cellList.
                _cells[cellData.indexXInGrid, cellData.indexZInGrid] = cell;
                _cellList.Add(cell);
            }
        }

        /// <summary>
        /// Fills Cell's side tables and links every cell with each existing neighbour through the
        /// side that faces it.
        /// </summary>
        public void SetNeighborsData()
        {
            Cell.InitSideTypeToInt();
            Cell.InitOppositeSide();
            for (int i = 0; i < _cellList.Count; i++)
            {
                Cell cell = _cellList[i];
                for (byte k = 0; k < 8; k++)
                {
                    // Direction k walks the 3 x 3 block around the cell row by row, skipping its
                    // centre: 0 is (-1,-1), 4 is (+1,0), 7 is (+1,+1).
                    int index = k < 4 ? k : k + 1;
                    // Negative indices stay negative through the short cast, so GetCell's bounds
                    // check returns null and cell (0, 0) gets no link toward (-1, -1).
                    Cell neighbor = GetCell((short)(cell.GetIndexXInGrid() + index % 3 - 1), (short)(cell.GetIndexZInGrid() + index / 3 - 1));
                    if (neighbor != null)
                    {
                        // Links only from this cell; the reverse link is made when the neighbour's
                        // own turn comes. Blocked cells are linked too, and AStar skips them.
                        cell.SetNeighbor(Cell.IndexToSideType(k), neighbor);
                    }
                }
            }
        }

        public bool IsPositionIn(Vector3 position)
        {
            // Half-open on x and z, closed on y: with corner x 0 and 10 cells of 2, x = 20 is
            // outside, and belongs to a grid starting at 20.
            return position.x >= positionInWorld.x && position.x < positionInWorld.x + precisionX * cellLength
                && position.z >= positionInWorld.z && position.z < positionInWorld.z + precisionZ * cellLength
                && position.y >= heightBottom && position.y <= heightTop;
        }

        public Cell GetCell(short x, short y)
        {
            // Guards the array: negative or too-large indices give null instead of throwing.
            if (x < 0 || y < 0 || x >= precisionX || y >= precisionZ)
            {
                return null;
            }
            return _cells[x, y];
        }

        public Cell GetCell(Vector3 position)
        {
            IndexPair pair = GetIndexPair(position);
            return GetCell(pair.x, pair.y);
        }

        public IndexPair GetIndexPair(Vector3 position)
        {
            float x = (position.x - positionInWorld.x) / cellLength;
            float z = (position.z - positionInWorld.z) / cellLength;
            IndexPair pair = new IndexPair();
            // The short cast truncates toward zero, so an offset of -0.5 would become cell 0; any
            // negative value is forced to -1 so GetCell rejects it.
            pair.x = (short)(x < 0 ? -1 : x);
            pair.y = (short)(z < 0 ? -1 : z);
            return pair;
        }

        public float GetHeight(Vector3 position)
        {
            Cell cell = GetCell(position);
            if (cell != null)
            {
                return cell.GetHeight(position);
            }
            // No cell here (outside or a hole), so the grid's flat height is used.
            return height;
        }

        /// <summary>
        /// Links a new portal both ways with each portal already in this grid, registers their
        /// line with World, then keeps the portal.
        /// </summary>
        public void InitPortalNeighbors(Portal portal)
        {
            // Each new portal is linked with all earlier ones, so n portals end fully linked, with
            // n(n-1)/2 lines registered: 3 portals give 3.
            for (int i = 0; i < portalList.Count; i++)
            {
                Portal old = portalList[i];
                old.neighbors.Add(portal);
                portal.neighbors.Add(old);
                World.GetInstance().AddPortalLine(old, portal);
            }
            // Added after the loop, so a portal is never linked to itself.
            portalList.Add(portal);
        }

        public void OnDrawGizmos()
        {
            for (int i = 0; i < _cellList.Count; i++)
            {
                _cellList[i].OnDrawGizmos();
            }
        }
    }
}
