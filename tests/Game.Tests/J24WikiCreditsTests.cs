using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J24: from the main menu (started behind the version check), the wiki loads its showcase scene, switches
/// faction tabs (toggles and bumper actions), shows a unit's name, costs, stats and model, replaces the model
/// on the next click and goes back; the credits open and go back.
/// </summary>
public class J24WikiCreditsTests
{
	[Fact]
	public void WikiShowsUnitsPerFactionAndGoesBack()
	{
		// A separate data folder for this test, removed in the finally block.
		string dataPath = AchieveTestSupport.NewDataPath("j24w");
		try
		{
			AchieveTestSupport.BootToMainMenu();
			Button wikiButton = GameObject.Find("Canvas/MainMenu").transform.Find("Panel/WikiButton").GetComponent<Button>();
			Assert.True(wikiButton.gameObject.activeInHierarchy);
			wikiButton.onClick.Invoke();
			// The showcase scene counts as loaded once the wiki exposes its model root.
			Assert.True(Engine.StepUntil(() => WikiWindow.instance != null && WikiWindow.instance.GetWikiModel() != null, 300), "the showcase scene did not load");
			Assert.True(SceneManager.GetSceneByName("Wiki_Page_Showcase").isLoaded);
			Engine.Step(2);
			Transform wiki = GameObject.Find("Canvas/WikiWindow").transform;
			Assert.True(wiki.gameObject.activeInHierarchy);
			Assert.Equal(WikiWindow.ChieftainTab.CT_Mika, WikiWindow.instance.CurrentTab());
			Transform model = WikiWindow.instance.GetWikiModel();
			Transform info = wiki.Find("WikiInfo");

			// The toggles follow the order of the tab values: Sage is expected at CT_Mika + 2.
			foreach (string faction in new[] { "Mika", "Char", "Sage" })
			{
				wiki.Find(faction + "Toggle").GetComponent<Toggle>().isOn = true;
				Assert.True(wiki.Find("WikiButtons" + faction).gameObject.activeSelf);
				Assert.Equal(WikiWindow.ChieftainTab.CT_Mika + Array.IndexOf(new[] { "Mika", "Char", "Sage" }, faction), WikiWindow.instance.CurrentTab());

				// A unit: name, costs (when it has a construction ability), stats and its model.
				Click(wiki.Find("WikiButtons" + faction + "/Units/Warrior"));
				Engine.Step(1);
				Assert.True(info.Find("Name").gameObject.activeSelf);
				string name = info.Find("Name").GetComponent<TextMeshProUGUI>().text;
				Assert.False(string.IsNullOrEmpty(name) || name.StartsWith("MISSING_NAMECODE"), "no name shown: " + name);
				Assert.True(info.Find("Stats").gameObject.activeSelf);
				// The expected health is read from the warrior prefab, for example
				// "Prefabs/Entities/Char/Char Warrior".
				int prefabHealth = Resources.Load<GameObject>("Prefabs/Entities/" + faction + "/" + faction + " Warrior").GetComponent<EntityHealthComponent>().MaxHealth;
				Assert.Equal(prefabHealth.ToString(), info.Find("Stats/Health/HealthNumber").GetComponent<TextMeshProUGUI>().text);
				Assert.True(info.Find("Stats/Damage").gameObject.activeSelf);
				BaseConstructionAbility training = wiki.Find("WikiButtons" + faction + "/Units/Warrior").GetComponent<WikiButton>().EntityConstructionAbility;
				Assert.NotNull(training);
				Assert.True(info.Find("Costs").gameObject.activeSelf);
				Assert.True(info.Find("Costs/Food").gameObject.activeSelf);
				Assert.Equal(training.GetFoodCost().ToString(), info.Find("Costs/Food/FoodNumber").GetComponent<TextMeshProUGUI>().text);
				// Exactly one child means each click replaces the shown model rather than adding
				// another.
				Assert.Equal(1, model.childCount);
				Assert.Equal(faction + " Warrior Model(Clone)", model.GetChild(0).name);
				Assert.Equal(1, info.Find("BuildByButtons/BuiltBy").childCount);

				// Another one: the first model is gone.
				Click(wiki.Find("WikiButtons" + faction + "/Units/Villager"));
				Engine.Step(1);
				Assert.Equal(1, model.childCount);
				Assert.Equal(faction + " Villager Model(Clone)", model.GetChild(0).name);
				Assert.Equal(1, info.Find("BuildByButtons/BuiltBy").childCount);

				// The settlement's can-build list shows the units it trains.
				Click(wiki.Find("WikiButtons" + faction + "/Buildings/Settlement"));
				Engine.Step(1);
				Transform canBuild = info.Find("CanBuildButtons/CanBuild");
				// The settlement must list exactly two trained units, the warrior and the
				// villager.
				Assert.True(canBuild.gameObject.activeInHierarchy && canBuild.childCount == 2 && canBuild.Find("Warrior(Clone)") != null && canBuild.Find("Villager(Clone)") != null, "can build: " + canBuild.childCount);

				// Every entry of the tab shows its name and its model alone.
				foreach (Transform group in wiki.Find("WikiButtons" + faction))
					foreach (Transform entry in group)
					{
						Click(entry);
						Engine.Step(1);
						Assert.True(info.Find("Name").gameObject.activeSelf, entry.name);
						Assert.DoesNotContain("MISSING_NAMECODE", info.Find("Name").GetComponent<TextMeshProUGUI>().text);
						Assert.Equal(1, model.childCount);
						// The prefab name loses its faction prefix and space: "Mika Warrior"
						// becomes "Warrior" through Substring(5), giving "Mika Warrior
						// Model(Clone)".
						Assert.Equal(faction + " " + entry.GetComponent<WikiButton>().EntityPrefab.name.Substring(faction.Length + 1) + " Model(Clone)", model.GetChild(0).name);
					}
			}

			// Neutral tab, then the bumper actions wrap the tabs around.
			wiki.Find("NeutralToggle").GetComponent<Toggle>().isOn = true;
			Assert.True(wiki.Find("WikiButtonsNeutral").gameObject.activeSelf);
			Engine.Step(1);
			// Switching to the neutral tab clears the model until an entry is clicked.
			Assert.Equal(0, model.childCount);
			Click(wiki.Find("WikiButtonsNeutral/Neutral/BerryBush"));
			Engine.Step(1);
			Assert.Equal("Berry Bush Model(Clone)", model.GetChild(0).name);
			Assert.True(info.Find("Resources").gameObject.activeSelf);
			// PageDown from the last tab (Neutral) wraps around to Mika, and PageUp wraps back.
			InputSim.Tap(KeyCode.PageDown);
			Engine.Step(1);
			Assert.Equal(WikiWindow.ChieftainTab.CT_Mika, WikiWindow.instance.CurrentTab());
			Assert.True(wiki.Find("WikiButtonsMika").gameObject.activeSelf);
			Assert.False(wiki.Find("WikiButtonsNeutral").gameObject.activeSelf);
			InputSim.Tap(KeyCode.PageUp);
			Engine.Step(1);
			Assert.Equal(WikiWindow.ChieftainTab.CT_Neutral, WikiWindow.instance.CurrentTab());

			// The model turns while dragged and eases back to its facing when let go.
			Wiki3DModel turner = wiki.Find("3DModelMask/3DModel").GetComponent<Wiki3DModel>();
			turner.OnPointerDown(null);
			InputSim.SetAxis("Mouse X", 1f);
			Engine.Step(1);
			InputSim.ClearAxis("Mouse X");
			// One frame of drag must turn the model more than 10 degrees away from its 90-degree
			// facing.
			Assert.True(Quaternion.Angle(model.rotation, Quaternion.Euler(0f, 90f, 0f)) > 10f);
			turner.OnPointerUp(null);
			Engine.Step(30);
			// After 30 frames it must be within 0.1 degrees of that facing again.
			Assert.True(Quaternion.Angle(model.rotation, Quaternion.Euler(0f, 90f, 0f)) < 0.1f);

			// Back: the main menu again.
			wiki.Find("BackBtn").GetComponent<Button>().onClick.Invoke();
			Assert.True(Engine.StepUntil(() => GameObject.Find("Canvas/MainMenu") != null && SceneManager.GetSceneByName("MainMenuScene").isLoaded, 300), "back did not reach the main menu");
			Assert.False(wiki.gameObject.activeSelf);
			// Going back must not ask the application to quit.
			Assert.False(Engine.QuitRequested);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	[Fact]
	public void CreditsShowAndGoBack()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j24c");
		try
		{
			AchieveTestSupport.BootToMainMenu();
			Transform menu = GameObject.Find("Canvas/MainMenu").transform;
			Button creditsButton = menu.Find("Panel/CreditsButton").GetComponent<Button>();
			Assert.True(creditsButton.gameObject.activeInHierarchy);
			creditsButton.onClick.Invoke();
			Engine.Step(1);
			GameObject credits = GameObject.Find("Canvas/CreditsWindow");
			Assert.NotNull(credits);
			// The main menu is hidden while the credits are shown.
			Assert.False(menu.gameObject.activeSelf);
			credits.transform.Find("BackBtn").GetComponent<Button>().onClick.Invoke();
			Engine.Step(1);
			Assert.False(credits.activeSelf);
			Assert.True(GameObject.Find("Canvas/MainMenu") != null);
			Assert.False(Engine.QuitRequested);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}

	/// <summary>
	/// Each wiki entry holds its Button on a child named "Button".
	/// </summary>
	static void Click(Transform wikiButton)
	{
		Assert.NotNull(wikiButton);
		wikiButton.Find("Button").GetComponent<Button>().onClick.Invoke();
	}
}
