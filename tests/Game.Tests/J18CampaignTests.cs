using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// J5 (campaign, tutorial and survival starts) and J18 (campaign scripting): started behind the version check from the
/// game scene, like J1; the missions are Campaign_Mika_1 (CampaignObjective/CampaignActionTrigger system) and
/// Campaign_Mika_2 (tripwire/LevelAction system).
/// </summary>
public class J18CampaignTests
{
	readonly ITestOutputHelper _out;
	public J18CampaignTests(ITestOutputHelper output) { _out = output; }

	static string s_DataPath;
	static System.Text.StringBuilder s_Log;
	static int s_Victories;

	static void BootToMainMenu()
	{
		s_DataPath = Path.Combine(Path.GetTempPath(), "j18-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", s_DataPath);
		s_Log = new System.Text.StringBuilder();
		s_Victories = 0;
		Engine.Reset();
		GameTestSupport.ForgetGameStatics();
		Engine.Boot("GameScene");
		Application.logMessageReceived += OnLog;
		Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && GameObject.Find("Canvas/MainMenu") != null, 600), "the main menu did not open");
	}

	static void OnLog(string condition, string stack, LogType type)
	{
		if (condition.Contains("as Victorious")) s_Victories++;
		if (type == LogType.Exception || type == LogType.Error) s_Log.AppendLine(type + ": " + condition + (type == LogType.Exception ? "\n" + stack : ""));
	}

	void Shutdown()
	{
		Application.logMessageReceived -= OnLog;
		string log = s_Log?.ToString() ?? "";
		_out.WriteLine(log.Length > 12000 ? log.Substring(0, 12000) : log);
		Engine.Reset();
		GameTestSupport.ForgetGameStatics();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		try { Directory.Delete(s_DataPath, true); } catch (Exception) { }
	}

	static Button MenuButton(string menu, string name) =>
		GameObject.Find("Canvas/" + menu).GetComponentsInChildren<Button>(true).First(b => b.name == name);

	static bool LevelRunning(string scene) =>
		UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene && WarpartyPlayer.Local != null
		&& WarpartyPUNGameSettingsManager.Instance != null && WarpartyPUNGameSettingsManager.Instance.FinishedLoading
		&& !WarpartyPUNGameSettingsManager.Instance.IsRestarting && !LoadingWindow.IsShowingLoadingScreen;

	static string ObjectivesText() =>
		GameObject.Find("Canvas/ObjectivesWindow/TextMeshPro")?.GetComponent<TMPro.TextMeshProUGUI>().text ?? "";

	static bool MissionButtonShown(int levelId)
	{
		GameObject chapter = GameObject.Find("Canvas/CampaignMissionSelectionWindow/MissionsPanel/CHAPTER_" + levelId);
		return chapter != null && chapter.GetComponentInChildren<Button>(true).gameObject.activeInHierarchy;
	}

	/// Main menu -> Campaign -> Wildlanders (Mika) -> mission button -> video (blank, ends at once) -> the mission runs.
	static void StartFirstMikaMissionFromMenu()
	{
		MenuButton("MainMenu", "CampaignButton").onClick.Invoke();
		Assert.True(GameObject.Find("Canvas/LobbyFactionSelection") != null, "PickFactionWindow did not open");
		MenuButton("LobbyFactionSelection", "MikaFactionButton").onClick.Invoke();
		Assert.True(Engine.StepUntil(() => GameObject.Find("Canvas/CampaignMissionSelectionWindow") != null
			&& GameObject.Find("Canvas/CampaignMissionSelectionWindow/MissionsPanel/CHAPTER_1") != null, 300), "CampaignSelectionWindow did not open");
		Assert.Equal("WildlanderscampaignSelection".ToLower(), UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower());
		Assert.False(MissionButtonShown(2), "mission 2 is shown before mission 1 was won");
		// Difficulty: medium by default; a choice is kept for the mission and saved.
		Dropdown difficulty = GameObject.Find("Canvas/CampaignMissionSelectionWindow/CampaignDifficultyDropdown").GetComponent<Dropdown>();
		Assert.Equal(5, difficulty.options.Count);
		Assert.Equal(AI_PlayerManager.DifficultyLevel.MEDIUM_AI, LobbySettingsHook.CampaignDifficulty);
		difficulty.value = 3;
		Assert.Equal(AI_PlayerManager.DifficultyLevel.HARD_AI, LobbySettingsHook.CampaignDifficulty);
		Assert.Equal(3, AdvancedPlayerPrefs.GetInt("SavedCampaignDifficulty"));
		GameObject.Find("Canvas/CampaignMissionSelectionWindow/MissionsPanel/CHAPTER_1").GetComponentInChildren<Button>().onClick.Invoke();
		Assert.True(Engine.StepUntil(() => LevelRunning("Campaign_Mika_1"), 900), "the first mission did not start");
	}

	static BaseEntity FirstOwned(string namePrefix) =>
		LevelGameState.Instance.LevelCollection.aAllEntities.FirstOrDefault(e => e && e.GetOwner() == WarpartyPlayer.Local && e.name.StartsWith(namePrefix));

	static List<BaseEntity> Owned(UnitEntityType type) =>
		LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local).Where(e => e && e.UnitEntityType == type).ToList();

	/// A right click at the screen point where the game camera sees the world point.
	static void RightClickAt(Vector3 world)
	{
		GameCamera.Instance.InstantFocusOnTargetLocation(world);
		Engine.Step(1);
		InputSim.ClickMouse(1, GameCamera.MainCamera.WorldToScreenPoint(world));
		Engine.Step(1);
	}

	static string DialogText()
	{
		GameObject dialog = GameObject.Find("Canvas/DialogWindowStandard/Dialog");
		return dialog != null && dialog.activeInHierarchy ? dialog.GetComponentInChildren<TMPro.TextMeshProUGUI>().text : "";
	}

	[Fact]
	public void CampaignMissionStartsFromTheMenuWithItsObjectives()
	{
		try
		{
			BootToMainMenu();
			StartFirstMikaMissionFromMenu();
			Assert.True(GameState.campaignMode);
			Assert.Equal("Campaign_Mika_1", LevelGameState.Instance.levelType.sceneName);
			Assert.Equal(ChooseFactionType.FactionType_FactionMika, WarpartyPlayer.Local.GetPlayerFactionType());
			Assert.True(Engine.StepUntil(() => FirstOwned("Mika Settlement") != null, 300), "the player's base was not created");
			// The raiders: an AI player of the level data, set to the chosen campaign difficulty.
			AIPlayer raiders = WarpartyPlayer.AllGamePlayers.Select(p => p.GetComponent<AIPlayer>()).FirstOrDefault(a => a != null);
			Assert.NotNull(raiders);
			Assert.Equal(AI_PlayerManager.DifficultyLevel.HARD_AI, raiders.GetDifficultyLevel());
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Reach the camp"), 60), "the first objective is not shown: " + ObjectivesText());
			Assert.DoesNotContain("Gather food", ObjectivesText());
			// CampaignLevelSetup's start food
			Assert.Equal(100, WarpartyPlayer.Local.oPlayerResources.iCurrentFood);
			// An interactable with a limit of one and no level action is used up by one interaction.
			GameObject gate = new GameObject("Gate");
			gate.SetActive(false);
			EntityInteractComponent interactable = gate.AddComponent<EntityInteractComponent>();
			interactable.iMaxTimesTriggered = 1;
			Assert.True(interactable.Interact(FirstOwned("Mika Settlement")));
			Assert.False(interactable.IsInteractable(FirstOwned("Mika Settlement")), "the interaction limit was not reached");
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void ObjectiveChainWinsTheMissionAndContinueLoadsTheNext()
	{
		try
		{
			BootToMainMenu();
			StartFirstMikaMissionFromMenu();
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Reach the camp"), 300), "objectives: " + ObjectivesText());

			// Walk a villager into the camp area: the objective completes, its dialog plays, the next objective appears.
			BaseEntity villager = null;
			Assert.True(Engine.StepUntil(() => (villager = FirstOwned("Mika Villager")) != null, 300), "no villager");
			Assert.True(villager.HasAIBehaviour, "villager has no AI behaviour");
			villager.AIBehaviour.HandleMoveCommand(new Vector3(50f, 0f, 50f));
			Assert.True(Engine.StepUntil(() => DialogText().Contains("We made it to the camp"), 900), "the dialog did not play; villager at " + villager.transform.position);
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Gather food"), 300), "the food objective did not appear: " + ObjectivesText());
			Assert.True(Engine.StepUntil(() => DialogText().Contains("Gather food, then"), 600), "the dialog's second line did not play");

			// Gather food: the villagers, sent by a right click to a berry bush of the map, bring the food; the objective
			// completes and its action spawns a reinforcement for the player; its cutscene dialog takes the camera over
			// the raider camp and gives it back where it was.
			Vector3 spot = GameObject.Find("CutsceneSpots/RaiderCamp").transform.position;
			Vector3 home = FirstOwned("Mika Settlement").transform.position;
			EntityFoodGatherComponent bush = UnityEngine.Object.FindObjectsOfType<EntityFoodGatherComponent>().OrderBy(b => Vector3.Distance(b.transform.position, home)).First();
			int berries = bush.iCurrentResource;
			WarpartyPlayer.Local.SelectGroup(Owned(UnitEntityType.ET_Villager));
			RightClickAt(bush.transform.position + Vector3.up * 0.5f);
			Vector3 cameraBefore = GameCamera.Instance.transform.position;
			Assert.True(Engine.StepUntil(() => CampaignDialog.IsPlayingCutsceneDialog && (GameCamera.Instance.transform.position - spot).magnitude < 0.5f, 9000),
				"the cutscene did not move the camera; it is at " + GameCamera.Instance.transform.position);
			Assert.True(WarpartyPlayer.Local.oPlayerResources.iCurrentFood >= 200 && bush.iCurrentResource <= berries - 100, "food " + WarpartyPlayer.Local.oPlayerResources.iCurrentFood + ", bush " + bush.iCurrentResource);
			Assert.Contains("The raiders camp beyond the river", GameObject.Find("Canvas/DialogWindowCutscene/Dialog").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
			Assert.True(Engine.StepUntil(() => !CampaignDialog.IsPlayingCutsceneDialog && !CampaignDialog.IsFading, 900), "the cutscene did not end");
			Assert.True((GameCamera.Instance.transform.position - cameraBefore).magnitude < 0.01f, "the camera was not restored: " + GameCamera.Instance.transform.position + " instead of " + cameraBefore);
			Assert.False(GameCamera.Instance.Disabled);
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Defeat the raider warrior"), 300), "the last objective did not appear: " + ObjectivesText());
			Assert.NotNull(FirstOwned("Mika Warrior"));

			// The mission lasts the minimum game time that counts a win; the player's warriors and chieftain, sent by a
			// right click, fell the raider warrior.
			Assert.True(Engine.StepUntil(() => WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() >= 61, 3000));
			BaseEntity raider = GameObject.Find("RaiderSpawner").GetComponent<MapEntitySpawner>().oSpawnedEntity;
			WarpartyPlayer.Local.SelectGroup(Owned(UnitEntityType.ET_Warrior).Concat(Owned(UnitEntityType.ET_Chieftain)).ToList());
			RightClickAt(raider.GetCenterPosition());
			Assert.True(Engine.StepUntil(() => WarpartyPlayer.Local.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Won, 3000), "the mission was not won");
			Assert.Equal(1, AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberMika"));

			// Victory window: Quit / Continue, opened once.
			GameObject window = null;
			Assert.True(Engine.StepUntil(() => (window = GameObject.Find("Canvas/MessageWindow")) != null, 120), "no victory window");
			Engine.Step(30);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, WarpartyPlayer.Local.eCurrentVictoryState);
			Assert.Contains(window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.text == "You are victorious!");
			Assert.Equal(1, s_Victories);

			// Continue: the next mission of the faction plays its (blank) video and loads.
			Button next = window.GetComponentsInChildren<Button>(true).First(b => b.name == "SmallButtonR");
			Assert.Equal("Continue", next.GetComponentInChildren<Text>().text);
			next.onClick.Invoke();
			Assert.True(Engine.StepUntil(() => LevelRunning("Campaign_Mika_2"), 900), "Continue did not load the next mission; scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Playing, WarpartyPlayer.Local.eCurrentVictoryState);
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Lead the scout through the pass"), 120), "mission 2 objectives: " + ObjectivesText());
		}
		finally { Shutdown(); }
	}

	static CampaignDialog NewDialog(bool cutscene, float duration)
	{
		GameObject go = new GameObject("TestDialog");
		go.AddComponent<BoxCollider>();
		CampaignDialog dialog = go.AddComponent<CampaignDialog>();
		dialog.IsCutsceneDialog = cutscene;
		dialog.CameraLocation = new List<CutsceneCameraPositions>();
		dialog.DialogItems = new List<CampaignDialogItem> { new CampaignDialogItem { Speaker = SpeakerType.ST_MikaChieftain, Message = "CAMPAIGN_MIKA_1_DIALOG_RAIDERS", UsesDurationPerCharacter = false, Duration = duration, Delay = 0f } };
		return dialog;
	}

	static bool ControlIsBack() =>
		!CampaignDialog.IsPlayingCutsceneDialog && !CampaignDialog.IsFading && InputController.Instance.AllowInput && Cursor.visible && !GameCamera.Instance.Disabled;

	[Fact]
	public void CutsceneDialogsGiveControlBackWhenShortOrCutOff()
	{
		try
		{
			BootToMainMenu();
			StartFirstMikaMissionFromMenu();
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Reach the camp"), 300), "objectives: " + ObjectivesText());

			// A cutscene whose only line is shorter than its opening fade still ends and gives control back.
			NewDialog(true, 0.3f).TriggerDialog();
			Assert.True(Engine.StepUntil(() => CampaignDialog.IsPlayingCutsceneDialog, 10));
			Assert.True(Engine.StepUntil(ControlIsBack, 900), "the short cutscene kept control: fading " + CampaignDialog.IsFading + ", input " + InputController.Instance.AllowInput);

			// A dialog started while a cutscene plays cuts it off, and the cutscene gives back the camera, input and cursor.
			Vector3 cameraBefore = GameCamera.Instance.transform.position;
			NewDialog(true, 30f).TriggerDialog();
			Assert.True(Engine.StepUntil(() => GameCamera.Instance.Disabled && !CampaignDialog.IsFading, 900), "the long cutscene did not take the camera");
			NewDialog(false, 2f).TriggerDialog();
			Engine.Step(2);
			Assert.True(ControlIsBack(), "the cut-off cutscene kept control: input " + InputController.Instance.AllowInput + ", camera disabled " + GameCamera.Instance.Disabled);
			Assert.True((GameCamera.Instance.transform.position - cameraBefore).magnitude < 0.01f);

			// A line's action runs once, in a plain dialog and in a cutscene.
			foreach (bool cutscene in new[] { false, true })
			{
				Assert.True(Engine.StepUntil(() => !CampaignDialog.IsPlayingDialog && ControlIsBack(), 900), "a dialog still plays");
				int food = WarpartyPlayer.Local.oPlayerResources.iCurrentFood;
				CampaignDialog dialog = NewDialog(cutscene, 1f);
				GiveResourcesTrigger give = dialog.gameObject.AddComponent<GiveResourcesTrigger>();
				give.FoodIncreaseAmount = 10;
				dialog.DialogItems[0].ActionToTriggerOnDialog = give;
				dialog.TriggerDialog();
				Engine.Step(2);
				Assert.True(Engine.StepUntil(() => !CampaignDialog.IsPlayingDialog && ControlIsBack(), 900), "the dialog did not end");
				Assert.Equal(food + 10, WarpartyPlayer.Local.oPlayerResources.iCurrentFood);
			}
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void AShrineCaptureCountsOnceForAnObjectiveWithTwoShrineItems()
	{
		try
		{
			BootToMainMenu();
			StartFirstMikaMissionFromMenu();
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Reach the camp"), 300), "objectives: " + ObjectivesText());
			GameObject go = new GameObject("ShrineObjective");
			go.AddComponent<BoxCollider>();
			go.AddComponent<AudioSource>();
			CampaignObjective objective = go.AddComponent<CampaignObjective>();
			foreach (int required in new[] { 2, 3 })
			{
				objective.CampaignObjectiveItemsList.Add(new CampaignObjectiveItem { ObjectiveRequirementToComplete = CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture,
					EntityToTriggerObjective = CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player, ShrinesRequiredToCapture = required, CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Inactive });
			}
			Engine.Step(2);
			objective.SetObjectiveStateActive();
			GameObject shrine = new GameObject("Shrine");
			shrine.SetActive(false);
			ShrineCaptureLogic.NotifyWhenShrineIsCaptured.Invoke(shrine.AddComponent<ShrineCaptureLogic>(), WarpartyPlayer.Local);
			Assert.All(objective.CampaignObjectiveItemsList, item => Assert.Equal(1, item.CurrentAmount));
			Assert.All(objective.CampaignObjectiveItemsList, item => Assert.Equal(CampaignObjectiveItem.ObjectiveState.OS_Active, item.CurrentObjectiveState));
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void KillAndResearchGoalsWaitForTheirEventAndEveryGoalSeesIt()
	{
		try
		{
			BootToMainMenu();
			StartFirstMikaMissionFromMenu();
			MapEntitySpawner raiderSpawner = GameObject.Find("RaiderSpawner").GetComponent<MapEntitySpawner>();
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Reach the camp") && raiderSpawner.oSpawnedEntity != null, 300), "objectives: " + ObjectivesText());
			GameObject go = new GameObject("KillObjective");
			go.AddComponent<BoxCollider>();
			go.AddComponent<AudioSource>();
			CampaignObjective objective = go.AddComponent<CampaignObjective>();
			// Active from the start, while the raider warrior stands: any warrior, then (checked first) the raider's own spawn.
			foreach (var spawns in new[] { new List<MapEntitySpawner>(), new List<MapEntitySpawner> { raiderSpawner } })
			{
				objective.CampaignObjectiveItemsList.Add(new CampaignObjectiveItem { ObjectiveRequirementToComplete = CampaignObjectiveItem.CompleteObjectiveType.CT_Kill,
					EntityToTriggerObjective = CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player, CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Active,
					EntityKillObjective = new CampaignObjectiveItem.EntityKillObjectiveType { UnitType = UnitEntityType.ET_Warrior, RequiredAmount = 1, spawnsToKill = spawns } });
			}
			Engine.Step(2);
			Assert.Contains(raiderSpawner.oSpawnedEntity, objective.CampaignObjectiveItemsList[0].EnemyEntitiesExistingOnStart);
			Assert.All(objective.CampaignObjectiveItemsList, item => Assert.Equal(CampaignObjectiveItem.ObjectiveState.OS_Active, item.CurrentObjectiveState));
			objective.KillEntity(raiderSpawner.oSpawnedEntity);
			Assert.All(objective.CampaignObjectiveItemsList, item => Assert.Equal(CampaignObjectiveItem.ObjectiveState.OS_Completed, item.CurrentObjectiveState));

			// Two goals that each finish on any one listed research: one research finishes both.
			ConstructionAbility_Research research = ScriptableObject.CreateInstance<ConstructionAbility_Research>();
			research.oResearchToComplete = ScriptableObject.CreateInstance<ResearchContainer>();
			objective.CampaignObjectiveItemsList.Clear();
			for (int i = 0; i < 2; i++)
			{
				objective.CampaignObjectiveItemsList.Add(new CampaignObjectiveItem { ObjectiveRequirementToComplete = CampaignObjectiveItem.CompleteObjectiveType.CT_ResearchComplete,
					CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Active, ResearchObjective = new CampaignObjectiveItem.ResearchObjectiveType {
						ResearchCollectionType = CampaignObjectiveItem.ResearchCollectionType.RCT_Any, RequiredResearch = new List<BaseConstructionAbility> { research } } });
			}
			objective.CompleteResearch(research.oResearchToComplete, WarpartyPlayer.Local);
			Assert.All(objective.CampaignObjectiveItemsList, item => Assert.Equal(CampaignObjectiveItem.ObjectiveState.OS_Completed, item.CurrentObjectiveState));
		}
		finally { Shutdown(); }
	}

	/// Back in the menu the won mission unlocks the next one; its button starts it.
	static void StartSecondMikaMissionFromMenu()
	{
		AdvancedPlayerPrefs.SetInt("UnlockedCampaignNumberMika", 1);
		MenuButton("MainMenu", "CampaignButton").onClick.Invoke();
		MenuButton("LobbyFactionSelection", "MikaFactionButton").onClick.Invoke();
		Assert.True(Engine.StepUntil(() => GameObject.Find("Canvas/CampaignMissionSelectionWindow/MissionsPanel/CHAPTER_2") != null, 300), "CampaignSelectionWindow did not open");
		Assert.True(MissionButtonShown(2), "the unlocked mission 2 is not shown");
		GameObject.Find("Canvas/CampaignMissionSelectionWindow/MissionsPanel/CHAPTER_2").GetComponentInChildren<Button>().onClick.Invoke();
		Assert.True(Engine.StepUntil(() => LevelRunning("Campaign_Mika_2"), 900), "mission 2 did not start");
	}

	static BaseEntity Scout() => GameObject.Find("ScoutSpawner").GetComponent<MapEntitySpawner>().oSpawnedEntity;

	[Fact]
	public void TripwiresRunTheirLevelActionChains()
	{
		try
		{
			BootToMainMenu();
			StartSecondMikaMissionFromMenu();
			// LevelStartsTripwire -> ActionPlan -> UpdateObjectiveAction: the objectives become active and show.
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Lead the scout through the pass") && ObjectivesText().Contains("Keep the scout alive"), 120), "objectives: " + ObjectivesText());
			BaseEntity scout = null;
			Assert.True(Engine.StepUntil(() => (scout = Scout()) != null, 120), "no scout");
			Assert.Equal(WarpartyPlayer.Local, scout.GetOwner());

			// UnitTripwire "Ambush" -> SpawnAction: a warrior for the player appears at the marker.
			Assert.Null(FirstOwned("Mika Warrior"));
			scout.AIBehaviour.HandleMoveCommand(new Vector3(50f, 0f, 50f));
			Assert.True(Engine.StepUntil(() => FirstOwned("Mika Warrior") != null, 900), "the ambush tripwire spawned nothing; scout at " + scout.transform.position);

			// UnitTripwire "PassExit" -> ActionPlan: objectives completed, then MissionCompleteAction shows the win.
			Assert.True(Engine.StepUntil(() => WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() >= 61, 3000));
			scout.AIBehaviour.HandleMoveCommand(new Vector3(80f, 0f, 80f));
			Assert.True(Engine.StepUntil(() => GameObject.Find("ObjectivesManager/Pass").GetComponent<Objective>().eObjectiveState == ObjectiveState.Completed, 900), "the pass objective did not complete");
			GameObject window = null;
			Assert.True(Engine.StepUntil(() => (window = GameObject.Find("Canvas/MessageWindow")) != null, 300), "no victory window");
			Assert.True(Engine.StepUntil(() => window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Any(t => t.text == "You are victorious!"), 120),
				"window: " + string.Join(" | ", window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text)));
			Assert.Equal(2, AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberMika"));
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void LosingTheScoutFailsTheMission()
	{
		try
		{
			BootToMainMenu();
			StartSecondMikaMissionFromMenu();
			BaseEntity scout = null;
			Assert.True(Engine.StepUntil(() => (scout = Scout()) != null && ObjectivesText().Contains("Keep the scout alive"), 300), "no scout");
			scout.HealthComponent.SetHealth(0);
			Assert.True(Engine.StepUntil(() => WarpartyPlayer.Local.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost, 300), "the mission was not lost");
			Assert.Equal(ObjectiveState.Failed, GameObject.Find("ObjectivesManager/ScoutAlive").GetComponent<Objective>().eObjectiveState);
			GameObject window = null;
			Assert.True(Engine.StepUntil(() => (window = GameObject.Find("Canvas/MessageWindow")) != null, 120), "no defeat window");
			Assert.Contains(window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.text == "You have been defeated!");
			Button restart = window.GetComponentsInChildren<Button>(true).First(b => b.name == "SmallButtonR");
			Assert.Equal("Restart", restart.GetComponentInChildren<Text>().text);
			Assert.Equal(1, AdvancedPlayerPrefs.GetInt("UnlockedCampaignNumberMika", 0));

			// Restart: the mission loads again with a new scout and its objectives.
			restart.onClick.Invoke();
			Assert.True(Engine.StepUntil(() => WarpartyPlayer.Local.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing && LevelRunning("Campaign_Mika_2")
				&& Scout() != null && Scout() != scout, 900), "the mission did not restart: " + WarpartyPlayer.Local?.eCurrentVictoryState + " " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
				+ " running " + LevelRunning("Campaign_Mika_2") + " scout " + Scout() + " restarting " + WarpartyPUNGameSettingsManager.Instance?.IsRestarting + " loading " + LoadingWindow.IsShowingLoadingScreen + " progress " + Photon.Pun.PhotonNetwork.LevelLoadingProgress + " sceneLoaded " + LevelGameState.Instance?.SceneIsLoaded
				+ " levelHasLoaded " + WarpartyNetworkBehaviour.s_levelHasLoaded);
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Keep the scout alive"), 300), "objectives after restart: " + ObjectivesText());
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void TutorialStartsFromItsMenuButtonAndEndsThroughLoadNextMission()
	{
		try
		{
			BootToMainMenu();
			MenuButton("MainMenu", "Tutorial").onClick.Invoke();
			Assert.True(Engine.StepUntil(() => LevelRunning("Tutorial"), 900), "the tutorial did not start");
			Assert.True(PlayerProfileData.Instance.IsTutorial);
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Move a unit to the marked area"), 120), "objectives: " + ObjectivesText());
			BaseEntity villager = null;
			Assert.True(Engine.StepUntil(() => (villager = FirstOwned("Mika Villager")) != null, 300), "no villager");
			villager.AIBehaviour.HandleMoveCommand(new Vector3(40f, 0f, 40f));
			Assert.True(Engine.StepUntil(() => GameObject.Find("ObjectivesManager/Move").GetComponent<Objective>().eObjectiveState == ObjectiveState.Completed, 900), "the tutorial objective did not complete");
			// LoadNextMissionAction -> LevelGameState.SetLevelComplete: no level follows the tutorial's id, so back to the main menu.
			Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenuScene" && MainMenuWindow.instance != null
				&& GameObject.Find("Canvas/MainMenu") != null, 900), "the tutorial did not return to the main menu; scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
		finally { Shutdown(); }
	}

	[Fact]
	public void SurvivalStartsFromItsMenuButton()
	{
		try
		{
			BootToMainMenu();
			MenuButton("MainMenu", "SurvivalMode").onClick.Invoke();
			Assert.True(GameObject.Find("Canvas/LobbyFactionSelection") != null, "PickFactionWindow did not open");
			MenuButton("LobbyFactionSelection", "MikaFactionButton").onClick.Invoke();
			Button easy = MenuButton("LobbyFactionSelection", "EasyDifficultyButton");
			Assert.True(easy.gameObject.activeInHierarchy);
			easy.onClick.Invoke();
			Assert.True(Engine.StepUntil(() => LevelRunning("SurvivalMode"), 900), "the survival map did not start");
			Assert.True(GameState.SurvivalMode);
			Assert.Equal(SurvivalAIPlayer.SurvivalDifficultyLevels.SDL_Easy, LobbySettingsHook.SurvivalDifficulty);
			Assert.Equal(ChooseFactionType.FactionType_FactionMika, WarpartyPlayer.Local.GetPlayerFactionType());
			Assert.True(Engine.StepUntil(() => FirstOwned("Mika Settlement") != null, 300), "the player's base was not created");
			Assert.True(Engine.StepUntil(() => ObjectivesText().Contains("Survive the waves"), 120), "objectives: " + ObjectivesText());
		}
		finally { Shutdown(); }
	}
}
