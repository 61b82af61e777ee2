using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J19 match end (victory, defeat, score window, back to the menu), J21 HUD (top bar, selection
/// info, alerts), J22 sound (music volume follows the setting), J23 fog of war (an enemy out of
/// sight is hidden until a unit comes near): each in a skirmish started from the main menu
/// (SkirmishSession).
/// </summary>
public class J19J23MatchEndHudSoundFogTests
{
	/// <summary>
	/// Asserts the view exists before reading it, so a wrong path fails with the path in the
	/// message rather than with a null reference.
	/// </summary>
	static string Text(string path)
	{
		GameObject g = GameObject.Find(path);
		Assert.True(g != null, "no view " + path);
		return g.GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	/// <summary>
	/// Passing true includes inactive buttons. First throws if no button in the window has that
	/// name.
	/// </summary>
	static Button ScoreWindowButton(string name) =>
		GameObject.Find("Canvas/ScoreWindow").GetComponentsInChildren<Button>(true).First(b => b.name == name);

	[Fact]
	public void DestroyingTheEnemyBaseWinsAndContinueReturnsToTheMenu()
	{
		using (var s = new SkirmishSession())
		{
			// Single throws unless the enemy starts with exactly one building. That building is
			// the settlement this test razes.
			BaseEntity settlement = s.Entities(s.Enemy).Single(e => e.HasBuildingComponent);
			Vector3 at = settlement.transform.position;
			// A raid first: the enemy's villagers fall, so no new building is started.
			foreach (BaseEntity v in s.Entities(s.Enemy).Where(e => e.UnitEntityType == UnitEntityType.ET_Villager).ToList())
				v.HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			List<BaseEntity> army = new List<BaseEntity>();
			// Four warriors are placed 6 units to either side of the settlement, two on each side,
			// so they reach it without a long walk.
			foreach (Vector3 offset in new[] { new Vector3(6, 0, 0), new Vector3(6, 0, 2), new Vector3(-6, 0, 0), new Vector3(-6, 0, 2) })
				army.Add(s.Spawn(s.Human, "Warrior", at + offset));
			// The game's god-mode cheat keeps the attackers alive against the defenders.
			s.Human.bGodmode = true;

			s.Human.SelectGroup(army);
			s.ClickAt(1, settlement.GetCenterPosition());
			// Unity's == reports a destroyed object as null, so this also ends once the settlement
			// has been removed. Otherwise it waits for health to reach zero, for at most 3000
			// frames.
			Assert.True(Engine.StepUntil(() => settlement == null || settlement.HealthComponent.GetHealth() <= 0, 3000), "the enemy settlement was not destroyed");
			// The AI without buildings is defeated; the only one left playing wins. Buildings it
			// starts meanwhile (houses) fall to the same army.
			Assert.True(Engine.StepUntil(() =>
			{
				// ToList copies the buildings first, so one falling mid-loop does not change the
				// sequence being walked. A human warrior is passed as the damage source.
				foreach (BaseEntity b in s.Entities(s.Enemy).Where(e => e.HasBuildingComponent && e.HealthComponent.GetHealth() > 0).ToList())
					b.HealthComponent.ChangeHealth(-100000f, army[0], EDamageType.DT_Passive);
				// On timeout the message lists every building the AI still tracks, with removed
				// ones shown as "(destroyed)".
				return s.Enemy.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost;
			}, 300), "the enemy was not defeated; the AI still counts: " + string.Join(", ", s.Enemy.GetComponent<AIPlayer>().PlayerManager.GetSettings().BuildExpansionSettings.GetAllBuildings()
				.Select(b => b == null ? "(destroyed)" : b.name + " hp " + b.oEntity.HealthComponent.GetHealth())));
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, s.Human.eCurrentVictoryState);
			// The window opens some frames after the result is set, so the test waits up to 120
			// frames for it.
			Assert.True(Engine.StepUntil(() => ScoreWindow.Instance != null && ScoreWindow.Instance.Visible, 120), "the score window did not open");
			Assert.Equal("VICTORY", ScoreWindow.Instance.Title);
			// The match's analytics reached the Analytics service: the play time as the clock shows it.
			UnityEngine.Analytics.AnalyticsEventRecord playTime = UnityEngine.Analytics.Analytics.SentEvents.Last(e => e.Name == "PlayTime");
			Assert.Matches(@"\d\d:\d\d", (string)playTime.Data["Time"]);
			Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Name == "MaxPopulation");
			// Fails only if the HUD is both still active and still taking the player's input.
			Assert.False(GameObject.Find("Canvas/PlayerUI") != null && GameObject.Find("Canvas/PlayerUI").activeInHierarchy && s.Human.InputEnabled, "the HUD still takes input");

			// The window shows the match's figures: the destroyed settlement counts for the player.
			Engine.Step(40);
			string table = Text("Canvas/ScoreWindow/ScoreTableText");
			// Rows are split on newlines and cells on tabs. Cells 6, 2 and 3 are read as destroyed
			// buildings, status and score, so they follow the table's column order.
			string[] human = table.Split('\n').First(l => l.Contains(s.Human.playerName)).Split('\t');
			string[] enemy = table.Split('\n').First(l => l.Contains(s.Enemy.playerName)).Split('\t');
			Assert.True(int.Parse(human[6]) > 0, "no destroyed building in the score: " + table);
			Assert.Contains("defeated", enemy[2]);
			Assert.Equal(s.Human.ScoreManager.PlayerData.Score.ToString(), human[3]);
			ScoreWindowButton("EconomyTab").onClick.Invoke();
			Assert.Equal(ScoreWindow.ScoreWindowState.ECONOMY_STATE, ScoreWindow.Instance.CurrentTab);
			Assert.Contains("Food", Text("Canvas/ScoreWindow/ScoreTableText"));

			// The result stays as it is on later frames.
			Engine.Step(30);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, s.Human.eCurrentVictoryState);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Lost, s.Enemy.eCurrentVictoryState);

			// Keeps the window object, because after the scene switch only this reference can
			// still be checked for Visible.
			ScoreWindow window = ScoreWindow.Instance;
			ScoreWindowButton("ContinueButton").onClick.Invoke();
			Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenuScene"
				&& MainMenuWindow.instance != null && GameObject.Find("Canvas/MainMenu") != null, 900), "Continue did not return to the main menu");
			Assert.False(window.Visible);
			Assert.Null(GameObject.Find("Canvas/ScoreWindow"));
		}
	}

	[Fact]
	public void LosingEveryBuildingIsDefeat()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", home + new Vector3(6, 0, 0));
			foreach (BaseEntity b in s.Entities(s.Human).Where(e => e.HasBuildingComponent).ToList())
				b.HealthComponent.ChangeHealth(-100000f, foe, EDamageType.DT_Passive);

			Assert.True(Engine.StepUntil(() => s.Human.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost, 300), "the player without buildings was not defeated");
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, s.Enemy.eCurrentVictoryState);
			Assert.True(Engine.StepUntil(() => ScoreWindow.Instance != null && ScoreWindow.Instance.Visible, 120), "the score window did not open");
			Assert.Equal("DEFEAT", ScoreWindow.Instance.Title);
			Assert.Equal("Defeat", Text("Canvas/ScoreWindow/TitleText"));
			Assert.True(s.Human.ScoreManager.PlayerData.Dead);

			// As a ranked loss: the profile records the Elo change (as ScoreManager.CalculateEloScores
			// does in a ranked room); Continue shows the rank screen, whose scoreboard button goes back.
			PlayerProfileData.Instance.rankedGame = true;
			int elo = PlayerProfileData.Instance.ELOScore;
			PlayerProfileData.Instance.SaveScore(false, elo, elo, true, true);
			// A recorded loss must lower the rating.
			Assert.True(PlayerProfileData.Instance.LastEloPointsExtra < 0);
			ScoreWindowButton("ContinueButton").onClick.Invoke();
			Engine.Step(2);
			GameObject rank = GameObject.Find("Canvas/RankScreen");
			Assert.True(rank != null, "the rank screen did not open");
			// The score window object still exists, hidden behind the rank screen.
			Assert.False(ScoreWindow.Instance.Visible);
			Text Label(string name) => rank.GetComponentsInChildren<Text>(true).First(t => t.name == name);
			// Shows the old rating plus the change: 1000 with a change of -15 shows "985".
			Assert.Equal((elo + PlayerProfileData.Instance.LastEloPointsExtra).ToString(), Label("YourEloScore").text);
			Assert.Equal(PlayerProfileData.Instance.LastEloPointsExtra.ToString(), Label("EloChangeScore").text);
			// Without true only active images count, so exactly one visible image must be named
			// after the current rank in upper case.
			Assert.Single(rank.GetComponentsInChildren<Image>().Where(i => i.name == PlayerProfileData.Instance.CurrentRank.ToString().ToUpper()));
			rank.GetComponentsInChildren<Button>(true).First(b => b.name == "ScoreboardButton").onClick.Invoke();
			Engine.Step(2);
			Assert.True(ScoreWindow.Instance.Visible);
			Assert.Null(GameObject.Find("Canvas/RankScreen"));
		}
	}

	static Dropdown LobbyDropdown(GameObject lobby, string name) => lobby.GetComponentsInChildren<Dropdown>(true).First(d => d.name == name);

	[Fact]
	public void KingOfTheHillPickedInTheLobbyIsWonByHoldingTheHill()
	{
		// The lobby offers the mode; picking it lists the hill map, which the match then loads.
		void PickKingOfTheHill(GameObject lobby)
		{
			Dropdown mode = LobbyDropdown(lobby, "GameModesDropdown");
			Assert.Contains(mode.options, o => o.text == "King of the hill");
			// Contains above guarantees FindIndex does not return -1 here.
			mode.value = mode.options.FindIndex(o => o.text == "King of the hill");
			Engine.Step(2);
			Dropdown map = LobbyDropdown(lobby, "MapDropdown");
			// Picking this mode leaves exactly one map in the list.
			Assert.Equal(new[] { "Ice Lake Hill" }, map.options.Select(o => o.text));
			map.value = 0;
			Engine.Step(2);
			Assert.Equal(LobbySettingsHook.GameMode.GM_King_Of_The_Hill, LobbySettingsHook.GameModeId);
			// A very easy opponent, so the match is decided on the hill.
			Dropdown ai = LobbyDropdown(lobby, "AILevelDropdown");
			ai.value = ai.options.FindIndex(o => o.text == "Very easy AI");
			Engine.Step(2);
		}
		using (var s = new SkirmishSession(PickKingOfTheHill, "KingOfTheHill_IceLake_1v1"))
		{
			Assert.True(GameObject.Find("Canvas/PlayerUI/TopUIPanel/KingOfTheHill/KingOfTheHillInfo/Local").activeInHierarchy, "the hill's score panel is not shown");
			ShrineCaptureLogic hill = Object.FindObjectsOfType<ShrineCaptureLogic>().Single();
			// Both players start with the same positive hill count.
			int start = s.Human.KingOfTheHillPointValue;
			Assert.True(start > 0);
			Assert.Equal(start, s.Enemy.KingOfTheHillPointValue);

			// Warriors sent onto the hill take it; its holder counts down faster and wins.
			s.Human.bGodmode = true;
			List<BaseEntity> guard = new List<BaseEntity>();
			foreach (Vector3 offset in new[] { new Vector3(3, 0, 0), new Vector3(-3, 0, 0), new Vector3(0, 0, 3) })
				guard.Add(s.Spawn(s.Human, "Warrior", s.Human.oSpawnpoint.transform.position + offset));
			s.Human.SelectGroup(guard);
			s.ClickAt(1, hill.transform.position);
			// StandGround is set after the move order, so the warriors hold the hill instead of
			// chasing enemies away from it.
			foreach (BaseEntity w in guard)
				w.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			// The chieftain stays home too: unharmed under the cheat, it would chase the AI's villagers
			// into their base and raze it, ending the match by conquest before the hill's count.
			BaseEntity chieftain = null;
			// The chieftain arrives later, so it is caught by assigning inside the loop's
			// condition.
			Assert.True(Engine.StepUntil(() => (chieftain = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Chieftain)) != null, 300), "no chieftain came");
			chieftain.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			Assert.True(Engine.StepUntil(() => hill.GetCaptureState() == ShrineCaptureLogic.CaptureState.CS_Captured && hill.GetCurrentOwner() == s.Human, 1800), "the hill was not taken");
			Assert.True(s.Human.OwnsKotHShrine);
			int enemyPoints = s.Enemy.KingOfTheHillPointValue;
			// Time.timeScale is global to the engine. The finally block resets it so later tests
			// do not run sped up.
			Time.timeScale = 4f;
			try
			{
				Assert.True(Engine.StepUntil(() => s.Human.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing, 30000), "the hill was not won: " + s.Human.KingOfTheHillPointValue + " to " + s.Enemy.KingOfTheHillPointValue);
			}
			finally
			{
				Time.timeScale = 1f;
			}
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Won, s.Human.eCurrentVictoryState);
			Assert.Equal(WarpartyPlayer.VictoryState.VS_Lost, s.Enemy.eCurrentVictoryState);
			// The winner's count has run down to zero.
			Assert.Equal(0, s.Human.KingOfTheHillPointValue);
			// Allows the enemy's count to fall by at most 2 from its value at capture, for example
			// from 50 to 48.
			Assert.True(s.Enemy.KingOfTheHillPointValue >= enemyPoints - 2, "the enemy's points fell while the player held the hill");
			Assert.True(Engine.StepUntil(() => ScoreWindow.Instance != null && ScoreWindow.Instance.Visible && ScoreWindow.Instance.Title == "VICTORY", 120), "no victory score window");
		}
	}

	[Fact]
	public void HudShowsResourcesPopulationSelectionAndAttackAlert()
	{
		using (var s = new SkirmishSession())
		{
			const string bar = "Canvas/PlayerUI/TopUIPanel/ResourceBar/";
			// The bar refreshes on a later frame, so reading it at once could show the old amount.
			Engine.Step(2);
			Assert.Equal(s.Human.oPlayerResources.iCurrentFood.ToString(), Text(bar + "Food/Amount"));
			s.Human.oPlayerResources.ChangeFoodAmount(75);
			s.Human.oPlayerResources.ChangeCrystalAmount(20);
			Engine.Step(2);
			Assert.Equal(s.Human.oPlayerResources.iCurrentFood.ToString(), Text(bar + "Food/Amount"));
			Assert.Equal(s.Human.oPlayerResources.iCurrentCrystal.ToString(), Text(bar + "Crystal/Amount"));

			string pop = Text(bar + "Population/Amount");
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity w = s.Spawn(s.Human, "Warrior", home + new Vector3(8, 0, 0));
			Assert.True(Engine.StepUntil(() => Text(bar + "Population/Amount") != pop, 60), "the population did not change: " + pop);
			// The count is read with its colour tag removed and must start with cost/cap, for
			// example "7/10".
			Assert.StartsWith(s.Human.oPopManager.CurrentPopulationCost + "/" + s.Human.oPopManager.currentPopulationCap, Text(bar + "Population/Amount").Replace("<color=#FF4D2FFF>", ""));
			Engine.Step(60);
			// After 60 frames the clock shows minutes and seconds as "mm:ss".
			Assert.Matches(@"^\d\d:\d\d", Text("Canvas/PlayerUI/TopUIPanel/GameClockShell/GameClock/GameClock"));

			// A selected unit shows its name and stats.
			s.ClickAt(0, w.GetCenterPosition());
			Engine.Step(2);
			const string single = "Canvas/PlayerUI/BottomUIPanel/BottomPanelArt/SelectionArea/SingleSelectionPanel/";
			Assert.True(GameObject.Find(single + "BasicInfo").activeInHierarchy);
			Assert.Equal("Warrior", Text(single + "BasicInfo/ItemName"));
			Assert.Equal(w.HealthComponent.GetHealth() + "/" + w.HealthComponent.GetMaxHealth(), Text(single + "BasicInfo/ItemHealth"));
			// The value is trimmed and matched only at its start, so text after the flat damage is
			// allowed.
			Assert.StartsWith(w.WeaponComponent.GetFlatDamage().ToString(), Text(single + "StatInfo/Damage/Value").Trim());

			// A unit hit by an enemy raises the under-attack alert.
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", home + new Vector3(10, 0, 0));
			// The enemy warrior is passed as the damage source, so the hit counts as an attack.
			w.HealthComponent.ChangeHealth(-10f, foe, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => Object.FindObjectsOfType<AlertMessage>().Any(a => a.AlertType == AlertManager.AlertType.UnderAttack), 30), "no under-attack alert");
			AlertMessage alert = Object.FindObjectsOfType<AlertMessage>().First(a => a.AlertType == AlertManager.AlertType.UnderAttack);
			Assert.Equal("AlertMessageGroup", alert.transform.parent.name);
			Assert.Contains("under attack", alert.text.text);
			// ... and flares its place on the minimap.
			Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("minimapFlareIcon_"));
		}
	}

	[Fact]
	public void MusicVolumeFollowsTheSetting()
	{
		using (var s = new SkirmishSession())
		{
			AudioSource music = null;
			// The source is caught by assigning inside the condition. On failure the message lists
			// the played clips and the music setting.
			Assert.True(Engine.StepUntil(() => (music = Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.isPlaying && a.clip != null && a.clip.name == "LevelMusic")) != null, 120), "the level music does not play: " + string.Join(", ", AudioLog.Played.Select(e => e.Source + ":" + e.Clip)) + " enabled " + SettingsSave.Instance.musicEnabled);
			Assert.Contains(AudioLog.Played, e => e.Clip == "LevelMusic");
			Engine.Step(120); // the fade-in (3 s)
			float before = SettingsSave.Instance.musicVolume;
			// Compared to 3 decimal places.
			Assert.Equal(before, music.volume, 3);
			// The music has the highest priority among the sources (Unity's 0).
			Assert.Equal(0, music.priority);

			// Master volume is set to 1 so the music volume alone decides the level.
			SettingsSave.Instance.masterVolume = 1f;
			SettingsSave.Instance.musicVolume = 0.25f;
			Engine.Step(2);
			Assert.Equal(0.25f, music.volume, 3);
			SettingsSave.Instance.masterVolume = 0.5f;
			Engine.Step(2);
			// The music plays at master times music volume: 0.5 × 0.25 = 0.125.
			Assert.Equal(0.125f, music.volume, 3);
			SettingsSave.Instance.musicVolume = 0f;
			Engine.Step(2);
			Assert.Equal(0f, music.volume, 3);
		}
	}

	[Fact]
	public void EnemyOutOfSightIsHiddenUntilAUnitComesNear()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 enemyHome = s.Enemy.oSpawnpoint.transform.position;
			// The enemy warrior stands 5 units along x and z from its own base, far from every
			// human unit.
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", enemyHome + new Vector3(5, 0, 5));
			Engine.Step(30);
			Assert.False(foe.bIsVisible, "an enemy far from every own unit is visible");
			// The scout stands at (10, 10) from the enemy base, which is about 7.1 units from the
			// enemy warrior at (5, 5).
			BaseEntity scout = s.Spawn(s.Human, "Warrior", enemyHome + new Vector3(10, 0, 10));
			Assert.True(Engine.StepUntil(() => foe.bIsVisible, 60), "the enemy did not become visible near the scout");
			// Killing the only human unit nearby must hide the enemy again within 300 frames.
			scout.HealthComponent.ChangeHealth(-100000f, foe, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => !foe.bIsVisible, 300), "the enemy stayed visible after the scout died");
		}
	}
}
