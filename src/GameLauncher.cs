/*
 * Bootstraps the game once per process: the first Awake initialises data, logging and networking,
 * then additively loads the lobby and game scenes when their managers are absent. Update destroys
 * the launcher once both scenes are loaded, and the static flag makes later launchers skip setup.
 */
using UnityEngine;
using Rewired;
using UnityEngine.SceneManagement;

public class GameLauncher : MonoBehaviour
{
	private static bool hasLaunched;
	public static string DIRECT_LOAD_LEVEL_NAME = string.Empty;

	void Awake()
	{
		if(hasLaunched)
			return;

		SceneManager.sceneLoaded += OnSceneLoaded;
		Data.Init();

		// Enable logging that is outputted to debuglogs.txt
		Logger.Enable();

		WarpartyPUNManager.Init();

		// Headless rooms stop here, skipping input and scene loading and leaving hasLaunched
		// false.
		if(WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
		{
			return;
		}

		if (FindObjectOfType<InputManager>() == false)
		{
			Instantiate(Resources.Load("Prefabs/Misc/Rewired Input Manager"));
			Master.LoadScene(Data.LevelSettings.lobbyScene.sceneName, LoadSceneMode.Additive);
		}

		if (FindObjectOfType<Master>() == false)
		{
			Debug.Log("[GameLauncher] Load level type");

			LevelType levelType = Data.LevelSettings.GetLevelType(SceneManager.GetActiveScene().name);
			// A scene with no level type, or with a Campaign, Skirmish or Test type, has its name
			// stored before the game scene is added; other map types leave the field unchanged.
			if (levelType == null || levelType.mapType == LevelType.MapType.Campaign || levelType.mapType == LevelType.MapType.Skirmish || levelType.mapType == LevelType.MapType.Test)
			{
				DIRECT_LOAD_LEVEL_NAME = SceneManager.GetActiveScene().name;
			}

			Debug.Log("[GameLauncher] Load game scene");

			Master.LoadScene(Data.LevelSettings.game.sceneName, LoadSceneMode.Additive);
		}

		hasLaunched = true;
	}

	void Update ()
	{
		Scene game = SceneManager.GetSceneByName(Data.LevelSettings.game.sceneName);
		if(game.isLoaded)
		{
			Scene lobby = SceneManager.GetSceneByName(Data.LevelSettings.lobbyScene.sceneName);
			if(lobby.isLoaded)
			{
				Destroy(this.gameObject);
			}
		}
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
	}
}
