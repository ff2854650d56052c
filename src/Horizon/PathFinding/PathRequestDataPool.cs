/*
 * Pools request objects. Create takes one from a shared list filled with 1000 on first use and
 * resets its listener and smoothing flag; Clear hands it back. Positions are not reset, so a
 * caller sets both before use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding{
    public class PathRequestData{
        public Vector3 fromPosition;
        public Vector3 toPosition;
        public IPathListener pathListener;
        public bool isSmooth;

        public PathRequestData() { 
        }

        public void Init() {
            pathListener = null;
            isSmooth = false;
        }

        public static PathRequestData Create() {
            PathRequestData data = PathRequestDataPool.GetInstance().Pop();
            data.Init();
            return data;
        }

        public void Clear() {
            PathRequestDataPool.GetInstance().Push(this);
        }
    }

    public class PathRequestDataPool{
        private static PathRequestDataPool _instance;
        private static List<PathRequestData> _pathRequestDataList = new List<PathRequestData>();
        private static int index = 0;

        private PathRequestDataPool() {
            for (int i = 0; i < 1000; ++i) {
                _pathRequestDataList.Add(new PathRequestData());
            }
        }

        public static PathRequestDataPool GetInstance() {
            if (_instance == null) {
                _instance = new PathRequestDataPool();
            }

            return _instance;
        }

        /// <summary>
        /// Takes the front entry, making a new object when the list is empty; index counts those
        /// extras.
        /// </summary>
        public PathRequestData Pop() {
            lock (_pathRequestDataList) {
                if (_pathRequestDataList.Count == 0) {
                    ++index;
                    _pathRequestDataList.Add(new PathRequestData());
                }

                PathRequestData data = _pathRequestDataList[0];
                _pathRequestDataList.RemoveAt(0);
                return data;
            }
        }

        /// <summary>
        /// Each object should come back once per Pop. Pushed twice, it sits in the list twice, and
        /// two later Pops receive the same object.
        /// </summary>
        public void Push(PathRequestData data) {
            lock (_pathRequestDataList) {
                data.Init();
                _pathRequestDataList.Add(data);
            }
        }
    }
}
