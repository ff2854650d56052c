/*
 * Every object made through Create lands in _scene, and Send delivers a message to each of them in
 * creation order. Main sets the data path, writes the map, wires the components, then sends Awake
 * and Start. A frame loop, paced against a Stopwatch, sets Time and Input before each Update and
 * steps coroutines after it. At each whole second it prints the positions of the four movers and
 * sends OnGUI. After the loop it queries RandomPath, counts gizmos and shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Horizon.PathFinding;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Plays Unity's part for the components: writes the map, builds the scene as the inspector would,
/// runs 16 seconds of frames at FPS's target rate with an arrow key and one click for each clicked
/// character, and prints what happens.
/// </summary>
public static class Program
{
    /// <summary>
    /// All created objects in creation order; this order is the order in which Send delivers every
    /// message.
    /// </summary>
    static List<GameObject> _scene = new List<GameObject>();

    static GameObject Create(float x, float y, float z)
    {
        GameObject go = new GameObject();
        go.transform.position = new Vector3(x, y, z);
        _scene.Add(go);
        return go;
    }

    /// <summary>
    /// Converts to UnityEngine's vector only to reuse its ToString formatting.
    /// </summary>
    static string Text(Horizon.PathFinding.Vector3 v)
    {
        return new Vector3(v.x, v.y, v.z).ToString();
    }

    static void Send(string message)
    {
        // Walks a snapshot, so a handler that creates an object during a send cannot change the
        // list under the foreach, which would throw.
        foreach (GameObject go in _scene.ToArray())
        {
            go.SendMessage(message);
        }
    }

    public static void Main()
    {
        // Set before ExampleMap.Save so the map files go under the program's own Assets folder.
        Application.dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");
        ExampleMap.Save();

        MainPathFinding main = Create(0, 0, 0).AddComponent<MainPathFinding>();
        main.gridIDList.AddRange(new[] { 1, 2 });
        main.portalMeshList.Add(1);
        main.pointNetList.Add(1);
        BaseMove clicked = Create(15, 0, 15).AddComponent<BaseMove>();
        BaseMove patrol = Create(27, 0, 7).AddComponent<BaseMove>();
        patrol.IsNavLine = true;
        patrol.canAvoidObject = true;
        patrol.portalID = 1;
        MoveTest moveTest = Create(5, 1, 13).AddComponent<MoveTest>();
        moveTest.mouseGO = Create(0, 0, 0).transform;
        moveTest.canAvoidObject = true;
        DynimicBlocks block = Create(5, 0, 3).AddComponent<DynimicBlocks>();
        block.dynimicBlockID = 1;
        block.halfWidth = 1;
        block.halfLength = 1;
        block.pos1 = Create(3, 0, 3).transform;
        block.pos2 = Create(8, 0, 3).transform;
        Create(0, 0, 0).AddComponent<FPS>();
        RandomPath randomPath = Create(0, 0, 0).AddComponent<RandomPath>();
        // Positions (3, 3) and (15, 15) lie in grid 1 (x 0..20) and (30, 5) in grid 2; y 10 is
        // inside both grids' height range of -5..20.
        foreach (Vector3 child in new[] { new Vector3(3, 10, 3), new Vector3(15, 10, 15), new Vector3(30, 10, 5) })
        {
            Create(child.x, child.y, child.z).transform.SetParent(randomPath.transform);
        }
        Create(19, 5, 5).AddComponent<PortalDrawArea>();
        Create(25, 0, 3).AddComponent<ShowRandomPoint>();

        Send("Awake");
        Send("Start");
        // Read once, so the run is 16 * rate frames; at 30 that is 480.
        int rate = Application.targetFrameRate;
        Stopwatch clock = Stopwatch.StartNew();
        for (int frame = 1; frame <= 16 * rate; frame++)
        {
            // Frame n waits until n / rate seconds of wall time have passed, so frames never run
            // early but may run late.
            while (clock.Elapsed.TotalSeconds < frame / (double)rate)
            {
                Thread.Sleep(1);
            }
            // deltaTime stays 1 / rate even for a late frame, while realtimeSinceStartup reports
            // the real elapsed time.
            Time.deltaTime = 1f / rate;
            Time.realtimeSinceStartup = (float)clock.Elapsed.TotalSeconds;
            // The left arrow held for the first second, then a click at world (15, 13) after 1 s
            // for the MoveTest and one at (31, 17) in grid 2 after 4 s for the clicked BaseMove.
            moveTest.IsUseMouse = frame < 4 * rate;
            // Exactly one of the two movers takes the mouse in any frame; the switch happens at
            // frame 4 * rate, the frame of the second click.
            clicked.IsUseMouse = !moveTest.IsUseMouse;
            Input.mouseButtonDown = frame == rate || frame == 4 * rate;
            Input.mousePosition = frame < 4 * rate ? new Vector3(15, 13, 0) : new Vector3(31, 17, 0);
            // Cleared every frame, so the arrow counts as held only in frames 1..rate.
            Input.heldKeys.Clear();
            if (frame <= rate)
            {
                Input.heldKeys.Add(KeyCode.LeftArrow);
            }
            if (Input.mouseButtonDown)
            {
                Console.WriteLine("click at " + Input.mousePosition.x + ", " + Input.mousePosition.y);
            }

            Send("Update");
            // Coroutines advance once per frame, after every object's Update.
            MonoBehaviour.StepCoroutines();
            // Integer division, so frame 2 * rate prints t=2s.
            if (frame % rate == 0)
            {
                Console.WriteLine("t=" + frame / rate + "s clicked BaseMove " + clicked.transform.position + ", patrol BaseMove " + patrol.transform.position
                    + ", MoveTest " + moveTest.transform.position + ", block " + block.transform.position);
                Send("OnGUI");
            }
        }

        Console.WriteLine("random points " + Text(randomPath.GetRandomPoint()) + " " + Text(randomPath.GetRandomPoint())
            + ", the nearest found to (30, 0, 6): " + Text(randomPath.GetNearestPoint(new Horizon.PathFinding.Vector3(30, 0, 6))));
        Send("OnDrawGizmos");
        Console.WriteLine("gizmos drawn: " + Gizmos.cubes + " cubes, " + Gizmos.lines + " lines, " + Gizmos.icons + " icons");
        Send("OnApplicationQuit");
        NavigationMesh.GetInstance().OnDestroy();
    }
}
