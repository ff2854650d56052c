/*
 * Supplies random and nearest target points from a set of marker transforms. Awake uses the
 * object's children as markers when none are assigned. GetRandomPoint picks a marker index, drops
 * a ray from that marker onto Terrain and caches the hit for the index. GetNearestPoint searches
 * only those cached hits.
 */
using Horizon.PathFinding;
using System.Collections.Generic;
using UnityEngine;

namespace Horizon.PathFinding
{
public class LayerManager
{
    public  const string terrian="Terrain";
    public const string blocks = "Blocks";
}

public class RandomPath : MonoBehaviour {
    public  bool IsOK;

    public List<Transform> randomList=new List<Transform>();
    private Dictionary<int, Vector3> _pointList=new Dictionary<int, Vector3>();

   public void Awake()
    {
        if(randomList.Count==0)
         {
            for (int i = 0; i < transform.childCount; i++)
             {
                Transform tf = transform.GetChild(i);
                randomList.Add(tf);
             }
        }
        IsOK = true;
    }

    /// <summary>
    /// Linear scan by Vector3.Square that keeps the first point with the smallest value; with
    /// nothing cached yet it returns (0,0,0).
    /// </summary>
    public Vector3 GetNearestPoint(Vector3 position)
    {
        float dis = float.MaxValue;
        Vector3 v = new Vector3(0, 0, 0);
        foreach (Vector3 point in _pointList.Values)
        {
            float temp = Vector3.Square(position, point);

            if (dis > temp)
            {
                dis = temp;
                v = point;
            }
        }

        return v;
    }


    // One generator for all calls: a new one per call, seeded from the clock, repeats its index.
    private static System.Random rd = new System.Random();

    public Vector3 GetRandomPoint()
    {
        // The upper bound is exclusive, so the index runs from 0 to Count-1.
        int random = rd.Next(0, randomList.Count);

        // An index that already has a cached hit is returned without raycasting again.
        if (_pointList.ContainsKey(random))
        {
            return GetPoint(random);
        }

        Transform tf;
        if (randomList.Count > random)
        {
            tf = randomList[random];
        }
        else
        {
            tf =randomList [0];
        }

        RaycastHit hit;
        // Casts straight down from the marker itself, up to 300 units, against the Terrain layer
        // mask only.
        Ray ray = new Ray(tf.position, UnityEngine.Vector3.down);
        int terrainLayer = 1 << LayerMask.NameToLayer("Terrain");
        if (Physics.Raycast(ray, out hit,300,terrainLayer))
        {
            Vector3 v=new Vector3(hit.point.x, hit.point.y, hit.point.z);
            SetPoint(random, v);
            return v;
        }

        // (-1000,-1000,-1000) marks a marker with no terrain below it; that index stays uncached
        // and is raycast again the next time it is picked.
        return new Vector3(-1000,-1000,-1000);
    }

    private Vector3 GetPoint(int random)
    {
        if(_pointList.ContainsKey(random))
        {
            return _pointList[random];
        }
        return  new Vector3(-1000, -1000, -1000);
    }
    /// <summary>
    /// Inserts or overwrites the cached point for an index.
    /// </summary>
    private void SetPoint(int random,Vector3 point)
    {
        if(_pointList.ContainsKey(random))
        {
            _pointList[random] = point;
        }
        else
        {
            _pointList.Add(random, point);
        }
        return ;
    }
}

public class ShowRandomPoint : MonoBehaviour
{
    public void OnDrawGizmos()
    {
         Gizmos.DrawIcon(transform.position+new UnityEngine.Vector3(0,1,0), "flag.png",false);
    }
}
}
