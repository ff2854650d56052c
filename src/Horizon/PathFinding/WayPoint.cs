using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A waypoint of a point net; a patrol goes from one to one of its neighbours.
    /// </summary>
    public class WayPoint
    {
        public short id;
        public Vector3 position;
        public List<WayPoint> neighbors = new List<WayPoint>();

        public Vector3 GetPosition()
        {
            return position;
        }
    }
}
