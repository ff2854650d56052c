using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A point where paths may pass from one grid to another. Type 0 is a real portal, type 1 a
    /// temporary one at the end of a request. neighbors are the portals reachable from here;
    /// tempNeighbors the temporary portals that link to this one for one search.
    /// </summary>
    public class Portal
    {
        public int id;
        public Vector3 position;
        public int type;
        public bool isIn;
        public bool isInOpenList;
        public bool isInCloseList;
        public float distance;
        public Portal parent;
        public PortalMesh portalMesh;
        public List<Portal> neighbors = new List<Portal>();
        public List<Portal> tempNeighbors = new List<Portal>();

        public void Init(PortalData data, PortalMesh mesh)
        {
            id = data.id;
            position = data.position;
            portalMesh = mesh;
        }

        /// <summary>
        /// Set with the portal's cell: a held portal is left out of searches.
        /// </summary>
        public void SetIsIn(bool isin)
        {
            isIn = isin;
        }

        /// <summary>
        /// A new straight line to a neighbour, for pairs that World holds no line for.
        /// </summary>
        public PortalLine GetPortalLine(Portal neighbor)
        {
            PortalLine line = PortalLine.Create();
            line.portal1 = this;
            line.portal2 = neighbor;
            line.Temporary();
            return line;
        }

        public void ClearAllNeighbors()
        {
            for (int i = 0; i < neighbors.Count; i++)
            {
                neighbors[i].tempNeighbors.Remove(this);
            }
            neighbors.Clear();
        }
    }

    /// <summary>
    /// A portal standing at one end of a request for one search: linked to the portals of its
    /// grid, which link back to it through tempNeighbors.
    /// </summary>
    public class TempPortal : Portal
    {
        public void Init(Vector3 position, Grid grid)
        {
            id = -1;
            type = 1;
            this.position = position;
            distance = 0;
            parent = null;
            for (int i = 0; i < grid.portalList.Count; i++)
            {
                neighbors.Add(grid.portalList[i]);
                grid.portalList[i].tempNeighbors.Add(this);
            }
        }
    }
}
