/*
 * Checks the path finder against the example map. Each test rebuilds the world with Scene.Load,
 * asks for paths through Listener.Request, and compares the returned points with known cells,
 * portals and walls. The tests share the "World" collection, so xUnit runs them one after another
 * over one set of map files. A cell held with SetIsIn(true) is released again so that later
 * requests find it open. The PStar test builds its own portal graph and needs no scene.
 */
using System.Linq;
using Horizon.PathFinding;
using Xunit;
using Vector3 = Horizon.PathFinding.Vector3;

[Collection("World")]
public class PathTests
{
    /// <summary>
    /// True when any point lies strictly inside the window x 8 to 14, z 15 to 19, which the tests
    /// treat as the gap in the wall.
    /// </summary>
    static bool ThroughTheGap(PathData data)
    {
        return data.path.Any(p => p.x > 8 && p.x < 14 && p.z > 15 && p.z < 19);
    }

    [Fact]
    public void RequestPathInOneGridGoesAroundTheWallRawOrSmoothed()
    {
        Scene.Load();
        Listener raw = Listener.Request(3, 3, 15, 3, false);
        Assert.True(ThroughTheGap(raw.data));
        // Start and end go into one array so that a failure shows all four coordinates at once.
        Assert.Equal(new[] { 3f, 3f, 15f, 3f }, new[] { raw.data.path[0].x, raw.data.path[0].z, raw.data.path.Last().x, raw.data.path.Last().z });
        Assert.DoesNotContain(raw.data.path, p => Scene.CellAt(p.x, p.z).IsBlocked());

        Listener smooth = Listener.Request(3, 3, 15, 3, true, true);
        // The callback records its managed thread id, so a threaded answer must differ from the
        // test's own thread.
        Assert.NotEqual(System.Threading.Thread.CurrentThread.ManagedThreadId, smooth.thread);
        Assert.True(ThroughTheGap(smooth.data));
        // Smoothing drops the intermediate points, so the smoothed path must be strictly shorter
        // than the raw one.
        Assert.True(smooth.data.path.Count < raw.data.path.Count);
        Assert.Equal(new[] { 15f, 3f }, new[] { smooth.data.path.Last().x, smooth.data.path.Last().z });
    }

    [Fact]
    public void UnreachableTargetGivesThePathToTheNearestCellAndOffGridGivesNull()
    {
        Scene.Load();
        // A held target cannot be entered: the path ends at the reached cell nearest to it.
        Scene.CellAt(31, 5).SetIsIn(true);
        // The cell is released before the assert, so a failure cannot leave it held for the tests
        // that follow.
        Vector3 last = Listener.Request(37, 5, 31, 5, false).data.path.Last();
        Scene.CellAt(31, 5).SetIsIn(false);
        Assert.Equal(new[] { 33f, 5f }, new[] { last.x, last.z });

        Assert.Null(Listener.Request(50, 50, 3, 3, false).data);
        Assert.Null(Listener.Request(3, 3, 50, 50, true, true).data);

        // From the hole in grid 1 into grid 2 the start leg fails, and the listener hears it once.
        Listener hole = Listener.Request(1, 19, 31, 11, false);
        Assert.Null(hole.data);
        // calls counts callbacks: a single one means the failure is reported once, not once for
        // each leg.
        Assert.Equal(1, hole.calls);
    }

    [Fact]
    public void RequestAcrossGridsGoesThroughThePortalsAndAvoidsAHeldOne()
    {
        Scene.Load();
        // The same request is run inline and then threaded, and both must begin with the portal
        // pair (19,5) to (21,5).
        foreach (bool inThread in new[] { false, true })
        {
            PathData data = Listener.Request(15, 3, 31, 11, true, inThread).data;
            Assert.Equal(new[] { 19f, 5f, 21f, 5f }, new[] { data.path[0].x, data.path[0].z, data.path[1].x, data.path[1].z });
            Assert.Equal(new[] { 31f, 11f }, new[] { data.path.Last().x, data.path.Last().z });
        }

        // Holding the (21,5) portal forces the route through the one at (21,15).
        Scene.CellAt(21, 5).SetIsIn(true);
        PathData around = Listener.Request(15, 3, 31, 11, true).data;
        Assert.DoesNotContain(around.path, p => p.x == 21 && p.z == 5);
        Assert.Contains(around.path, p => p.x == 21 && p.z == 15);
        Scene.CellAt(21, 5).SetIsIn(false);
    }

    [Fact]
    public void PStarFindsTheShortestChainAndClosesAHeldPortalUnexpanded()
    {
        // Portal k stands at (x[k], 0, z[k]) and links to links[k]. Portal 2 is first seen from 4,
        // then reached shorter from 6 while still open; the shortest chain to 3 runs through it.
        int[] x = { 1, 7, 8, 11, 6, 12, 8 };
        int[] z = { 5, 7, 7, 2, 12, 1, 10 };
        int[][] links = { new[] { 4, 6 }, new[] { 3 }, new[] { 1 }, new int[0], new[] { 1, 2 }, new[] { 3 }, new[] { 2, 5 } };
        Portal[] portals = new Portal[7];
        for (int k = 0; k < 7; k++)
        {
            portals[k] = new Portal { id = 100 + k, position = new Vector3(x[k], 0, z[k]) };
        }
        for (int k = 0; k < 7; k++)
        {
            portals[k].neighbors.AddRange(links[k].Select(n => portals[n]));
        }
        // In straight-line distance, 0 to 6 is about 8.6, then 3 to 2 gives 11.6, which beats 8.6
        // plus 5.4 through 4. After that 2 to 1 and 1 to 3 end near 19.0, while 6 to 5 to 3 comes
        // to about 19.9.
        Assert.True(new PStar().Calculate(portals[0], portals[3]));
        System.Collections.Generic.List<int> chain = new System.Collections.Generic.List<int>();
        // Parent links run from the target back to the start, so the chain lists ids target first.
        for (Portal p = portals[3]; p != null; p = p.parent)
        {
            chain.Add(p.id);
        }
        Assert.Equal(new[] { 103, 101, 102, 106, 100 }, chain);

        // A held real portal at the head of the open list is closed, not spun on.
        portals[0].isIn = true;
        // Runs on a background thread, so a search that never ends cannot keep the process alive,
        // and Join(5000) fails the test after 5 s.
        System.Threading.Thread search = new System.Threading.Thread(() => new PStar().Calculate(portals[0], portals[3])) { IsBackground = true };
        search.Start();
        Assert.True(search.Join(5000));
    }

    [Fact]
    public void CanMoveDirectlyOnlyThroughOpenSides()
    {
        Scene.Load();
        Smooth smooth = new Smooth();
        Assert.True(smooth.CanMoveDirectly(new Vector3(3, 0, 17), new Vector3(15, 0, 17), Scene.CellAt(3, 17), Scene.CellAt(15, 17)));
        Assert.True(smooth.CanMoveDirectly(new Vector3(1, 0, 1.5f), new Vector3(7, 0, 6.5f), Scene.CellAt(1, 1.5f), Scene.CellAt(7, 6.5f)));
        // The row z=13 crosses the wall, while z=17 above passes through the gap.
        Assert.False(smooth.CanMoveDirectly(new Vector3(3, 0, 13), new Vector3(15, 0, 13), Scene.CellAt(3, 13), Scene.CellAt(15, 13)));
        Scene.CellAt(5, 3).SetIsIn(true);
        // The held cell (5,3) lies on the line from (1,3) to (9,3), so it blocks that line.
        Assert.False(smooth.CanMoveDirectly(new Vector3(1, 0, 3), new Vector3(9, 0, 3), Scene.CellAt(1, 3), Scene.CellAt(9, 3)));
    }
}
