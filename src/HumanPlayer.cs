using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Manages inputs and actions taken by the player.
/// </summary>

[NetworkSettings(channel = 0)]
public partial class HumanPlayer : WarpartyPlayer
{
	#region UI Portrait Variables

	[NotNull]
	public Sprite LowHealth;
	[NotNull]
	public Sprite MediumHealth;
	[NotNull]
	public Sprite HighHealth;
	[NotNull]
	public Sprite MikaImage;
	[NotNull]
	public Sprite CharImage;
	[NotNull]
	public Sprite SageImage;

	private List<CameraLocationContent> _cameraLocations = new List<CameraLocationContent>();
	private List<string> _cameraCreateKeys = new List<string>();
	private List<string> _cameraJumpToKeys = new List<string>();
	#endregion

	[NotNull]
	public GameObject CameraLocationObject;

	public List<string> findMikaBuildingActions = new List<string>();

	public List<string> findCharBuildingActions = new List<string>();

	public List<string> findSageBuildingActions = new List<string>();

	private bool _achievementsUpdatedOnGameOver;
	private const float MINIMUM_GAMETIME_TO_REGISTER_ACHIEVEMENTS = 60.0f;

	private const int MAX_GROUP_AMOUNT = 10; // Later changes will need to be made to the UI in the ActionBar prefab to accommodate this change
	private float _maxTimeBetweenPressedToFocus = 0.25f;
	private int _maxFramesBetweenPressedToFocus = 10;

	/// <summary>
	/// -1 means no group key has been pressed yet.
	/// </summary>
	private int _previouslyPressedGroup = -1;
	private float _previouslyPressedTime = 0.0f;
	
	private float _lastMilitarySelectionTime = 0.0f;
	private float _lastMilitarySelectionFrame = 0.0f;

	private float _lastAllIdleSelectionTime = 0.0f;
	private float _lastAllIdleSelectionFrame = 0.0f;

	protected List<SequenceLines> _linesList = new List<SequenceLines>();

	public Material LineMaterial;
	public GameObject PlanePoint;
	private int _linesDrawn;

	private static bool _endTimeGot;
	private string _endGameResult;
	private static string _endTime;

	private const int MAX_CAMERA_LOCATIONS = 8; // Should be the same amount of camera location keys in SettingsMenu_Preference

	private Vector2 _screenSize;

	private bool _isRestarting;
	public static bool IsUsingPower;
	public static bool IsUsingAbility;
	public static bool IsUsingFriendlyAbility;
	public bool FlareClicked;
	public static Power LastUsedPower;
	public static UnitActiveAbility LastUsedActiveAbility;

	private bool IsHidden;
	private bool _hadConstructionAbilities;

	private GameObject _lightCursorObject;

	private bool _lightIsActive;
	private bool _issuingAttackMoveCommand;
	private bool _issuingPatrolMoveCommand;
	private bool _issuingRepairMoveCommand;
	private bool _wentDownToCancelConstruction;

	/// <summary>
	/// The view type of this player: a regular player or an observer.
	/// </summary>
	public ViewType viewType
	{
		get;
		private set;
	}

	private int _currentIndexInBuilding;
	private float _lastTimeChieftainButtonPress;

	private GameObject _canvas;
	private GameObject _dynamicCanvas;

	public DummyUIComponent DummyUIMouseoverTarget;
	private BaseEntity oLastSelectedEntity;
	private int iNextVillagersIndex;

	private List<List<BaseEntity>> _savedIdleVillagersGroups;

	public DummyUIComponent SelectedDummyUITarget;
	private MoveSpawnMarker _spawnMarker;
	private MoveSpawnMarker _attackMoveSpawnMarker;
	private MoveSpawnMarker _patrolMoveSpawnMarker;
	private GameCamera.EScrollType currentScrollType;
	private ScoreWindow _scoreWindow;
	public bool bWindowOpened;
	private bool playWalkingSound;
	private SoundType lastUsedType;
	private bool playSpiritWalkingSound;
	private int _lastGotGameTimeSeconds;
	private string _lastGotGameTimeString;

	private string _freecamSpeedValue = "INIT";
	private string _timeScaleValue = "INIT";

	private string[] _groupSelections = new string[]
	{
		"GroupSelect00", "GroupSelect01", "GroupSelect02", "GroupSelect03", "GroupSelect04",
		"GroupSelect05", "GroupSelect06", "GroupSelect07", "GroupSelect08", "GroupSelect09"
	};

	private string[] _toggleGroups = new string[]
	{
		"ToggleGroup00", "ToggleGroup01", "ToggleGroup02", "ToggleGroup03", "ToggleGroup04",
		"ToggleGroup05", "ToggleGroup06", "ToggleGroup07", "ToggleGroup08", "ToggleGroup09"
	};

	private string[] _addToGroups = new string[]
	{
		"AddToGroup00", "AddToGroup01", "AddToGroup02", "AddToGroup03", "AddToGroup04",
		"AddToGroup05", "AddToGroup06", "AddToGroup07", "AddToGroup08", "AddToGroup09"
	};

	private string[] _createUniqueGroups = new string[]
	{
		"CreateUniqueGroup00", "CreateUniqueGroup01", "CreateUniqueGroup02", "CreateUniqueGroup03", "CreateUniqueGroup04",
		"CreateUniqueGroup05", "CreateUniqueGroup06", "CreateUniqueGroup07", "CreateUniqueGroup08", "CreateUniqueGroup09"
	};

	private string[] _addToUniqueGroups = new string[]
	{
		"AddToUniqueGroup00", "AddToUniqueGroup01", "AddToUniqueGroup02", "AddToUniqueGroup03", "AddToUniqueGroup04",
		"AddToUniqueGroup05", "AddToUniqueGroup06", "AddToUniqueGroup07", "AddToUniqueGroup08", "AddToUniqueGroup09"
	};

	private bool _isRenderingUI = true;
	public float CurrentTimeScale = 1f;
	/// <summary>
	/// -1 means no idle villager group is selected.
	/// </summary>
	private int _idleVillagerGroupSelected = -1;
	private List<GameObject> _unitGameObjects = new List<GameObject>();

	/// <summary>
	/// Allows to set the viewType from external classes.
	/// </summary>
	/// <param name="viewType">
	/// The view type enum wanted to set.
	/// </param>
	public void SetViewType(ViewType viewType)
	{
		this.viewType = viewType;
	}

	public bool IsObserver
	{
		// Every view type except PLAYER counts as observer, including OBSERVER_SPECTATOR.
		get { return viewType != ViewType.PLAYER; }
	}

	public override bool IsAiPlayer()
	{
		return false;
	}

	#region Initialization

	protected override void Awake()
	{
		if (photonView.InstantiationData != null)
		{
			// The view type should be observer if the bool is true, otherwise the regular player view type
			SetViewType((bool)photonView.InstantiationData[9] == true ? ViewType.OBSERVER_SPECTATOR : ViewType.PLAYER);
		}

		// The view type is set before base.Awake runs, so base initialisation already sees it.
		base.Awake();

		if (viewType == ViewType.OBSERVER_SPECTATOR)
		{
			// Only OBSERVER_SPECTATOR gets team 255, which keeps it out of real team ids.
			iTeamID = 255;
		}

		_issuingPatrolMoveCommand = false;
		_issuingRepairMoveCommand = false;
		_issuingAttackMoveCommand = false;

		if (verboseLogging)
		{
			Debug.Log("HumanPlayer Awake Local = this " + Time.frameCount);
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		if (verboseLogging)
		{
			Debug.Log("Player OnStartServer()");
		}

		// The entity settings override file in the data folder, when there is one.
		string sEntitySettingsPath = System.IO.Path.Combine(Application.persistentDataPath, "EntitySettings.csv");
		oExternalEntitySettings = System.IO.File.Exists(sEntitySettingsPath) ? LoadExternalEntitySettings(sEntitySettingsPath) : null;

		if (!Registered)
		{
			WarpartyPUNRoomManager.RegisterGamePlayer(this);
		}

		// If it is campaign mode and there are 2 players/teams, the color must be initialized here to be friends
		if (GameLauncher.DIRECT_LOAD_LEVEL_NAME.Length > 0 && GameState.campaignMode)
		{
			// In direct-loaded campaign games the team id and colour come from the number of
			// players already registered, so the first player gets index 0 and the second gets 1.
			iTeamID = (byte) AllGamePlayers.Count();
			cPlayerColor = LocalGameSettings.GetFriendFoeColor(this, WarpartySettings.aPlayercolors.ElementAt(AllGamePlayers.Count())); // Setting the color here to make sure it is the right players color (first vs second)
		}
		else
		{
			cPlayerColor = LocalGameSettings.GetFriendFoeColor(this, cPlayerColor);
		}

		WarpartyPUNUtility.PUNInstantiate("Prefabs/Managers/FxManager", 0, null);
	}

	public override void PreStartClient()
	{
		base.PreStartClient();
	}

	private void OnApplicationQuit()
	{
		if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
		{
			if (PlayerProfileData.Instance)
			{
				PlayerProfileData.Instance.PunishmentSaveScore();
			}
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		if (verboseLogging)
		{
			Debug.Log("Player OnStartClient");
		}

		_hadConstructionAbilities = false;

		if (!Registered)
		{
			WarpartyPUNRoomManager.RegisterGamePlayer(this);
		}

		// Post-load init is started only once, for the local player and only before the level has
		// loaded.
		if (!s_levelHasLoaded && isLocalPlayer)
		{
			StartCoroutine(PostLevelLoadedInit());
		}

		// If it is campaign mode and there are 2 players/teams, the color must be initialized here to be friends
		if (GameLauncher.DIRECT_LOAD_LEVEL_NAME.Length <= 0 || !GameState.campaignMode)
		{
			cPlayerColor = LocalGameSettings.GetFriendFoeColor(this, cPlayerColor);
		}
	}

	public override void OnStartLocalPlayer()
	{
		base.OnStartLocalPlayer();

		_screenSize = new Vector2(Screen.width, Screen.height);

		if (verboseLogging)
		{
			Debug.Log("Player OnStartLocalPlayer() " + this);
		}

		if (hasAuthority)
		{
			if (isServer)
			{
				// On the host the scene-change setup runs only for direct level loads; clients
				// always run it.
				if (GameLauncher.DIRECT_LOAD_LEVEL_NAME.Length > 0)
				{
					// load plinth and chieftain up only for team 1, team 2 would already be loaded
					OnClientSceneChanged(null);
				}
			}
			else
			{
				OnClientSceneChanged(null);
			}

			// Only the player with authority gets a PlayerUI component.
			playerUI = gameObject.AddComponent<PlayerUI>();
			playerUI.Init();
		}
	}

	/// <summary>
	/// Initializes the fog of war, set the camera to viewing mode
	/// and visucally turn on fog of war
	/// </summary>
	public void PrespawnInit()
	{
		// Init the rendering manager and render textures
		oRenderingManager.Init();
		
		// Do check if the rendering manager init failed
		if (oRenderingManager.oFogOfWarProjector == null)
		{
			// If the rendering manager did not create a fog projector, the input and victory
			// states are left as they were.
			return;
		}

		eCurrentInputState = EInputState.inputState_None;
		
		if (IsObserver)
		{
			eCurrentVictoryState = VictoryState.VS_Spectating;

			// Turn off the fog of war, so we can create a minimap overlay in the control panel
			if (oRenderingManager.IsFogOfWarEnabled())
				oRenderingManager.ToggleFogOfWar();

			// Create a minimap texture without fog of war. (Used for the control panel)
			oRenderingManager.CreateMinimapTextureWithoutFog();
		}
		else
		{
			eCurrentVictoryState = VictoryState.VS_Playing;
		}
	}

	/// <summary>
	/// Should only be called of the client if something went wrong.
	/// This will kick/disconnect the client and throw and error saying the client wasn't properly
	/// instatiated in the game.
	/// </summary>
	public void PreventPlayerFromJoining()
	{
		LeaveGame();

		WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("LOADING_ERROR"), Language.Get("CONTINUE"), null));
		Destroy(gameObject);
	}

	public void TargetCloseLoadingWindow(WarpartyPlayer targetPlayer)
	{
		TargetRPC("PUNTargetCloseLoadingWindow", targetPlayer);
	}

	[PunRPC]
	protected void PUNTargetCloseLoadingWindow()
	{
		if (WarpartyPUNGameSettingsManager.Instance)
		{
			WarpartyPUNGameSettingsManager.Instance.FinishedLoading = true;
		}

		// It is expected that the camera is aimed at the Chieftain on first load (for some reason),
		// so this will force that to happen and make the game behave as expected, without much effort
		if (!GameState.loadFromSave)
		{
			// Observers have no units of their own, so the camera focuses on the first player in
			// AllGamePlayers; this throws if that list is empty.
			var thisPlayer = (WarpartyPlayer) this;
			if (IsObserver)
			{
				// Just sets it to first player for now
				thisPlayer = AllGamePlayers[0];
			}

			// Outside campaign the camera goes to this player's first settlement building; in
			// campaign it goes to the chieftain, or to the first entity with health if the level
			// does not ask for the chieftain.
			if (!GameState.campaignMode && LevelCollectionManager.Instance != null) // Find plinth as initial focus target instead of chieftain
			{
				foreach (EntityConstructionAbilityCollectionComponent entConstAbiCollComp in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(thisPlayer))
				{
					if(entConstAbiCollComp == null)
						continue;

					if (entConstAbiCollComp.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement)
					{
						GameCamera.Instance.InstantFocusOnTargetLocation(entConstAbiCollComp.transform.position, true, false, true);
						break;
					}
				}
			}
			else if (LevelCollectionManager.Instance != null)
			{
				foreach (EntityHealthComponent entity in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(thisPlayer))
				{
					// Lighthouse and keep does not have an entityHealthComponent (making the entity null) 
					if (entity == null)
						continue;

					if (LevelGameState.Instance != null && LevelGameState.Instance.levelType.FocusCameraOnChieftainOnMapStart)
					{
						if (entity.oEntity.UnitEntityType == UnitEntityType.ET_Chieftain)
						{
							GameCamera.Instance.InstantFocusOnTargetLocation(entity.transform.position, true, false, true);
							break;
						}
					}
					else
					{
						GameCamera.Instance.InstantFocusOnTargetLocation(entity.transform.position, true, false, true);
						break;
					}
				}
			}
		}

		if (UnityAnalyticsDataManager.Instance != null)
		{
			UnityAnalyticsDataManager.Instance.RestartCurrentSession();
		}

		SoundData.InitSoundsForFaction(GetFactionType());
		// The loading window is closed later, in the coroutine, so talents, music and the camera
		// blackout are set up first.
		StartCoroutine(FullyInitializeBeforeClosingLoadingScreen());
	}

	private IEnumerator<WaitForSeconds> FullyInitializeBeforeClosingLoadingScreen()
	{
		// Must be yielding null here to force the camera and sound system to wait for the next frame.
		// Skipping the null will result in minor sound with game music in the scene choose settlements.
		yield return null;

		PlayerTalentManager.Initialize();
		yield return new WaitForSeconds(0.5f); // small delay for everything to execute without hanging on loading screen

		if (MainMenuGameState.Instance != null)
		{
			MainMenuGameState.Instance.FadeOutSceneMusic();
		}

		LevelGameState.Instance.PlaySceneMusic();
		
		if (isLocalPlayer)
		{
			StartCoroutine(oRenderingManager.BlackoutCamera());
		}

		// if there is a saveFile loaded, closing is done after the loading is done so that the pathfinding calculations
		// are also done before the loading screen is closed.
		if (!GameState.loadFromSave)
		{
			// For saved games the window is left open; it is closed elsewhere once loading has
			// finished.
			WindowManager.Instance.CloseLoadingWindow(false);
		}

		_isRestarting = false;
	}
	#endregion

	public void RpcShowFlareForTeam(Vector3 location, int teamId)
	{
		RPC("PUNRpcShowFlareForTeam", location, teamId);
	}

	[PunRPC]
	public void PUNRpcShowFlareForTeam(Vector3 location, int teamId)
	{
		// The RPC goes to every client, and each client shows the flare only if its own local
		// player is on the given team.
		if (Local.iTeamID == teamId)
		{
			GameCamera.Instance.oMinimapHandler.ShowFlareOnMiniMap(location, false);
		}
	}

	/// <summary>
	/// The flare goes from the client to the command handler and from there to every client, which
	/// then filters by team.
	/// </summary>
	public void CmdShowFlareForTeam(Vector3 location, int teamId)
	{
		Command("PUNCmdShowFlareForTeam", location, teamId);
	}

	[PunRPC]
	public void PUNCmdShowFlareForTeam(Vector3 location, int teamId)
	{
		// The command side only relays the flare to all clients through the RPC.
		RpcShowFlareForTeam(location, teamId);
	}

	private void HideUIForObserver()
	{
		PlayerUI.Instance.EnterObserverMode();
	}

	/// <summary>
	/// Clears the pending construction if none of the selected entities is a villager,
	/// keeping the current input state.
	/// </summary>
	private void ClearConstructionMarkerIfNoVillagerIsSelected()
	{
		if (!isLocalPlayer)
		{
			return;
		}

		bool noVillagerSelected = true;
		// Null entries in oSelected are skipped, so a destroyed selection counts as "no villager".
		foreach (BaseEntity entity in oSelected)
		{
			if (entity && entity.UnitEntityType == UnitEntityType.ET_Villager)
			{
				noVillagerSelected = false;
				break;
			}
		}

		if (noVillagerSelected)
		{
			// ClearConstruction may change the input state, so the state is saved here and put
			// back afterwards.
			EInputState previousInputState = eCurrentInputState;
			if (Local)
			{
				Local.oConstructionManager.ClearConstruction();
			}
			eCurrentInputState = previousInputState;
		}
	}

	#region Line Renderers

	/// <summary>
	/// Functionality for visualization of the lines in the sequences of selected unit(s).
	/// </summary>
	private void DrawSequenceLinesForSelected()
	{
		// Hides every pooled line and clears IsActive before redrawing, so lines left over from
		// the previous call's selection don't stay on screen or count as duplicates below.
		foreach (SequenceLines line in _linesList)
		{
			line.IsActive = false; // Blocks predicted lines in visualization
			line.Line.gameObject.SetActive(false);
			line.CornerObject.SetActive(false);
		}

		// Resets predicted lines to begin again
		_linesDrawn = 0;

		// Foreach unit selected
		foreach (BaseEntity entity in oSelected)
		{
			if(!entity || entity.GetOwner() != Local)
				continue;

			if (entity.HasAIBehaviour)
			{
				// Only units with more than one queued command get lines, so a single order draws
				// nothing.
				if (entity.AIBehaviour.AttackSequenceTargets.Count > 1)
				{
					// Foreach sequence in unit
					for (int sequenceIndex = 0;
						sequenceIndex < entity.AIBehaviour.AttackSequenceTargets.Count;
						sequenceIndex++)
					{
						// Build up the current sequence and the command types for the line visualization
						EntityAiBehaviour.SequenceCommands currentCommand =
							entity.AIBehaviour.AttackSequenceTargets[sequenceIndex];

						// Calculating the line's starting point in the world space
						Vector3 startPos = Vector3.zero;
						// The first command starts at the unit itself; each later one starts at
						// the end point of the command before it.
						if (sequenceIndex > 0)
						{
							EntityAiBehaviour.SequenceCommands previousCommand =
								entity.AIBehaviour.AttackSequenceTargets[sequenceIndex - 1];

							// Vector3.zero means "no position", so a point that really lies at the
							// world origin falls through to the ability, target or patrol checks.
							if (previousCommand.Position != Vector3.zero)
							{
								startPos = previousCommand.DisplayPosition != Vector3.zero
									? previousCommand.DisplayPosition
									: previousCommand.Position;
							}
							else if (previousCommand.QueueAbility != null)
							{
								startPos = previousCommand.QueueAbility.vTargetLocation;
							}
							else if (previousCommand.Target != null)
							{
								startPos = previousCommand.Target.transform.position;
							}
							else if (previousCommand.IsPatrolMove && previousCommand.PatrolPositions.Count > 0)
							{
								startPos = previousCommand.PatrolPositions[0];
							}
							else
							{
								// This continue moves on to the next sequence index; the entity's
								// later commands are still drawn.
								continue; // This sequence has no line yet, because it doesn't have a target
							}
						}
						else
						{
							startPos = entity.transform.position;
						}

						// Calculating the line's end point in the world space
						Vector3 endPos = Vector3.zero;
						if (currentCommand.Position != Vector3.zero)
						{
							endPos = currentCommand.DisplayPosition != Vector3.zero
								? currentCommand.DisplayPosition
								: currentCommand.Position;
						}
						else if (currentCommand.QueueAbility != null)
						{
							endPos = currentCommand.QueueAbility.vTargetLocation;
						}
						else if (currentCommand.Target != null)
						{
							endPos = currentCommand.Target.transform.position;
						}
						else if (currentCommand.IsPatrolMove && currentCommand.PatrolPositions.Count > 0)
						{
							endPos = currentCommand.PatrolPositions[0];
						}
						else
						{
							continue; // This sequence has no line yet, because it doesn't have a target
						}

						// Checking for double gameobjects for the same line, a simple visual bug fix
						bool isDoubled = false;
						foreach (SequenceLines line in _linesList)
						{
							// Positions are compared after truncation to int on x and z only, so
							// two segments whose ends truncate to the same whole units count as
							// the same line. Example: endPos.x 4.2 and 4.9 both give 4.
							if (line.IsActive
								&& (int)line.EndPos.x == (int)endPos.x
								&& (int)line.EndPos.z == (int)endPos.z
								&& (int)line.StartPos.x == (int)startPos.x
								&& (int)line.StartPos.z == (int)startPos.z)
							{
								isDoubled = true;
							}

							// This check does not test IsActive, so a hidden pooled line whose end
							// truncates to the same x and z still has its colour changed here.
							if ((int)line.EndPos.x == (int)endPos.x
								&& (int)line.EndPos.z == (int)endPos.z
								&& sequenceIndex == 0)
							{
								// Set the first sequence to full opacity for visualization of current sequence
								Color lineColor = line.CommandColor;
								line.Line.startColor = new Color(lineColor.r, lineColor.g, lineColor.b, 1);
								line.Line.endColor = new Color(lineColor.r, lineColor.g, lineColor.b, 1);
							}
						}

						if (isDoubled)
						{
							continue; // Skip current sequence, it has been made already
						}

						// Check for command type to determine which color to set the line to
						if (currentCommand.IsAttackMove)
						{
							CalculateNewLine(Color.red, startPos, endPos);
						}
						else if (currentCommand.IsPatrolMove)
						{
							CalculateNewLine(Color.blue, startPos, endPos);
						}
						else if (currentCommand.IsRepairCommand)
						{
							CalculateNewLine(new Color(1.0f, 0.5f, 0.0f), startPos, endPos);
						}
						else if (currentCommand.Target != null)
						{
							if (currentCommand.Target.BuildingEntityType == BuildingEntityType.ET_BerryBush || currentCommand.Target.BuildingEntityType == BuildingEntityType.ET_Crystal || currentCommand.Target.BuildingEntityType == BuildingEntityType.ET_Farm)
							{
								// Resource command, will only happen for villagers
								CalculateNewLine(Color.green, startPos, endPos);
							}
							else if (currentCommand.Target.IsAllied(this))
							{
								if (currentCommand.Target.HasRebuildableComponent)
								{
									// If target is allied and rebuildable, use orange line color
									CalculateNewLine(new Color(1.0f, 0.25f, 0.0f), startPos, endPos);
								}
								else
								{
									// If target is allied and part of construction sequence, use green line color
									CalculateNewLine(Color.green, startPos, endPos);
								}
							}
							else
							{
								CalculateNewLine(Color.red, startPos, endPos);
							}
						}
						else if (currentCommand.QueueAbility != null)
						{
							CalculateNewLine(new Color(1.0f, 0.25f, 0.0f), startPos, endPos);
						}
						else
						{
							CalculateNewLine(Color.green, startPos, endPos);
						}
					}
				}
			}
			else if (entity.HasAbilityCollection)
			{
				// Rally lines are lifted by 0.1 here, and CalculateNewLine adds another 0.2, so
				// they sit 0.3 above the stored points.
				Vector3 vLiftHeight = 0.1f * Vector3.up;

				for (int iter = 0; iter < entity.AbilityCollection.RallyPointPositionList.Count; iter++)
				{
					// The first index of the line is the source building itself
					if (iter == 0)
					{
						BaseEntity sourcetarget = entity.AbilityCollection.RallyPointPositionList[iter].Target;
						CalculateNewLine(Color.white, entity.transform.position + vLiftHeight,
							(!sourcetarget
								? entity.AbilityCollection.RallyPointPositionList[iter].Position
								: sourcetarget.transform.position) + vLiftHeight);
					}
					// Any other index will be a line between rally points
					else
					{
						BaseEntity fromtarget = entity.AbilityCollection.RallyPointPositionList[iter - 1].Target;
						BaseEntity totarget = entity.AbilityCollection.RallyPointPositionList[iter].Target;

						CalculateNewLine(Color.white,
							(!fromtarget
								? entity.AbilityCollection.RallyPointPositionList[iter - 1].Position
								: fromtarget.transform.position) + vLiftHeight,
							(!totarget
								? entity.AbilityCollection.RallyPointPositionList[iter].Position
								: totarget.transform.position) + vLiftHeight);
					}
				}
			}
		}

		DrawSequenceLinesForTurret();
	}

	public void DrawSequenceLinesForTurret()
	{
		// Foreach unit selected
		foreach (BaseEntity entity in oSelected)
		{
			// Turrets with fewer than two selected targets are skipped, so the Count > 1 test
			// below is always true once reached.
			if (!entity || entity.GetOwner() != Local || entity.turretComponent == null || entity.turretComponent.selectedTarget.Count < 2)
				continue;

			if (entity.turretComponent.selectedTarget.Count > 1)
			{
				for (int sequenceIndex = 0;
					sequenceIndex < entity.turretComponent.selectedTarget.Count;
					sequenceIndex++)
				{
					Vector3 startPos;
					Vector3 endPos = entity.turretComponent.selectedTarget[sequenceIndex].transform.position;

					if (sequenceIndex == 0)
					{
						startPos = entity.transform.position;
						endPos = entity.turretComponent.selectedTarget[sequenceIndex].transform.position;
					}
					else
					{
						startPos = entity.turretComponent.selectedTarget[sequenceIndex - 1].transform.position;
					}
					
					CalculateNewLine(Color.red, startPos, endPos);
				}
			}
		}
	}

	/// <summary>
	/// Draws predicted/active lines between selected entities and current move command targets.
	/// </summary>
	/// <param name="color">The color to paint the line(s) with.</param>
	/// <param name="startPos">The starting point for the line in world space [Vector3].</param>
	/// <param name="endPos">The ending point for the line in world space [Vector3].</param>
	/// <param name="lineThickness">The wished thickness of the line.</param>
	protected void CalculateNewLine(Color color, Vector3 startPos, Vector3 endPos, float lineThickness = 0.3f)
	{
		// Alpha is forced to 1, so callers cannot pass transparency in; every line is drawn fully
		// opaque.
		color.a = 1;
		// Both ends are raised by 0.2 so the line sits above the ground.
		startPos.y += 0.2f;
		endPos.y += 0.2f;

		if (_linesList.Count <= _linesDrawn)
		{
			// Add to the list of lines if there isn't enough in the
			// list
			for (int i = _linesList.Count; i <= _linesDrawn; ++i)
			{
				SequenceLines line = new SequenceLines();
				line.CornerObject = Instantiate(PlanePoint);
				line.Line = new GameObject("LineRenderer").AddComponent<LineRenderer>();
				line.RenderComponent = line.CornerObject.GetComponent<Renderer>();

				_linesList.Add(line);
			}
		}

		_linesList[_linesDrawn].Line.gameObject.SetActive(true);
		_linesList[_linesDrawn].CornerObject.SetActive(true);

		_linesList[_linesDrawn].Line.startColor = color;
		_linesList[_linesDrawn].Line.endColor = color;
		_linesList[_linesDrawn].Line.material = LineMaterial;
		_linesList[_linesDrawn].Line.textureMode = LineTextureMode.Tile;
		_linesList[_linesDrawn].Line.startWidth = lineThickness;
		_linesList[_linesDrawn].Line.SetPosition(0, startPos);
		_linesList[_linesDrawn].Line.SetPosition(1, endPos);
		// The corner marker gets the same colour as the line through the shader's "_TintColor"
		// property.
		_linesList[_linesDrawn].RenderComponent.material.SetColor("_TintColor", color);

		// Corner positions
		_linesList[_linesDrawn].CornerObject.transform.position = endPos;
		_linesList[_linesDrawn].IsActive = true;

		_linesList[_linesDrawn].CommandColor = color;
		_linesList[_linesDrawn].StartPos = startPos;
		_linesList[_linesDrawn].EndPos = endPos;

		// Counts only the lines drawn since the last reset in DrawSequenceLinesForSelected; it is
		// also the next free slot in the pool.
		_linesDrawn += 1;
	}

	#endregion

	// This is intended to be set only from places that directly trigger one of these two, so we don't remember using
	// power for "cripple time" and not know that we finished that one because we decided to quickly use "DrakeLaunch"
	// or similar and have that one overwrite this value. For things like that, try to make a special case.
	private void SetUsingPowerAbilityValues(bool value = false)
	{
		// Sets both static flags together; IsUsingFriendlyAbility is not touched.
		IsUsingPower = value;
		IsUsingAbility = value;
	}
	
	private bool IsUsingPowerOrAbility()
	{		
		return IsUsingPower || IsUsingAbility;
	}

	#region Movement, Ability, Power & GameCamera Inputs

	#region > Mouse Control for Missile, Power or Ability <

	/// <summary>
	/// Returns cursor position in the game canvas
	/// </summary>
	public Vector3 GetCursorPos() {
		return Input.mousePosition;
	}

	#endregion

	#endregion
}
