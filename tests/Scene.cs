/*
 * Plays the host for the path tests. A collection fixture writes the example map into a temporary
 * data path once and shuts the path finder down at the end. Scene loads that map by adding
 * MainPathFinding and sending it Start, runs frames and looks up cells. Listener keeps what the
 * path callback delivers, and for threaded requests it waits on an event until that callback has
 * arrived. The fixture has to exist before Load, because Load reads the files it saved.
 */
using System;
using System.IO;
using System.Threading;
using Horizon.PathFinding;
using UnityEngine;
using Xunit;
using Vector3 = Horizon.PathFinding.Vector3;

/// <summary>
/// Binds ExampleMapFiles to every class marked [Collection("World")], so xUnit creates it before
/// the first such test and disposes it after the last.
/// </summary>
[CollectionDefinition("World")]
public class WorldCollection : ICollectionFixture<ExampleMapFiles>
{
}

/// <summary>
/// Writes the example's map once for all tests and stops the path thread after the last one.
/// </summary>
public class ExampleMapFiles : IDisposable
{
    public ExampleMapFiles()
    {
        // Points dataPath at a temporary folder, so that Save here and the later loads use the
        // same files.
        Application.dataPath = Path.Combine(Path.GetTempPath(), "horizon-pathfinding-tests");
        ExampleMap.Save();
    }

    public void Dispose()
    {
        NavigationMesh.GetInstance().OnDestroy();
    }
}

/// <summary>
/// Plays the host's part for the tests: loads the map through MainPathFinding and runs frames.
/// </summary>
public static class Scene
{
    public static MainPathFinding Load()
    {
        MainPathFinding main = new GameObject().AddComponent<MainPathFinding>();
        main.gridIDList.AddRange(new[] { 1, 2 });
        main.portalMeshList.Add(1);
        main.pointNetList.Add(1);
        // Sending Start plays the host's start-up call, and the world is read here, so CellAt only
        // works after Load.
        main.gameObject.SendMessage("Start");
        return main;
    }

    public static T Add<T>(float x, float y, float z) where T : MonoBehaviour, new()
    {
        GameObject go = new GameObject();
        go.transform.position = new UnityEngine.Vector3(x, y, z);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Runs frames of 1/30 s until done says so, at most maxFrames; false if it never did.
    /// </summary>
    public static bool RunUntil(Func<bool> done, int maxFrames, params MonoBehaviour[] components)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done())
            {
                return true;
            }
            // A fixed step makes each frame advance exactly 1/30 s, whatever the real time taken.
            Time.deltaTime = 1 / 30f;
            foreach (MonoBehaviour component in components)
            {
                component.gameObject.SendMessage("Update");
            }
            MonoBehaviour.StepCoroutines();
            // Leaves the path thread room to answer.
            Thread.Sleep(1);
        }
        // done is checked once more after the last frame, so a result that arrives during that
        // frame still counts.
        return done();
    }

    public static Cell CellAt(float x, float z)
    {
        Vector3 v = new Vector3(x, 0, z);
        return World.GetInstance().GetGrid(v).GetCell(v);
    }

    public static float Distance(Vector3 v, float x, float z)
    {
        // Leaves out y: this is the distance on the ground plane only.
        return (float)Math.Sqrt((v.x - x) * (v.x - x) + (v.z - z) * (v.z - z));
    }
}

public class Listener : IPathListener
{
    /// <summary>
    /// Null when the request failed, for example when a position is off every grid.
    /// </summary>
    public PathData data;
    public int calls;
    public int thread;
    public ManualResetEvent answered = new ManualResetEvent(false);

    public void OnPathCallback(PathData data)
    {
        this.data = data;
        calls++;
        thread = Thread.CurrentThread.ManagedThreadId;
        // Set only after data, calls and thread are stored, so a waiting thread reads the finished
        // values.
        answered.Set();
    }

    public static Listener Request(float fromX, float fromZ, float toX, float toZ, bool isSmooth, bool inThread = false)
    {
        Listener listener = new Listener();
        PathRequestData request = PathRequestData.Create();
        request.fromPosition = new Vector3(fromX, 0, fromZ);
        request.toPosition = new Vector3(toX, 0, toZ);
        request.pathListener = listener;
        request.isSmooth = isSmooth;
        if (inThread)
        {
            NavigationMesh.GetInstance().RequestPathInThread(request);
            // Waits up to 5 s for the callback and fails the test if none arrives.
            Assert.True(listener.answered.WaitOne(5000));
        }
        else
        {
            // Callers read data straight after this call, so they rely on RequestPath running the
            // callback before it returns.
            NavigationMesh.GetInstance().RequestPath(request);
        }
        return listener;
    }
}
