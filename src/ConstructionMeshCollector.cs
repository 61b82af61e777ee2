using UnityEngine;

/// <summary>
/// One mesh of a building prefab, with its world placement and materials, used to draw the ghost
/// of a building while its site is being chosen.
/// </summary>
public class ConstructionMeshCollector
{
    public Mesh oMesh;
    public Vector3 fScale = Vector3.one;
    public Vector3 fLocalPosition;
    public Quaternion flocalRotation = Quaternion.identity;
    public Material[] aMaterials;
}
