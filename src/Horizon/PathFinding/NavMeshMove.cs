/*
 * Drives one mover along paths computed by NavigationMesh, stepping its position each frame and
 * reporting the end of each move through EndMoveHandler. MoveTo files a request and sets a request
 * state. OnPathCallback copies the returned points into pathData and switches to Moving for plain
 * requests or DoOther for all others. Each Update runs NavLine, Move and Think in that order. Move
 * walks from point to point; if the cell ahead is marked occupied, it clears the path and sends
 * the mover to Think, which re-requests the same target after a short wait. With canAvoidPawn set,
 * the mover marks the cell it stands in and releases it when leaving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding{
    /// <summary>
    /// Moves a character along a path that is requested asynchronously. The state machine runs
    /// requestMove, then Moving, then Wait or Think. Patrol mode uses requestMoveNavLine, DoOther
    /// and FinishOther. OnPathCallback runs on the path thread, while Update runs on the game loop;
    /// the two, and MoveTo, are synchronized, so a callback never lands in the middle of a frame.
    /// </summary>
    public class NavMeshMove : IPathListener
    {
        /// <summary>
        /// position is moved in place by CalNextPosition through Clone, so any holder of this
        /// reference sees it change.
        /// </summary>
        public Vector3 position;
        public PathData pathData = new PathData();
        public bool IsNavLine;
        public bool IsUseMouse;
        public bool canAvoidPawn;
        public bool isEnable;
        /// <summary>
        /// count is static: every MoveTo on any instance adds one.
        /// </summary>
        public static int count = 0;

        /// <summary>
        /// EndMove invokes this once, passing whether the end was reached, then sets it to null, so
        /// a handler has to be set again for each move.
        /// </summary>
        public Action<bool> EndMoveHandler;
        /// <summary>
        /// _thinkTime is the wait in seconds before a blocked mover retries; _directionTime is the
        /// interval between direction refreshes while walking.
        /// </summary>
        protected float _thinkTime = 0.1f;
        protected float _directionTime = 1f;
        /// <summary>
        /// _nextDesCell is the cell of the current target point. _currentCell is the cell the mover
        /// was last seen in, the one it keeps marked when canAvoidPawn is set.
        /// </summary>
        protected Cell _nextDesCell;
        protected Cell _currentCell;
        protected ObjectState _objectState;
        protected WayPoint _lastWayPoint;
        protected WayPoint _currentWayPoint;
        protected Vector3 _toPosition;
        protected float speed;
        protected float _thinktemp;
        protected float _directionTemp;
        protected PathRequestData _pathRequestData;
        protected int _portalID;
        protected Vector3 _des;
        protected Grid _currentGrid;
        /// <summary>
        /// _currentIndex indexes pathData.path; _direction is a horizontal unit vector toward _des.
        /// </summary>
        int _currentIndex;
        Vector3 _direction;

        public NavMeshMove() { 
        }

        /// <summary>
        /// Returns the _direction field itself, which GetDirection later overwrites through Clone.
        /// </summary>
        public Vector3 GetNormal() {
            return _direction;
        }

        /// <summary>
        /// Places the mover and enables it. If position lies in no grid, it logs and returns with
        /// isEnable still false and _des and _direction unassigned.
        /// </summary>
        public void Start(Vector3 position, bool isNavline, bool canAvoidObject, int portalID, float speed) {
            this.position = position;
            IsNavLine = isNavline;
            this.canAvoidPawn = canAvoidObject;
            _portalID = portalID;
            this.speed = speed;
            Grid g = World.GetInstance().GetGrid(position);
            if (g == null) {
                Debug.LogError("g is null !");
                return;
            }

            _nextDesCell = g.GetCell(position);
            // With avoidance on, the starting cell is marked occupied at once, so other movers
            // probing it see it taken before this one moves.
            if ( (this.canAvoidPawn) && (_nextDesCell != null)) {
                _nextDesCell.SetIsIn(true);
            }
            isEnable = true;
            _des = Vector3.Create();
            _direction = Vector3.Create();
        }

        public void Stop() {
            if (!isEnable) { return; }
            _lastWayPoint = null;
            _currentWayPoint = null;
            isEnable = false;
            _thinktemp = 0;
            _directionTemp = 0;
            if (_des != null) {
                _des.Clear();
            }
            if (_direction != null) {
                _direction.Clear();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Update(float deltaTime) {
            // NavLine runs first, so a patrol state left by the previous frame can issue its next
            // request before Move and Think read the state.
            NavLine();
            Move(deltaTime);
            Think(deltaTime);
        }

        void NavLine() { 
            if (!IsNavLine) { return; }

            // Patrolling forces speed to 2 every frame, replacing the speed given to Start.
            speed = 2f;
            // In Wait the next waypoint is chosen: from position by GetNearestNeighborPoint on the
            // first pick, then by GetRandomNeighborPoint from the last one. A null answer leaves
            // the mover in Wait, and it asks again next frame.
            if(_objectState == ObjectState.Wait) {
                _lastWayPoint = _currentWayPoint;
                _currentWayPoint = NavigationLine.GetInstance().RequestPosition(_portalID, _currentWayPoint, position);
                if (_currentWayPoint == null) { 
                    return;
                }
                if ( _lastWayPoint == null) {
                    // navLine true sets requestMoveNavLine, so the answer lands in DoOther and its
                    // end in FinishOther.
                    MoveTo(_currentWayPoint.GetPosition(), true);
                }
                else {
                    MoveTo( _currentWayPoint.GetPosition(), true);
                }
            }
            else if (_objectState == ObjectState.FinishOther) {
                // FinishOther asks for a plain move to the same waypoint; that move ends in Wait,
                // which selects the next waypoint.
                MoveTo(_currentWayPoint.GetPosition(), false);
                return;
            }
        }

        public ObjectState GetObjectState() {
            return _objectState;
        }

        /// <summary>
        /// Replaces the position reference with fromPosition before a plain request, so later steps
        /// move that vector.
        /// </summary>
        public void MoveTo(Vector3 fromPosition, Vector3 toPosition) {
            position = fromPosition;
            MoveTo(toPosition, false);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void MoveTo(Vector3 toPosition, bool navLine) {
            count++;
            _toPosition = toPosition;
            _objectState = navLine ? ObjectState.requestMoveNavLine : ObjectState.requestMove;
            _pathRequestData = PathRequestData.Create();
            _pathRequestData.fromPosition = position;
            _pathRequestData.toPosition = toPosition;
            _pathRequestData.pathListener = this;
            _pathRequestData.isSmooth = true;
            // The request is only queued here; OnPathCallback runs later on the NavigationMesh
            // worker thread.
            NavigationMesh.GetInstance().RequestPathInThread(_pathRequestData);
        }

        /// <summary>
        /// Builds a path between _lastWayPoint and _currentWayPoint straight from the waypoint net,
        /// without the mesh worker, and starts Moving at index 0.
        /// </summary>
        protected void MoveToByLine() {
            _currentIndex = 0;
            pathData.path.Clear();
            List<Vector3> path = NavigationLine.GetInstance().RequestPath(_portalID, _lastWayPoint, _currentWayPoint);
            pathData.path.AddRange(path);
            _objectState = ObjectState.Moving;
            if (pathData.path.Count > _currentIndex) {
                GetCurrent();
                _toPosition = pathData.path[pathData.path.Count - 1];
            }
        }

        protected void Move(float deltaTime) {
            if (_objectState != ObjectState.Moving && _objectState != ObjectState.DoOther) {
                return;
            }

            // An answer of null or of no points leaves nothing to walk, and the move ends unarrived.
            if (pathData.path.Count == 0) {
                EndMove(false);
                return;
            }

            // The direction is refreshed first, then the step is taken, then arrival is tested, so
            // arrival is judged on the new position.
            CalDirection(deltaTime);
            if (!MoveToDestination(deltaTime)) {
                return;
            }

            IsDestination();
        }

        /// <summary>
        /// Returns false only when the cell ahead is occupied; then the path is dropped and the
        /// state becomes Think. Outside any grid or cell the mover still steps, but without
        /// occupancy checks or height snapping.
        /// </summary>
        protected bool MoveToDestination(float deltaTime) {
            _currentGrid = World.GetInstance().GetGrid(position);
            if (_currentGrid == null) {
                Debug.LogError("currentgrid is null");
                CalNextPosition(deltaTime);
            } else {
                Cell currentCell = _currentGrid.GetCell(position);
                if (currentCell == null) {
                    CalNextPosition(deltaTime);
                } else {
                    if (canAvoidPawn) {
                        // The occupied mark moves with the mover: the old cell is released before
                        // the new one is marked.
                        if (currentCell != _currentCell) {
                            if (_currentCell != null) {
                                _currentCell.SetIsIn(false);
                            }

                            _currentCell = currentCell;
                            _currentCell.SetIsIn(true);
                        }
                    } else {
                        _currentCell = currentCell;
                    }

                    if (!CanMoveToNextCell()) {
                        pathData.path.Clear();
                        _objectState = ObjectState.Think;
                        return false;
                    }
                    // The height is sampled at the position before the step.
                    float height = currentCell.GetHeight(position);
                    // _des takes the mover's current height, so the vertical part of
                    // IsDestination's distance is only this step's height change.
                    _des.y = position.y;
                    CalNextPosition(deltaTime);

                    // Heights of -100 or below are not applied, and y stays as it was.
                    if (height > -100) {
                        position.y = height;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Arrival means a squared distance under 0.4, a distance of about 0.63 units. Each arrival
        /// advances to the next point; after the last point, EndMove ends the move as reached.
        /// </summary>
        protected void IsDestination() {
            Vector3 temp = position - _des;
            if (temp.SquareLength() < 0.4f) {
               
                _currentIndex++;
                if (pathData.path.Count > _currentIndex) {
                    GetCurrent();
                } else {
                    EndMove();
                }
            }

            temp.Clear();
        }

        /// <summary>
        /// Probes forward along _direction in steps of 1.4 cell lengths until the probe leaves the
        /// current cell; with cellLength 2 it checks 2.8, then 5.6, and so on, units ahead. It
        /// answers false only when that first other cell exists and is marked occupied; leaving
        /// every grid, or landing on no cell, counts as free.
        /// </summary>
        protected bool CanMoveToNextCell() {
            // A zero direction (the mover stands on its waypoint) has no cell ahead to probe.
            if (_direction.SquareLength() == 0) {
                return true;
            }
            Vector3 temp = Vector3.Create();
            Vector3 direction = _direction * (_currentGrid.cellLength * 1.4f);
            Vector3 tempPosition = position + direction;
            temp.Clone(tempPosition);
            tempPosition.Clear();
            Grid currentGrid = World.GetInstance().GetGrid(temp);
            if (currentGrid == null) {
                temp.Clear();
                direction.Clear();
                return true;
            }
            Cell nextCell = currentGrid.GetCell(temp);
            while(nextCell == _currentCell) {
                tempPosition = temp + direction;
                temp.Clone(tempPosition);
                tempPosition.Clear();
                currentGrid = World.GetInstance().GetGrid(temp);
                if (currentGrid == null) {
                    temp.Clear();
                    direction.Clear();
                    return true;
                }
                nextCell = currentGrid.GetCell(temp);
            }
            temp.Clear();
            direction.Clear();
            if (nextCell != null && nextCell.isIn ==true) { 
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves by a linear blend from position toward position + _direction with t = speed *
        /// deltaTime. With a unit direction, speed 2 and deltaTime 0.05, the step is 0.1 units.
        /// </summary>
        void CalNextPosition(float deltaTime) {
            Vector3 temp = position + _direction;
            Vector3 result = Vector3.Lerp(position, temp, speed * deltaTime);
            position.Clone(result);
            temp.Clear();
            result.Clear();
        }

        /// <summary>
        /// The end state follows the kind of move: DoOther becomes FinishOther so NavLine can
        /// continue the patrol, and every other state becomes Wait. arrived is false when Move
        /// found no points.
        /// </summary>
        public void EndMove(bool arrived = true) {
            if (_objectState == ObjectState.DoOther) {
                _objectState = ObjectState.FinishOther;
            } else {
                _objectState = ObjectState.Wait;
            }
            pathData.path.Clear();
            if (EndMoveHandler != null) {
                EndMoveHandler(arrived);
                EndMoveHandler = null;
            }
        }

        /// <summary>
        /// While in Think, the time since the block accumulates. On the first frame after it passes
        /// _thinkTime, the counter resets and a plain move to the same _toPosition is requested,
        /// which leaves Think.
        /// </summary>
        void Think(float deltaTime) {
            if (_objectState == ObjectState.Think) {
                if (_thinkTime < _thinktemp) {
                    _thinktemp = 0;
                    MoveTo(_toPosition, false);
                }
                _thinktemp += deltaTime;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void OnPathCallback(PathData result) {
            // A null or empty answer is handled inside IsResultValid, which also sets the move
            // state.
            if (!IsResultValid(result)) {
                return;
            }

            PathResult(result);
        }

        /// <summary>
        /// Copies the points because result is released through Clear at the end. _toPosition
        /// becomes the last point, so a Think retry re-requests the real end of the path.
        /// </summary>
        protected void PathResult(PathData result) {
            _currentIndex = 0;
            pathData.path.Clear();
            pathData.path.AddRange(result.path);
            if (pathData.path.Count > 0) {
                GetCurrent();
                _toPosition = pathData.path[pathData.path.Count - 1];
            }

            // The state changes only after the points and the first target are in place, so the
            // next Move sees a complete path.
            SetMoveState();
            _pathRequestData.Clear();
            result.Clear();
        }

        /// <summary>
        /// Both failure branches empty pathData and release the request before returning false;
        /// only a non-null result is also released here.
        /// </summary>
        protected bool IsResultValid(PathData result) {
            if (result == null) {
                pathData.path.Clear();
                SetMoveState();
                _pathRequestData.Clear();
                return false;
            }

            if (result.path.Count == 0) {
                pathData.path.Clear();
                _pathRequestData.Clear();
                result.Clear();
                SetMoveState();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Targets point _currentIndex: finds its cell, snaps the target's height to that cell and
        /// points _direction at it. It expects the point to lie in a grid and a cell.
        /// </summary>
        void GetCurrent() {
            Vector3 des = pathData.path[_currentIndex];
            Grid grid = World.GetInstance().GetGrid(des);
            _nextDesCell = grid.GetCell(des);
            _des.Clone(des);
            float height = _nextDesCell.GetHeight(_des);
            _des.y = height;
            GetDirection();
        }

        void CalDirection(float deltaTime) {
            // The direction is recomputed only about once per second (_directionTime), so a mover
            // can overshoot between refreshes.
            if (_directionTime < _directionTemp) {
                _directionTemp = 0;
                GetDirection();
            }

            _directionTemp += deltaTime;
        }

        /// <summary>
        /// y is zeroed before normalizing, so _direction is horizontal and height differences don't
        /// shorten the horizontal step.
        /// </summary>
        void GetDirection() {
            Vector3 temp = _des - position;
            temp.y = 0;
            Vector3 normal = temp.Normal();
            _direction.Clone(normal);
            normal.Clear();
            temp.Clear();
        }

        /// <summary>
        /// Only requestMove maps to Moving; requestMoveNavLine, or any other state an answer finds,
        /// maps to DoOther.
        /// </summary>
        protected void SetMoveState() {
            if (_objectState == ObjectState.requestMove) {
                _objectState = ObjectState.Moving;
            }
            else {
                _objectState = ObjectState.DoOther;
            }
        }

        /// <summary>
        /// Draws a 2 x 3 x 2 yellow cube at each path point, converting to UnityEngine.Vector3 for
        /// Gizmos.
        /// </summary>
        public void OnDrawGizmos() {
            Gizmos.color = Color.yellow;
            if (pathData == null || pathData.path == null) {
                return;
            }
            for ( int i = 0; i < pathData.path.Count; ++i) { 
            
                Gizmos.DrawCube(new UnityEngine.Vector3(pathData.path[i].x, pathData.path[i].y, pathData.path[i].z), new UnityEngine.Vector3(2, 3, 2));
            }
        }
    }
}
