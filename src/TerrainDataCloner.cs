using UnityEngine;

/// <summary>
/// Copies terrain data, so painting on a running map changes the copy and never the shared asset.
/// </summary>
public static class TerrainDataCloner
{
	/// <summary>
	/// A new TerrainData with the same resolutions, size, heights, splat prototypes and alpha maps.
	/// </summary>
	public static TerrainData Clone(TerrainData original)
	{
		if (original == null)
		{
			return null;
		}
		TerrainData copy = new TerrainData();
		copy.name = original.name + " (Clone)";
		copy.heightmapResolution = original.heightmapResolution;
		copy.size = original.size;
		int heightmapResolution = original.heightmapResolution;
		copy.SetHeights(0, 0, original.GetHeights(0, 0, heightmapResolution, heightmapResolution));
		copy.alphamapResolution = original.alphamapResolution;
		copy.splatPrototypes = original.splatPrototypes;
		copy.SetAlphamaps(0, 0, original.GetAlphamaps(0, 0, original.alphamapWidth, original.alphamapHeight));
		return copy;
	}
}
