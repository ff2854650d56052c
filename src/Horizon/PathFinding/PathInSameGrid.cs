/*
 * Finds a path inside one grid. Both end cells are looked up and AStar searches from the start.
 * GetPath turns the parent chain from its result into turning points, and these reach the listener
 * either through Smooth or as raw cell positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding{
    public class PathInSameGrid {
        List<Cell>_path = new List<Cell>();
        AStar _astar = new AStar();
        Smooth _smooth = new Smooth();

        public PathInSameGrid() {
        }

        /// <summary>
        /// Returns false, after a null callback, only when an end lies in no cell; otherwise it
        /// returns true, and the path itself is reported only to the listener.
        /// </summary>
        public bool Calculate(Grid grid, PathRequestData requestData) {
            Cell fromCell = grid.GetCell(requestData.fromPosition);
            Cell toCell = grid.GetCell(requestData.toPosition);
            if (!IsValid(fromCell, toCell, requestData)) {
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(null);
                }
                return false;
            }
            Cell currentCell = _astar.Calculate(requestData, fromCell, toCell);
            List<Cell> path = GetPath(currentCell);
            Smooth(requestData, requestData.isSmooth, path);
            Clear();
            return true;
        }

        public bool IsValid(Cell fromCell, Cell toCell, PathRequestData requestData) {
            if (fromCell == null) {
                Debug.LogError("fromCell is Null : " + requestData.fromPosition.x + ", " + requestData.fromPosition.y + ", " + requestData.fromPosition.z);
                return false;
            }

            if (toCell == null) {
                Debug.LogError("toCell == null : " + requestData.toPosition.x + ", " + requestData.toPosition.y + ", " + requestData.toPosition.z);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps a cell only when its step from its parent differs from the step checked before it,
        /// so straight runs shrink to their ends; the start cell, having no parent, is kept.
        /// Example: (0,0) to (1,0) to (2,0) to (2,1) drops (1,0), whose step equals that of (2,0),
        /// giving (0,0), (2,0), (2,1) after the reversal.
        /// </summary>
        List<Cell> GetPath(Cell currentCell) {
            _path.Clear();
            Cell temp = currentCell;
            Vector3 direction = Vector3.Create();
            Vector3 lastDirection = Vector3.Create();
            while (temp != null) {
                if (temp.parent == null) {
                    _path.Add(temp);
                    break;
                }
                Vector3 sub = temp.positionInWorld - temp.parent.positionInWorld;
                direction.Clone(sub);

                if (!Vector3.Equal(lastDirection, direction)) {
                    _path.Add(temp);
                }
                lastDirection.Clone(direction);
                temp = temp.parent;
                sub.Clear();
            }

            _path.Reverse();
            direction.Clear();
            lastDirection.Clear();
            return _path;
        }

        /// <summary>
        /// _path is emptied by Clear right after this call, so anything that must outlive it has to
        /// be copied out here, as the non-smooth branch copies positions into a new PathData.
        /// </summary>
        void Smooth(PathRequestData requestData, bool smooth, List<Cell> path) {
            if (smooth) {
                _smooth.Calculate(path, requestData.pathListener);
            } else {
                PathData data = PathData.Create();
                for (int i = 0; i < path.Count; ++i) {
                    data.path.Add(path[i].positionInWorld);
                }
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(data);
                }
            }
        }

        void Clear() {
            _astar.Clear();
            _path.Clear();
        }
    }
}
