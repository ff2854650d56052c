using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A* over the cells of one grid, keeping its costs and parents on the cells themselves.
    /// </summary>
    public class AStar
    {
        private List<Cell> _openList = new List<Cell>();
        private List<Cell> _touchedList = new List<Cell>();

        /// <summary>
        /// Returns the target when it is reached, else the reached cell nearest to it. Parents
        /// lead back to from, whose parent is null.
        /// </summary>
        public Cell Calculate(PathRequestData requestData, Cell from, Cell to)
        {
            // A search may start inside the callback of the last one, before its Clear.
            Clear();
            short toX = to.GetIndexXInGrid();
            short toZ = to.GetIndexZInGrid();
            from.parent = null;
            from.g = 0;
            from.h = from.CalculateH(toX, toZ);
            from.f = from.h;
            AddIntoOpenList(from);
            Cell nearest = from;
            while (_openList.Count > 0)
            {
                Cell cell = _openList[0];
                for (int i = 1; i < _openList.Count; i++)
                {
                    if (_openList[i].f < cell.f)
                    {
                        cell = _openList[i];
                    }
                }
                if (cell == to)
                {
                    return to;
                }
                _openList.Remove(cell);
                cell.isInOpenList = false;
                cell.isInCloseList = true;
                if (cell.h < nearest.h)
                {
                    nearest = cell;
                }
                for (byte k = 0; k < 8; k++)
                {
                    byte side = Cell.IndexToSideType(k);
                    Cell neighbor = cell.GetNeighbor(side);
                    if (!cell.CanMoveToNeighbor(side) || neighbor == null || neighbor.IsBlocked() || neighbor.isInCloseList)
                    {
                        continue;
                    }
                    float g = cell.g + cell.CalculateG(neighbor.GetIndexXInGrid(), neighbor.GetIndexZInGrid());
                    if (!neighbor.isInOpenList)
                    {
                        neighbor.h = neighbor.CalculateH(toX, toZ);
                    }
                    else if (g >= neighbor.g)
                    {
                        continue;
                    }
                    neighbor.parent = cell;
                    neighbor.g = g;
                    neighbor.f = g + neighbor.h;
                    if (!neighbor.isInOpenList)
                    {
                        AddIntoOpenList(neighbor);
                    }
                }
            }
            return nearest;
        }

        private void AddIntoOpenList(Cell cell)
        {
            cell.isInOpenList = true;
            _openList.Add(cell);
            _touchedList.Add(cell);
        }

        /// <summary>
        /// Resets the flags, parents and costs of every cell the last search touched.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < _touchedList.Count; i++)
            {
                Cell cell = _touchedList[i];
                cell.isInOpenList = false;
                cell.isInCloseList = false;
                cell.parent = null;
                cell.g = 0;
                cell.h = 0;
                cell.f = 0;
            }
            _touchedList.Clear();
            _openList.Clear();
        }
    }
}
