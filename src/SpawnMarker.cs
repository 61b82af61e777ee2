/*
 * Draws an editor icon and resolves the navmesh spawn point beneath the marker.
 */
using UnityEngine;

public class SpawnMarker : MonoBehaviour
{
    [HideInInspector]
    public Vector3 vActualSpawnpoint;
    #region Drawing Gizmos
    private void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "pokeball", true);

        Ray ray = new Ray(transform.position, Vector3.down);
        RaycastHit hit;
        Vector3 vNavMeshPoint;
        // Looks up to 3 units down for terrain with a navmesh point; green stores that point, and
        // red resets it to zero. The field only updates while gizmos draw.
        if (Physics.Raycast(ray, out hit, 3f, Utility.RayCastOnlyTerrain) && Utility.IsPointOnNavmesh(hit.point, out vNavMeshPoint))
        {
            Gizmos.color = Color.green;
            vActualSpawnpoint = vNavMeshPoint;
            Gizmos.DrawWireSphere(vActualSpawnpoint, 1f);
        }
        else
        {
            Gizmos.color = Color.red;
            vActualSpawnpoint = Vector3.zero;
            Gizmos.DrawWireSphere(transform.position, 1f);
        }
    }
    #endregion
}
