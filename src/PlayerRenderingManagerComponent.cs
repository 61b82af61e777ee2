using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;


[RequireComponent( typeof( WarpartyPlayer ) )]
public class PlayerRenderingManagerComponent : WarpartyNetworkBehaviour
{
	private Camera dynamicFogOfWarCamera;
	private Camera staticFogOfWarCamera;
	private CustomRenderTexture staticFogOfWarTex;
	private RenderTexture dynamicFogOfWarTex;

	private static Texture2D _whitePixel;
	private static Texture2D _blackPixel;

	private Camera _minimapCamera;
	private GameObject _minimapQuad;

	/// <summary>
	/// Fog and minimap content live on their own layers so each camera can cull to exactly what it
	/// needs; each mask is one bit shifted by the layer number.
	/// </summary>
	public static int iStaticFogLayer = 30; //we need to use nonbelnding layer https://forum.unity.com/threads/post-processing-is-there-any-way-to-mask-out-objects-without-rendertextures.633082/#post-6348368
	public static int iStaticFogCullMask = 1 << iStaticFogLayer;
	public static int iDynamicFogLayer = 27;
	public static int iDynamicFogCullMask = 1 << iDynamicFogLayer;
	public static int iMinimapLayer = 29; //this layer only gets rendered to minimap. not to surfaces
	public static int iMinimapCullMask = 1 << iMinimapLayer;
	public static int iEntityLayer = 28;
	public static int iEntityCullMask = 1 << iEntityLayer;


	[Header("Layering and height settings")]
	public int iFogAndCameraCompositionHeight = 25;

	public int iMinimapIconHeight = 10;

	//returns the height above the terrain for the camera & the fogofwar
	public float fActualCameraHeight
	{
		// Sits iFogAndCameraCompositionHeight above the top of the terrain, so cameras and the
		// projector look down over everything on it.
		get
		{
			return LevelGameState.Instance.oTerrain.transform.position.y
				   + LevelGameState.Instance.oTerrain.terrainData.size.y
				   + iFogAndCameraCompositionHeight;
		}
	}

	public float fActualMinimapQuadHeight
	{
		// Sits the same distance below the terrain base, so the minimap quad is under all
		// geometry.
		get
		{
			return LevelGameState.Instance.oTerrain.transform.position.y - iFogAndCameraCompositionHeight;
		}
	}

	public float fActualMinimapIconHeight
	{
		get
		{
			return LevelGameState.Instance.oTerrain.transform.position.y - iMinimapIconHeight;
		}
	}

	public RenderTexture oMinimapTex
	{
		get;

		protected set;
	}

	public Projector oFogOfWarProjector 
	{ 
		get; 
		protected set; 
	}

	public static bool UseStaticFoW
	{
		get
		{
			return GameState.campaignMode;
		}
	}

	public Texture2D oEntitiesOnlytexture
	{
		get
		{
			return  whitePixel;
		}
	}


	/// <summary>
	/// Created once on first use and shared by every instance; used in place of a static fog
	/// texture when there is none.
	/// </summary>
	public static Texture2D whitePixel
	{
		get
		{
			if( _whitePixel == null )
			{
				_whitePixel = new Texture2D( 1, 1 );
				_whitePixel.SetPixel( 0, 0, Color.white );
				_whitePixel.Apply();
			}

			return _whitePixel;
		}
	}

	public static Texture2D BlackPixel
	{
		get
		{
			if( _blackPixel == null )
			{
				_blackPixel = new Texture2D( 1, 1 );
				_blackPixel.SetPixel( 0, 0, Color.black );
				_blackPixel.Apply();
			}

			return _blackPixel;
		}
	}

	public void Init()
	{
		CreateFogOfWar();

		CreateMinimap();
	}

	/// <summary>
	/// Rebuilds from scratch: any previous minimap camera and quad are destroyed first. All
	/// required assets are checked up front and reported in one message; any failure is only
	/// logged, leaving no minimap.
	/// </summary>
	public void CreateMinimap( bool fogged = true )
	{
		try
		{
			//first destroy old minimap and quad
			if( _minimapCamera != null )
			{
				Destroy( _minimapCamera.gameObject );
				Destroy( _minimapQuad );
			}

			string sMissingObjects = string.Empty;
			//check the needed objects/references
			if( WarpartySettings == null )
            {
				sMissingObjects += "Could not find warpartysettings? \n";
            }
            else
            {
				if( WarpartySettings.oMinimapCamera == null )
				{
					sMissingObjects += "Could not find prefab for minimap camera. Are you sure it is assigned? \n";
				}
				if( WarpartySettings.oMinimapQuad == null )
				{
					sMissingObjects += "Could not find prefab for minimap quad. Are you sure it is assigned? \n";
				}

				if( WarpartySettings.oMiniMapShader == null )
				{
					sMissingObjects += "Could not find prefab for minimap shader. Are you sure it is assigned? \n";
				}
			}

			// The static fog texture is only needed in campaigns, since elsewhere a white pixel
			// stands in.
			if( GameState.campaignMode && staticFogOfWarTex == null )
			{
				sMissingObjects += "Could not find static fog of war tex? \n";
			}
			if( dynamicFogOfWarTex == null )
			{
				sMissingObjects += "Could not find dynamic fog of war tex? \n";
			}

			if( LevelGameState.Instance == null )
            {
				sMissingObjects += "Could not find levelgamestate? \n";
			}
            else
            {
				if( LevelGameState.Instance.MapManager == null )
				{
					sMissingObjects += "Could not find mapmanager? \n";
				}
                else
                {
					if( LevelGameState.Instance.MapManager.oFogTexture == null )
					{
						sMissingObjects += "Could not find texture for minimap fog. Are you sure it is assigned? \n";
					}
					if( LevelGameState.Instance.MapManager.oMinimapTexture == null )
					{
						sMissingObjects += "Could not find texture for minimap. Are you sure it is assigned? \n";
					}
				}

				if( LevelGameState.Instance.oTerrain == null )
				{
					sMissingObjects += "Could not find terrain? \n";
				}
			}

			if( sMissingObjects != string.Empty )
            {
				throw new Exception( "Could not find one or several of base assets needed to construct minimap: \n" + sMissingObjects );
			}

			//create the minimapCamera
			GameObject goMinimapCamObject = GameObject.Instantiate( WarpartySettings.oMinimapCamera, LevelGameState.Instance.oTerrain.transform.position + new Vector3( LevelGameState.Instance.oTerrain.terrainData.size.x / 2f, fActualCameraHeight - LevelGameState.Instance.oTerrain.transform.position.y, LevelGameState.Instance.oTerrain.terrainData.size.z / 2f ), Quaternion.Euler( 90f, 0f, 0f ) );
			if( goMinimapCamObject == null )
			{
				throw new Exception( "Minimap camera creation failed" );
			}

			_minimapCamera = goMinimapCamObject.GetComponent<Camera>();

			if( _minimapCamera == null )
			{
				throw new Exception( "Could not find camera component on minimap camera object. Are you sure the prefab has a camera component?" );
			}

			//create the quad
			_minimapQuad = GameObject.Instantiate( WarpartySettings.oMinimapQuad, LevelGameState.Instance.oTerrain.transform.position + new Vector3( LevelGameState.Instance.oTerrain.terrainData.size.x / 2f, fActualMinimapQuadHeight - LevelGameState.Instance.oTerrain.transform.position.y, LevelGameState.Instance.oTerrain.terrainData.size.z / 2f ), WarpartySettings.oMinimapQuad.transform.rotation );

			if( _minimapQuad == null )
			{
				throw new Exception( "Minimap quad creation failed" );
			}

			_minimapQuad.transform.name = "minimapQuad_Player";
			_minimapQuad.transform.SetParent( LevelGameState.Instance.MiniMapQuadParent.transform );

			// Both minimap and fog use the larger terrain side as a square extent, so a 200 by 100
			// terrain is covered by a 200 square and the camera's orthographic size becomes 100.
			float fSize = Mathf.Max( LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z );

			//set the size of the quad to the size of the terrain
			_minimapQuad.transform.localScale = new Vector3( fSize, fSize, fSize ); 

			Material mMinimapMat = new Material( WarpartySettings.oMiniMapShader );

			if( mMinimapMat == null )
			{
				throw new Exception( "Minimap material creation failed" );
			}

			//apply textures to the minimap shader
			if( fogged )
            {
				GetfoggedMinimapTextures( ref mMinimapMat );

			}
            else
            {
				GetUnfoggedMinimapTextures( ref mMinimapMat );
			}

			//apply the material on the quad
			_minimapQuad.GetComponent<Renderer>().material = mMinimapMat;

			//set the size of the camera
			_minimapCamera.orthographicSize = fSize / 2f;

			// RGB565 is taken when the platform supports it; otherwise the default format is used.
			if( SystemInfo.SupportsRenderTextureFormat( RenderTextureFormat.RGB565 ) )
			{
				oMinimapTex = new RenderTexture( WarpartySettings.iMinimapRenderingResolution, WarpartySettings.iMinimapRenderingResolution, 16, RenderTextureFormat.RGB565 );
			}
			else
			{
				oMinimapTex = new RenderTexture( WarpartySettings.iMinimapRenderingResolution, WarpartySettings.iMinimapRenderingResolution, 16 );
			}
			_minimapCamera.targetTexture = oMinimapTex;
		}
		catch( Exception oException )
		{
			Debug.LogError( "Something went wrong while attempting to create the minimap: \n" + oException.Message );
		}
	}

	public void CreateMinimapTextureWithoutFog()
	{
		CreateMinimap( false );
	}


	private void GetfoggedMinimapTextures( ref Material minimapMat )
	{
		minimapMat.SetTexture( "_FogTexture", BlackPixel );
		minimapMat.SetTexture( "_MiniMapTex", LevelGameState.Instance.MapManager.oMinimapTexture );
		if( GameState.campaignMode )
		{
			minimapMat.SetTexture( "_StaticFogTex", staticFogOfWarTex );
		}
		else
		{
			minimapMat.SetTexture( "_StaticFogTex", whitePixel );
		}

		minimapMat.SetTexture( "_DynamicFogTex", dynamicFogOfWarTex );
	}

	private void GetUnfoggedMinimapTextures( ref Material minimapMat )
	{
		minimapMat.SetTexture( "_FogTexture", null );
		minimapMat.SetTexture( "_MiniMapTex", LevelGameState.Instance.MapManager.oMinimapTexture );
		minimapMat.SetTexture( "_StaticFogTex", null );
		minimapMat.SetTexture( "_DynamicFogTex", null );
	}

	private void CreateFogOfWar()
	{
		try
		{
			GameObject goFogOfWarObject = new GameObject( "FogOfWarProjector" );
			goFogOfWarObject.transform.rotation = Quaternion.LookRotation( Vector3.down );
			goFogOfWarObject.transform.position = LevelGameState.Instance.oTerrain.transform.position + new Vector3( LevelGameState.Instance.oTerrain.terrainData.size.x / 2f, fActualCameraHeight - LevelGameState.Instance.oTerrain.transform.position.y, LevelGameState.Instance.oTerrain.terrainData.size.z / 2f );

			if( GameState.campaignMode )
			{
				staticFogOfWarCamera = goFogOfWarObject.AddComponent<Camera>();
				staticFogOfWarCamera.orthographic = true;
				staticFogOfWarCamera.backgroundColor = Color.black;

				//clear flags must be solid color else abilities won't work for some reason. better ask first: https://gamedev.stackexchange.com/questions/83804/how-unity-can-render-a-bunch-of-cameras-seamlessly
				staticFogOfWarCamera.clearFlags = CameraClearFlags.SolidColor;
				// The static camera sees both the dynamic and static fog layers, so areas revealed
				// by either feed the persistent fog.
				staticFogOfWarCamera.cullingMask = iDynamicFogCullMask | iStaticFogCullMask; //slo clear out the static and dynamic fow layers
				staticFogOfWarCamera.useOcclusionCulling = false;
				staticFogOfWarCamera.renderingPath = RenderingPath.Forward;
			}

			Projector projector = goFogOfWarObject.AddComponent<Projector>();
			projector.orthographic = true;
			// The projector must not draw on the fog layers, or the fog would be projected onto
			// the very objects that produce it.
			projector.ignoreLayers = iDynamicFogCullMask | iStaticFogCullMask;

			//create the dynamic fog of war camera
			GameObject goFogOfWarCamera = new GameObject( "Dynamic Fog of War Camera" );
			goFogOfWarCamera.transform.rotation = Quaternion.LookRotation( Vector3.down );
			goFogOfWarCamera.transform.position = LevelGameState.Instance.oTerrain.transform.position + new Vector3( LevelGameState.Instance.oTerrain.terrainData.size.x / 2f, fActualCameraHeight - LevelGameState.Instance.oTerrain.transform.position.y, LevelGameState.Instance.oTerrain.terrainData.size.z / 2f );
			dynamicFogOfWarCamera = goFogOfWarCamera.AddComponent<Camera>();
			dynamicFogOfWarCamera.orthographic = true;
			dynamicFogOfWarCamera.useOcclusionCulling = false;
			dynamicFogOfWarCamera.allowMSAA = false;
			dynamicFogOfWarCamera.allowHDR = false;
			dynamicFogOfWarCamera.backgroundColor = Color.black;
			dynamicFogOfWarCamera.renderingPath = RenderingPath.Forward;
			//clear flags must be solid color else abilities won't work for some reason. better ask first: https://gamedev.stackexchange.com/questions/83804/how-unity-can-render-a-bunch-of-cameras-seamlessly
			dynamicFogOfWarCamera.clearFlags = CameraClearFlags.SolidColor;
			dynamicFogOfWarCamera.cullingMask = iDynamicFogCullMask;

			//for some reason setting the size and aspect here works wayyy better than doing it down there
			//TIL: best to let camera calculate its own stuff https://forum.unity.com/threads/camera-recalculates-projection-matrix-if-aspect-is-set.354008/
			float fSize = Mathf.Max( LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z );

			//setup of the render textures and custom render textures
			RenderTexture tempDynamicFoWRT;
			if( GameState.campaignMode )
			{
				// static fog of war camera
				staticFogOfWarCamera.orthographicSize = fSize / 2f;
				staticFogOfWarCamera.aspect = 1f;

				// The aspect was set to 1 just above, so this texture is square at
				// iFogOfWarResolution.
				tempDynamicFoWRT = new RenderTexture( WarpartySettings.iFogOfWarResolution, ( int )( WarpartySettings.iFogOfWarResolution * staticFogOfWarCamera.aspect ), 16 );
				tempDynamicFoWRT.Create();
				staticFogOfWarCamera.targetTexture = tempDynamicFoWRT;

				// The static fog is a double-buffered custom render texture in realtime mode whose
				// shader reads the static camera image through _Tex, so revealed areas can stay
				// revealed; it starts as black.
				staticFogOfWarTex = new CustomRenderTexture( WarpartySettings.iFogOfWarResolution, WarpartySettings.iFogOfWarResolution, RenderTextureFormat.RFloat );
				staticFogOfWarTex.doubleBuffered = true;
				staticFogOfWarTex.updateMode = CustomRenderTextureUpdateMode.Realtime;
				staticFogOfWarTex.material = new Material( WarpartySettings.StaticFogOfWarCustomRendertextureShader );
				staticFogOfWarTex.material.SetTexture( "_Tex", tempDynamicFoWRT );
				staticFogOfWarTex.anisoLevel = 0;
				staticFogOfWarTex.depth = 0;
				staticFogOfWarTex.initializationMode = CustomRenderTextureUpdateMode.OnDemand;
				staticFogOfWarTex.initializationSource = CustomRenderTextureInitializationSource.TextureAndColor;
				staticFogOfWarTex.initializationColor = Color.black;
				staticFogOfWarTex.initializationTexture = BlackPixel;
				staticFogOfWarTex.Initialize();
			}

			//dynamic fog of war stuff
			dynamicFogOfWarCamera.orthographicSize = fSize / 2f;
			dynamicFogOfWarCamera.aspect = 1f;

			// The projector shows the dynamic fog texture, so its orthographic size and aspect
			// must stay equal to the dynamic camera's or the fog lands offset or stretched over
			// the map.
			projector.orthographicSize = fSize / 2f; //this has to be the same as the dynamic camera as the dynamic camera is only for the projector
			projector.aspectRatio = 1f;

			// The projector reaches from the camera height down to the minimap quad height, so the
			// far plane is their difference: terrain top plus iFogAndCameraCompositionHeight,
			// minus terrain base minus it again. A terrain at y 0 with height 100 and composition
			// height 25 gives 125 - (-25) = 150.
			projector.farClipPlane = fActualCameraHeight - fActualMinimapQuadHeight;
			dynamicFogOfWarTex = new RenderTexture( WarpartySettings.iFogOfWarResolution, ( int )( WarpartySettings.iFogOfWarResolution * dynamicFogOfWarCamera.aspect ), 16 );
			dynamicFogOfWarCamera.targetTexture = dynamicFogOfWarTex;


			//this material contains the texture that the projector displays
			Material m = new Material( WarpartySettings.mFogOfWarProjectorMaterial ); //we need one material per level, otherwise the settings are carryed over to the next level

			//set the custom rendertexture we generate from the two camera textures
			if( GameState.campaignMode )
			{
				m.SetTexture( "_StaticVisionTex", staticFogOfWarTex );
			}
			else
			{
				m.SetTexture( "_StaticVisionTex", whitePixel );
			}

			//this is our brushing texture, which shows all the entities i left behind to do the dynamicFoW
			m.SetTexture( "_RealVisionTex", dynamicFogOfWarTex );

			//border size for fading out towards the outside of the map
			//normalize the border to the terrain size.
			m.SetFloat( "_HorizontalBlackBorderFade", WarpartySettings.fBorderSize / LevelGameState.Instance.oTerrain.terrainData.size.x ); //we only have one value now :s
			m.SetFloat( "_VerticalBlackBorderFade", WarpartySettings.fBorderSize / LevelGameState.Instance.oTerrain.terrainData.size.z ); //we only have one value now :s
			m.SetFloat( "_MapAspectRatio", LevelGameState.Instance.oTerrain.terrainData.size.x / LevelGameState.Instance.oTerrain.terrainData.size.z );

			//and passing the material to the projector
			projector.material = m;

			StartCoroutine(BlackoutCamera());

			//store a reference to the projector for later use
			oFogOfWarProjector = projector;

			// Fog is only off with the full vision lobby setting; the projector and the static
			// camera follow the same flag.
			bool bFogOfWarEnabled = LobbySettingsHook.FogOfWar != LobbySettingsHook.FogOfWarType.FOWT_Full_Vision;
			ToggleFogOfWar( bFogOfWarEnabled );
			ToggleStaticFOWCamera( bFogOfWarEnabled );
		}
		catch( Exception e )
		{
			Debug.LogError( "We failed to create the fog of war: " + e.Message + " at " + e.StackTrace );
			// Any failure while building fog stops the local player from joining instead of
			// playing without fog.
			WarpartyPlayer.Local.GetComponent<HumanPlayer>().PreventPlayerFromJoining();
		}
	}

	/// <summary>
	/// Only in campaigns: forces the static fog texture back to black. Updates stay on demand
	/// across the waits, Initialize runs after two frames, one manual Update follows, and only then
	/// does realtime updating resume, so the texture starts from black and not from stale content.
	/// </summary>
	public IEnumerator BlackoutCamera()
	{
		if(GameState.campaignMode)
		{
			staticFogOfWarCamera.clearFlags = CameraClearFlags.SolidColor;
			staticFogOfWarCamera.backgroundColor = Color.black;
			staticFogOfWarTex.updateMode = CustomRenderTextureUpdateMode.OnDemand;
			staticFogOfWarTex.initializationMode = CustomRenderTextureUpdateMode.OnDemand;
			staticFogOfWarTex.initializationSource = CustomRenderTextureInitializationSource.TextureAndColor;
			staticFogOfWarTex.initializationColor = Color.black;
			staticFogOfWarTex.initializationTexture = BlackPixel;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			staticFogOfWarTex.Initialize();
			yield return new WaitForEndOfFrame();

			staticFogOfWarTex.Update();
			staticFogOfWarTex.updateMode = CustomRenderTextureUpdateMode.Realtime;
		}
	}

	//for ease of use we add toggle functions, which are public, so we can call it from other scripts
	public void ToggleFogOfWar()
	{
		if(oFogOfWarProjector != null)
		{
			oFogOfWarProjector.enabled = !oFogOfWarProjector.enabled;
		}
	}

	public void ToggleFogOfWar( bool toggle )
	{
		if( oFogOfWarProjector != null )
		{
			oFogOfWarProjector.enabled = toggle;
		}
	}

	/// <summary>
	/// Outside campaigns, or when disabled, the projector gets a white pixel so the static fog has
	/// no effect.
	/// </summary>
	public void ToggleStaticFOWCamera( bool enable )
	{
		if( GameState.campaignMode )
		{
			staticFogOfWarCamera.enabled = enable;

			if( enable )
			{
				oFogOfWarProjector.material.SetTexture( "_StaticVisionTex", staticFogOfWarTex );
				//we could dispose everything at this point. but we don't. Also interesting:
				//Re-enabling the script doesn't restart the render texture update from the beginning - the updates just continue from where they were disabled.
				//To restart (reinitialize) the texture call Initialize
			}
		}

		//when no static fog of war, disable use
		if( !GameState.campaignMode || !enable )
		{
			oFogOfWarProjector.material.SetTexture( "_StaticVisionTex", whitePixel );
		}
	}

	/// <summary>
	/// Destroys the fog objects by name before rebuilding.
	/// </summary>
	public void RefreshFogOfWar()
	{
		GameObject go = GameObject.Find( "FogOfWarProjector" );
		if( go )
		{
			Destroy( go );
		}

		GameObject goD = GameObject.Find( "Dynamic Fog of War Camera" );
		if( goD )
		{
			Destroy( goD );
		}

		CreateFogOfWar();
	}

	/// <summary>
	/// Without a projector the fog counts as off.
	/// </summary>
	public bool IsFogOfWarEnabled()
	{
		if( oFogOfWarProjector == null )
		{
			return false;
		}
		return oFogOfWarProjector.enabled;
	}
}
