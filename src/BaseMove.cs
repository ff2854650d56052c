/*
 * Drives one object with a NavMeshMove controller. Start creates the controller, and a coroutine
 * starts it at the object's position two frames later. After that, each Update turns left clicks
 * on Terrain into move targets, advances the controller by the frame time and writes the
 * controller's position back onto the transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Horizon.PathFinding;
using Vector3 = UnityEngine.Vector3;
using Grid = Horizon.PathFinding.Grid;

public class BaseMove : MonoBehaviour {

	public bool IsNavLine;

	public bool IsUseMouse;

	public bool canAvoidObject;

	public int portalID;

	public GameObject go;

	public NavMeshMove _moveController;

	/// <summary>
	/// Target reused for every click; StartCor creates it right after starting the controller.
	/// </summary>
	private Horizon.PathFinding.Vector3 _v;
	 
	/// <summary>
	/// Scratch copy of the transform position, overwritten field by field from the controller each
	/// frame before being assigned back.
	/// </summary>
	private UnityEngine.Vector3 _position;

	// Use this for initialization
	void Start () {
		_moveController = new NavMeshMove();

		_position=transform.position;

		StartCoroutine(StartCor());
	}

	/// <summary>
	/// Waits two frames, then starts the controller at the transform's current position with the
	/// inspector flags and portal ID.
	/// </summary>
	IEnumerator StartCor()
	{
		yield return 0;
		yield return 0;
		Horizon.PathFinding.Vector3 position=new Horizon.PathFinding.Vector3(transform.position.x,transform.position.y,transform.position.z);
		_moveController.Start(position,IsNavLine,canAvoidObject,portalID,2f);
		_v=Horizon.PathFinding.Vector3.Create();
	}

    /// <summary>
    /// Set by any arrow key in UseKey and cleared at the end of that call, so the height snap runs
    /// only on frames with a key held.
    /// </summary>
    private bool _isPut;

	// Update is called once per frame
	void Update () {

        UseMouse();
        _moveController.Update(Time.deltaTime);
		// A null controller position leaves the transform where it is for this frame.
		if(_moveController.position!=null)
		{
			_position.x=_moveController.position.x;
			_position.y=_moveController.position.y;
			_position.z=_moveController.position.z;

			transform.position=_position;
        }
    }

    /// <summary>
    /// Moves two units per second along one axis, then eases the height towards one unit above the
    /// cell surface; off every grid only the move is made.
    /// </summary>
    private void UseKey()
    {
        if(Input.GetKey(KeyCode.LeftArrow))
        {
            _isPut = true;
            transform.position += new Vector3(-2, 0, 0) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            _isPut = true;
            transform.position += new Vector3(2, 0, 0) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.UpArrow))
        {
            _isPut = true;
            transform.position += new Vector3(0, 0, 2) * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            _isPut = true;
            transform.position += new Vector3(0, 0, -2) * Time.deltaTime;
        }

        if(_isPut)
        {
            Horizon.PathFinding.Vector3 pos = new Horizon.PathFinding.Vector3(transform.position.x, transform.position.y, transform.position.z);
            Grid grid = World.GetInstance().GetGrid(pos);
            Cell cell = grid == null ? null : grid.GetCell(pos);
            if (cell != null)
            {
                float height = cell.GetHeight(pos);
                height += 1;

                Vector3 v = new Vector3(transform.position.x, height, transform.position.z);
                // Closes a fraction of 10 × frame time of the height gap each frame: at 30 fps
                // that is a third of the way to one unit above the cell.
                transform.position = Vector3.Lerp(transform.position, v, 10 * Time.deltaTime);
            }
        }


        _isPut = false;
    }

    private void UseMouse()
    {
        if (!IsUseMouse)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            // The raycast result is ignored; a miss leaves hit at its default, whose transform is
            // null, so only clicks that land on a Terrain object start a move.
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            //射线投射
            Physics.Raycast(ray, out hit, 300);
            // gameObject.layer holds a layer index, so the index is compared here, not a bit mask.
            int terrainLayer = LayerMask.NameToLayer("Terrain");
            if (hit.transform != null && hit.transform.gameObject.layer == terrainLayer)
            {
                _v.x = hit.point.x;
                _v.y = hit.point.y;
                _v.z = hit.point.z;
                // The click point is passed in through the shared _v.
                _moveController.MoveTo(_v, false);
            }
        }
    }

    public void OnDrawGizmos()
	{
		if(_moveController != null)
		{
			_moveController.OnDrawGizmos();
		}
	}	
}
