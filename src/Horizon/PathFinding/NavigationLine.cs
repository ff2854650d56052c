/*
 * Answers patrol queries against the waypoint net that World holds for a given id, through one
 * lazily created shared instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding{
    public class NavigationLine{
        private static NavigationLine _instance;

        public NavigationLine() { 
        }

        public static NavigationLine GetInstance() {
            if (_instance == null) {
                _instance = new NavigationLine();
            }

            return _instance;
        }

        /// <summary>
        /// With no current point, asks the net for GetNearestNeighborPoint from position; otherwise
        /// for GetRandomNeighborPoint from currentPoint.
        /// </summary>
        public WayPoint RequestPosition(int pointNetID, WayPoint currentPoint, Vector3 position) {
            PointNet pointNet = World.GetInstance().GetPointNet(pointNetID);
            if (currentPoint == null) {
                return pointNet.GetNearestNeighborPoint(position);
            }

            return pointNet.GetRandomNeighborPoint(currentPoint);
        }

        public WayPoint RequestWayPoint(int pointNetID, int wayPointID) { 
            PointNet pointNet = World.GetInstance().GetPointNet(pointNetID);
            return pointNet.GetWayPoint(wayPointID);
        }

        /// <summary>
        /// Returns the net's point list between the two waypoints, as NavMeshMove.MoveToByLine uses
        /// it.
        /// </summary>
        public List<Vector3> RequestPath(int pointNetID, WayPoint point1, WayPoint point2) {
            PointNet pointNet = World.GetInstance().GetPointNet(pointNetID);
            return pointNet.GetPath(point1, point2);
        }
    }
}
