using System;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding
{
    /// <summary>
    /// The way from portal1 to portal2 and its length. Lines are pooled: Create and Clear.
    /// </summary>
    public class PortalLine : IPathListener
    {
        private static List<PortalLine> _pool = new List<PortalLine>();
        // Used only by PathStorage, which World calls under its lock.
        private static PathInSameGrid _pathInSameGrid = new PathInSameGrid();

        public Portal portal1;
        public Portal portal2;
        public List<Vector3> path = new List<Vector3>();
        public float distance;

        public static PortalLine Create()
        {
            lock (_pool)
            {
                if (_pool.Count == 0)
                {
                    return new PortalLine();
                }
                PortalLine line = _pool[_pool.Count - 1];
                _pool.RemoveAt(_pool.Count - 1);
                return line;
            }
        }

        /// <summary>
        /// A line to or from a temporary portal: the straight distance, no path.
        /// </summary>
        public void Temporary()
        {
            distance = (float)Math.Sqrt(Vector3.Square(portal1.position, portal2.position));
        }

        /// <summary>
        /// In one grid the line is the raw A* path between the two portals' cells; between two
        /// grids it is the straight step from one portal to the other.
        /// </summary>
        public void PathStorage()
        {
            Grid grid = World.GetInstance().GetGrid(portal1.position);
            if (grid != World.GetInstance().GetGrid(portal2.position))
            {
                path.Add(portal1.position);
                path.Add(portal2.position);
                Temporary();
                return;
            }
            PathRequestData requestData = PathRequestData.Create();
            requestData.fromPosition = portal1.position;
            requestData.toPosition = portal2.position;
            requestData.pathListener = this;
            _pathInSameGrid.Calculate(grid, requestData);
            requestData.Clear();
        }

        public void OnPathCallback(PathData data)
        {
            if (data == null)
            {
                return;
            }
            path.AddRange(data.path);
            distance = 0;
            for (int i = 1; i < path.Count; i++)
            {
                distance += (float)Math.Sqrt(Vector3.Square(path[i - 1], path[i]));
            }
            data.Clear();
        }

        public void Clear()
        {
            path.Clear();
            portal1 = null;
            portal2 = null;
            distance = 0;
            lock (_pool)
            {
                _pool.Add(this);
            }
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            for (int i = 1; i < path.Count; i++)
            {
                Gizmos.DrawLine(new UnityEngine.Vector3(path[i - 1].x, path[i - 1].y, path[i - 1].z), new UnityEngine.Vector3(path[i].x, path[i].y, path[i].z));
            }
        }
    }
}
