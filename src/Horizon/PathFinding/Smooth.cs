/*
 * Turns a cell path into a shorter list of world waypoints by jumping from the current point to
 * the farthest path cell a straight line can reach. For each segment it narrows a range of
 * candidate indices by halving, testing each probe with MoveDirectly, and records the chosen
 * points in a PathData that is handed to the listener at the end. canMoveList and cantMoveList
 * hold the probe results for the current segment only. Any exception is logged and no callback is
 * made.
 */
using System; 
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace Horizon.PathFinding
{
    public class Smooth
    {
		PathData pathData;
        List<Cell> cellDraw = new List<Cell>();
        public Smooth()
        {
        }

		public void Calculate(List<Cell> path, IPathListener pathListener)
		{
			try {
                cellDraw.Clear();
				Vector3 startPoint = path [0].positionInWorld;
				Vector3 endPoint = path [path.Count - 1].positionInWorld;

				int currentIndex = 0;
				int reachedIndex = 0;
				int endIndex = path.Count - 1;
				// The first probe is the middle of the path; for 9 cells (endIndex 8) probeIndex
				// starts at 4.
				int probeIndex = endIndex / 2;
				Vector3 currentStart = startPoint;

				pathData = PathData.Create ();
				while (currentIndex <= path.Count - 1) {
					canMoveList.Clear ();
					cantMoveList.Clear ();
					// With endIndex 8, probe 4 passes so reachedIndex becomes 4 and 6 is probed;
					// if 6 fails endIndex becomes 6 and 5 is probed; if 5 passes it sits one below
					// a known failure, so the segment ends at cell 5.
					while (reachedIndex <= endIndex) {
						// A probe directly after the current cell is accepted without a line test.
						if (currentIndex == probeIndex - 1) {
							reachedIndex = probeIndex;
							canMoveList.Add (reachedIndex);

						} else {
							Vector3 probePoint ;
							if (probeIndex == path.Count - 1) {
								probePoint = endPoint;
							}
							else {
								probePoint = path [probeIndex].GetCellWorldPosition ();
							}
							if (MoveDirectly (currentStart, probePoint, path [currentIndex], path [probeIndex])) {
								reachedIndex = probeIndex;
								canMoveList.Add (probeIndex);
							} else {
								endIndex = probeIndex;
								cantMoveList.Add (probeIndex);
							}
						}

						if (reachedIndex == endIndex) {
							break;
						}
						if (reachedIndex == endIndex - 1) {
							if (canMoveList.Contains (reachedIndex)) {
								if (cantMoveList.Contains (endIndex)) {
									break;
								} else {
									probeIndex = endIndex;
									continue;

								}
							} else {
								break;
							}
						}
						probeIndex = (reachedIndex + endIndex) / 2;

					}

					if (reachedIndex != path.Count - 1) {
                        cellDraw.Add(path[reachedIndex]);
						pathData.path.Add (path [reachedIndex].GetCellWorldPosition ());
					} else {
						pathData.path.Add (endPoint);
						break;
					}
					// The next segment starts from the chosen cell's centre and searches the whole
					// remainder of the path again.
					currentIndex = reachedIndex;
					endIndex = path.Count - 1;
					probeIndex = (reachedIndex + endIndex) / 2;
					currentStart = path [reachedIndex].GetCellWorldPosition ();


				}
				if (pathListener != null) {
					pathListener.OnPathCallback (pathData);
				}
				else {
					Debug.LogError ("smooth pathcallback is null");
				}

			} 
			catch (Exception ex) {
				Debug.LogError ("smooth execption : " + ex.Message);
			}

		}
		/// <summary>
		/// 判断能否沿起点到目的点的直线逐格走到达格子
		/// </summary>
		/// <param name="fromPosition">起始点</param>
		/// <param name="toPosition">目的点</param>
		/// <param name="fromCell">起始格子</param>
		/// <param name="toCell">到达格子</param>
		public bool CanMoveDirectly(Vector3 fromPosition, Vector3 toPosition, Cell fromCell, Cell toCell)
		{
			try 
			{
				// Walks cell to cell along the line: each step asks GetSide for the exit,
				// excluding the side just entered, and fails if that side is closed or has no
				// linked neighbour.
				Cell currentCell = fromCell;
				byte lastSide = 0;
				while(currentCell != toCell)
				{
					byte oppSide = Cell.GetOppositeSide(lastSide);
					lastSide = currentCell.GetSide(fromPosition, toPosition, oppSide);
					bool canMove = currentCell.CanMoveToNeighbor(lastSide);
					if(canMove)
					{
						currentCell = currentCell.GetNeighbor(lastSide);
						if(currentCell == null)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				return true;
			}
			catch(Exception ex)
			{
				Debug.LogError ("can move directly : " + ex.Message);
			}
			return false;
		}
		    public void OnDrawGizmos()
    {
        for (int i = 0; i < cellDraw.Count; i++)
        {
            Gizmos.color = Color.green;
            UnityEngine.Vector3 pos = new UnityEngine.Vector3(cellDraw[i].GetCellWorldPosition().x, cellDraw[i].GetCellWorldPosition().y, cellDraw[i].GetCellWorldPosition().z);
            Gizmos.DrawCube(pos, new UnityEngine.Vector3(2,4,2));
        }
    }
		/// <summary>
		/// Samples the segment every cellHalfLength along its longer axis, using fromCell's grid
		/// for every lookup; with deltaX 10, deltaZ 3 and cellHalfLength 1 it tests 10 points at t
		/// = 0, 0.1 up to 0.9, so the end point itself is never sampled, and a segment shorter than
		/// cellHalfLength tests nothing and passes.
		/// </summary>
		public  bool MoveDirectly(Vector3 fromPosition, Vector3 toPosition,Cell fromCell, Cell toCell)
	{
			float deltaX = fromPosition.x - toPosition.x;
			float deltaZ = fromPosition.z - toPosition.z;
			int stepCount = 0;
			float absValueX = Mathf.Abs(deltaX);
			float absValueZ = Mathf.Abs(deltaZ);
			Grid grid = fromCell.GetGrid ();
			float halfLength = grid.cellHalfLength;
			if(absValueX > absValueZ) {
				stepCount = (int)(absValueX / halfLength);
			}
			else {
				stepCount = (int)(absValueZ / halfLength);
			}
			for(int i = 0; i < stepCount; i ++) {
				Vector3 temp = Vector3.Lerp(fromPosition, toPosition,(float)i / stepCount);
				Cell calCell = grid.GetCell(temp);
				if(calCell == null || calCell.IsBlocked()){
					return false;
				}
			}
			return true;
		}
        List<int> canMoveList = new List<int>();
        List<int> cantMoveList = new List<int>();

	
    }
}
