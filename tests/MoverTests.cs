/*
 * Runs NavMeshMove movers and DynamicBlock blocks directly, without components, on the maps loaded
 * by Scene.Load. Each frame calls Update with 1/30 s and then sleeps a millisecond. A mover is
 * started at a point, sent off with MoveTo, and watched through its position, its ObjectState and
 * EndMoveHandler. Tests hold and free cells with SetIsIn to block portals and paths.
 * NavigationLine waypoint queries are checked too, as are the cells a moving block holds and frees
 * within one grid and across two.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Horizon.PathFinding;
using Xunit;
using Vector3 = Horizon.PathFinding.Vector3;

[Collection("World")]
public class MoverTests
{
    /// <summary>
    /// Checks done before each frame and gives up after 2000 frames; other, when given, gets each
    /// frame right after mover.
    /// </summary>
    static void Frames(NavMeshMove mover, NavMeshMove other, System.Func<bool> done)
    {
        for (int i = 0; i < 2000 && !done(); i++)
        {
            mover.Update(1 / 30f);
            if (other != null)
            {
                other.Update(1 / 30f);
            }
            Thread.Sleep(1);
        }
    }

    [Fact]
    public void NavMeshMoveWalksToItsTargetOnTheCellHeights()
    {
        Scene.Load();
        NavMeshMove mover = new NavMeshMove();
        int ended = 0;
        mover.Start(new Vector3(1, 0, 3.2f), false, false, 0, 4);
        mover.MoveTo(new Vector3(9, 0, 3), false);
        // Set after MoveTo but before the first frame, and it is still called once on arrival.
        mover.EndMoveHandler = arrived => ended++;
        float highest = 0;
        Frames(mover, null, () =>
        {
            highest = System.Math.Max(highest, mover.position.y);
            // While moving toward x 9, the normal points almost entirely along +x.
            Assert.True(mover.GetObjectState() != ObjectState.Moving || mover.GetNormal().x > 0.99f);
            return mover.GetObjectState() == ObjectState.Wait;
        });

        Assert.Equal(1, ended);
        Assert.True(Scene.Distance(mover.position, 9, 3) < 0.7f);
        // Its highest y is the 0.25 height sample near (3.2, 2.7) on its way, and it ends on
        // ground at 0.
        Assert.Equal(0.25f, highest);
        Assert.Equal(0f, mover.position.y);
    }

    /// <summary>
    /// Sends the mover to (x, 0, z) and runs frames until it has answered and ended in Wait.
    /// </summary>
    static void SendAndWait(NavMeshMove mover, float x, float z)
    {
        mover.MoveTo(new Vector3(x, 0, z), false);
        Frames(mover, null, () => mover.GetObjectState() == ObjectState.Wait);
        Assert.Equal(ObjectState.Wait, mover.GetObjectState());
    }

    [Fact]
    public void AMoverWithNowhereToGoWaitsWhereItStandsAndStillWalksLater()
    {
        Scene.Load();
        NavMeshMove mover = new NavMeshMove();
        int ended = 0;
        bool reached = true;
        mover.Start(new Vector3(7, 0, 7), false, true, 0, 4);
        mover.EndMoveHandler = arrived => reached = arrived;
        // x -50 is off every grid, so the handler gets false and the mover stays at (7, 7).
        SendAndWait(mover, -50, 7);
        Assert.False(reached);
        Assert.Equal(new[] { 7f, 7f }, new[] { mover.position.x, mover.position.z });

        mover.EndMoveHandler = arrived => ended++;
        SendAndWait(mover, 7, 7);
        Assert.Equal(1, ended);
        Assert.Equal(new[] { 7f, 7f }, new[] { mover.position.x, mover.position.z });

        SendAndWait(mover, 7, 15);
        Assert.True(Scene.Distance(mover.position, 7, 15) < 0.7f);

        // Sent off every grid on its way, it stops rather than going on to its old target.
        mover.MoveTo(new Vector3(7, 0, 5), false);
        Frames(mover, null, () => mover.position.z < 13);
        SendAndWait(mover, -50, 7);
        // A z above 11 shows it stopped near z 13 instead of walking on to z 5.
        Assert.True(mover.position.z > 11);
    }

    [Fact]
    public void ARequestAcrossHeldPortalsIsAnsweredNullAndTheMoverCrossesOnceTheyAreFree()
    {
        Scene.Load();
        NavMeshMove mover = new NavMeshMove();
        mover.Start(new Vector3(15, 0, 7), false, false, 0, 4);
        // Holds the cells of portal 1 at (19, 5) and portal 3 at (19, 15) before the move into
        // grid 2 is asked for.
        Scene.CellAt(19, 5).SetIsIn(true);
        Scene.CellAt(19, 15).SetIsIn(true);
        SendAndWait(mover, 25, 7);
        Assert.Equal(new[] { 15f, 7f }, new[] { mover.position.x, mover.position.z });

        Scene.CellAt(19, 5).SetIsIn(false);
        Scene.CellAt(19, 15).SetIsIn(false);
        SendAndWait(mover, 25, 7);
        Assert.True(Scene.Distance(mover.position, 25, 7) < 0.7f);
    }

    [Fact]
    public void AvoidingMoversNeverShareACellAndABlockedOneThinksAndAsksAgain()
    {
        Scene.Load();
        NavMeshMove mover = new NavMeshMove();
        NavMeshMove other = new NavMeshMove();
        mover.Start(new Vector3(21.5f, 0, 17), false, true, 0, 2);
        mover.MoveTo(new Vector3(37, 0, 17), false);
        int thinking = 0;
        // Stores the static request count before the run, so the requests made while blocked can
        // be counted.
        int asked = NavMeshMove.count;
        Frames(mover, other, () =>
        {
            if (mover.position.x > 25 && !other.isEnable)
            {
                // Steps in ahead of the mover once it is on its way, and leaves after a while.
                other.Start(new Vector3(31, 0, 17), false, true, 0, 2);
            }
            if (mover.GetObjectState() == ObjectState.Think && ++thinking == 10)
            {
                // Ten frames in Think must have produced more than three new path requests; after
                // that the blocker steps aside to (31, 7).
                Assert.True(NavMeshMove.count > asked + 3);
                other.MoveTo(new Vector3(31, 0, 7), false);
            }
            // Before other is started, its side is null and the check always passes; it only
            // matters once both movers are on the map.
            Assert.NotSame(Scene.CellAt(mover.position.x, mover.position.z), other.isEnable ? Scene.CellAt(other.position.x, other.position.z) : null);
            return thinking > 10 && mover.GetObjectState() == ObjectState.Wait;
        });

        Assert.True(Scene.Distance(mover.position, 37, 17) < 0.7f);
        Assert.True(Scene.CellAt(37, 17).isIn);
        // The arrived mover holds its cell at (37, 17) and has released the one it started on.
        Assert.False(Scene.CellAt(21, 17).isIn);
    }

    [Fact]
    public void NavigationLineAnswersWaypointQueries()
    {
        Scene.Load();
        NavigationLine line = NavigationLine.GetInstance();
        WayPoint first = line.RequestPosition(1, null, new Vector3(27, 0, 4));
        Assert.Equal(1, first.id);
        Assert.Contains(line.RequestPosition(1, first, first.position).id, new short[] { 2, 4 });
        WayPoint third = line.RequestWayPoint(1, 3);
        Assert.Equal(new[] { 35f, 13f }, new[] { third.position.x, third.position.z });

        List<Vector3> path = line.RequestPath(1, first, third);
        Assert.Equal(3, path.Count);
        // The path holds the waypoints' own position objects, as Assert.Same shows.
        Assert.Same(first.position, path[0]);
        Assert.Same(third.position, path[2]);
        // With no start waypoint, the path is just the target.
        Assert.Same(third.position, line.RequestPath(1, null, third).Single());
    }

    [Fact]
    public void DynamicBlockHoldsItsLeadingEdgeFreesWhatItLeavesAndWorldKeepsIt()
    {
        Scene.Load();
        DynamicBlock block = new DynamicBlock();
        block.Init(new BlockData { id = 5, position = new Vector3(23, 0, 13), halfWidth = 1, halfLength = 1 });
        // The markers are x 33 and x 23; the block starts at 23 and moves toward +x.
        block.InitPos(new Vector3(33, 0, 13), new Vector3(23, 0, 13));
        World.GetInstance().AddBlock(block);
        Assert.Same(block, World.GetInstance().GetBlock(5));

        // Three frames bring the right edge into x 24..26, thirty to x 30..32.
        for (int i = 0; i < 30; i++)
        {
            block.Update(1 / 30f);
            if (i == 2)
            {
                // Its z extent reaches both the z 13 and z 15 rows; x 27 is not reached yet.
                Assert.True(Scene.CellAt(25, 13).isIn && Scene.CellAt(25, 15).isIn);
                Assert.False(Scene.CellAt(27, 13).isIn);
            }
        }
        // Cells the block has left behind are freed.
        Assert.False(Scene.CellAt(25, 13).isIn);
        Assert.True(Scene.CellAt(29, 13).isIn && Scene.CellAt(31, 13).isIn);

        World.GetInstance().RemoveBlock(5);
        Assert.Null(World.GetInstance().GetBlock(5));
        World.GetInstance().AddBlock(block);
        // After a reload, a new block with the same id 5 is the one World hands back.
        Scene.Load();
        DynamicBlock again = new DynamicBlock();
        again.Init(new BlockData { id = 5, position = new Vector3(3, 0, 13) });
        World.GetInstance().AddBlock(again);
        Assert.Same(again, World.GetInstance().GetBlock(5));
    }

    [Fact]
    public void ABlockWhoseSideSpansTwoGridsHoldsOnlyTheRowsItCovers()
    {
        Scene.Load();
        // Grid 3 lies above grid 1, at z 20..40.
        GridData data = new GridData { id = 3, positionInWorld = new Vector3(0, 0, 20), precisionX = 10, precisionZ = 10, cellPrecision = 4, cellHalfLength = 1, heightTop = 20, heightBottom = -5 };
        for (int i = 0; i < 100; i++)
        {
            // i / 10 gives the x index and i % 10 the z index, covering all 10 × 10 cells with
            // none blocked.
            data.cellList.Add(new CellData { indexXInGrid = (short)(i / 10), indexZInGrid = (short)(i % 10) });
        }
        Grid grid = new Grid();
        grid.Init(data);
        World.GetInstance().SetGrid(grid);

        // Both blocks cover z 19..21; the one at 17 moves left, the one at 3 right.
        foreach (float x in new[] { 17f, 3f })
        {
            DynamicBlock block = new DynamicBlock();
            block.Init(new BlockData { position = new Vector3(x, 0, 20), halfWidth = 1, halfLength = 1 });
            block.InitPos(new Vector3(10, 0, 20), new Vector3(x, 0, 20));
            block.Update(1 / 30f);
        }
        // Each block holds the cells it covers in both grids: row z 19 in grid 1 and row z 21 in
        // grid 3.
        Assert.True(Scene.CellAt(15, 19).isIn && Scene.CellAt(15, 21).isIn && Scene.CellAt(5, 19).isIn && Scene.CellAt(5, 21).isIn);
        Assert.False(Scene.CellAt(15, 17).isIn || Scene.CellAt(5, 17).isIn);
    }
}
