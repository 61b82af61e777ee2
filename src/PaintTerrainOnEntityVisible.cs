/*
 * A one-shot coroutine. It waits for the level state, its loaded scene and the map manager, then
 * for the entity on this object to become visible. It then paints a splat texture onto the terrain
 * under it and removes itself. Start is empty, so PostLevelLoadedInit only runs when it is started
 * as a coroutine from elsewhere.
 */
using System.Collections;
using Photon;
using UnityEngine;

public class PaintTerrainOnEntityVisible : MonoBehaviour
{
    [Header("Terrain Alter settings")]
    public Texture2D oBrush;

    [Tooltip("adds a nonscaled value to the size")]
    public float fSizeOffset;

    public TerrainSplatmapDescriptor regularTerrainDescription;

    public TerrainSplatmapDescriptor arcticTerrainDescription;

    private void Start()
    {
    }

    public LocalGameSettings WarpartySettings
    {
        get
        {
            return Data.LocalGameSettings;
        }
    }

    public IEnumerator PostLevelLoadedInit()
    {
        while (LevelGameState.Instance == null || !LevelGameState.Instance.SceneIsLoaded || LevelGameState.Instance.MapManager == null)
        {
            yield return null;
        }
        BaseEntity attachedEntity = this.GetComponent<BaseEntity>();
        if (attachedEntity != null)
        {
            while (!attachedEntity.bIsVisible)
            {
                yield return null;
            }

            RuntimeTerrainModSupport terrainMod = LevelGameState.Instance.MapManager.Terrain.GetComponent<RuntimeTerrainModSupport>();
            // The terrain modifier is added on demand, so the first painter on a map creates the
            // component that later painters share.
            if (terrainMod == null)
            {
                terrainMod = LevelGameState.Instance.MapManager.Terrain.gameObject.AddComponent<RuntimeTerrainModSupport>();
            }

            // The arctic splatmap is used on ice maps, or for an owner of the FT_Mika faction on
            // maps marked as ice for that faction.
            bool isIce = LevelGameState.Instance.levelType.IsIceMap || (attachedEntity.HasOwner && attachedEntity.GetOwner().GetFactionType() == FactionType.FT_Mika && LevelGameState.Instance.levelType.IsIceForMika);
            // The brush size is the entity's diameter plus the unscaled offset; for example,
            // radius 3 and offset 1 give 7.
            terrainMod.PaintTerrain(this.transform.position, oBrush, isIce ? arcticTerrainDescription : regularTerrainDescription, (attachedEntity.Radius * 2) + fSizeOffset);
        }
        else
        {
            Debug.LogError("We failed to paint terrain because there was no entity attached");
        }

        // Only this component is destroyed, on both the painted path and the error path.
        Destroy(this);
    }
}
