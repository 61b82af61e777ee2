/*
 * Asset describing one terrain paint layer; PaintTerrain copies these fields into a new
 * SplatPrototype and uses the instance as its cache key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TerrainSplatmapDescriptor", menuName = "Terrain/TerrainSplatmapDescriptor", order = 1)]
public class TerrainSplatmapDescriptor : ScriptableObject
{
    public Texture2D oTexture;
    public Texture2D oNormal;
    public float metallic;
    public float smoothness;
    public Vector2 tileSize = new Vector2(1.0f, 1.0f);
    public Vector2 tileOffset = new Vector2(0.0f, 0.0f);
    public Color specular = Color.white;
}
