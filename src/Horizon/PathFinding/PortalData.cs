/*
 * The stored form of a portal mesh: each portal is only an id and a position, grouped under the
 * mesh's own id.
 */
using System.Collections.Generic;

namespace Horizon.PathFinding
{
    public class PortalData
    {
        public int id;
        public Vector3 position;
    }

    public class PortalMeshData
    {
        public int id;
        public List<PortalData> portalDataList = new List<PortalData>();
    }
}
