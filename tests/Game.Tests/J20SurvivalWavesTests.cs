using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// J20 survival: started from the main menu's survival button (faction, difficulty), the survival
/// AI sends waves of growing size at the player's base; each killed unit adds its population to
/// the score shown in the top bar.
/// </summary>
public class J20SurvivalWavesTests
{
	readonly ITestOutputHelper _out;
	public J20SurvivalWavesTests(ITestOutputHelper output) { _out = output; }

	static Button MenuButton(string menu, string name) =>
		GameObject.Find("Canvas/" + menu).GetComponentsInChildren<Button>(true).First(b => b.name == name);

	static string Text(string path) => GameObject.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;

	[Fact]
	public void WavesGrowAndKillsCountForTheScore()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "j20-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		try
		{
			Engine.Reset();
			GameTestSupport.ForgetGameStatics();
			Engine.Boot("GameScene");
			Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && GameObject.Find("Canvas/MainMenu") != null, 600), "the main menu did not open");

			MenuButton("MainMenu", "SurvivalMode").onClick.Invoke();
			MenuButton("LobbyFactionSelection", "MikaFactionButton").onClick.Invoke();
			MenuButton("LobbyFactionSelection", "EasyDifficultyButton").onClick.Invoke();
			Assert.True(Engine.StepUntil(() => SurvivalAIPlayer.SurvivalAI != null, 1500), "no survival AI came up");
			SurvivalAIPlayer ai = SurvivalAIPlayer.SurvivalAI;
			HumanPlayer human = (HumanPlayer)WarpartyPlayer.Local;
			_out.WriteLine("teams " + human.iTeamID + " " + ai.iTeamID);
			const string info = "Canvas/PlayerUI/TopUIPanel/SurvivalMode/SurvivalInfo/";
			Assert.True(GameObject.Find(info + "Wave/Counter") != null, "the survival counters are not shown");
			// The base's bars are grouped under the map's bar parents.
			Assert.True(Engine.StepUntil(() => GameObject.Find("HPBars/BuildingHPBars").transform.childCount > 0, 300), "the base has no health bar");

			// The waves: time runs 8x (the game's speed control) to reach them quickly.
			Time.timeScale = 8f;
			Assert.True(Engine.StepUntil(() => ai.WaveCounter >= 1, 2000), "no first wave; next in " + Text(info + "Next/Time"));
			Engine.Step(10);
			int first = ai.SpawnedUnits.Count(u => u != null);
			_out.WriteLine("wave 1: " + first);
			Assert.True(first > 0);
			Assert.Equal("1", Text(info + "Wave/Counter"));
			Assert.All(ai.SpawnedUnits, u => Assert.False(u.IsAllied(human)));

			// Kill the first wave: the score counts the killed population.
			foreach (BaseEntity u in ai.SpawnedUnits.Where(u => u != null).ToList())
				u.HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => ai.TotalPopKilled > 0, 60), "the kills did not count");
			Assert.Equal(ai.GetFinalScore().ToString(), Text(info + "Score/Value"));
			Assert.True(ai.GetFinalScore() >= first);

			Assert.True(Engine.StepUntil(() => ai.WaveCounter >= 2, 1000), "no second wave");
			Engine.Step(20);
			int second = ai.SpawnedUnits.Count(u => u != null);
			_out.WriteLine("wave 2: " + second);
			Assert.True(second > first, "the second wave (" + second + ") is not larger than the first (" + first + ")");

			// The base falls: defeat, the score window, then the survival results with the reached wave.
			foreach (BaseEntity b in LevelCollectionManager.Instance.GetPlayerEntities(human).Where(e => e != null && e.HasBuildingComponent).ToList())
				b.HealthComponent.ChangeHealth(-100000f, ai.SpawnedUnits.First(u => u != null), EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => human.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost, 300), "the player without buildings was not defeated");
			Assert.True(Engine.StepUntil(() => ScoreWindow.Instance != null && ScoreWindow.Instance.Visible, 300), "the score window did not open");
			Assert.Equal("DEFEAT", ScoreWindow.Instance.Title);
			int waves = ai.WaveCounter;
			GameObject.Find("Canvas/ScoreWindow").GetComponentsInChildren<Button>(true).First(b => b.name == "ContinueButton").onClick.Invoke();
			Assert.True(Engine.StepUntil(() => SurvivalResultWindow.Shown && GameObject.Find("Canvas/SurvivalResultScreen") != null, 300), "the survival results did not open");
			Transform results = GameObject.Find("Canvas/SurvivalResultScreen").transform;
			Assert.Equal(waves.ToString(), results.GetComponentsInChildren<Text>(true).First(t => t.name == "ReachedWaveText").text);
			Assert.Equal(ai.GetFinalScore().ToString(), results.GetComponentsInChildren<Text>(true).First(t => t.name == "ScoreText").text);
			Assert.True(Engine.StepUntil(() => SteamSim.GetLeaderboardScore("SurvivalLeaderboard", SteamSim.LocalUserId) == waves, 300), "the reached wave was not uploaded");
			// The rank badge follows the refreshed standings, where this run is the only entry: the top tier.
			Assert.True(Engine.StepUntil(() => results.Find("Panels/GONSTEEL").gameObject.activeSelf, 300), "the rank badge does not show the refreshed rank");
		}
		finally
		{
			Time.timeScale = 1f;
			Engine.Reset();
			GameTestSupport.ForgetGameStatics();
			GameState.SurvivalMode = false;
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
			try { Directory.Delete(dataPath, true); } catch (Exception) { }
		}
	}
}
