/*
 * Runs survival mode as a server-side AI opponent. After a start countdown it spawns growing waves
 * of enemy units at random spawn points and sends them toward attack locations. At intervals it
 * redirects all living spawned units to one of the local player's buildings. The difficulty
 * settings chosen in Awake drive the timers and wave size, and they are changed in place during
 * play. Initialize binds the survival UI on the first eligible Update, deaths of spawned units
 * feed the score through UnitOnDeathListener, and OnDestroy resets and hides that UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class SurvivalAIPlayer : AIPlayer
{
	/// <summary>
	/// Tuning for one difficulty. During play, TimeUntilStart counts down and
	/// StartingWavePopulation grows inside this object itself.
	/// </summary>
	[Serializable]
	public class SurvivalDifficultySettings
	{
		public float TimeUntilStart = 240f;

		public float TimeBetweenWaves = 60f;

		public int PhaseOneWaveCount = 5;

		public int PhaseOnePopulationCount = 2;

		public int PhaseTwoWaveCount = 10;

		public int PhaseTwoPopulationCount = 3;

		/// <summary>
		/// With the defaults, waves hold up to 5, 10, 15 population and so on, growing by
		/// AdditionalPopulationPerWave each wave.
		/// </summary>
		public int StartingWavePopulation = 5;

		public int AdditionalPopulationPerWave = 5;

		public float ScoreMultiplier = 1f;
	}

	public enum SurvivalDifficultyLevels
	{
		SDL_Easy,
		SDL_Medium,
		SDL_Hard
	}

	private SurvivalDifficultySettings _selectedSettings;

	public List<SurvivalDifficultySettings> DifficultySettings = new List<SurvivalDifficultySettings>();

	[HideInInspector]
	public int TotalPopKilled;

	public Color EnemyTeamColor;

	public Color PlayerTeamColor;

	public float TimeBetweenUnitCommands = 5f;

	public bool RandomizeAttackTargets;

	[HideInInspector]
	public float WaveTimer;

	[HideInInspector]
	public float UnitCommandTimer;

	public int WaveCounter;

	public List<GameObject> AttackLocations = new List<GameObject>();

	public List<GameObject> SpawnLocations = new List<GameObject>();

	public List<BaseEntity> SpawnableUnitsList = new List<BaseEntity>();

	public List<BaseEntity> SpawnedUnits = new List<BaseEntity>();

	public TextMeshProUGUI WaveCountDisplay;

	public TextMeshProUGUI NextWaveTimeDisplay;

	public TextMeshProUGUI ScoreDisplay;

	private bool _hasBeenInitialized;

	public static SurvivalAIPlayer SurvivalAI;

	private Transform SurvivalModeUI;

	public int GetFinalScore()
	{
		// Score is killed population times the multiplier, truncated. Example: 37 × 1.5 = 55.5
		// gives 55.
		return (int)((float)TotalPopKilled * _selectedSettings.ScoreMultiplier);
	}

	protected override void Awake()
	{
		cPlayerColor = EnemyTeamColor;
		WarpartyPlayer.Local.cPlayerColor = PlayerTeamColor;
		WarpartyPlayer.Local.ScoreManager.PlayerData.Color = PlayerTeamColor;
		// The enum value is used as a list index, so DifficultySettings must list Easy, Medium and
		// Hard in that order and hold an entry for the chosen level.
		_selectedSettings = DifficultySettings[(int)LobbySettingsHook.SurvivalDifficulty];
	}

	/// <summary>
	/// Start and StartAi are overridden with empty bodies; all wave logic runs from Update.
	/// </summary>
	protected override void Start()
	{
	}

	public override void StartAi()
	{
	}

	protected void Initialize()
	{
		_hasBeenInitialized = true;
		// Finds the survival panel by fixed child names, so renaming any object on that path
		// breaks these lookups.
		Transform playerUI = UIManager.Instance.ActivateMenu("PlayerUI").transform;
		SurvivalModeUI = playerUI.transform.Find("TopUIPanel").Find("SurvivalMode");
		SurvivalModeUI.gameObject.SetActive(true);
		WaveCountDisplay = SurvivalModeUI.Find("SurvivalInfo").Find("Wave").Find("Counter").GetComponent<TextMeshProUGUI>();
		NextWaveTimeDisplay = SurvivalModeUI.Find("SurvivalInfo").Find("Next").Find("Time").GetComponent<TextMeshProUGUI>();
		ScoreDisplay = SurvivalModeUI.Find("SurvivalInfo").Find("Score").Find("Value").GetComponent<TextMeshProUGUI>();
		ScoreDisplay.text = GetFinalScore().ToString();
		// The static SurvivalAI is set only after the UI is bound.
		SurvivalAI = this;
	}

	protected override void Update()
	{
		// Runs only on the server, while the local player's victory state is 0, after loading has
		// finished and outside a restart.
		if (!WarpartyNetworkBehaviour.isServer || WarpartyPlayer.Local.eCurrentVictoryState != 0 || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || WarpartyPUNGameSettingsManager.Instance.IsRestarting)
		{
			return;
		}
		if (!_hasBeenInitialized)
		{
			Initialize();
		}
		if (_selectedSettings.TimeUntilStart > 0f)
		{
			_selectedSettings.TimeUntilStart -= Time.deltaTime;
			// Shows the time until the first wave. Both values are added because WaveTimer then
			// counts a full TimeBetweenWaves; with the defaults this shows 300 at the start.
			NextWaveTimeDisplay.text = ((int)(_selectedSettings.TimeBetweenWaves + _selectedSettings.TimeUntilStart)).ToString();
			return;
		}
		UnitCommandTimer += Time.deltaTime;
		// Every TimeBetweenUnitCommands seconds, living spawned units are sent again to a player
		// building.
		if (SpawnedUnits.Count > 0 && UnitCommandTimer > TimeBetweenUnitCommands)
		{
			UnitCommandTimer = 0f;
			HandleUnitAttackMoveCommands();
		}
		WaveTimer += Time.deltaTime;
		NextWaveTimeDisplay.text = ((int)(_selectedSettings.TimeBetweenWaves - WaveTimer)).ToString();
		if (WaveTimer >= _selectedSettings.TimeBetweenWaves)
		{
			// StartCoroutine runs CreateWave up to its first yield right away, so CreateWave reads
			// WaveCounter before the increment below. The first wave therefore sees 0.
			StartCoroutine(CreateWave(_selectedSettings.StartingWavePopulation));
			_selectedSettings.StartingWavePopulation += _selectedSettings.AdditionalPopulationPerWave;
			WaveCounter++;
			WaveTimer = 0f;
			WaveCountDisplay.text = WaveCounter.ToString();
		}
	}

	private void HandleUnitAttackMoveCommands()
	{
		List<EntityBuildingComponent> allComponentsOwnedBy = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(WarpartyPlayer.Local);
		Vector3 pos;
		if (RandomizeAttackTargets)
		{
			// Assumes the local player owns at least one building. With RandomizeAttackTargets
			// off, the first listed building is always the target.
			pos = allComponentsOwnedBy[UnityEngine.Random.Range(0, allComponentsOwnedBy.Count)].transform.position;
		}
		else
		{
			pos = allComponentsOwnedBy[0].transform.position;
		}
		// Walks backwards so RemoveAt does not shift entries not yet visited. Destroyed units
		// compare equal to null and are removed here.
		for (int i = SpawnedUnits.Count - 1; i >= 0; i--)
		{
			if (SpawnedUnits[i] == null)
			{
				SpawnedUnits.RemoveAt(i);
			}
			else
			{
				SpawnedUnits[i].AIBehaviour.HandleClickCommand(pos);
			}
		}
	}

	private IEnumerator CreateWave(int maxPopulation)
	{
		// Per-unit cost cap. With the defaults, waves 0–4 allow cost 2, waves 5–9 allow cost 3,
		// and later waves allow cost 10.
		int maxAmountOfPopOfUnit = ((WaveCounter < _selectedSettings.PhaseOneWaveCount) ? _selectedSettings.PhaseOnePopulationCount : ((WaveCounter < _selectedSettings.PhaseTwoWaveCount) ? _selectedSettings.PhaseTwoPopulationCount : 10));
		List<BaseEntity> usableEntities = new List<BaseEntity>();
		foreach (BaseEntity item in SpawnableUnitsList)
		{
			if (item.GetUnitEntity().iUnitcost <= maxAmountOfPopOfUnit)
			{
				usableEntities.Add(item);
			}
		}
		List<Vector3> selectedSpawnLocations = new List<Vector3>();
		// Number of distinct spawn points: 1 below wave 10, 3 below 20, 5 below 30, then all of
		// them. A duplicate pick repeats the step through i--, so SpawnLocations needs at least
		// that many distinct positions.
		for (int i = 0; i < ((WaveCounter < 10) ? 1 : ((WaveCounter < 20) ? 3 : ((WaveCounter >= 30) ? SpawnLocations.Count : 5))); i++)
		{
			int spawnIndex = UnityEngine.Random.Range(0, SpawnLocations.Count);
			if (selectedSpawnLocations.Contains(SpawnLocations[spawnIndex].transform.position))
			{
				i--;
			}
			else
			{
				selectedSpawnLocations.Add(SpawnLocations[spawnIndex].transform.position);
			}
		}
		int currentPopulation = 0;
		// Fills until the remaining budget is 1 or less, and drops any entry too costly for what
		// is left. Example: with budget 5, costs 2 and 2 reach 4 and the loop stops.
		while (currentPopulation < maxPopulation - 1)
		{
			if (usableEntities.Count == 0)
			{
				break;
			}
			int rand = UnityEngine.Random.Range(0, usableEntities.Count);
			int cost = usableEntities[rand].GetUnitEntity().iUnitcost;
			if (currentPopulation + cost > maxPopulation)
			{
				usableEntities.RemoveAt(rand);
				continue;
			}
			int randSpawnLoc = UnityEngine.Random.Range(0, selectedSpawnLocations.Count);
			Vector3 pos = selectedSpawnLocations[randSpawnLoc];
			int randRot = UnityEngine.Random.Range(0, 360);
			// Offsets the point up to 8 units in a random direction, then snaps it to the closest
			// navmesh point.
			pos.x += UnityEngine.Random.Range(0f, 8f) * Mathf.Sin((float)randRot * ((float)Math.PI / 180f));
			pos.z += UnityEngine.Random.Range(0f, 8f) * Mathf.Cos((float)randRot * ((float)Math.PI / 180f));
			Utility.IsPointOnNavmesh(pos, 0f, out var closest);
			BaseEntity unit = Utility.CreateEntity<BaseEntity>(closest, base.transform.rotation, usableEntities[rand].GetComponent<BaseEntity>(), this);
			int randAtkLoc = UnityEngine.Random.Range(0, AttackLocations.Count);
			unit.AIBehaviour.HandleClickCommand(AttackLocations[randAtkLoc].transform.position);
			unit.EventOnDeath.AddListener(UnitOnDeathListener);
			currentPopulation += cost;
			SpawnedUnits.Add(unit);
			// Spawns one unit per frame.
			yield return null;
		}
	}

	public void UnitOnDeathListener(BaseEntity entity, BaseEntity killer)
	{
		// Adds the unit's population cost rather than a count, so costlier units score more.
		TotalPopKilled += entity.GetUnitEntity().iUnitcost;
		ScoreDisplay.text = GetFinalScore().ToString();
	}

	protected override void OnDestroy()
	{
		// Resets the wave and timer text, leaves AllAi and hides the survival panel before the
		// base cleanup runs.
		if ((UnityEngine.Object)WaveCountDisplay != (UnityEngine.Object)null)
		{
			WaveCountDisplay.text = "0";
		}
		if ((UnityEngine.Object)NextWaveTimeDisplay != (UnityEngine.Object)null)
		{
			NextWaveTimeDisplay.text = "0";
		}
		if (AllAi != null)
		{
			AllAi.Remove(this);
		}
		if ((UnityEngine.Object)SurvivalModeUI != (UnityEngine.Object)null)
		{
			SurvivalModeUI.gameObject.SetActive(false);
		}
		base.OnDestroy();
	}
}
