using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// Portals that lead from one grid into another.
    /// </summary>
    public class PortalMesh
    {
        public Dictionary<int, Portal> portalList = new Dictionary<int, Portal>();

        /// <summary>
        /// Links both ways, and registers with World, each pair of its portals in different grids.
        /// </summary>
        public void Init()
        {
            List<Portal> portals = new List<Portal>(portalList.Values);
            for (int i = 0; i < portals.Count; i++)
            {
                for (int j = i + 1; j < portals.Count; j++)
                {
                    if (World.GetInstance().GetGrid(portals[i].position) != World.GetInstance().GetGrid(portals[j].position))
                    {
                        portals[i].neighbors.Add(portals[j]);
                        portals[j].neighbors.Add(portals[i]);
                        World.GetInstance().AddPortalLine(portals[i], portals[j]);
                    }
                }
            }
        }
    }
}
