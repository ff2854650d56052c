/*
 * Checks the map that World holds after Scene.Load: grid fields and lookups, cell blocking and
 * neighbours, portals and waypoints, gizmo drawing, and that quitting empties World. It also
 * writes grid, portal-line and point-net data through MapFileStorage and reads it back. Further
 * tests check height samples, lines of sight and the lines between portals. The Vector3 alias
 * picks the Horizon type over UnityEngine's.
 */
using System.Collections.Generic;
using System.Linq;
using Horizon.PathFinding;
using UnityEngine;
using Xunit;
using Vector3 = Horizon.PathFinding.Vector3;
using Grid = Horizon.PathFinding.Grid;

[Collection("World")]
public class MapTests
{
    [Fact]
    public void MainPathFindingLoadsTheListedMapsAndEmptiesWorldOnQuit()
    {
        MainPathFinding main = Scene.Load();
        World world = World.GetInstance();

        Grid grid = world.GetGrid(2);
        Assert.Equal(new[] { 20f, 0, 0 }, new[] { grid.positionInWorld.x, grid.positionInWorld.y, grid.positionInWorld.z });
        Assert.Equal(new object[] { (short)10, (short)10, (short)4, 1f, 2f, 0f, 20f, -5f },
            new object[] { grid.precisionX, grid.precisionZ, grid.cellPrecision, grid.cellHalfLength, grid.cellLength, grid.height, grid.heightTop, grid.heightBottom });
        // Ten cells of length 2 starting at x 20 reach x 40, so (39.9, 0.1) falls in grid 2's last
        // column.
        Assert.Same(grid, world.GetGrid(new Vector3(39.9f, 0, 0.1f)));
        Assert.True(Scene.CellAt(11, 3).IsBlocked());
        Assert.False(Scene.CellAt(11, 17).IsBlocked());
        // Neighbour 16 of the cell at (9, 17) is the cell at (11, 17), one cell length on in x;
        // that move is allowed there but not from the cell at (9, 15).
        Assert.True(Scene.CellAt(9, 17).CanMoveToNeighbor(16));
        Assert.False(Scene.CellAt(9, 15).CanMoveToNeighbor(16));
        Assert.Same(Scene.CellAt(11, 17), Scene.CellAt(9, 17).GetNeighbor(16));

        Portal portal1 = world.GetPortal(1);
        Assert.Same(portal1, Scene.CellAt(19, 5).portal);
        // Ids are sorted before comparing, so portal neighbour order is not checked.
        Assert.Equal(new[] { 2, 3, 4 }, portal1.neighbors.Select(p => p.id).OrderBy(id => id));
        Assert.Equal(new[] { 1, 3, 4 }, world.GetPortal(2).neighbors.Select(p => p.id).OrderBy(id => id));

        WayPoint point = NavigationLine.GetInstance().RequestWayPoint(1, 1);
        // Waypoint neighbour order is checked as stored: 4, then 2.
        Assert.Equal(new[] { 4, 2 }, point.neighbors.Select(p => (int)p.id));

        Gizmos.lines = 0;
        main.gameObject.SendMessage("OnDrawGizmos");
        Assert.True(Gizmos.lines > 4 * 190);

        // Quitting leaves World with no grid, no portal and no point net.
        main.gameObject.SendMessage("OnApplicationQuit");
        Assert.Null(world.GetGrid(1));
        Assert.Null(world.GetPortal(1));
        Assert.Null(world.GetPointNet(1));
    }

    [Fact]
    public void MapFileStorageReadsBackEveryFieldWritten()
    {
        // Each field gets its own value, so two fields written or read in swapped order would show
        // up.
        GridData grid = new GridData { id = 9, positionInWorld = new Vector3(1, 2, 3), precisionZ = 1, precisionX = 2, cellPrecision = 3, cellHalfLength = 4, height = 5, heightTop = 6, heightBottom = 7 };
        // A neighbors byte of 200 is above 127, so it has to come back as an unsigned byte.
        grid.cellList.Add(new CellData { indexXInGrid = 1, indexZInGrid = 0, isBlocked = true, neighbors = 200 });
        grid.cellList[0].hightDic.Add(8, 9.5f);
        MapFileStorage.SaveGridData(grid);
        GridData read = MapFileStorage.ReadGridData(9);
        Assert.Equal(new object[] { (short)9, 1f, 2f, 3f, (short)1, (short)2, (short)3, 4f, 5f, 6f, 7f },
            new object[] { read.id, read.positionInWorld.x, read.positionInWorld.y, read.positionInWorld.z, read.precisionZ, read.precisionX, read.cellPrecision, read.cellHalfLength, read.height, read.heightTop, read.heightBottom });
        CellData cell = read.cellList.Single();
        Assert.Equal(new object[] { (short)1, (short)0, true, (byte)200, 9.5f }, new object[] { cell.indexXInGrid, cell.indexZInGrid, cell.isBlocked, cell.neighbors, cell.hightDic[8] });

        PortalMeshData mesh = new PortalMeshData { id = 9 };
        // An id of 70000 does not fit in a short, so it reads back intact only if it is stored
        // wider.
        mesh.portalDataList.Add(new PortalData { id = 70000, position = new Vector3(1.5f, 2.5f, 3.5f) });
        MapFileStorage.SavePortalLineData(mesh);
        PortalData portal = MapFileStorage.ReadPortalLineData(9).portalDataList.Single();
        Assert.Equal(new[] { 70000, 1.5f, 2.5f, 3.5f }, new[] { portal.id, portal.position.x, portal.position.y, portal.position.z });

        PointNetData net = new PointNetData { id = 9 };
        net.pointList.Add(new WayPointData { id = 300, position = new Vector3(4.5f, 5.5f, 6.5f), neighbors = new List<short> { 7, 8 } });
        MapFileStorage.SavePointNetData(net);
        PointNetData readNet = MapFileStorage.ReadPointNetData(9);
        WayPointData point = readNet.pointList.Single();
        Assert.Equal(new object[] { 9, (short)300, 4.5f, 5.5f, 6.5f }, new object[] { readNet.id, point.id, point.position.x, point.position.y, point.position.z });
        Assert.Equal(new short[] { 7, 8 }, point.neighbors);
    }

    [Fact]
    public void GetHeightReadsTheHeightSamplesAndCanSeeStopsAtBlockedCells()
    {
        Scene.Load();
        World world = World.GetInstance();
        Assert.Equal(0.25f, world.GetHeight(new Vector3(3.2f, 0, 2.7f)));
        Assert.Equal(0f, world.GetHeight(new Vector3(7, 0, 7)));
        // x 50 is past grid 2, which ends at x 40, so no grid answers and -1000 comes back.
        Assert.Equal(-1000f, world.GetHeight(new Vector3(50, 0, 5)));

        // Along z 5, sight from x 3 to x 15 is stopped by a blocked cell.
        Assert.False(world.CanSee(new Vector3(3, 0, 5), new Vector3(15, 0, 5)));
        // Along z 17, sight runs from grid 1 into grid 2 without meeting a blocked cell.
        Assert.True(world.CanSee(new Vector3(3, 0, 17), new Vector3(35, 0, 17)));
    }

    [Fact]
    public void PortalLinesAreFoundEitherWayAndRemoved()
    {
        Scene.Load();
        World world = World.GetInstance();
        Portal portal1 = world.GetPortal(1);
        Portal portal3 = world.GetPortal(3);

        PortalLine line = world.GetPortalLine(portal1, portal3);
        PortalLine back = world.GetPortalLine(portal3, portal1);
        // Each line ends on the cell of the portal it goes to: portal 3 at (19, 15), portal 1 at
        // (19, 5).
        Assert.Equal(new[] { 19f, 15f }, new[] { line.path.Last().x, line.path.Last().z });
        Assert.Equal(new[] { 19f, 5f }, new[] { back.path.Last().x, back.path.Last().z });
        // 15 - 5 = 10, the same length in both directions.
        Assert.Equal(10f, line.distance, 3);
        Assert.Equal(line.distance, back.distance);

        Portal portal2 = world.GetPortal(2);
        PortalLine across = world.GetPortalLine(portal2, portal1);
        // Portal 2 to portal 1 is a single point at (19, 5), 2 units away, which is one cell
        // length.
        Assert.Equal(new[] { 19f, 5f }, new[] { across.path.Single().x, across.path.Single().z });
        Assert.Equal(2f, across.distance, 3);

        // Removing the line in one direction removes it in both.
        world.RemovePortalLine(portal3, portal1);
        Assert.Null(world.GetPortalLine(portal1, portal3));
        Assert.Null(world.GetPortalLine(portal3, portal1));
        world.AddPortalLine(portal3, portal1);
        Assert.Equal(new[] { 19f, 5f }, new[] { world.GetPortalLine(portal3, portal1).path.Last().x, world.GetPortalLine(portal3, portal1).path.Last().z });
    }
}
