using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A path handed to an IPathListener. Clear empties the list and gives the object back to the
    /// pool; the vectors in it are not given back, since cells and portals still hold them.
    /// </summary>
    public class PathData
    {
        private static List<PathData> _pool = new List<PathData>();

        public List<Vector3> path = new List<Vector3>();

        public static PathData Create()
        {
            lock (_pool)
            {
                if (_pool.Count == 0)
                {
                    return new PathData();
                }
                PathData data = _pool[_pool.Count - 1];
                _pool.RemoveAt(_pool.Count - 1);
                return data;
            }
        }

        public void Clear()
        {
            path.Clear();
            lock (_pool)
            {
                _pool.Add(this);
            }
        }
    }
}
