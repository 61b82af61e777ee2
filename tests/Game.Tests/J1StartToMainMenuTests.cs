using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J1: started behind the version check (from the game scene, without the splash), the game brings up
/// the main menu and wires its buttons to MainMenuWindow's handlers.
/// </summary>
public class J1StartToMainMenuTests
{
	[Fact]
	public void GameSceneOpensTheMainMenuWithWiredButtons()
	{
		string dataPath = AchieveTestSupport.NewDataPath("j1");
		GameTestSupport.ForgetGameStatics();
		try
		{
			Engine.Boot(Data.LevelSettings.game.sceneName);
			GameObject menu = null;
			Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && (menu = GameObject.Find("Canvas/MainMenu")) != null, 600), "the main menu did not open");
			Assert.Equal("MainMenuScene", Data.LevelSettings.mainMenu.sceneName);
			Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenuScene").isLoaded);
			Assert.Equal(Application.version, menu.transform.Find("VersionNr").GetComponent<TMPro.TextMeshProUGUI>().text);

			Button singleplayer = menu.transform.Find("Panel/SingleplayerButton").GetComponent<Button>();
			GameObject tutorial = menu.transform.Find("Panel/Tutorial").gameObject;
			Assert.True(singleplayer.gameObject.activeSelf);
			Assert.False(tutorial.activeSelf);

			// Single player -> its sub-categories (ShowSingleplayerSubCategories); Cancel -> back (ShowMainCategories).
			singleplayer.onClick.Invoke();
			Assert.True(tutorial.activeSelf);
			Assert.False(singleplayer.gameObject.activeSelf);
			menu.transform.Find("Panel/CancelButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(singleplayer.gameObject.activeSelf);
			Assert.False(tutorial.activeSelf);
			Assert.False(Engine.QuitRequested);
		}
		finally
		{
			AchieveTestSupport.Cleanup(dataPath);
		}
	}
}
