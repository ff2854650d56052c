/*
 * Joins a path across grids from three parts: a same-grid leg from the start to the first portal,
 * the stored portal lines between consecutive portals, and a same-grid leg from the last portal to
 * the target. It listens to its own leg requests; isFromOK tells the first answer from the second,
 * and after the second the joined pathData goes to the original listener. A failure sends null to
 * that listener. Clear resets the flag, releases both leg requests and clears neighbors on the two
 * end portals.
 */
using System.Collections.Generic;

namespace Horizon.PathFinding{
    public class PathCombine : IPathListener{
        bool isFromOK;
        PathRequestData _requestData;
        List<Portal> _pathPortal;
        PathRequestData _fromRequest;
        PathRequestData _toRequest;
        PathInSameGrid _pathInSameGrid = new PathInSameGrid();
        Grid _toGrid;
        Portal _fromPortal;
        Portal _toPortal;
        public PathData pathData;

        public PathCombine() {

        }

        /// <summary>
        /// Starts only the first leg; the rest continues in OnPathCallback. pathPortal is read
        /// again when the first leg answers, so the caller's list has to keep its contents until
        /// then.
        /// </summary>
        public bool Request(Grid fromGrid, Grid toGrid, PathRequestData requestData, Portal fromPortal, Portal toPortal, List<Portal> pathPortal) {
            _toGrid = toGrid;
            _fromPortal = fromPortal;
            _toPortal = toPortal;
            _requestData = requestData;
            _pathPortal = pathPortal;
            _fromRequest = PathRequestData.Create();
            // A new pathData is made per request and handed to the listener on success.
            pathData = PathData.Create();
            _toRequest = PathRequestData.Create();
            _fromRequest.fromPosition = requestData.fromPosition;
            _fromRequest.toPosition = pathPortal[0].position;
            _fromRequest.pathListener = this;
            _fromRequest.isSmooth = true;
            if (!_pathInSameGrid.Calculate(fromGrid, _fromRequest)) {
                if (_requestData.pathListener != null) {
                    _requestData.pathListener.OnPathCallback(null);
                }
                pathData.Clear();
                Clear();
                return false;
            }
            return true;
        }

        public void OnPathCallback(PathData result) {
            // A start leg that fails is answered by Request, which sees Calculate return false.
            if (result == null && !isFromOK) {
                return;
            }
            if (result == null) {
                if (_requestData.pathListener != null) {
                    _requestData.pathListener.OnPathCallback(null);
                }
                pathData.Clear();
                Clear();
                return;
            }
            if (result.path == null) {
                if (_requestData.pathListener != null) {
                    _requestData.pathListener.OnPathCallback(null);
                }
                pathData.Clear();
                result.Clear();
                Clear();
                return;
            }
            if (!isFromOK) {
                isFromOK = true;
                RequestFromPath(result);
            } else {
                RequestToPath(result);
            }
        }

        /// <summary>
        /// Example with portals A, B, C: the start leg's points, then the A-B and B-C lines, then
        /// the leg from C to the target. n portals give n - 1 lines.
        /// </summary>
        void RequestFromPath(PathData result) { 
            pathData.path.Clear();
            for ( int i = 0; i < result.path.Count; ++i) {
                pathData.path.Add(result.path[i]);
            }
            for (int i = 0; i < _pathPortal.Count - 1; ++i) { 
                PortalLine portalLine =  World.GetInstance().GetPortalLine(_pathPortal[i], _pathPortal[i + 1]);
                pathData.path.AddRange(portalLine.path);
                portalLine.Clear();
            }
            _toRequest.fromPosition = _pathPortal[_pathPortal.Count - 1].position;
            _toRequest.toPosition = _requestData.toPosition;
            _toRequest.pathListener = this;
            _toRequest.isSmooth = true;
            // The second leg answers through OnPathCallback with isFromOK already true.
            _pathInSameGrid.Calculate(_toGrid, _toRequest);
            result.Clear();
        }

        /// <summary>
        /// Appends the last leg and hands the full path to the original listener before resetting.
        /// </summary>
        void RequestToPath(PathData result) {
            for (int i = 0; i < result.path.Count; ++i) {
                pathData.path.Add(result.path[i]);
            }
            if (_requestData.pathListener != null) {
                _requestData.pathListener.OnPathCallback(pathData);
            }
            result.Clear();
            Clear();
        }

        void Clear() {
            _fromPortal.ClearAllNeighbors();
            _toPortal.ClearAllNeighbors();
            isFromOK = false;
            _fromRequest.Clear();
            _toRequest.Clear();
        }
    }
}
