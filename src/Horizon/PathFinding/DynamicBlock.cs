/*
 * A Block that shuttles between two points and keeps the grid cells under its rectangle marked as
 * occupied. Block.Init and then InitPos must run before Update; each Update moves the block a step
 * toward its current target and then re-marks cells. Marking works in two passes: cells already in
 * _list are released once the block's rectangle no longer overlaps them, and then the cells along
 * the leading edge in the direction of travel are found through the World singleton's grids and
 * added. Only one edge is scanned per update, with x movement taking priority over z.
 */
using System; 
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace Horizon.PathFinding
{
    public class DynamicBlock : Block
    {
        public Vector3 pos1;
        public Vector3 pos2;

        /// <summary>
        /// Current target; it is always pos1 or pos2 and flips when the block gets close to it.
        /// </summary>
        private Vector3 toPos;
        private Vector3 _direction;
        public float speed = 1.0f;
        public DynamicBlock()
        {

        }
        public void InitPos(Vector3 p1, Vector3 p2)
        {
            pos1 = p1;
            pos2 = p2;
            toPos = pos1;
            _direction = Vector3.Create();
        }

        public Vector3 Update(float deltTime)
        {
            Move(deltTime);
            MarkCells();
            return position;
        }

        public override void OnDestory()
        {
            base.OnDestory();
            _direction.Clear();
        }

        private void Move(float deltTime)
        {
            // Once Vector3.Square of the position and target drops under 0.4 the target swaps to
            // the other end point, so the block moves back and forth without end.
            if(Vector3.Square(position, toPos) < 0.4f)
            {
                if (toPos == pos1)
                {
                    toPos = pos2;
                }
                else
                {
                    toPos = pos1;
                }
            }
            // The interpolation factor passed is speed * deltTime, 0.02 for speed 1 and deltTime
            // 0.02.
            Vector3 nextPos = Vector3.Lerp(position, toPos , speed * deltTime);
            position.Clone(nextPos);
            // Direction is taken after the step, from the new position to the target, and decides
            // which edge MarkCells scans.
            Vector3 direct = toPos - position;
            _direction.Clone(direct);
            nextPos.Clear();
            direct.Clear();
        }

        private void MarkCells()
        {
            // Walks backwards so removing entries skips none. A cell stays occupied while its
            // centre is within the block's half extent plus one cell half length on both axes;
            // halfWidth 3 with cellHalfLength 1 keeps cells whose centre x is within 4 of the
            // block's x.
            for(int i = _list.Count-1; i>=0; i--)
            {
                Cell cell = _list[i];
                Grid grid = World.GetInstance().GetGrid(cell.positionInWorld);
				if(Mathf.Abs(cell.positionInWorld.x - position.x) > halfWidth + grid.cellHalfLength || Mathf.Abs(cell.positionInWorld.z - position.z) > halfLength + grid.cellHalfLength)
                {
                    cell.SetIsIn( false);
                    _list.Remove(cell);
                }
                else
                {
                    cell.SetIsIn (true);
                }
            }
            // Corners, grids and index pairs must be refreshed before the edge scans, which read
            // them.
            ResetPosition();
            // A direction of zero on both axes scans no edge.
            if(_direction.x > 0)
            {
                RightLine(true);
            }
            else if(_direction.x < 0)
            {
                LeftLine(true);
            }
            else if(_direction.z > 0)
            {
                TopLine(true);
            }
            else if(_direction.z < 0)
            {
                BottomLine(true);
            }
        }

        /// <summary>
        /// Scans the row at the top corners' z index. When both top corners sit in one grid it
        /// covers left x to right x there; when they straddle two grids it covers from the left
        /// corner to precisionX in the left grid and from 0 to the right corner in the right grid;
        /// a null grid on either side is skipped.
        /// </summary>
        private void TopLine(bool afterMove)
        {
            if (_leftTopGrid != null)
            {
                if (_leftTopGrid== _rightTopGrid)
                {
                    SetRowCellsIsIn(afterMove, _leftTopIndexPair.x, _rightTopIndexPair.x, _rightTopIndexPair.y, _rightTopGrid);
                }
                else
                {
                    SetRowCellsIsIn(afterMove, _leftTopIndexPair.x, _leftTopGrid.precisionX, _rightTopIndexPair.y, _leftTopGrid);
                    if (_rightTopGrid != null)
                    {
                        SetRowCellsIsIn(afterMove, 0, _rightTopIndexPair.x, _rightTopIndexPair.y, _rightTopGrid);
                    }
                }
            } 
            else if(_rightTopGrid != null)
            {
                SetRowCellsIsIn(afterMove, 0, _rightTopIndexPair.x, _rightTopIndexPair.y, _rightTopGrid);
            }
        }
        /// <summary>
        /// Same scheme as TopLine for the left column, split between the bottom-left and top-left
        /// grids along z using precisionZ.
        /// </summary>
        private void LeftLine(bool afterMove)
        {
            if (_leftBottomGrid != null)
            {
                if (_leftBottomGrid == _leftTopGrid)
                {
                    SetColumnCellsIsIn(afterMove, _leftBottomIndexPair.y, _leftTopIndexPair.y, _leftBottomIndexPair.x, _leftBottomGrid);
                }
                else
                {
                    SetColumnCellsIsIn(afterMove, _leftBottomIndexPair.y, _leftBottomGrid.precisionZ, _leftBottomIndexPair.x, _leftBottomGrid);
                    if (_leftTopGrid != null)
                    {
                        SetColumnCellsIsIn(afterMove, 0, _leftTopIndexPair.y, _leftBottomIndexPair.x, _leftTopGrid);
                    }
                }
            } 
            else if(_leftTopGrid != null) 
            {
                SetColumnCellsIsIn(afterMove, 0, _leftTopIndexPair.y, _leftBottomIndexPair.x, _leftTopGrid);
            }
        }
        private void BottomLine(bool afterMove)
        {
            if (_leftBottomGrid != null)
            {
                if (_leftBottomGrid == _rightBottomGrid)
                {
                    SetRowCellsIsIn(afterMove, _leftBottomIndexPair.x, _rightBottomIndexPair.x, _rightBottomIndexPair.y, _leftBottomGrid);
                }
                else
                {
                    SetRowCellsIsIn(afterMove, _leftBottomIndexPair.x, _leftBottomGrid.precisionX, _rightBottomIndexPair.y, _leftBottomGrid);
                    if (_rightBottomGrid != null)
                    {
                        SetRowCellsIsIn(afterMove, 0, _rightBottomIndexPair.x, _rightBottomIndexPair.y, _rightBottomGrid);
                    }
                }
            }
            else if(_rightBottomGrid != null) 
            {
                SetRowCellsIsIn(afterMove, 0, _rightBottomIndexPair.x, _rightBottomIndexPair.y, _rightBottomGrid);
            }
        }
        private void RightLine(bool afterMove)
        {
            if (_rightBottomGrid != null)
            {
                if (_rightBottomGrid == _rightTopGrid)
                {
                    SetColumnCellsIsIn(afterMove, _rightBottomIndexPair.y, _rightTopIndexPair.y, _rightBottomIndexPair.x, _rightBottomGrid);
                }
                else
                {
                    SetColumnCellsIsIn(afterMove, _rightBottomIndexPair.y, _rightBottomGrid.precisionZ, _rightBottomIndexPair.x, _rightBottomGrid);
                    if (_rightTopGrid != null)
                    {
                        SetColumnCellsIsIn(afterMove, 0, _rightTopIndexPair.y, _rightBottomIndexPair.x, _rightTopGrid);
                    }
                }
            }
            else if(_rightTopGrid != null)
            {
                SetColumnCellsIsIn(afterMove, 0, _rightTopIndexPair.y, _rightBottomIndexPair.x, _rightTopGrid);
            }
        }

         
        /// <summary>
        /// Bounds include max; indices for which GetCell returns null are ignored by SetCellIsIn.
        /// </summary>
        private void SetRowCellsIsIn( bool afterMove, Int16 min, Int16 max, Int16 y, Grid grid)
        {
            for(Int16 key = min; key<=max; key++)
            {
                SetCellIsIn( afterMove, key, y, grid);
            }
        }
        private void SetColumnCellsIsIn(bool afterMove, Int16 min, Int16 max, Int16 x, Grid grid)
        {
            for(Int16 key = min; key<=max; key++)
            {
                SetCellIsIn( afterMove, x, key, grid);
            }
        }
        /// <summary>
        /// Marks the cell occupied, which also updates its neighbours' masks and portal through
        /// Cell.SetIsIn, and records it in _list so MarkCells can release it later.
        /// </summary>
        private void SetCellIsIn(bool afterMove, Int16 x, Int16 y, Grid grid)
        {
            Cell cell= grid.GetCell(x, y);
            if(cell != null)
            {
                cell.SetIsIn( true);
                _list.Add(cell);
            }
        }

        /// <summary>
        /// Rebuilds the rectangle from position and the half extents, with every corner at the
        /// block's y, then looks up the grid holding each corner. A corner outside every grid
        /// leaves its grid null and keeps its previous index pair, and the edge scans check the
        /// grids before using the pairs.
        /// </summary>
        private void ResetPosition()
        {
            _leftSide = position.x - halfWidth;
			_rightSide = position.x + halfWidth;
			_topSide = position.z + halfLength;
			_bottomSide = position.z - halfLength;
			_leftTopPos.x = _leftSide;
			_leftTopPos.y = position.y;
			_leftTopPos.z = _topSide;
			_rightTopPos.x = _rightSide;
			_rightTopPos.y = position.y;
			_rightTopPos.z = _topSide;
			_rightBottomPos.x = _rightSide;
			_rightBottomPos.y = position.y;
			_rightBottomPos.z = _bottomSide;
			_leftBottomPos.x = _leftSide;
			_leftBottomPos.y = position.y;
			_leftBottomPos.z = _bottomSide;
			_leftTopGrid = World.GetInstance().GetGrid(_leftTopPos);
			_leftBottomGrid = World.GetInstance().GetGrid(_leftBottomPos);
			_rightTopGrid = World.GetInstance().GetGrid(_rightTopPos);
			_rightBottomGrid = World.GetInstance().GetGrid(_rightBottomPos);
			if(_leftTopGrid != null)
			{
				Grid.IndexPair temp = _leftTopGrid.GetIndexPair(_leftTopPos);
				_leftTopIndexPair.x = temp.x;
				_leftTopIndexPair.y = temp.y;
			}
			if(_leftBottomGrid != null)
			{
                Grid.IndexPair temp = _leftBottomGrid.GetIndexPair(_leftBottomPos);
				_leftBottomIndexPair.x = temp.x;
				_leftBottomIndexPair.y = temp.y;
			}
			if(_rightTopGrid != null)
			{
                Grid.IndexPair temp = _rightTopGrid.GetIndexPair(_rightTopPos);
				_rightTopIndexPair.x = temp.x;
				_rightTopIndexPair.y = temp.y;
			}
			if(_rightBottomGrid != null)
			{
                Grid.IndexPair temp = _rightBottomGrid.GetIndexPair(_rightBottomPos);
				_rightBottomIndexPair.x = temp.x;
				_rightBottomIndexPair.y = temp.y;
			}
        }
    }
}
