/*
 * Writes three kinds of pathfinding data (grids of cells, portal lists and waypoint nets) to
 * binary files under the application data folder, and reads them back. Each save builds the whole
 * record in a ByteBuffer, then writes its array in one call through a BinaryWriter. Each read
 * loads the whole file into a byte array, wraps it and takes the fields off in turn. A file is
 * named by its id, so saving the same id again replaces the earlier file. Each reader must take
 * fields in exactly the order and width its writer puts them, so a change to one side needs the
 * same change on the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetMSG;
using UnityEngine;

namespace Horizon.PathFinding{
    public class MapFileStorage{

        public MapFileStorage() { 
        }

        /// <summary>
        /// Saves one grid to pathdata/grid/&lt;id&gt;.Info under Application.dataPath; with id 7
        /// the file is pathdata/grid/7.Info. FileMode.Create truncates any file already there.
        /// </summary>
        public static void SaveGridData(GridData gridData) { 
            // The trailing slash matters, because the file path below is built by plain string
            // concatenation, not by Path.Combine.
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/grid/");
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }

            string path = directoryPath + gridData.id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Create);
            // The buffer is sized up front at 10*1024*1024 = 10,485,760 bytes, and the whole grid
            // record has to fit in it.
            ByteBuffer byteBuffer = ByteBuffer.Allocate(10*1024*1024);
            // Header order: id (short), world position x, y, z, then precisionZ before precisionX,
            // then cellPrecision, then four floats. ReadGridData expects this exact sequence.
            byteBuffer.putShort(gridData.id);
            byteBuffer.putFloat(gridData.positionInWorld.x);
            byteBuffer.putFloat(gridData.positionInWorld.y);
            byteBuffer.putFloat(gridData.positionInWorld.z);
            byteBuffer.putShort(gridData.precisionZ);
            byteBuffer.putShort(gridData.precisionX);
            byteBuffer.putShort(gridData.cellPrecision);
            byteBuffer.putFloat(gridData.cellHalfLength);
            byteBuffer.putFloat(gridData.height);
            byteBuffer.putFloat(gridData.heightTop);
            byteBuffer.putFloat(gridData.heightBottom);
            // The cell count is written as an int, unlike the short counts used for portals and
            // waypoints, so it is not limited to 32767.
            int length = gridData.cellList.Count;
            byteBuffer.putInt(length);
            for ( int i = 0; i < length; ++i){
                CellData cellData = gridData.cellList[i];
                // Per cell: X index, Z index, blocked flag, neighbors, then the height table as a
                // short count followed by (short key, float height) pairs.
                byteBuffer.putShort(cellData.indexXInGrid);
                byteBuffer.putShort(cellData.indexZInGrid);
                byteBuffer.putBool(cellData.isBlocked);
                byteBuffer.put(cellData.neighbors);
             
                // The height table count is cast to short, so a table keeps its true count only up
                // to 32767 entries.
                short size = (short)cellData.hightDic.Count;
                byteBuffer.putShort(size);
                foreach (short key in cellData.hightDic.Keys) {
                    byteBuffer.putShort(key);
                    byteBuffer.putFloat(cellData.hightDic[key]);
                }
            }

            byteBuffer.Flip();
            BinaryWriter wt = new BinaryWriter(stream);
            wt.Write(byteBuffer.ToArray());
            byteBuffer.Close();
            wt.Flush();
            wt.Close();
            stream.Close();
        }

        /// <summary>
        /// Reads the file that SaveGridData wrote for this id. Only a missing folder is answered
        /// with null; a missing file makes the FileStream constructor throw FileNotFoundException.
        /// </summary>
        public static GridData ReadGridData(int id) {
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/grid/");
            if (!Directory.Exists(directoryPath)) {
                Debug.LogError("directoryPath is null : " + directoryPath);
                return null;
            }

            string path = directoryPath + id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader read = new BinaryReader(stream);
            GridData gridData = new GridData();
            
            // The whole file is read at once; its length comes from FileInfo and is cast to int.
            FileInfo fileInfo = new FileInfo(path);
            var fileLength = fileInfo.Length;
            byte[] buffer = read.ReadBytes((int)fileLength);

            ByteBuffer byteBuffer = ByteBuffer.Wrap(buffer);
            gridData.id = byteBuffer.GetShort();
            // positionInWorld gets a new vector before its components are set, so it shares no
            // earlier vector.
            gridData.positionInWorld = new Vector3();
            gridData.positionInWorld.x = byteBuffer.GetFloat();
            gridData.positionInWorld.y = byteBuffer.GetFloat();
            gridData.positionInWorld.z = byteBuffer.GetFloat();
            // precisionZ is read before precisionX to mirror the order the writer used.
            gridData.precisionZ = byteBuffer.GetShort();
            gridData.precisionX = byteBuffer.GetShort();
            gridData.cellPrecision = byteBuffer.GetShort();
            gridData.cellHalfLength = byteBuffer.GetFloat();
            gridData.height = byteBuffer.GetFloat();
            gridData.heightTop = byteBuffer.GetFloat();
            gridData.heightBottom = byteBuffer.GetFloat();
            int length = byteBuffer.GetInt();

            for (int i = 0; i < length; i++) {
                CellData cellData = new CellData();
                cellData.indexXInGrid = byteBuffer.GetShort();
                cellData.indexZInGrid = byteBuffer.GetShort();
                cellData.isBlocked = byteBuffer.GetBool();
                cellData.neighbors = byteBuffer.Get();
                short size = byteBuffer.GetShort();
                // The dictionary is presized with the stored count. Keys were taken from a
                // dictionary on save, so Add meets no duplicate key in a file that SaveGridData
                // wrote.
                cellData.hightDic = new Dictionary<short, float>(size);
                for (int j = 0; j < size; j++) {
                    cellData.hightDic.Add(byteBuffer.GetShort(), byteBuffer.GetFloat());
                }

                // Cells are appended in file order to the list the new GridData already holds.
                gridData.cellList.Add(cellData);
            }

            read.Close();
            byteBuffer.Close();
            stream.Close();
            return gridData;
        }

        /// <summary>
        /// Saves a portal mesh to pathdata/portal/&lt;id&gt;.Info as an int id, a short portal
        /// count, and per portal an int id and three position floats. The buffer holds 1024*1024 =
        /// 1,048,576 bytes.
        /// </summary>
        public static void SavePortalLineData(PortalMeshData portalMeshData) {
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/portal/");
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }

            string path = directoryPath + portalMeshData.id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Create);
            ByteBuffer byteBuffer = ByteBuffer.Allocate(1024 * 1024);
            byteBuffer.putInt(portalMeshData.id);
            // The count is cast to short and the loop is bounded by that short, so it covers lists
            // of up to 32767 portals.
            short size = (short)portalMeshData.portalDataList.Count;
            byteBuffer.putShort(size);
            for (int i = 0; i < size; ++i) {
                PortalData portalData = portalMeshData.portalDataList[i];
                byteBuffer.putInt(portalData.id);
                byteBuffer.putFloat(portalData.position.x);
                byteBuffer.putFloat(portalData.position.y);
                byteBuffer.putFloat(portalData.position.z);
            }

            byteBuffer.Flip();
            BinaryWriter wt = new BinaryWriter(stream);
            wt.Write(byteBuffer.ToArray());
            byteBuffer.Close();
            wt.Flush();
            wt.Close();
            stream.Close();
        }

        /// <summary>
        /// Mirrors SavePortalLineData. Like ReadGridData, it returns null only when the folder is
        /// absent.
        /// </summary>
        public static PortalMeshData ReadPortalLineData(int id) {
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/portal/");
            if (!Directory.Exists(directoryPath)) {
                Debug.LogError("directoryPath is null : " + directoryPath);
                return null;
            }

            string path = directoryPath + id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader read = new BinaryReader(stream);
            FileInfo fileInfo = new FileInfo(path);
            var fileLength = fileInfo.Length;
            byte[] buffer = read.ReadBytes((int)fileLength);
            ByteBuffer byteBuffer = ByteBuffer.Wrap(buffer);
            PortalMeshData portalMeshData = new PortalMeshData();
            portalMeshData.id = byteBuffer.GetInt();
            short size = byteBuffer.GetShort();
            for (short i = 0; i < size; ++i) {
                PortalData portalData = new PortalData();
                portalData.id = byteBuffer.GetInt();
                portalData.position = new Vector3();
                portalData.position.x = byteBuffer.GetFloat();
                portalData.position.y = byteBuffer.GetFloat();
                portalData.position.z = byteBuffer.GetFloat();
                portalMeshData.portalDataList.Add(portalData);
            }

            read.Close();
            byteBuffer.Clear();
            stream.Close();
            return portalMeshData;
        }

        /// <summary>
        /// Saves a waypoint net to pathdata/pointNet/&lt;id&gt;.Info: an int id, a short point
        /// count, then per point a short id, three position floats, a one-byte neighbor count and
        /// that many short neighbor ids.
        /// </summary>
        public static void SavePointNetData(PointNetData pointNetData) {
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/pointNet/");
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }

            string path = directoryPath + pointNetData.id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Create);
            ByteBuffer byteBuffer = ByteBuffer.Allocate(1024 * 1024);
            byteBuffer.putInt(pointNetData.id);
            short size = (short)pointNetData.pointList.Count;
            byteBuffer.putShort(size);
            for (int i = 0; i < size; ++i) {
                WayPointData wayPointData = pointNetData.pointList[i];
                byteBuffer.putShort(wayPointData.id);
                byteBuffer.putFloat(wayPointData.position.x);
                byteBuffer.putFloat(wayPointData.position.y);
                byteBuffer.putFloat(wayPointData.position.z);
                // The neighbor count goes out as a single byte, so a point's count round-trips
                // only for up to 255 neighbors.
                byte lengthNeighbor = (byte)wayPointData.neighbors.Count;
                byteBuffer.put(lengthNeighbor);
                for (int j = 0; j < lengthNeighbor; ++j) {
                    byteBuffer.putShort(wayPointData.neighbors[j]);
                }
            }

            byteBuffer.Flip();
            BinaryWriter wt = new BinaryWriter(stream);
            wt.Write(byteBuffer.ToArray());
            byteBuffer.Close();
            wt.Flush();
            wt.Close();
            stream.Close();
        }

        /// <summary>
        /// Mirrors SavePointNetData. Neighbors are appended to the list that each new WayPointData
        /// already holds.
        /// </summary>
        public static PointNetData ReadPointNetData(int id) {
            string directoryPath = Path.Combine(Application.dataPath, "pathdata/pointNet/");
            if (!Directory.Exists(directoryPath)) {
                Debug.LogError("directoryPath is null : " + directoryPath);
                return null;
            }

            string path = directoryPath + id + ".Info";
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader read = new BinaryReader(stream);
            FileInfo fileInfo = new FileInfo(path);
            var fileLength = fileInfo.Length;
            byte[] buffer = read.ReadBytes((int)fileLength);
            ByteBuffer byteBuffer = ByteBuffer.Wrap(buffer);
            PointNetData pointNetData = new PointNetData();
            pointNetData.id = byteBuffer.GetInt();
            short size = byteBuffer.GetShort();
            for (short i = 0; i < size; ++i) {
                WayPointData wayPointData = new WayPointData();
                wayPointData.id = byteBuffer.GetShort();
                wayPointData.position = new Vector3();
                wayPointData.position.x = byteBuffer.GetFloat();
                wayPointData.position.y = byteBuffer.GetFloat();
                wayPointData.position.z = byteBuffer.GetFloat();
                // Get reads the single count byte that SavePointNetData wrote with put.
                byte lengthNeighbor = byteBuffer.Get();
                for (int j = 0; j < lengthNeighbor; ++j) {
                    wayPointData.neighbors.Add(byteBuffer.GetShort());
                }

                pointNetData.pointList.Add(wayPointData);
            }

            read.Close();
            stream.Close();
            return pointNetData;
        }
    }
}
