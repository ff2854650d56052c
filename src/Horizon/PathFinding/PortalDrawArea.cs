/*
 * Editor helper that draws a white width × 2 × length box at the object. On every gizmo pass it
 * also drops the object to 0.2 units above Terrain, found by a downward ray cast from 10 units
 * above it.
 */
using UnityEngine;

namespace Horizon.PathFinding
{
public class PortalDrawArea : MonoBehaviour {

    public float length=2;
    public float width=2;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawCube(transform.position, new UnityEngine.Vector3(width, 2, length));

        RaycastHit hit;
        Ray ray = new Ray(transform.position+new UnityEngine.Vector3 (0, 10, 0), UnityEngine.Vector3.down);
        int terrainLayer = 1<<LayerMask.NameToLayer("Terrain");
        if (Physics.Raycast(ray, out hit,300,terrainLayer))
        {
           transform.position= hit.point+new UnityEngine.Vector3(0,0.2f,0);
        }
    }
}
}
