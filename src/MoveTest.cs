/*
 * Test mover that follows paths from NavigationMesh through the IPathListener callback. MoveTo
 * sends a request and sets a request state; OnPathCallback stores the path and switches to Moving.
 * Move then steps towards the first path point each frame, removes it on arrival and ends the move
 * when none remain. With IsNavLine set, an idle mover asks NavigationLine for waypoints, and with
 * IsUseMouse set, a left click on Terrain becomes the target. With canAvoidObject set, movers mark
 * the cells they occupy and rethink when the next cell is marked.
 */
using Horizon.PathFinding;
using System.Collections;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Grid = Horizon.PathFinding.Grid;

public class MoveTest : MonoBehaviour,IPathListener
{
    public Transform mouseGO;

    public RandomPath randomPath;

    public bool IsNavLine;

    public bool IsUseMouse;

    public bool canAvoidObject;

    public PathData pathData;


    /// <summary>
    /// Cell of the path point being moved towards, not necessarily the cell under the object; set
    /// from path[0] by the callback and on each arrival.
    /// </summary>
    private Cell _currentCell;

    /// <summary>
    /// Cell this mover has marked with SetIsIn(true); kept only when canAvoidObject is set.
    /// </summary>
    private Cell _lastCell;

    private ObjectState _objectState;


    private Horizon.PathFinding.WayPoint _currentWayPoint;

    private Horizon.PathFinding.Vector3 _toPosition;

    private float speed;

    private PathRequestData _pathRequestData;

    public void Start()
    {
        StartCoroutine(StartCor());
    }

    /// <summary>
    /// Waits one frame, by which time every Start in the scene, including grid loading in
    /// MainPathFinding, has run.
    /// </summary>
    IEnumerator StartCor()
    {
        yield return 0;
        Horizon.PathFinding.Vector3 position = new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z);
        InitCurrentCell(position);
    }


    private void InitCurrentCell(Horizon.PathFinding.Vector3 position)
    {
        Grid grid = World.GetInstance().GetGrid(position);
        _currentCell = grid == null ? null : grid.GetCell(position);
        if (canAvoidObject)
        {
            if (_currentCell != null)
            {
                _currentCell.SetIsIn(true);
            }
            _lastCell = _currentCell;
        }
    }

    public void Update()
    {
        UseKey();

        if (IsNavLine)
        {
            // When both flags are set, the mouse speed of 4 wins, because it is assigned later.
            speed = 2;
            NavLine();
        }
        if (IsUseMouse)
        {
            speed = 4;
            UseMouse();
        }
        Move();
    }

    private void UseKey()
    {
        bool isPut = false;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            isPut = true;
            transform.position += new Vector3(-2, 0, 0) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            isPut = true;
            transform.position += new Vector3(2, 0, 0) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.UpArrow))
        {
            isPut = true;
            transform.position += new Vector3(0, 0, 2) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            isPut = true;
            transform.position += new Vector3(0, 0, -2) * Time.deltaTime;
        }

        if (isPut)
        {
            Horizon.PathFinding.Vector3 pos = new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z);
            Grid grid = World.GetInstance().GetGrid(pos);
            Cell cell = grid == null ? null : grid.GetCell(pos);
            if (cell != null)
            {
                float height = cell.GetHeight(pos);
                height += 1;

                Vector3 v = new Vector3(transform.position.x, height, transform.position.z);
                // At speed 2 and 30 fps the factor is 8/30, so about a quarter of the height gap
                // closes per frame; while speed is still 0 the height does not change.
                transform.position = Vector3.Lerp(transform.position, v, speed * 4 * Time.deltaTime);
            }
        }
    }

    private void UseMouse()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        //射线投射
        Physics.Raycast(ray, out hit, 300);
        int terrainLayer = LayerMask.NameToLayer("Terrain");
        if (hit.transform != null && hit.transform.gameObject.layer == terrainLayer)
        {
            // Clicks move the object only when the marker transform is assigned.
            if (mouseGO != null)
            {
                mouseGO.position = hit.point;
                MoveTo(new Horizon.PathFinding.Vector3(hit.point.x, hit.point.y, hit.point.z), true);
            }
        }
    }

    /// <summary>
    /// In Wait it asks for the waypoint after the current one, and a null answer leaves the state
    /// at Wait so the request repeats next frame. FinishOther resumes the stored waypoint.
    /// </summary>
    private void NavLine()
    {
        if (_objectState == ObjectState.Wait)
        {
            _currentWayPoint = NavigationLine.GetInstance().RequestPosition(1, _currentWayPoint, new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z));
            if (_currentWayPoint == null)
            {
                return;
            }
            MoveTo(_currentWayPoint.GetPosition());
        }
        if (_objectState == ObjectState.FinishOther)
        {
            _objectState = ObjectState.Idle;
            MoveTo(_currentWayPoint.GetPosition());
        }
    }


    /// <summary>
    /// Sets the state before RequestPath, so a callback made even during that call finds a request
    /// state; the target is kept for retries from ThinkCor.
    /// </summary>
    private void MoveTo(Horizon.PathFinding.Vector3 position, bool useMouse = false)
    {
        _pathRequestData = PathRequestData.Create();
        _pathRequestData.fromPosition = new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z);
        _pathRequestData.toPosition = position;
        _pathRequestData.pathListener = this;
        _pathRequestData.isSmooth = false;

        if (useMouse)
            _objectState = ObjectState.MovingUseMouse;
        else
            _objectState = ObjectState.requestMove;

        NavigationMesh.GetInstance().RequestPath(_pathRequestData);

        _toPosition = position;
    }

    /// <summary>
    /// Each frame the object aims at a point 2.9 units beyond itself towards path[0] and moves a
    /// fraction speed × frame time of the way: at speed 2 and 30 fps that is about 0.19 units. Off
    /// a grid or cell it heads for the height of _currentCell at the path point. On a cell it holds
    /// the cell surface plus one.
    /// </summary>
    private void Move()
    {

        if (_objectState != ObjectState.Moving && _objectState != ObjectState.DoOther)
            return;

        Horizon.PathFinding.Vector3 currentPos = new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z);
        Grid currentGrid = World.GetInstance().GetGrid(currentPos);

        Vector3 toPosition = new Vector3(pathData.path[0].x, pathData.path[0].y, pathData.path[0].z);
        float nextY = _currentCell.GetHeight(pathData.path[0]);
		if(currentGrid == null)
		{
			toPosition.y=nextY;
			Vector3 v = transform.position + (toPosition - transform.position).normalized * 2.9f;
			transform.position = Vector3.Lerp(transform.position, v, speed * Time.deltaTime);
		}
	
        if (currentGrid != null)
        {
            Cell currentCell = currentGrid.GetCell(currentPos);
            if (currentCell == null)
            {
                toPosition.y = nextY;
                Vector3 v = transform.position + (toPosition - transform.position).normalized * 2.9f;
                transform.position = Vector3.Lerp(transform.position, v, speed * Time.deltaTime);
            }
            else
            {
                toPosition.y = transform.position.y;
                Vector3 v = transform.position + (toPosition - transform.position).normalized * 2.9f;
                float height = currentCell.GetHeight(currentPos);
                height += 1;
                v = new Vector3(v.x, height, v.z);

                if (canAvoidObject)
                {
                    // Looks one point ahead. If that point's cell is marked occupied, the path is
                    // dropped; the move ends when that cell is also the goal's cell, and otherwise
                    // ThinkCor asks for the path again after a short random pause.
                    if (pathData.path.Count > 1)
                    {
                        Grid nextGrid = World.GetInstance().GetGrid(pathData.path[1]);
                        Cell nextCell = nextGrid.GetCell(pathData.path[1]);

                        if (nextCell != null && nextCell.isIn)
                        {
                            pathData.path.Clear();

                            Grid targetGrid = World.GetInstance().GetGrid(_toPosition);
                            Cell targetCell = targetGrid.GetCell(_toPosition);

                            if (targetCell == nextCell)
                            {
                                EndMove();
						  	  return;
                            }

                            StartCoroutine(ThinkCor());
                            return;
                        }
                    }
                }
                transform.position = Vector3.Lerp(transform.position, v, speed * Time.deltaTime);
            }
        }
        // The arrival test uses squared distance including height: under 0.4 means within about
        // 0.63 units.
        if ((transform.position - toPosition).sqrMagnitude < 0.4f)
        {
            pathData.path.RemoveAt(0);
            // Releases the previously marked cell and marks the cell of the point just reached.
            if (canAvoidObject)
            {
                if (_currentCell != _lastCell)
                {
                    if (_lastCell != null)
                    {
                        _lastCell.SetIsIn(false);
                    }
                    _lastCell = _currentCell;
                    _lastCell.SetIsIn(true);
                }
            }
            if (pathData.path.Count > 0)
            {
                Grid nextGrid = World.GetInstance().GetGrid(pathData.path[0]);
                _currentCell = nextGrid.GetCell(pathData.path[0]);
            }
            else
            {
                EndMove();
            }
        }
    }

    /// <summary>
    /// A DoOther move finishes as FinishOther, which NavLine turns back into a move to the current
    /// waypoint. Any other move goes Idle, then Wait after two seconds.
    /// </summary>
    private void EndMove()
    {
        pathData.path.Clear();
        if (_objectState == ObjectState.DoOther)
        {
            _objectState = ObjectState.FinishOther;
        }
        else
        {
            _objectState = ObjectState.Idle;
            StartCoroutine(IdleCor(2));
        }
    }

    IEnumerator IdleCor(float second)
    {
        yield return new WaitForSeconds(second);
        // A move started during the wait changes the state, so it is not overwritten with Wait.
        if (_objectState == ObjectState.Idle)
        {
            _objectState = ObjectState.Wait;
        }
    }

    IEnumerator ThinkCor()
    {
        _objectState = ObjectState.Think;
        // Random.value lies in 0 to 1, so the pause is at most about a third of a second.
        yield return new WaitForSeconds(Random.value / 3);
        if (_toPosition != null)
        {
            MoveTo(_toPosition);
        }
    }

    /// <summary>
    /// A null result means no path: the request is freed, and the mover idles two seconds and then
    /// waits, so a patrol asks again.
    /// </summary>
    public void OnPathCallback(PathData data)
    {
        if (data == null)
        {
            _objectState = ObjectState.Idle;
            StartCoroutine(IdleCor(2));
            _pathRequestData.Clear();
            return;
        }
        pathData = data;

        // The first path point is dropped when more follow; a single-point path keeps it as the
        // target.
        if (pathData.path.Count > 1)
        {
            pathData.path.RemoveAt(0);
        }
        // Only request states become Moving; DoOther is kept so that EndMove can report
        // FinishOther.
        if (_objectState == ObjectState.requestMove || _objectState == ObjectState.MovingUseMouse)
        {
            _objectState = ObjectState.Moving;
        }
        if (pathData.path.Count > 0)
        {
            // The path's last point replaces the requested target, so ThinkCor retries towards
            // where the path actually ends.
            _toPosition = pathData.path[pathData.path.Count - 1];
            Grid nextGrid = World.GetInstance().GetGrid(pathData.path[0]);
            _currentCell = nextGrid.GetCell(pathData.path[0]);
        }
        _pathRequestData.Clear();
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (pathData != null && pathData.path != null)
        {
            for (int i = 0; i < pathData.path.Count; i++)
            {
                Gizmos.DrawCube(new Vector3(pathData.path[i].x, pathData.path[i].y, pathData.path[i].z), new Vector3(2, 3, 2));
            }
        }
    }
}
