/*
 * Paints textures onto the active terrain at runtime by blending a brush's alpha into the
 * splatmap. PaintTerrain converts a world point and size into an alphamap rectangle, clips it to
 * the map, finds or appends a layer for the texture, then raises that layer's weights under the
 * brush. Layer indices are cached per descriptor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeTerrainModSupport : MonoBehaviour
{
	protected Dictionary<TerrainSplatmapDescriptor, int> addedTextures = new Dictionary<TerrainSplatmapDescriptor, int>();

	protected TerrainData activeTerrainData => Terrain.activeTerrain.terrainData;
	protected Terrain activeTerrain => Terrain.activeTerrain;

	private void Awake()
	{
		// Painting then edits the object returned by TerrainDataCloner.Clone instead of the
		// terrain's original data.
		activeTerrain.terrainData = TerrainDataCloner.Clone(activeTerrain.terrainData);
	}

	public void PaintTerrain(Vector3 vWorldSpace, Texture2D oBrush, TerrainSplatmapDescriptor oSplatDesc, float fSize)
	{
		if (oBrush == null || oSplatDesc.oTexture == null || fSize < 1)
		{
			return;
		}

		// Returns once 32 layers exist, even for a texture already present.
		if (activeTerrainData.splatPrototypes.Length >= 32)
		{
			return;
		}

		// v is the lower corner of the brush square relative to the terrain origin: a 10-unit
		// brush at (50,0,50) on a terrain at the origin gives (45,0,45).
		Vector3 v = vWorldSpace - activeTerrain.transform.position - new Vector3(fSize / 2, 0, fSize / 2);
		if ((v.x > activeTerrainData.size.x) ||
			(v.z > activeTerrainData.size.z))
		{
			return;
		}

		v.x = v.x / activeTerrainData.size.x * activeTerrainData.alphamapWidth;
		v.z = v.z / activeTerrainData.size.z * activeTerrainData.alphamapHeight;

		// With terrain size 100 and alphamap 512, that corner maps to 230.4 and a size of 10 maps
		// to 51 cells.
		int targetXSize = (int)(fSize / activeTerrainData.size.x * activeTerrainData.alphamapWidth);
		int targetYSize = (int)(fSize / activeTerrainData.size.z * activeTerrainData.alphamapHeight);

		// A negative corner is clipped to 0 by shrinking the size; a corner at -10 turns 51 into
		// 41.
		if (v.x < 0)
		{
			targetXSize += (int)v.x;
			v.x = 0;
			if (targetXSize < 1)
			{
				return;
			}
		}

		if (v.z < 0)
		{
			targetYSize += (int)v.z;
			v.z = 0;
			if (targetYSize < 1)
			{
				return;
			}
		}

		targetXSize = Math.Min(targetXSize, activeTerrainData.alphamapWidth - (int)v.x);
		targetYSize = Math.Min(targetYSize, activeTerrainData.alphamapHeight - (int)v.z);
		if (targetXSize < 1 || targetYSize < 1)
		{
			return;
		}

		int textureIdx = 0;

		if (addedTextures.ContainsKey(oSplatDesc))
		{
			textureIdx = addedTextures[oSplatDesc];
		}
		else
		{
			int i = 0;
			foreach (var item in activeTerrainData.splatPrototypes)
			{
				if (item.texture == oSplatDesc.oTexture)
				{
					textureIdx = i;
					break;
				}
				i++;
			}

			// i equals the layer count only when no existing layer used the texture, so a new
			// layer is appended at index i.
			if (i >= activeTerrainData.splatPrototypes.Length )
			{
				// add texture
				var prototypes = new SplatPrototype[i + 1];
				activeTerrainData.splatPrototypes.CopyTo(prototypes, 0);
				prototypes[i] = new SplatPrototype();
				prototypes[i].texture = oSplatDesc.oTexture;
				prototypes[i].normalMap = oSplatDesc.oNormal;
				prototypes[i].metallic = oSplatDesc.metallic;
				prototypes[i].smoothness = oSplatDesc.smoothness;
				prototypes[i].specular = oSplatDesc.specular;
				prototypes[i].tileOffset = oSplatDesc.tileOffset;
				prototypes[i].tileSize = oSplatDesc.tileSize;
				activeTerrainData.splatPrototypes = prototypes;
			}
			textureIdx = i;
			addedTextures[oSplatDesc] = i;
		}

		{
			float[,,] splatmapData = activeTerrainData.GetAlphamaps((int)v.x, (int)v.z, targetXSize, targetYSize);

			for (int yy = 0; yy < splatmapData.GetLength(0); yy++)
			{
				for (int xx = 0; xx < splatmapData.GetLength(1); xx++)
				{
					float brushSizeInTerms = 0;

					// Brush alpha, sampled at the cell's proportional position, is the target
					// weight; GetAlphamaps arrays are indexed [y, x, layer].
					brushSizeInTerms = oBrush.GetPixel((int)(((float)xx / (float)targetXSize) * (float)oBrush.width), (int)(((float)yy / (float)targetYSize) * (float)oBrush.height)).a;
					float oldValue = splatmapData[yy, xx, textureIdx];
					// Weights only rise; other layers are scaled by (1 - new) / (1 - old) to keep
					// their sum. With the layer at 0.2, another layer at 0.8 and brush alpha 0.6,
					// the result is 0.6 and 0.4.
					if (brushSizeInTerms > splatmapData[yy, xx, textureIdx])
					{
						for (int zz = 0; zz < splatmapData.GetLength(2); zz++)
						{
							if (zz == textureIdx)
							{
								splatmapData[yy, xx, zz] = brushSizeInTerms;
							}
							else
							{
								splatmapData[yy, xx, zz] = splatmapData[yy, xx, zz] / (1 - oldValue) * (1 - brushSizeInTerms);
							}
						}
					}
				}
			}

			activeTerrainData.SetAlphamaps((int)v.x, (int)v.z, splatmapData);
		}
	}
}
