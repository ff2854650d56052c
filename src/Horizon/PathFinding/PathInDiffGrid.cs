/*
 * Finds a path whose ends lie in different grids. The start and end are wrapped as temporary
 * portals in their grids, and PStar searches the portal graph. The parent chain back from the end
 * gives the ordered portals that PathCombine turns into points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding{
    public class PathInDiffGrid {
        PStar _pStar;
        TempPortal _fromPortal;
        TempPortal _toPortal;
        PathCombine _pathCombine = new PathCombine();
        List<Portal> _pathPortal = new List<Portal>();

        public PathInDiffGrid() {
            _pStar = new PStar();
            _fromPortal = new TempPortal();
            _toPortal = new TempPortal();
        }

        public bool Calculate(Grid fromGrid, Grid toGrid, PathRequestData requestData) {
            _fromPortal.Init(requestData.fromPosition, fromGrid);
            _toPortal.Init(requestData.toPosition, toGrid);
            bool isSuccess = _pStar.Calculate(_fromPortal, _toPortal);
            if(!isSuccess){
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(null);
                }
                Clear();
                return false;
            }
            return Result(fromGrid, toGrid, requestData, _fromPortal, _toPortal);
        }

        /// <summary>
        /// Walks parents from toPortal.parent, drops the chain's root and reverses. Example: to's
        /// parent C, then B, A, root gives C, B, A, root, then C, B, A, then A, B, C; toPortal
        /// itself is never listed.
        /// </summary>
        bool Result(Grid fromGrid, Grid toGrid, PathRequestData requestData, Portal fromPortal, Portal toPortal) {
            if (toPortal.parent == null) {
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(null);
                }
                Clear();
                Debug.LogError("path is null  :   " + toPortal.parent);
                return false;
            }

            Portal temp = toPortal.parent;
            // _pathPortal is the list PathCombine keeps and reads on its first callback, so it is
            // reset here for each request.
            _pathPortal.Clear();
            for (; temp != null; temp = temp.parent) {
                _pathPortal.Add(temp);
            }
            _pathPortal.RemoveAt(_pathPortal.Count - 1);
            _pathPortal.Reverse();
            return _pathCombine.Request(fromGrid, toGrid, requestData, fromPortal, toPortal, _pathPortal);
        }

        void Clear() {
            _toPortal.ClearAllNeighbors();
            _fromPortal.ClearAllNeighbors();
            _pathPortal.Clear();
        }
    }
}
