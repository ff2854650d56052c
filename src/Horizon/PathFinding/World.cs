/*
 * Single shared registry of the pathfinding map: grids, portals, portal lines, point nets and
 * blocks, each kept in a dictionary and, all but portals' lookups aside, mirrored in a list in
 * insertion order. Init methods read data through MapFileStorage, build the objects and register
 * them. Set and Add methods ignore a key already present, so the first registered object wins.
 * Position lookups scan the grid list, and height queries and line-of-sight sampling are built on
 * them. Clear empties every registry except sceneMap.
 */
using Horizon.PathFinding;
using System;
using System.Collections.Generic;

namespace Horizon.PathFinding
{
    public class World
    {
        private static World _instance;
        /// <summary>
        /// Filled with two fixed string pairs when the instance is first created; Clear leaves it
        /// intact.
        /// </summary>
        public Dictionary<string, string> sceneMap = new Dictionary<string, string>();

        public Dictionary<short, Grid> gridDic = new Dictionary<short, Grid>();
        public Dictionary<int, Portal> portalDic = new Dictionary<int, Portal>();
        /// <summary>
        /// Keyed by a float built from both portal IDs, so the key also encodes direction; see
        /// AddPortalLine.
        /// </summary>
        public Dictionary<float, PortalLine> portalLineDic = new Dictionary<float, PortalLine>();
        public Dictionary<int, PointNet> pointNetDic = new Dictionary<int, PointNet>();
        public Dictionary<int, Block> blockDic = new Dictionary<int, Block>();

        private List<Grid> _gridList = new List<Grid>();
        private List<Portal> _portalList = new List<Portal>();
        private List<PortalLine> _portalLineList = new List<PortalLine>();
        private List<PointNet> _pointNetList = new List<PointNet>();

        private List<Block> _blockList = new List<Block>();

        public World()
        {

        }

        /// <summary>
        /// Created lazily on first call; the instance and its data live until Clear.
        /// </summary>
        public static World GetInstance()
        {
            if(_instance == null)
            {
                _instance = new World();

                _instance.sceneMap.Add("xinshoucun", "ftyc");
                _instance.sceneMap.Add("fb_yucun", "ftyc_fb");

            }
            return _instance;
        }

        /// <summary>
        /// Neighbour data is set before the grid is registered; a grid whose ID is already present
        /// is built but not kept.
        /// </summary>
        public void InitGrid(int gridid)
        {
            GridData gridData = MapFileStorage.ReadGridData(gridid);
            Grid grid = new Grid();
            grid.Init(gridData);
            grid.SetNeighborsData();
            SetGrid(grid);
        }

        /// <summary>
        /// Each portal is found a grid by position, initialised against this mesh, linked to the
        /// grid's neighbours, attached to the cell under it, and registered both in the mesh and
        /// here. The mesh's own Init runs once, after all its portals are in its list, and every
        /// portal position must fall in an already loaded grid.
        /// </summary>
        public void InitPortalMesh(int portalMeshID)
        {
            PortalMeshData portalMeshData =MapFileStorage.ReadPortalLineData(portalMeshID);

            PortalMesh portalMesh = new PortalMesh();
            for (int i=0;i< portalMeshData.portalDataList.Count; i++)
            {
                Grid grid = GetGrid(portalMeshData.portalDataList[i].position);
                Portal portal = new Portal();
                portal.Init(portalMeshData.portalDataList[i], portalMesh);
                grid.InitPortalNeighbors(portal);

                Cell cell = grid.GetCell(portal.position);
                cell.portal = portal;
                portalMesh.portalList.Add(portal.id, portal);
                SetPortal(portal);
            }
            portalMesh.Init();
        }

        public void InitPointNet(int pointNetID)
        {
            PointNetData pointNetData = MapFileStorage.ReadPointNetData(pointNetID);
            PointNet pointNet = new PointNet();
            pointNet.Init(pointNetData);
            SetPointNet(pointNet);
        }

        public void SetGrid(Grid grid)
        {
            if (gridDic.ContainsKey(grid.id))
                return;

            gridDic.Add(grid.id, grid);
            _gridList.Add(grid);
        }

        public Grid GetGrid(short id)
        {
            if (gridDic.ContainsKey(id))
                return gridDic[id];

            return null;
        }

        /// <summary>
        /// Returns the first grid, in insertion order, whose IsPositionIn accepts the position, or
        /// null if none does; overlapping grids resolve to the earlier one.
        /// </summary>
        public Grid GetGrid(Vector3 position)
        {
            int count = _gridList.Count;
            for (int i = 0; i < count; i++)
            {
                if (_gridList[i].IsPositionIn(position))
                {
									return _gridList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// -1000 signals a position outside every grid.
        /// </summary>
        public float GetHeight(Vector3 position)
        {
            Grid grid = GetGrid(position);
            if (grid != null)
            {
                
                return grid.GetHeight(position);

            }
            return -1000;
        }

        public void SetPortal(Portal portal)
        {
            if (portalDic.ContainsKey(portal.id))
                return;

            portalDic.Add(portal.id, portal);
            _portalList.Add(portal);
        }

        public Portal GetPortal(int id)
        {
            if (portalDic.ContainsKey(id))
                return portalDic[id];
            return null;
        }

        public void SetPointNet(PointNet pointNet)
        {
            if (pointNetDic.ContainsKey(pointNet.id))
                return;

            _pointNetList.Add(pointNet);
            pointNetDic.Add(pointNet.id, pointNet);
        }

        public PointNet GetPointNet(int id)
        {
            if (pointNetDic.ContainsKey(id))
                return pointNetDic[id];
            return null;
        }

        /// <summary>
        /// Key example: portals 3 and 12 give 3 + 12/10000 = 3.0012, and the reverse order gives
        /// 12.0003. A line is added only if neither order is stored, so one line serves both
        /// directions. A second portal of type 1 gets Temporary, any other type gets PathStorage.
        /// </summary>
        public void AddPortalLine(Portal portal1, Portal portal2)
        {
            lock(portalLineDic)
            {
                int portal1ID = portal1.id;
                int portal2ID = portal2.id;

                float key = portal1ID + portal2ID / 10000f;
                float key2 = portal2ID + portal1ID / 10000f;

                if (portalLineDic.ContainsKey(key) || portalLineDic.ContainsKey(key2))
                    return;

                PortalLine portalLine = PortalLine.Create();
                portalLine.portal1 = portal1;
                portalLine.portal2 = portal2;
                if (portal2.type == 1)
                    portalLine.Temporary();
                else
                    portalLine.PathStorage();
                _portalLineList.Add(portalLine);

                portalLineDic.Add(key, portalLine);
            }
        }

        /// <summary>
        /// Returns a new PortalLine holding a copy of the stored path. The copy is reversed when
        /// only the opposite direction is stored, and its first point is dropped when more than one
        /// remains. The stored line itself is not returned, and the result is null when neither key
        /// exists.
        /// </summary>
        public PortalLine GetPortalLine(Portal portal1, Portal portal2)
        {
            lock(portalLineDic)
            {
                int portal1ID = portal1.id;
                int portal2ID = portal2.id;

                float key = portal1ID + portal2ID / 10000f;
                float key2 = portal2ID + portal1ID / 10000f;

                if (portalLineDic.ContainsKey(key))
                {
                    PortalLine portalLine = PortalLine.Create();

                    portalLine.portal1 = portal1;
                    portalLine.portal2 = portal2;
                    portalLine.path.AddRange(portalLineDic[key].path);
                    if (portalLine.path.Count > 1)
                        portalLine.path.RemoveAt(0);

                    portalLine.distance = portalLineDic[key].distance;
                    return portalLine;
                }

                
                //可逆     
                if (portalLineDic.ContainsKey(key2))
                {
                    PortalLine portalLine = PortalLine.Create();

                    portalLine.portal1 = portal1;
                    portalLine.portal2 = portal2;

                    portalLine.path.AddRange(portalLineDic[key2].path);
                    portalLine.path.Reverse();
                    if (portalLine.path.Count > 1)
                        portalLine.path.RemoveAt(0);

                    portalLine.distance = portalLineDic[key2].distance;
                    return portalLine;
                }
                return null;
            }
        }

        /// <summary>
        /// Clears and removes the line stored under either direction.
        /// </summary>
        public void RemovePortalLine(Portal portal1, Portal portal2)
        {
            lock(portalLineDic)
            {
                int portal1ID = portal1.id;
                int portal2ID = portal2.id;

                float key = portal1ID + portal2ID / 10000f;
                float key2 = portal2ID + portal1ID / 10000f;

                if (portalLineDic.ContainsKey(key))
                {
                    portalLineDic[key].Clear();
                    _portalLineList.Remove(portalLineDic[key]);
                    portalLineDic.Remove(key);
                }
                if (portalLineDic.ContainsKey(key2))
                {
                    portalLineDic[key2].Clear();
                    _portalLineList.Remove(portalLineDic[key2]);
                    portalLineDic.Remove(key2);
                }
            }
        }

        public void AddBlock(Block block)
        {
            if (blockDic.ContainsKey(block.id))
                return;

            _blockList.Add(block);
            blockDic.Add(block.id, block);  
        }

        public Block GetBlock(int id)
        {
            if (blockDic.ContainsKey(id))
                return blockDic[id];

            return null;
        }

        /// <summary>
        /// Removes the block from both the list and the dictionary so the two stay matched.
        /// </summary>
        public void RemoveBlock(int id)
        {
            if (blockDic.ContainsKey(id))
            {
                _blockList.Remove(blockDic[id]);
                blockDic.Remove(id);
            }
        }
			
		
		/// <summary>
		/// Walks from pos1 towards pos2 in steps of about 0.1 units and returns false at the first
		/// sample inside a blocked cell; samples off every grid or cell count as clear. Example:
		/// points 0.35 apart give division 3, with samples at t = 0, 1/3 and 2/3. Points under 0.1
		/// apart give no samples and return true.
		/// </summary>
		public bool CanSee(Vector3 pos1,Vector3 pos2)
		{
			Vector3 dis=pos1-pos2;
			float tempDis=dis.Length ();
			dis.Clear();
			int division = (int)(tempDis/0.1f);
			Vector3 v=null;
			for(int i=0;i<division;i++)
			{
				v=Vector3.Lerp(pos1,pos2,i/(float)division);
				Grid grid=GetGrid(v);
		        if(grid != null)
		        {
		           Cell cell=grid.GetCell(v);
		           if(cell != null)
		           {
		             if(cell.IsBlocked())
		             {
			            v.Clear();
			            return false;
		             }
		          }
		        }
			}
			if(v!= null)
			{
				v.Clear();
			}
			return true;
		}

        public void Clear()
        {
            gridDic.Clear();
            pointNetDic.Clear();
            portalDic.Clear();
            portalLineDic.Clear();
            blockDic.Clear();

            _gridList.Clear();
            _portalList.Clear();
            _portalLineList.Clear();
            _pointNetList.Clear();
            _blockList.Clear();
        }
		
		/// <summary>
		/// Each dictionary is locked while its entries draw: portal lines first, then grids, then
		/// point nets.
		/// </summary>
		public void OnDrawGizmos()
        {
				 
				lock(portalLineDic)
				{
            	foreach (float id in portalLineDic.Keys)
            	{
               portalLineDic[id].OnDrawGizmos();
                }
            	}
				 
				lock(gridDic)
				{	
            	foreach (short id in gridDic.Keys)
            	{
                gridDic[id].OnDrawGizmos();
            	}
				}
				
				
				lock(pointNetDic)
				{
				
            	foreach (int id in pointNetDic.Keys)
            	{
                pointNetDic[id].OnDrawGizmos();
            	}
				}
        }
    }
}
