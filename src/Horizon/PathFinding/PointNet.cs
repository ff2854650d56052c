/*
 * Init builds WayPoint objects in two passes: first every point by id, then neighbour links
 * resolved by id. Links can therefore name points that come later in the data, and ids not in the
 * net are dropped. Links are one-way as stored; a two-way link needs both points to list each
 * other. Queries find the nearest point by squared distance, pick a random neighbour, or take a
 * breadth-first route that follows neighbour lists only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A net of waypoints linked to their neighbours, for patrols.
    /// </summary>
    public class PointNet
    {
        public int id;
        private Dictionary<int, WayPoint> _wayPointDic = new Dictionary<int, WayPoint>();
        /// <summary>
        /// One generator per net, shared by every GetRandomNeighborPoint call.
        /// </summary>
        private System.Random _random = new System.Random();

        public void Init(PointNetData data)
        {
            id = data.id;
            for (int i = 0; i < data.pointList.Count; i++)
            {
                WayPoint point = new WayPoint();
                point.id = data.pointList[i].id;
                point.position = data.pointList[i].position;
                // A repeated id replaces the earlier point under that key.
                _wayPointDic[point.id] = point;
            }
            for (int i = 0; i < data.pointList.Count; i++)
            {
                // Looked up by id, so with a repeated id the neighbours of both entries go to the
                // point that survived.
                WayPoint point = _wayPointDic[data.pointList[i].id];
                foreach (short neighborID in data.pointList[i].neighbors)
                {
                    // Neighbour ids that name no point in this net are skipped.
                    if (_wayPointDic.ContainsKey(neighborID))
                    {
                        point.neighbors.Add(_wayPointDic[neighborID]);
                    }
                }
            }
        }

        public WayPoint GetWayPoint(int wayPointID)
        {
            if (_wayPointDic.ContainsKey(wayPointID))
            {
                return _wayPointDic[wayPointID];
            }
            return null;
        }

        public WayPoint GetNearestNeighborPoint(Vector3 position)
        {
            WayPoint nearest = null;
            float distance = float.MaxValue;
            foreach (WayPoint point in _wayPointDic.Values)
            {
                // Squared distance includes y and is enough for comparing. Ties keep the first
                // point met, and an empty net returns null.
                float temp = Vector3.Square(position, point.position);
                if (temp < distance)
                {
                    distance = temp;
                    nearest = point;
                }
            }
            return nearest;
        }

        public WayPoint GetRandomNeighborPoint(WayPoint point)
        {
            if (point.neighbors.Count == 0)
            {
                return null;
            }
            // Next(count) gives an index in 0..count-1.
            return point.neighbors[_random.Next(point.neighbors.Count)];
        }

        /// <summary>
        /// The positions from one waypoint to another along neighbours, fewest steps first; just
        /// the target when there is no start or no route.
        /// </summary>
        public List<Vector3> GetPath(WayPoint from, WayPoint to)
        {
            // Doubles as the visited set; the start's null parent ends the walk back.
            Dictionary<WayPoint, WayPoint> parents = new Dictionary<WayPoint, WayPoint>();
            if (from != null)
            {
                Queue<WayPoint> queue = new Queue<WayPoint>();
                parents[from] = null;
                queue.Enqueue(from);
                // Stops once the target has a parent, which breadth-first order reaches in the
                // fewest steps. When from is to, the loop never runs.
                while (queue.Count > 0 && !parents.ContainsKey(to))
                {
                    WayPoint point = queue.Dequeue();
                    foreach (WayPoint neighbor in point.neighbors)
                    {
                        if (!parents.ContainsKey(neighbor))
                        {
                            parents[neighbor] = point;
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }
            List<Vector3> path = new List<Vector3>();
            // In the example ring, route 1 to 3: 1 queues 4 then 2, and 4 gives 3 the parent 4, so
            // the path is 1, 4, 3. An unreached target has no parent, which leaves only its own
            // position.
            for (WayPoint point = to; point != null; point = parents.ContainsKey(point) ? parents[point] : null)
            {
                // Inserting at the front puts the start first; the entries are the waypoints' own
                // vector objects.
                path.Insert(0, point.position);
            }
            return path;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            foreach (WayPoint point in _wayPointDic.Values)
            {
                foreach (WayPoint neighbor in point.neighbors)
                {
                    // Each direction of a link is drawn, so a two-way link draws its line twice.
                    Gizmos.DrawLine(new UnityEngine.Vector3(point.position.x, point.position.y, point.position.z), new UnityEngine.Vector3(neighbor.position.x, neighbor.position.y, neighbor.position.z));
                }
            }
        }
    }
}
