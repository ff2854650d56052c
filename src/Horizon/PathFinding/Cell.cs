/*
 * Represents one square cell of a path-finding grid: its world-space bounds, terrain height
 * samples, a byte mask of passable directions and links to neighbouring cells, plus A*-style
 * bookkeeping fields. Direction bits follow the class summary, and two static tables shared by all
 * cells map a direction index 0 to 7 to its bit and each bit to its opposite; InitSideTypeToInt
 * and InitOppositeSide must fill them before SetIsIn, GetOppositeSide or IndexToSideType are used.
 * Init must run before the height and neighbour methods, which read the CellData and parent Grid
 * it stores.
 */
using System; 
using System.Collections.Generic;
using UnityEngine;
namespace Horizon.PathFinding
{
    /// <summary>
    /// 左上 32 上 64 右上 128 
    /// 左 8  中心 0    右 16
    /// 左下 1 下 2 右下 4
    /// </summary>
    public class Cell
    {
        public bool isIn;
        public bool isDrawClose;
        public bool isInOpenList;
        public bool isInCloseList;
        public float g;
        public float h;
        public float f;
        public Cell parent;
        public Vector3 positionInWorld;

        public Portal portal;

        public float leftSide;
        public float rightSide;
        public float topSide;
        public float bottomSide;

        private float _leftBottomHight; //左下角高度
        private float _rightBottomHight; //右下角高度
        private float _leftTopHight; //左上角高度
        private float _rightTopHight; //右上角高度
        /// <summary>
        /// Index to bit: 0 maps to 1, 1 to 2 and so on up to 7 to 128; filled by InitSideTypeToInt.
        /// </summary>
        public static Dictionary<byte , byte> sidetypeToInt = new Dictionary<byte , byte>();
        private static Dictionary<byte , byte> _oppositeSide = new Dictionary<byte , byte>();
        private CellData _cellData;
        private Grid _parentGrid;
        /// <summary>
        /// Linked neighbours keyed by direction bit; _neighborList keeps the same bits in insertion
        /// order so SetIsIn can walk them.
        /// </summary>
        private Dictionary<byte , Cell> _neighbors = new Dictionary<byte , Cell>();
        private List<byte> _neighborList = new List<byte>();
         public Grid GetGrid() {
            return _parentGrid;
        }

        public void Init(CellData data, Vector3 cellPosition, Grid parent)
        {
           
            _parentGrid = parent;
            _cellData = data;
            positionInWorld = cellPosition;
            // Bounds span one cellHalfLength each way from the centre on x and z; z serves as the
            // map's vertical axis, so topSide is the larger z.
            leftSide = cellPosition.x - parent.cellHalfLength;
            rightSide = cellPosition.x + parent.cellHalfLength;
            topSide = cellPosition.z + parent.cellHalfLength;
            bottomSide = cellPosition.z - parent.cellHalfLength;
            _leftBottomHight = parent.height;
            _rightBottomHight = parent.height;
            _leftTopHight = parent.height;
            _rightTopHight = parent.height;

            if(_cellData.hightDic.ContainsKey(0))
            {
                _leftBottomHight =  _cellData.hightDic[0];
            }
            // Keys are indexX * cellPrecision + indexY, as in GetHeight, so with cellPrecision 4
            // the corners are keys 0 (left bottom), 12 (right bottom), 3 (left top) and 15 (right
            // top); a corner without a sample keeps the grid height.
            short rightBottomKey = (short)(parent.cellPrecision * (parent.cellPrecision - 1));
            if( _cellData.hightDic.ContainsKey(rightBottomKey))
            {
                _rightBottomHight = _cellData.hightDic[rightBottomKey];
            }
            short leftTopKey = (short)(parent.cellPrecision - 1);
            if( _cellData.hightDic.ContainsKey(leftTopKey))
            {
                _leftTopHight = _cellData.hightDic[leftTopKey];
            }
            short rightTopKey = (short)(parent.cellPrecision * parent.cellPrecision - 1);
            if( _cellData.hightDic.ContainsKey(rightTopKey))
            {
                _rightTopHight = _cellData.hightDic[rightTopKey];
            }
        }
        /// <summary>
        /// Besides dropping this cell's data and links, this empties the two static tables shared
        /// by every cell, so InitSideTypeToInt and InitOppositeSide have to run again before any
        /// cell uses them.
        /// </summary>
        public void Clear(){
            _cellData.hightDic.Clear();
            _cellData = null;
            _oppositeSide.Clear();
            _neighbors.Clear();
            _neighborList.Clear();
            sidetypeToInt.Clear();
        }
        public static void InitSideTypeToInt()
        {
            sidetypeToInt.Clear();
            sidetypeToInt.Add(0 , 1);
            sidetypeToInt.Add(1 , 2);
            sidetypeToInt.Add(2 , 4);
            sidetypeToInt.Add(3 , 8);
            sidetypeToInt.Add(4 , 16);
            sidetypeToInt.Add(5 , 32);
            sidetypeToInt.Add(6 , 64);
            sidetypeToInt.Add(7 , 128);
        }
        /// <summary>
        /// Pairs each direction bit with the one pointing back: bottom 2 with top 64, left 8 with
        /// right 16, left bottom 1 with right top 128, left top 32 with right bottom 4.
        /// </summary>
        public static void InitOppositeSide()
        {
            _oppositeSide.Clear();
            _oppositeSide.Add(2 , 64);
            _oppositeSide.Add(64 , 2);
            _oppositeSide.Add(8 , 16);
            _oppositeSide.Add(16 , 8);
            _oppositeSide.Add(1 , 128);
            _oppositeSide.Add(128 , 1);
            _oppositeSide.Add(32 , 4);
            _oppositeSide.Add(4 , 32);
        }

        /// <summary>
        /// Step cost from this cell to cell (x, y): 1 when they share a row or column index,
        /// otherwise 1.414 as an approximation of the diagonal length.
        /// </summary>
        public float CalculateG(short x , short y)
        {
            if ((x - GetIndexXInGrid()) == 0 || (y - GetIndexZInGrid()) == 0)
            {
                //大小带权路径长度
                return 1f;
            }
            return 1.414f;
        }
        /// <summary>
        /// Manhattan distance in cell indices; from (2, 3) to (5, 1) it gives 3 + 2 = 5.
        /// </summary>
        public float CalculateH(int neighborI , int neighborJ)
        {
            return Mathf.Abs((_cellData.indexXInGrid - neighborI)) + Mathf.Abs((_cellData.indexZInGrid - neighborJ));
        }

        /// <summary>
        /// Opens the side, or closes it when isClosed is true.
        /// </summary>
        public void SetNeighbors(byte side, bool isClosed = false)
        {
           
            if(!isClosed)
            {
                _cellData.neighbors |= side;
            }
            else
            {
                // Clearing ANDs with the complement, so closing side 16 ANDs with 239 and leaves
                // every other direction bit unchanged.
                _cellData.neighbors &= (byte)(~ side);
            }
        }

        public void SetNeighbor(byte side , Cell cell)
        {
            if(!_neighbors.ContainsKey(side))
            {
                _neighborList.Add(side);
                _neighbors.Add(side, cell);
            }
            else
            {
                _neighbors[side] = cell;
            }
        }

        public byte GetNeighborByte()
        {
            return _cellData.neighbors;
        }

        public Cell GetNeighbor(byte side)
        {
            if(_neighbors.ContainsKey(side))
            {
                return _neighbors[side];
            }
            return null;
        }
        /// <summary>
        /// Tests the bit in the mask; a side of 0 always gives false, which is how a GetSide result
        /// of 0 stops a line walk.
        /// </summary>
        public bool CanMoveToNeighbor(byte side)
        {
            if ((_cellData.neighbors & side) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Occupying a cell closes the opposite direction on every linked neighbour so none of them
        /// can step into it, and freeing it opens those directions again; for a neighbour linked at
        /// side 16 (right), that neighbour's side 8 (left) changes. A side missing from the
        /// opposite-side table throws here.
        /// </summary>
        public  void SetIsIn(bool isin)
        {
            isIn = isin;
            int count = _neighborList.Count;
            for(int i=0; i < count; i++)
            {
                byte side = _neighborList[i];
                byte setSide = _oppositeSide[side];
                _neighbors[_neighborList[i]].SetNeighbors(setSide, isin);
            }
            if(portal != null)
            {
                portal.SetIsIn(isin);
            }
        }

        public short GetIndexXInGrid()
        {
            return _cellData.indexXInGrid;
        }

        public short GetIndexZInGrid()
        {
            return _cellData.indexZInGrid;
        }

        public bool IsBlocked()
        {
            return _cellData.isBlocked;
        }

        public float GetHeight(Int16 indexX , Int16 indexY)
        {
            if(_cellData == null)
            {
                return float.MinValue;
            }
            // Sample (indexX, indexY) maps to key indexX * cellPrecision + indexY; an indexY at or
            // past cellPrecision, or a key with no stored sample, falls back to the grid height.
            Int16 sampleKey = (Int16)(indexX * _parentGrid.cellPrecision + indexY);
            if (indexY < _parentGrid.cellPrecision && _cellData.hightDic.ContainsKey(sampleKey))
            {
                return _cellData.hightDic[sampleKey];
            }
            return _parentGrid.height;
        }
        public Vector3 GetCellWorldPosition()
        {
            return positionInWorld;
        }
        public float GetHeight(Vector3 position)
        {
            if(position.x < leftSide || position.x > rightSide || position.z < bottomSide || position.z > topSide)
            {
                return -10000;
            }
            // The offset from the left or bottom side is scaled into sample indices and truncated:
            // with cellLength 2 and cellPrecision 4, a point 1.5 past leftSide gives 1.5 / 2 * 4 =
            // 3.
            short indexX = (short)((position.x - leftSide) / _parentGrid.cellLength * _parentGrid.cellPrecision);
            short indexY = (short)((position.z - bottomSide) / _parentGrid.cellLength * _parentGrid.cellPrecision);
            return GetHeight(indexX , indexY);
        }
        public static byte GetOppositeSide(byte side)
        {
            if (_oppositeSide.ContainsKey(side))
            {
                return _oppositeSide[side];
            }
            return 0;
        }
        /// <summary>
        /// Holds the offsets of one corner from a line's start and end points; Answer is their 2D
        /// cross product, zero when the corner lies on the line through start and end and otherwise
        /// signed by which side of that line the corner is on.
        /// </summary>
        public class PositionAtLine
        {
            public float deltStartX;
            public float deltStartZ;
            public float deltEndX;
            public float deltEndZ;

            public static float Answer(float startX, float endX , float startZ, float endZ)
            {
                return startX * endZ - endX * startZ;
            }
            public float Answer()
            {
                return Answer(deltStartX, deltEndX , deltStartZ, deltEndZ);
            }
        }

        PositionAtLine posLeftBottom = new PositionAtLine();
        PositionAtLine posLeftTop = new PositionAtLine();
        PositionAtLine posRightBottom = new PositionAtLine();
        PositionAtLine posRightTop = new PositionAtLine();

        /// <summary>
        /// Returns the bit of the corner or edge through which the line from lineStart to lineEnd
        /// crosses this cell's boundary, never returning lastSide, so the side a walk entered
        /// through is not reported again; returns 0 when no crossing is found. Corners are checked
        /// first, then edges in the order left, top, right, bottom.
        /// </summary>
        public byte GetSide(Vector3 lineStart, Vector3 lineEnd, byte lastSide)
        {
            posLeftBottom.deltStartX = leftSide - lineStart.x;
            posLeftBottom.deltStartZ = bottomSide - lineStart.z;
            posLeftBottom.deltEndX = leftSide - lineEnd.x;
            posLeftBottom.deltEndZ = bottomSide - lineEnd.z;



            posLeftTop.deltStartX = leftSide - lineStart.x;
            posLeftTop.deltStartZ = topSide - lineStart.z;
            posLeftTop.deltEndX = leftSide - lineEnd.x;
            posLeftTop.deltEndZ = topSide - lineEnd.z;

            posRightBottom.deltStartX = rightSide - lineStart.x;
            posRightBottom.deltStartZ = bottomSide - lineStart.z;
            posRightBottom.deltEndX = rightSide - lineEnd.x;
            posRightBottom.deltEndZ = bottomSide - lineEnd.z;

            posRightTop.deltStartX = rightSide - lineStart.x;
            posRightTop.deltStartZ = topSide - lineStart.z;
            posRightTop.deltEndX = rightSide - lineEnd.x;
            posRightTop.deltEndZ = topSide - lineEnd.z;


            float leftBottomAns = posLeftBottom.Answer();
            float leftTopAns = posLeftTop.Answer();
            float rightBottomAns = posRightBottom.Answer();
            float rightTopAns = posRightTop.Answer();

            if (leftBottomAns == 0 && lastSide != 1)
            {
				return 1;
            }
			if (leftTopAns == 0 && lastSide != 32)
			{
				return 32;
            }
			if (rightBottomAns == 0 && lastSide != 4)
			{
				return 4;
            }
			if (rightTopAns == 0 && lastSide != 128)
			{
				return 128;
            }

            // An edge counts only when DealWithTwoPoint finds a strict crossing; it returns 0
            // otherwise, so each result is compared with the edge bit it was asked for.
            byte side = DealWithTwoPoint(leftBottomAns, leftTopAns, posLeftBottom, posLeftTop, lastSide, 8);
            if (side == 8)
            {
                return 8;
            }
            side = DealWithTwoPoint(leftTopAns, rightTopAns, posLeftTop, posRightTop, lastSide, 64);
            if (side == 64)
            {
                return 64;
            }
            side = DealWithTwoPoint(rightTopAns, rightBottomAns, posRightTop, posRightBottom, lastSide, 16);
            if (side == 16)
            {
                return 16;
            }
            side = DealWithTwoPoint(rightBottomAns, leftBottomAns, posRightBottom, posLeftBottom, lastSide, 2);
            if (side == 2)
            {
                return 2;
            }
            return 0;

        }

        /// <summary>
        /// Segment test between the line and one edge: ans1 * ans2 &lt; 0 puts the edge's corners
        /// on opposite sides of the line, and cal1 and cal2, the cross products of the two corner
        /// offsets taken from the start and from the end, must also differ in sign so start and end
        /// lie on opposite sides of the edge.
        /// </summary>
        private byte DealWithTwoPoint(float ans1, float ans2, PositionAtLine point1, PositionAtLine point2, byte lastSide, byte newSide)
        {
            if (ans1 * ans2 < 0)
            {
                float cal1 = PositionAtLine.Answer(point1.deltStartX , point2.deltStartX , point1.deltStartZ , point2.deltStartZ);
                float cal2 = PositionAtLine.Answer(point1.deltEndX , point2.deltEndX , point1.deltEndZ , point2.deltEndZ);
                if (cal1 * cal2 < 0 && lastSide != newSide)
                {
                    return newSide;
                }
            }
            return 0;
        }






        /// <summary>
        /// Maps a direction index to its bit through sidetypeToInt; an unknown index, or one looked
        /// up before InitSideTypeToInt, gives 0.
        /// </summary>
        public static byte IndexToSideType(byte index)
        {
            if (sidetypeToInt.ContainsKey(index))
            {
                return sidetypeToInt[index];
            }
            return 0;
        }

        /// <summary>
        /// Editor drawing: red cube when in the open list, green cube when occupied, an outline
        /// through the corner heights for unblocked cells (cyan when occupied, else blue) and a
        /// taller cube for blocked cells (cyan or yellow).
        /// </summary>
        public void OnDrawGizmos()
        {
            if (isInOpenList)
            {
                Gizmos.color = Color.red;

                UnityEngine.Vector3 pos = new UnityEngine.Vector3(positionInWorld.x, _rightBottomHight, positionInWorld.z);
                Gizmos.DrawCube(pos, new UnityEngine.Vector3(2, 1.5f , 2));

            }
            if (isIn)
            {
                Gizmos.color = Color.green;
                UnityEngine.Vector3 pos = new UnityEngine.Vector3(positionInWorld.x, _rightBottomHight, positionInWorld.z);
                Gizmos.DrawCube(pos, new UnityEngine.Vector3(2, 1.5f , 2));
            }
            if (_cellData.isBlocked == false)
            {
                
                    Gizmos.color = isIn ? Color.cyan : Color.blue;

                    UnityEngine.Vector3 pos1 = new UnityEngine.Vector3(leftSide, _leftBottomHight, bottomSide);
                    UnityEngine.Vector3 pos2 = new UnityEngine.Vector3(rightSide, _rightBottomHight, bottomSide);
                    UnityEngine.Vector3 pos3 = new UnityEngine.Vector3(rightSide, _rightTopHight, topSide);
                    UnityEngine.Vector3 pos4 = new UnityEngine.Vector3(leftSide, _leftTopHight, topSide);

                    Gizmos.DrawLine(pos1, pos2);
                    Gizmos.DrawLine(pos2, pos3);
                    Gizmos.DrawLine(pos3, pos4);
                    Gizmos.DrawLine(pos4, pos1);
            }
            else
            {

                    Gizmos.color = isIn ? Color.cyan : Color.yellow;
                    UnityEngine.Vector3 pos = new UnityEngine.Vector3(positionInWorld.x, _rightBottomHight, positionInWorld.z);
                    Gizmos.DrawCube(pos, new UnityEngine.Vector3(2, 3f , 2));

            }
        }
    }
    public class CellData
    {
        public Int16 indexXInGrid;
        public Int16 indexZInGrid;
        public bool isBlocked;
        public byte neighbors;
        public byte cellType;
        /// <summary>
        /// Height samples keyed by indexX * cellPrecision + indexY of the parent grid.
        /// </summary>
        public Dictionary<Int16, float> hightDic = new Dictionary<short, float>();
    }
}
