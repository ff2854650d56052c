/*
 * Computes paths between world positions for IPathListener callers, either at once on the caller's
 * thread or through a queue served by one background thread that the shared instance starts when
 * first created. The worker takes requests first in, first out, and sleeps 10 ms whenever the
 * queue is empty. Request picks the solver by grid: a start and end in the same grid go to
 * PathInSameGrid, otherwise to PathInDiffGrid. Results and failures are reported through the
 * request's pathListener.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
namespace Horizon.PathFinding{
    public class NavigationMesh
    {
        private static NavigationMesh _instance;
        private List<PathRequestData> _requestList = new List<PathRequestData>();
        private PathInSameGrid _requestInSameGrid;
        private PathInDiffGrid _requestInDiffGrid;
        private Thread thread;

        public NavigationMesh () {
            _requestInSameGrid = new PathInSameGrid();
            _requestInDiffGrid = new PathInDiffGrid();
            // The loop never ends on its own; OnDestroy aborts it.
            thread = new Thread(new ThreadStart(() => {
                while (true) {
                    while (_requestList.Count > 0) {
                        PathRequestData requestData = null;
                        // Queue access is locked against RequestPathInThread, which adds from
                        // other threads.
                        lock (_requestList) {
                            requestData = _requestList[0];
                            _requestList.RemoveAt(0);
                        }
                       
                        if (requestData != null) {
                            Request(requestData);
                        }
                        else {
                            Debug.LogError("pathData is null");
                        }
                    }

                    Thread.Sleep(10);
                }
            }));
            thread.Start();
        }

        public static NavigationMesh GetInstance() {
            if (_instance == null) {
                _instance = new NavigationMesh();
            }

            return _instance;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. It shares the same solver instances as the
        /// worker thread; Request is synchronized, so the two never search at once.
        /// </summary>
        public void RequestPath(PathRequestData requestData) {
            Request(requestData);
        }

        /// <summary>
        /// Returns at once; the listener is called later on the worker thread.
        /// </summary>
        public void RequestPathInThread(PathRequestData requestData) {
            lock (_requestList) {
                _requestList.Add(requestData);
            }
        }

        public void OnDestroy() {
            if (thread != null && thread.IsAlive) {
                thread.Abort();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        bool Request(PathRequestData requestData) {
            if (requestData == null) {
                Debug.LogError("requestData should not be null");
                return false;
            }

            Grid fromGrid = World.GetInstance().GetGrid(requestData.fromPosition);
            Grid toGrid = World.GetInstance().GetGrid(requestData.toPosition);
            if (fromGrid == null) {
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(null);
                }

                Debug.LogError("fromGrid is not in valid position : " + requestData.fromPosition.x + ", " + requestData.fromPosition.y + ", " + requestData.fromPosition.z);
                return false;
            } 

            if (toGrid == null) {
                if (requestData.pathListener != null) {
                    requestData.pathListener.OnPathCallback(null);
                }
                Debug.LogError("toGrid is not in valid position : " + requestData.toPosition.x + ", " + requestData.toPosition.y + ", " + requestData.toPosition.z);
                return false;
            }

            // The grids are compared by reference.
            if (fromGrid == toGrid) {
                return _requestInSameGrid.Calculate(fromGrid, requestData);
            }

            return _requestInDiffGrid.Calculate(fromGrid, toGrid, requestData);
        }

        public void OnDrawGizmos() {
            
        }
    }
}
