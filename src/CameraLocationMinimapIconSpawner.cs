/*
 * Places a minimap icon that follows this object's transform. Each SetPosition moves the object
 * and rebuilds the icon through RefreshMinimapIcons. That method destroys the previous icon and
 * its material, instantiates the shared minimap quad at the rendering manager's icon height under
 * the level's minimap parent, and gives it a fresh material and a BoneTracker pointed at this
 * transform.
 */
using System.Linq;
using UnityEngine;

public class CameraLocationMinimapIconSpawner : MonoBehaviour
{
	#region Properties

    public bool bMinimapIconSizeIsConstant;

    public Vector3 vMinimapIconSize = new Vector3(5.0f, 5.0f, 5.0f);

    public Texture2D oMinimapTexOverride;

    public bool bOverrideIconColor;

    public Color cIconColourOverride = Color.white;
	
    private BoneTracker _minimapIcon;
    protected BoneTracker oMinimapIcon
    {
        get
        {
            return _minimapIcon;
        }
        set
        {
            _minimapIcon = value;
        }
    }


	#endregion

    public void SetPosition(Vector3 position)
    {
        this.transform.position = position;
        RefreshMinimapIcons();
    }

    public void RefreshMinimapIcons()
    {
        if(oMinimapIcon != null)
        {
            // The material was created with new Material below, so it has to be destroyed on its
            // own; destroying the icon GameObject alone would leave it behind.
            GameObject.Destroy(oMinimapIcon.oRenderer.sharedMaterial);
            GameObject.Destroy(oMinimapIcon.gameObject);
        }
        
        Vector3 spawnPos = this.transform.position;
        spawnPos.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight;
        GameObject minimapIconGO = (GameObject)GameObject.Instantiate(Data.LocalGameSettings.oMinimapQuad,
                                                         spawnPos,
                                                         Data.LocalGameSettings.oMinimapQuad.transform.rotation);
        minimapIconGO.name = "minimapIcon";
        minimapIconGO.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);

        if (bMinimapIconSizeIsConstant)
        {
            // Size scales with the larger terrain side: a size of 5 on a 1000-unit terrain gives 5
            // / 100 * 1000 = 50.
            minimapIconGO.transform.localScale = (vMinimapIconSize/100.0f) * Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z);
        }
        else
        {
            minimapIconGO.transform.localScale = vMinimapIconSize;
        }

        Material minimapIconMat = new Material(Data.LocalGameSettings.oMinimapIconShader);
        minimapIconMat.SetTexture("_MainTex", oMinimapTexOverride != null ? oMinimapTexOverride : Data.LocalGameSettings.oDefaultMinimapIconTex);

		oMinimapIcon = minimapIconGO.AddComponent<BoneTracker>();
        oMinimapIcon.oRenderer.material = minimapIconMat;
		oMinimapIcon.oTransformTracker = this.transform;
        // The offset keeps the icon at minimap height above the tracked transform, e.g. an icon
        // height of 100 with the object at y 4 gives an offset of 96.
        oMinimapIcon.oOffset = new Vector3(0f, WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight - this.transform.position.y, 0f);
		oMinimapIcon.oRenderer.enabled = true;
    }
}
