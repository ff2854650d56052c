/*
 * The stored form of a waypoint net: each point lists its neighbours by id, and PointNet.Init
 * resolves those ids after every point exists.
 */
using System.Collections.Generic;

namespace Horizon.PathFinding
{
    public class PointNetData
    {
        public int id;
        public List<WayPointData> pointList = new List<WayPointData>();
    }

    public class WayPointData
    {
        public short id;
        public Vector3 position;
        public List<short> neighbors = new List<short>();
    }
}
