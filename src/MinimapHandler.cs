using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Minimap UI handler: tracks hover, moves the camera on left-button drags, and shows one flashing
/// flare at a time.
/// </summary>
public class MinimapHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler
{
	/// <summary>
	/// One flare icon. LerpTimer only advances for attack flares, where it drives the shrink.
	/// </summary>
	protected class MinimapFlare
	{
		public GameObject MinimapObject;
		public bool IsAttackFlare;
		public float LerpTimer;
	}

    public bool bMouseIsOnMap;
    public Rect pixelSize;
    protected Vector3 vlastworldspaceposition;
    /// <summary>
    /// Seconds since the latest flare appeared. Each new flare resets it, and once it passes
    /// flarePulseTime all flares are cleared.
    /// </summary>
    protected float flarePulseTimer;
    protected List<MinimapHandler.MinimapFlare> aActualIconObjects = new List<MinimapFlare>();
    /// <summary>
    /// A value of zero or less turns off flashing, shrinking and expiry in Update.
    /// </summary>
    protected float flarePulseTime = 3.0f;
    protected float flarePulseInterval = 0.25f;
    private Vector3 flareIconSize = new Vector3(30.0f, 30.0f, 30.0f);
    /// <summary>
    /// Attack flares start at this scale and shrink toward flareIconSize over flareLerpTime
    /// seconds.
    /// </summary>
    private Vector3 maxflareIconSize = new Vector3(1500.0f, 1500.0f, 1500.0f);
    protected float flareLerpTime = 0.5f;

    private RectTransform _minimapRectTransform;
    private AudioSource _audioSource;
    private AudioClip _flareAudioClip;

    private UnityEngine.UI.RawImage m_tileImage;

	/** The graphic that represents the contents of the tile */
	public RawImage tileImage
	{
		// Cached on first access. It stays null if the object has no RawImage.
		get
		{
			if (m_tileImage == null)
			{
				m_tileImage = GetComponent<RawImage>();
			}
			return m_tileImage;
		}
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
        bMouseIsOnMap = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        bMouseIsOnMap = false;
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    /** Given the local position of the map, return the equivalent position within the world space. */
	public Vector3 GetWorldSpaceMinimapPosition()
	{
		// First, take the mouse position and figure out the normalized position in viewport space.
		// This only works because anchor min/max positions are 0 or 1, and there is no pivot offset.
		if (_minimapRectTransform == null)
		{
			_minimapRectTransform = GetComponent<RectTransform>();
		}
		Vector2 vPixelPositionOnMap = Vector2.zero;
		// Returns zero when the mouse cannot be projected onto the minimap rectangle.
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_minimapRectTransform, Input.mousePosition, null, out vPixelPositionOnMap))
		{
			return Vector3.zero;
		}
		vPixelPositionOnMap.x /= this.tileImage.rectTransform.GetWidth();
		vPixelPositionOnMap.y /= this.tileImage.rectTransform.GetWidth();

        // Now figure out how this maps to the world, using the extents of the terrain.
        Vector3 vMapLocation = Vector3.zero;
        Vector3 vTerrainPosition = LevelGameState.Instance.oTerrain.transform.position;
        // Scales by the longer terrain side, so the minimap is treated as square. Example: on a
        // 1000 by 500 terrain, normalized 0.5 gives x = terrain.x + 500.
        vMapLocation.x = vTerrainPosition.x + Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z) * vPixelPositionOnMap.x;
		// On non-square terrain the shorter axis is shifted by half the size difference, which
		// centres it within the square map.
		if (LevelGameState.Instance.oTerrain.terrainData.size.x < LevelGameState.Instance.oTerrain.terrainData.size.z) // For a rectangular map we have to make sure that the size is still correct
		{
            vMapLocation.x += (LevelGameState.Instance.oTerrain.terrainData.size.x - LevelGameState.Instance.oTerrain.terrainData.size.z) / 2.0f;
		}

        Vector3 vTerrainPosition2 = LevelGameState.Instance.oTerrain.transform.position;
        vMapLocation.z = vTerrainPosition2.z + Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z) * vPixelPositionOnMap.y;
		if (LevelGameState.Instance.oTerrain.terrainData.size.z < LevelGameState.Instance.oTerrain.terrainData.size.x) // For a rectangular map we have to make sure that the size is still correct
		{
            // On a 1000 by 500 terrain the shift is (500 - 1000) / 2 = -250, so normalized 0.5
            // gives 500 - 250 = 250, the middle of the short side.
            vMapLocation.z += (LevelGameState.Instance.oTerrain.terrainData.size.z - LevelGameState.Instance.oTerrain.terrainData.size.x) / 2.0f;
		}

        // Set the Y to match the current camera height.
        if ((bool)WarpartyPlayer.Local && (bool)WarpartyPlayer.Local.oRenderingManager)
        {
            // Without a local player or rendering manager, y stays zero.
            vMapLocation.y = WarpartyPlayer.Local.oRenderingManager.fActualCameraHeight;
        }

		return vMapLocation;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			GameCamera.Instance.SetPositionViaMinimap(GetWorldSpaceMinimapPosition(), true, true);
		}
	}

    /// <summary>
    /// When a flare is shown we need to handle the animations and timings
    /// and play the matching flare sound
    /// </summary>
    /// <param name="position"></param>
    /// <param name="isAttackFlare"></param>
    public void ShowFlareOnMiniMap(Vector3 position, bool isAttackFlare)
    {
        // The local player is needed for the icon height and the faction sounds.
        if (!WarpartyPlayer.Local)
        {
            return;
        }
        // Drops the oldest flare before adding a new one. Since every call does this, the list
        // holds at most one flare.
        if (this.aActualIconObjects.Count > 0)
        {
            GameObject go = this.aActualIconObjects[0].MinimapObject;
            this.aActualIconObjects.RemoveAt(0);
            Destroy(go);
        }

        // Actually show the flare
        Vector3 vIconposition = position;
        // Placed one unit above the minimap icon height.
        vIconposition.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight + 1;
        var ic = Instantiate(Data.LocalGameSettings.oMinimapQuad, vIconposition, Data.LocalGameSettings.oMinimapQuad.transform.rotation);
        ic.name = "minimapFlareIcon_" + this.gameObject.name;
        ic.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);

        // Attack flares are effector then normal ones, to simplify they are just really big
        if (isAttackFlare)
        {
            ic.transform.localScale = this.maxflareIconSize;
        }
        else
        {
            ic.transform.localScale = this.flareIconSize;
        }

        Material m = new Material(Data.LocalGameSettings.oMinimapIconShader);
        m.SetTexture("_MainTex", Data.LocalGameSettings.minimapFlareIcon);
        m.SetColor("_TeamColor", Color.red);

        var tc = ic.GetComponent<Renderer>();
        if ((bool)tc)
        {
            tc.material = m;
        }

        // LerpTimer starts at zero, so an attack flare starts shrinking on the next Update.
        this.aActualIconObjects.Add(new MinimapFlare() { MinimapObject = ic, IsAttackFlare = isAttackFlare });

        // reset the pulsing
        this.flarePulseTimer = 0.0f;

        // Now play a sound
        if (!isAttackFlare)
        {
            // Attack flares play an attack sound plus chieftain dialogue. Normal flares play only
            // the flare sound.
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None,
                    SoundDataCollection.SoundType.ST_FlareSound, DinoType.DT_None, PowerType.PT_None,
                    WarpartyPlayer.Local.GetFactionType());
        }
        else
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None,
                    SoundDataCollection.SoundType.ST_FlareAttackSound, DinoType.DT_None, PowerType.PT_None,
                    WarpartyPlayer.Local.GetFactionType());

            // Play dialogue when an important flare is set
            EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None,
                SoundDataCollection.SoundType.ST_FactionAttackSound, DinoType.DT_None, PowerType.PT_None,
                WarpartyPlayer.Local.GetFactionType());
        }
    }

    private void Update()
    {
        if (flarePulseTime > 0.0f)
        {
            if (this.aActualIconObjects.Count > 0)
            {
                // The previous timer is kept so that a crossing of a pulse-interval boundary can
                // be detected.
                float pulsetimer = this.flarePulseTimer;
                this.flarePulseTimer += Time.deltaTime;

                // Handle flashing
                for (int i = this.aActualIconObjects.Count - 1; i >= 0; i--)
                {
                    // Icons destroyed elsewhere compare as null and are dropped. The loop runs
                    // backwards so that removing one does not skip the next.
                    if (!this.aActualIconObjects[i].MinimapObject)
                    {
                        this.aActualIconObjects.RemoveAt(i);
                        continue;
                    }
                    // The remainder drops when the timer passes a multiple of the interval.
                    // Example at 0.25: going from 0.24 to 0.26 compares 0.24 > 0.01, so icons
                    // toggle about four times a second.
                    if ((pulsetimer % (this.flarePulseInterval)) > (this.flarePulseTimer % (this.flarePulseInterval)))
                    {
                        this.aActualIconObjects[i].MinimapObject.SetActive(!this.aActualIconObjects[i].MinimapObject.activeSelf);
                    }
                }

                // Attack flares shrink when they appear
                foreach (MinimapFlare flare in this.aActualIconObjects)
                {
                    if (flare.IsAttackFlare)
                    {
                        flare.LerpTimer += Time.deltaTime;
                        // Lerps from the current scale, and t reaches 1 after flareLerpTime (0.5
                        // s). From then on the icon is exactly flareIconSize.
                        flare.MinimapObject.transform.localScale = Vector3.Lerp(flare.MinimapObject.transform.localScale, this.flareIconSize, flare.LerpTimer / this.flareLerpTime);
                    }
                }

                // After flarePulseTime (3 s) with no new flare, every flare is destroyed.
                if (this.flarePulseTimer > this.flarePulseTime)
                {
                    while (this.aActualIconObjects.Count > 0)
                    {
                        GameObject go = this.aActualIconObjects[0].MinimapObject;
                        this.aActualIconObjects.RemoveAt(0);
                        Destroy(go);
                    }
                }
            }
        }
    }
}
