using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J4 save a match to a file and load it back: in a skirmish (SkirmishSession) train a warrior and
/// queue another, pause → save as "try1" (SaveWindow → SaveGame), leave to the main menu, "saved
/// games" lists "try1" with its date, load it (SaveWindow → LoadGame): map, players, units,
/// buildings with queue and rally point, food and game time are back and the match runs on; the
/// pause menu's restart reloads the same file.
/// </summary>
public class J4SaveLoadTests
{
	static GameObject Ui(string path) => GameObject.Find("Canvas/" + path);

	static void Click(string path)
	{
		GameObject go = Ui(path);
		Assert.True(go != null && go.activeInHierarchy, path + " is not shown");
		Button b = go.GetComponent<Button>();
		Assert.True(b.interactable, path + " is not usable");
		b.onClick.Invoke();
		Engine.Step(1);
	}

	static string Units(SkirmishSession s, WarpartyPlayer p) =>
		string.Join(",", s.Entities(p).Where(e => e.UnitEntityType != UnitEntityType.ET_None).Select(e => e.UnitEntityType.ToString()).OrderBy(x => x));

	static string Nodes() => string.Join(",", LevelCollectionManager.Instance.aAllEntities.Where(e => e && (e.BuildingEntityType == BuildingEntityType.ET_BerryBush
		|| e.BuildingEntityType == BuildingEntityType.ET_Crystal)).Select(e => e.BuildingEntityType + ":" + e.GatherComponent.iCurrentResource).OrderBy(x => x));

	[Fact]
	public void SavedSkirmishIsListedAndLoadsBack()
	{
		using (var s = new SkirmishSession())
		{
			// research settlement upgrade I (HUD action button), then train a warrior there and queue a second one
			BaseEntity settlement = s.Entities(s.Human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
			s.Human.oPlayerResources.SetCrystalAmount(50);
			s.ActionButtonFor("SETTLEMENT_UPGRADE_1", settlement).GetComponent<Button>().onClick.Invoke();
			Assert.True(Engine.StepUntil(() => s.Human.PlayerTalentManager.CompletedSettlementOneResearch, 900), "upgrade I was not researched");
			Vector3 rally = settlement.transform.position + new Vector3(12, 0, -9);
			settlement.AbilityCollection.SetFlagLocation(rally);
			s.Human.oPlayerResources.SetFoodAmount(235);
			s.Human.SelectGroup(new List<BaseEntity> { settlement });
			ActionButton train = null;
			Assert.True(Engine.StepUntil(() => (train = Object.FindObjectsOfType<ActionButton>(true)
				.FirstOrDefault(b => b.ConstructionAbility != null && b.ConstructionAbility.sName == "ET_Warrior")) != null, 60), "no train button");
			train.GetComponent<Button>().onClick.Invoke();
			BaseEntity warrior = null;
			Assert.True(Engine.StepUntil(() => (warrior = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Warrior)) != null, 600), "no warrior trained");
			Assert.True(Engine.StepUntil(() => Vector3.Distance(warrior.transform.position, rally) < 4f, 600), "the warrior did not reach the rally point");
			train.GetComponent<Button>().onClick.Invoke();
			Engine.Step(30);
			Assert.Single(settlement.AbilityCollection.aConstructionqueue);
			int food = s.Human.oPlayerResources.iCurrentFood;
			string nodes = Nodes();
			Assert.Contains("ET_Crystal", nodes);
			string units = Units(s, s.Human);
			Vector3 warriorAt = warrior.transform.position;
			string humanName = s.Human.playerName, enemyName = s.Enemy.playerName;
			float savedTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
			Assert.True(savedTime >= 3);
			int buildings = s.Entities(s.Human).Count(e => e.BuildingEntityType != BuildingEntityType.ET_None);

			// pause → save as "try1"
			WindowManager.Instance.OpenWindow(new PauseWindow());
			Engine.Step(1);
			Click("PauseWindow/Background/Btn3");
			Assert.True(Ui("SaveWindow").activeInHierarchy);
			Ui("SaveWindow/FileNameInputField").GetComponent<InputField>().text = "try1";
			Engine.Step(1);
			Click("SaveWindow/LoadBtn");
			string file = Path.Combine(SaveGame.SaveLocation, "try1.wps");
			Assert.True(File.Exists(file), "no save file at " + file);
			Click("MessageWindow/LargeButton");

			// leave to the main menu
			Click("SaveWindow/BackBtn");
			s.Human.LeaveGame();
			Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && Ui("MainMenu") != null && Ui("MainMenu").activeInHierarchy
				&& !WindowManager.Instance.LoadingWindowActive, 900), "the main menu did not come back");

			// saved games: "try1" listed with its date
			Click("MainMenu/Panel/SingleplayerButton");
			Click("MainMenu/Panel/SavedGamesButton");
			GameObject row = null;
			Assert.True(Engine.StepUntil(() => (row = Ui("SaveWindow").GetComponentsInChildren<SavedGameToggle>()
				.Select(t => t.gameObject).FirstOrDefault(g => g.transform.Find("Name").GetComponent<Text>().text == "try1")) != null, 10), "try1 is not listed");
			Assert.Equal(File.GetLastWriteTime(file).ToString(), row.transform.Find("Date").GetComponent<Text>().text);

			// load it
			row.GetComponent<SavedGameToggle>().OnPointerClick(null);
			Engine.Step(1);
			Assert.Equal("try1", Ui("SaveWindow").transform.Find("FileNameInputField").GetComponent<InputField>().text);
			Click("SaveWindow/LoadBtn");
			Click("MessageWindow/SmallButtonL");
			AssertRestored();

			// restart after a load reloads the same file, also after the save window proposed another name
			WindowManager.Instance.OpenWindow(new PauseWindow());
			Engine.Step(1);
			Click("PauseWindow/Background/Btn3");
			Click("SaveWindow/BackBtn");
			Click("PauseWindow/Background/Btn1");
			Assert.True(Engine.StepUntil(() => WarpartyPlayer.Local == null, 300), "the match was not left for the reload");
			AssertRestored();

			void AssertRestored()
			{
				Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == SkirmishSession.MapScene && WarpartyPlayer.AllGamePlayers.Count == 2
					&& !WindowManager.Instance.LoadingWindowActive && WarpartyPUNGameSettingsManager.Instance != null
					&& WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() >= savedTime, 2000), "the saved match did not load");
				var human = WarpartyPlayer.Local;
				var enemy = WarpartyPlayer.AllGamePlayers.First(p => p != human);
				Assert.Equal(humanName, human.playerName);
				Assert.Equal(enemyName, enemy.playerName);
				Assert.True(human.PlayerTalentManager.CompletedSettlementOneResearch);
				Assert.NotNull(enemy.GetComponent<AIPlayer>());
				Assert.Equal(food, human.oPlayerResources.iCurrentFood);
				Assert.Equal(nodes, Nodes());
				Assert.Equal(units, Units(s, human));
				Assert.Contains(s.Entities(human), e => e.UnitEntityType == UnitEntityType.ET_Warrior && Vector3.Distance(e.transform.position, warriorAt) < 1f);
				Assert.Equal(buildings, s.Entities(human).Count(e => e.BuildingEntityType != BuildingEntityType.ET_None));
				Assert.Single(s.Entities(enemy), e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
				var queue = s.Entities(human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement).AbilityCollection.aConstructionqueue;
				Assert.Equal(UnitEntityType.ET_Warrior, Assert.Single(queue).oConstrucionAbilityTarget.UnitEntityType);
				var rallies = s.Entities(human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement).AbilityCollection.RallyPointPositionList;
				Assert.True(Vector3.Distance(rallies.Last().Position, rally) < 0.1f, "rally point at " + rallies.Last().Position);

				// the match runs on
				float t = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
				Engine.Step(60);
				Assert.True(WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() > t);
				Assert.True(Engine.StepUntil(() => s.Entities(human).Count(e => e.UnitEntityType == UnitEntityType.ET_Warrior) == 2, 600), "the queued warrior was not trained");
			}
		}
	}

	[System.Serializable]
	class NotASaveType
	{
		public static int Built;
		[System.Runtime.Serialization.OnDeserialized] void Counted(System.Runtime.Serialization.StreamingContext c) => Built++;
	}

	[Fact]
	public void LoadReadsSaveTypesOnlyAndBuildsNoOtherType()
	{
		OnlineTestSupport.Run(() =>
		{
			Directory.CreateDirectory(SaveGame.SaveLocation);
			var slots = new SaveGame.SaveSlotCollection();
			slots.saveSlotDescriptions[2] = new SaveGame.SaveSlotDescription { ID = 2, MapId = "IceLake" };
			SaveGame.CreateFile(SaveGame.SaveLocation + "slots.wps", slots).MoveNext();
			SaveGame.SaveSlotCollection read = null;
			for (var load = LoadGame.LoadFromFile<SaveGame.SaveSlotCollection>("slots.wps", c => read = c); load.MoveNext();) { }
			Assert.Equal("IceLake", read.saveSlotDescriptions[2].MapId);

			// a file holding another type fails to load before that type is built
			SaveGame.CreateFile(SaveGame.SaveLocation + "other.wps", new NotASaveType()).MoveNext();
			NotASaveType.Built = 0;
			bool called = false;
			for (var load = LoadGame.LoadFromFile<SaveGame.SaveSlotCollection>("other.wps", c => called = true); load.MoveNext();) { }
			Assert.False(called);
			Assert.Equal(0, NotASaveType.Built);
		});
	}
}
