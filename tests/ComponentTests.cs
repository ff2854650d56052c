/*
 * Drives the scene's components through the UnityEngine classes the way Unity would. Each test
 * loads the maps with Scene.Load, adds components with Scene.Add and sends Start or another
 * message by name. It then steps frames with Scene.RunUntil, whose result the tests take as
 * whether its condition came true within the given frame count. Clicks and held keys go through
 * the static Input class, so each test puts back what it sets. Gizmo counters are zeroed just
 * before the draw being counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Horizon.PathFinding;
using UnityEngine;
using Xunit;

[Collection("World")]
public class ComponentTests
{
    /// <summary>
    /// Presses the left button for one frame at world point (x, z); a condition that never holds is
    /// used only to step that frame.
    /// </summary>
    static void Click(float x, float z, MonoBehaviour component)
    {
        // The camera looks straight down and turns screen y into world z, so the ray lands on the
        // terrain at (x, 0, z).
        Input.mousePosition = new UnityEngine.Vector3(x, z, 0);
        Input.mouseButtonDown = true;
        Scene.RunUntil(() => false, 1, component);
        // Released at once because Input is static; if it stayed down, every later frame and test
        // would see a new click.
        Input.mouseButtonDown = false;
    }

    /// <summary>
    /// A loaded scene with a started MoveTest that follows clicks and keeps out of held cells.
    /// </summary>
    static MoveTest ClickedMoveTest(float x, float z)
    {
        Scene.Load();
        MoveTest move = Scene.Add<MoveTest>(x, 1, z);
        move.IsUseMouse = true;
        move.canAvoidObject = true;
        move.mouseGO = new GameObject().transform;
        move.gameObject.SendMessage("Start");
        Scene.RunUntil(() => false, 2, move);
        return move;
    }

    /// <summary>
    /// Compares x and z only, since MoveTest stands at y 1; a squared distance under 0.4 means
    /// within about 0.63 units.
    /// </summary>
    static bool Near(MonoBehaviour component, float x, float z)
    {
        UnityEngine.Vector3 p = component.transform.position;
        return (p.x - x) * (p.x - x) + (p.z - z) * (p.z - z) < 0.4f;
    }

    [Fact]
    public void BaseMoveWalksToTheClickedPointAcrossGridsAndDrawsItsPath()
    {
        Scene.Load();
        BaseMove move = Scene.Add<BaseMove>(15, 0, 15);
        move.IsUseMouse = true;
        move.gameObject.SendMessage("Start");
        Scene.RunUntil(() => false, 3, move);
        // The mover starts in grid 1, and (25, 13) lies in grid 2, which begins at x 20, so the
        // path must cross between grids.
        Click(25, 13, move);
        Assert.True(Scene.RunUntil(() => move._moveController.pathData.path.Count > 0, 300, move));
        // Zeroed so that only this OnDrawGizmos call is counted.
        Gizmos.cubes = 0;
        move.gameObject.SendMessage("OnDrawGizmos");
        Assert.True(Gizmos.cubes > 0);
        Assert.True(Scene.RunUntil(() => Near(move, 25, 13), 600, move));
    }

    [Fact]
    public void PatrolsPassWaypointAfterWaypoint()
    {
        Scene.Load();
        BaseMove patrol = Scene.Add<BaseMove>(27, 0, 7);
        patrol.IsNavLine = true;
        patrol.portalID = 1;
        MoveTest moveTest = Scene.Add<MoveTest>(35, 1, 5);
        moveTest.IsNavLine = true;
        moveTest.canAvoidObject = true;
        patrol.gameObject.SendMessage("Start");
        moveTest.gameObject.SendMessage("Start");
        List<WayPoint> patrolPassed = new List<WayPoint>();
        List<WayPoint> moveTestPassed = new List<WayPoint>();
        PointNet net = World.GetInstance().GetPointNet(1);
        // Records a waypoint each time the component comes within about 0.63 units of its nearest
        // one, skipping the one just recorded so that standing on a point counts once.
        Func<MonoBehaviour, List<WayPoint>, bool> passes = (component, passed) =>
        {
            UnityEngine.Vector3 p = component.transform.position;
            WayPoint point = net.GetNearestNeighborPoint(new Horizon.PathFinding.Vector3(p.x, 0, p.z));
            if ((point.position.x - p.x) * (point.position.x - p.x) + (point.position.z - p.z) * (point.position.z - p.z) < 0.4f && (passed.Count == 0 || passed[passed.Count - 1] != point))
            {
                passed.Add(point);
            }
            return passed.Count >= 3;
        };
        // Uses & rather than && so both checks run every frame; with && the second component's
        // points would go unrecorded while the first had fewer than three.
        Assert.True(Scene.RunUntil(() => passes(patrol, patrolPassed) & passes(moveTest, moveTestPassed), 3000, patrol, moveTest));
        // Consecutive points passed must be neighbours in the net.
        Assert.Contains(patrolPassed[1], patrolPassed[0].neighbors);
        Assert.Contains(moveTestPassed[2], moveTestPassed[1].neighbors);
    }

    [Fact]
    public void MoveTestWalksToTheClickedPointAndTheArrowKeyMovesIt()
    {
        MoveTest move = ClickedMoveTest(5, 13);
        Click(15, 13, move);
        Assert.True(Scene.RunUntil(() => Near(move, 15, 13), 300, move));
        Assert.Equal(15f, move.mouseGO.position.x);
        Assert.True(Scene.CellAt(15, 13).isIn);

        float x = move.transform.position.x;
        MoveTest off = Scene.Add<MoveTest>(-10, 1, 5);
        Input.heldKeys.Add(KeyCode.LeftArrow);
        Scene.RunUntil(() => false, 30, move, off);
        Input.heldKeys.Clear();
        // Thirty frames with LeftArrow held move each MoveTest 2 units toward -x, including the
        // one that was never started.
        Assert.Equal(x - 2, move.transform.position.x, 3);
        Assert.Equal(-12f, off.transform.position.x, 3);
    }

    [Fact]
    public void APatrollingMoveTestAnsweredNullAsksAgain()
    {
        Scene.Load();
        MoveTest move = Scene.Add<MoveTest>(15, 1, 7);
        move.IsNavLine = true;
        // Its nearest waypoint lies in grid 2, past the two held portals of grid 1.
        Scene.CellAt(19, 5).SetIsIn(true);
        Scene.CellAt(19, 15).SetIsIn(true);
        move.gameObject.SendMessage("Start");
        Scene.RunUntil(() => false, 5, move);
        // Freed only after five frames, when the first request has been answered; to pass x 21
        // into grid 2 the mover has to ask again.
        Scene.CellAt(19, 5).SetIsIn(false);
        Scene.CellAt(19, 15).SetIsIn(false);
        Assert.True(Scene.RunUntil(() => move.transform.position.x > 21, 600, move));
    }

    [Fact]
    public void MoveTestWhoseNextPointIsHeldWaitsAndAsksForAnotherWay()
    {
        MoveTest move = ClickedMoveTest(3, 3);
        Click(15, 3, move);
        PathData first = move.pathData;
        Horizon.PathFinding.Vector3 next = first.path[1];
        Cell held = Scene.CellAt(next.x, next.z);
        held.SetIsIn(true);
        Assert.True(Scene.RunUntil(() => Near(move, 15, 3), 600, move));
        // A new PathData shows the mover asked for another way instead of staying on its first
        // path.
        Assert.NotSame(first, move.pathData);
        Assert.True(held.isIn);
    }

    [Fact]
    public void DynimicBlocksDrivesItsBlockBetweenTheMarkers()
    {
        Scene.Load();
        DynimicBlocks blocks = Scene.Add<DynimicBlocks>(23, 0, 13);
        blocks.dynimicBlockID = 7;
        blocks.halfWidth = 1;
        blocks.halfLength = 1;
        blocks.pos1 = new GameObject().transform;
        blocks.pos1.position = new UnityEngine.Vector3(29, 0, 13);
        // pos2 is the component's own transform, which stands at x 23 when Start runs, so the
        // block shuttles between x 23 and x 29.
        blocks.pos2 = blocks.transform;
        blocks.gameObject.SendMessage("Start");
        Assert.True(Scene.RunUntil(() => blocks.transform.position.x > 28, 300, blocks));
        Assert.NotNull(World.GetInstance().GetBlock(7));
        Assert.True(Scene.CellAt(29, 13).isIn);
        Assert.True(Scene.RunUntil(() => blocks.transform.position.x < 24, 300, blocks));
    }

    [Fact]
    public void FPSShowsTheFrameRateAndThePathsAskedForInAFrame()
    {
        FPS fps = Scene.Add<FPS>(0, 0, 0);
        Time.realtimeSinceStartup = 100;
        fps.gameObject.SendMessage("Start");
        Assert.Equal(30, Application.targetFrameRate);
        for (int i = 0; i < 330; i++)
        {
            Time.realtimeSinceStartup += 1 / 30f;
            // Only the last frame reports two path requests, and that is the count shown, so
            // counts from earlier frames are not added in.
            NavMeshMove.count = i == 329 ? 2 : 0;
            fps.gameObject.SendMessage("Update");
        }
        // GUILayout.Label writes to Console, so standard output is captured for this one OnGUI
        // call and then restored.
        TextWriter console = Console.Out;
        StringWriter shown = new StringWriter();
        Console.SetOut(shown);
        fps.gameObject.SendMessage("OnGUI");
        Console.SetOut(console);
        // Gives two frame-rate lines, the path count, and an empty last piece because the output
        // ends with a newline.
        Assert.Equal(new[] { " 30.00", " 30.00", "gameobject finding path count : 2", "" }, shown.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
    }

    [Fact]
    public void RandomPathFindsTheTerrainBelowItsChildrenAndTheNearestFound()
    {
        RandomPath random = Scene.Add<RandomPath>(0, 0, 0);
        Scene.Add<ShowRandomPoint>(5, 8, 5).transform.SetParent(random.transform);
        Scene.Add<ShowRandomPoint>(30, 8, 5).transform.SetParent(random.transform);
        random.gameObject.SendMessage("Awake");
        Assert.Equal(2, random.randomList.Count);
        Horizon.PathFinding.Vector3 first = random.GetRandomPoint();
        Horizon.PathFinding.Vector3 found = first;
        for (int i = 0; i < 200 && found.x == first.x; i++)
        {
            found = random.GetRandomPoint();
        }
        Assert.Equal(0f, first.y);
        // 5 + 30 = 35, so both children have been drawn, each dropped onto the terrain at y 0.
        Assert.Equal(35f, first.x + found.x);
        // From x 20 the child at 30 is 10 away and the one at 5 is 15 away, so 30 is the nearest.
        Assert.Equal(30f, random.GetNearestPoint(new Horizon.PathFinding.Vector3(20, 0, 5)).x);
    }

    [Fact]
    public void EditorMarkersDrawTheirGizmosOnTheTerrain()
    {
        PortalDrawArea area = Scene.Add<PortalDrawArea>(19, 7, 5);
        ShowRandomPoint point = Scene.Add<ShowRandomPoint>(25, 0, 3);
        Gizmos.cubes = 0;
        Gizmos.icons = 0;
        area.gameObject.SendMessage("OnDrawGizmos");
        point.gameObject.SendMessage("OnDrawGizmos");
        Assert.Equal(new[] { 1, 1 }, new[] { Gizmos.cubes, Gizmos.icons });
        // The area marker, placed at y 7, now sits 0.2 above the terrain.
        Assert.Equal(0.2f, area.transform.position.y, 3);
    }
}
