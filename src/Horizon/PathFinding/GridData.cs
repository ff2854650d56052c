using System.Collections.Generic;

namespace Horizon.PathFinding
{
    /// <summary>
    /// A grid as stored in its map file. positionInWorld is the min-x, min-z corner.
    /// </summary>
    public class GridData
    {
        public short id;
        public Vector3 positionInWorld;
        public short precisionZ;
        public short precisionX;
        public short cellPrecision;
        public float cellHalfLength;
        public float height;
        public float heightTop;
        public float heightBottom;
        public List<CellData> cellList = new List<CellData>();
    }
}
