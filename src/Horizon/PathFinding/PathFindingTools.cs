/*
 * Loads pathfinding data into the shared World when the scene starts. It clears the World, then
 * loads every listed grid, portal mesh and point net, in that order. It clears the World again on
 * quit and forwards gizmo drawing to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding
{
	public class PathFindingTools
	{
		public PathFindingTools(){}
	}
	
	public class MainPathFinding : MonoBehaviour
	{
		public List<int> gridIDList=new List<int>();
		public List<int> portalMeshList=new List<int>();
		public List<int> pointNetList=new List<int>();
		
		void Start()
		{
			StartCor();
		}

		/// <summary>
		/// Grids must load before portal meshes, since InitPortalMesh looks up the grid that
		/// contains each portal's position.
		/// </summary>
		private void StartCor()
		{
			World.GetInstance().Clear();
			for(int i=0;i<gridIDList.Count;i++)
			{
				World.GetInstance().InitGrid(gridIDList[i]);
			}
			for(int i=0;i<portalMeshList.Count;i++)
			{
				World.GetInstance().InitPortalMesh(portalMeshList[i]);
			}
			for(int i=0;i<pointNetList.Count;i++)
			{
				World.GetInstance().InitPointNet(pointNetList[i]);
			}
		}

		public  void OnApplicationQuit()
		{
			World.GetInstance().Clear();
		}

		void OnDrawGizmos()
		{
			World.GetInstance().OnDrawGizmos();
		}
	}
}
