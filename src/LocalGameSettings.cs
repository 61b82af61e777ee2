/*
 * Defines a ScriptableObject asset, created from the Data/GameSettings menu, that gathers
 * references to prefabs, materials, shaders, textures and cursor settings, plus tuning numbers for
 * input, construction, day and night, outlines, render queues, fog of war and the minimap. Apart
 * from two nested types and one static method, the class is serialized fields edited in the
 * Inspector. GetFriendFoeColor reads the shared Data.LocalGameSettings instance, the local player
 * and SettingsSave.Instance to pick a team color for a given player.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds non-changing settings that never leave a build, such as pathfinding settings and such
/// </summary>
[CreateAssetMenu(menuName = "Data/GameSettings", fileName = "Local Game Settings", order = 1)]
public class LocalGameSettings : ScriptableObject
{
	/// <summary>
	/// Chooses between two pathfinding backends; the active one is ePathSystem further down, which
	/// defaults to EPS_AStarProject.
	/// </summary>
	public enum EPathSystem { EPS_UnityNavmesh, EPS_AStarProject }

	/// <summary>
	/// Serializable lets Unity store this struct's fields inside the asset and show them in the
	/// Inspector; without it oDefaultVictoryConditions would not be saved.
	/// </summary>
	[System.Serializable]
	public struct VictoryConditions
	{
		public bool bFirstDayImmunity;
		public bool bDeathWithoutSettlementIsLoss;
	}

	[NotNull,Header("Large Dataobject references")]
	public CrowdControlParticleSettings oCrowdControlParticleSettings;

	[NotNull]
	public Texture2D oConstructionMarkerBoundingCircleTex;

	/// <summary>
	/// Because this is a struct, reading the field returns a copy, so setting a flag on that copy
	/// leaves the asset's defaults unchanged.
	/// </summary>
	public VictoryConditions oDefaultVictoryConditions;

	[NotNull]
	public GameObject oMoveClickIndicator;
	[NotNull]
	public GameObject AttackMoveClickIndicator;
	[NotNull]
	public GameObject PatrolMoveClickIndicator;

	public CursorSettings csCameraUpCursor;
	public CursorSettings csCameraDownCursor;
	public CursorSettings csCameraLeftCursor;
	public CursorSettings csCameraRightCursor;
	public CursorSettings csCameraUpperLeftCursor;
	public CursorSettings csCameraUpperRightCursor;
	public CursorSettings csCameraBottomLeftCursor;
	public CursorSettings csCameraBottomRightCursor;
	public CursorSettings csPointerCursor;
	public CursorSettings csNormalCursor;
	public CursorSettings csPatrolCursor;
	public CursorSettings csAttackMoveCursor;
	public CursorSettings csSelectCursor;
	public CursorSettings csAttackCursor;
	public CursorSettings csBuildCursor;
	public CursorSettings csGatherCursor;
	public CursorSettings csHoverOwnedUnitCursor;
	public CursorSettings csDropOffResourcesCursor;
	public CursorSettings csActiveAbilityFriendly;
	public CursorSettings csActiveAbilityEnemy;

	[NotNull]
	public Material oOutlineDummyMaterial;
	[NotNull,Header("Material References")]
	public Material oConstructionMarkerInvalidMat;
	[NotNull]
	public Material oConstructionMarkerValidMat;
	public Material oConstructionQueueBuildImageMat;

	/// <summary>
	/// Both Header attributes appear in the Inspector, so the group label and the subgroup label
	/// sit together above oModelFillShader.
	/// </summary>
	[Header("Shader references"),NotNull,Header("Filled Shader references")]
	public Shader oModelFillShader;
	[NotNull]
	public Shader oEmissiveModelFillShader;
	[NotNull]
	public Shader oCutoutModelFillShader;
	[NotNull]
	public Shader oEmissiveCutoutFillShader;

	[Header("Regular shaders"),NotNull]
	public Shader oModelShader;
	[NotNull]
	public Shader oModelCutoutShader;
	[NotNull]
	public Shader EntityModelEmissive;
	[NotNull]
	public Shader EntityModelTransparent;
	[NotNull]
	public Shader EntityModelEmissiveCutout;
	[NotNull,Header("Snow shaders")]
	public Shader TopFacingMasterMaterial;
	[NotNull]
	public Shader TopFacingMasterMaterialOpaque;

	[NotNull,Header("Exception Shaders")]
	public Shader CrystalShader;
	[NotNull]
	public Shader StillWaterShader;
	[NotNull]
	public Shader oReplacementShader;
	[NotNull]
	public Shader oStealthShader;

	[NotNull,Header("Outline Shaders")]
	public Shader oOutlineShader;
	[NotNull]
	public Shader oFillAndOutlineShader;
	[NotNull]
	public Shader oCutOutOutlineShader;
	[NotNull]
	public Shader oCutOutFillAndOutlineShader;

	[Header("UI related shaders"),NotNull]
	public Shader oTexProjShader;
	[NotNull]
	public Shader oMiniMapShader;

	[NotNull]
	public Shader oMinimapIconShader;

	[NotNull]
	public GameObject oFogOfWarCamera;
	[NotNull]
	public GameObject oFogOfWarRealtimeCamera;
	[NotNull]
	public Material mFogOfWarProjectorMaterial;
	[NotNull]
	public Material mAperturePlaneMaterial;
	public Mesh baseQuad;

	[NotNull]
	public Shader StaticFogOfWarCustomRendertextureShader;

	[NotNull]
	public GameObject oMinimapCamera;
	[NotNull]
	public GameObject oMinimapQuad;
	public Texture2D oDefaultMinimapIconTex;
	public Texture2D minimapFlareIcon;
	public string miniMapflareSoundID;

	[Header("Set team colors")]
	public Color playerColor;
	public Color allyColor;
	public Color enemyColor;

	[Header("Footsteps")]
	public Material footStepMaterial;

	// SHARED PLAYER SETTINGS
	[Header("Shared player settings")]
	public float fRayCastDistance = 1500;
	/// <summary>
	/// These initializers, like the others in the class, only seed a newly created or reset asset;
	/// values already saved in an existing asset take precedence over them.
	/// </summary>
	public float fTimeTillTrackMouse = 0.25f;
	public float fTimeBetweenCommandsWhilePressed = 0.25f;
	public int iSettlementConstructCost = 25;
	public float BuildingRotationSpeed = 10f;
	public float fStealthAlphaValue=0.5f;
	public float fTimeToRememberCommands=0.5f;
	public float fLatencyPollingInterval=0.5f;
	public float fSoundEffectPlayRange=40f;
	//units settings
	[Header("Chieftain settings")]
	public List<ChieftainSettings> oChieftainSettings = new List<ChieftainSettings>();

	//Construction settings
	[Header("Construction Settings")]
	public float fMinimumDistanceBetweenBuildings=1f;
	public bool bAllowFreeRangeBuilding=true;
	public Color cInvalidConstructionlocationColor = Color.red;
	public Color cValidConstructionlocationColor = Color.white;

	//Pathfinding settings
	[Header("Pathfinding settings")]
	public EPathSystem ePathSystem = EPathSystem.EPS_AStarProject;
	public float fNavmeshObstacleBorderIndent = 1;

	// Gameplay settings
	[Header("Gameplay settings")]
	public float fRunSpeedModifier = 1.5f;
	public float fRunVisionModifier = 0.5f;
	public float fRunCancelThreshhold = 0.05f;
	public float fRunEnergyCostPersecond = 1f;
	public bool bIsInWarpartymode = true;

	public float fProjectionSecondPerRotations=8;

	public float fSelectLineWidth=2;
	public List<Color> selectionLineColors=new List<Color>();
	public List<string> selectionLineColorNames=new List<string>();
	public Color cSelectionLineColor = new Color(0, 0, 0, 1);

	// Day/Night settings
	[Header("Day/Night settings")]
	public float fDayNightTransitionTime = 5f;
	public Color cAmbientNightlightColor = Color.gray;
	public float fAmbientNightlightIntensity = 0.75f;
	public float fDayNightCycleTime = 120f;
	public float fNightVisionMultiplier = 0.5f;

	//Input settings
	[Header("Cursor settings")]
	public float fTimeBetweenClicksForDoubleClick = 0.4f;
	public int fFramesBetweenClicksForDoubleClick = 2;
	public float mouseOverSize = 0.1f;
	public float fMouseOverDistance = 200.0f;

	//Outline settings
	[Header("Outline settings")]
	public List<Color> aPlayercolors = new List<Color>();
	public Color neutralAlliedEntityColor = Color.green;
	public Color neutralEntityColor = Color.white;
	public Color enemyEntityColor = Color.red;
	public float fEntityOutlineSize = 0.002f;
	public float fMouseOverOutlineSize = 0.004f;
	public float fSelectOutlineSize = 0.003f;
	public Color cOutlineColor = Color.black;
	public Color cFriendlyOutlineColor = Color.green;
	public Color cEnemyOutlineColor = Color.red;

	//Material settings
	[Header("Material Color settings")]
	public Color cMainColor = Color.white;

	//Render order queues
	[Header("Render Queue settings")]
	public int iEntityOutlineRenderQueue = 2497;
	/// <summary>
	/// Unity draws lower queue numbers first, so with these defaults the outline pass (2497)
	/// renders before the team mask (2498), and all of them come after the AlphaTest queue at 2450.
	/// </summary>
	public int iEntityTeamMaskMaterialRenderQueue = 2498;
	public int iEntityOtherMaterialRenderQueue = 2499;//Needs to be after the team outlines, not above
	/// <summary>
	/// The transparent entries continue at 2501 and 2502, still below Unity's Transparent queue of
	/// 3000, so they draw before standard transparent geometry.
	/// </summary>
	public int iEntityTransparentOutlineRenderQueue = 2501;
	public int iEntityTransparentTeamMaskRenderQueue = 2502;

	//Hide settings
	[Header("Fog of war prefabs")]
	public int iFogOfWarResolution = 2048;
	public float fBorderSize = 10.0f;
	public float fAdditionalRangeToReveal = 4.0f;
	public float fVisionSmoothingTime = 0.2f;
	public int iLoSPrecision = 16;
	public float fLoSUpdateInterval = 0.2f;
	public float fFogFadeOutTime = 0.500f;
	public float fFogFadeInTime = 0.500f;
	public float fDistanceMovedToUpdateVisionCutout = 1;

	public float fLosColliderPenetration=2f;
	

	[Header("Minimap settings")]
	/// <summary>
	/// Resolution of the minimap rendering surface
	/// </summary>
	public int iMinimapRenderingResolution = 512;

	/// <summary>
	/// Returns the default color if the player does not exist, or if friendfoe colors are off
	/// </summary>
	public static Color GetFriendFoeColor(WarpartyPlayer player, Color defaultColor) {
		// The method is static, so every color it returns comes from the shared
		// Data.LocalGameSettings asset, not from the instance it is declared on.
		if (WarpartyPlayer.Local != null)
		{
			// Spectators get the caller's default, whatever the friend-foe setting says.
			if (WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
			{
				return defaultColor;
			}
			// Team coloring needs a target player, an existing settings save and friendFoeColors
			// turned on; if any is missing, control drops to the final return.
			if (player != null && SettingsSave.Instance != null && SettingsSave.Instance.friendFoeColors)
			{
				// The AIPlayer cast excludes AI players even when they count as local, so they
				// fall through to the team comparison and get ally or enemy color.
				if (player.isLocalPlayer && player as AIPlayer == null)
				{
					return Data.LocalGameSettings.playerColor;
				}
				else if (player.iTeamID == WarpartyPlayer.Local.iTeamID)
				{
					// A shared team ID, e.g. both players on iTeamID 2, gives allyColor; any other
					// team gets enemyColor.
					return Data.LocalGameSettings.allyColor;
				}
				else
				{
					return Data.LocalGameSettings.enemyColor;
				}
			}
		}
		// With a local player present, this condition can only hold in cases already returned
		// above, so the result is defaultColor; without one, a HumanPlayer with authority gets
		// playerColor while friend-foe colors are on.
		return player != null && SettingsSave.Instance != null && SettingsSave.Instance.friendFoeColors && player as HumanPlayer != null && player.hasAuthority ? Data.LocalGameSettings.playerColor : defaultColor;
	}
}
