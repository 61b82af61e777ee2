/*
 * Game state for the main menu. On entry it sets the pointer cursor, loads the menu scene if it is
 * not already loaded, and listens for scene loads until exit. When the menu scene finishes
 * loading, the handler resets time scale, turns off the UI camera's audio listener, starts music
 * if none is playing and music is enabled, and asks Master to join a lobby. Menu music lives in
 * one static session shared across instances.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.Events;
using Pathfinding;

public class MainMenuGameState : GameState {
    public static MainMenuGameState Instance { get; private set; }
	private static AudioSourceSession backgroundMusic;

	public MainMenuGameState()
	{
		Instance = this;
	}

    public NetworkManagerHUD networkManagerHUD;

    private static bool _openedMainMenuBefore = false;

	public override AsyncOperation OnStateEnter()
	{
        Master.SetCursor(Data.LocalGameSettings.csPointerCursor);
        LoadDynamicMainMenu();
        // An already loaded scene raises no sceneLoaded event, so the listener is turned off here
        // directly.
        if (SceneManager.GetSceneByName(Data.LevelSettings.mainMenu.sceneName).isLoaded)
        {
            DisableUICamAudioListener();
        }
        // Paired with the removal in OnStateExit.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        return base.OnStateEnter();
	}

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name == "MainMenuScene")
        {
            if (Time.timeScale != 1.0f)
            {
                Time.timeScale = 1.0f;
            }
            DisableUICamAudioListener();
            if (backgroundMusic == null && SettingsSave.Instance.musicEnabled)
            {
                PlaySceneMusic();
            }
            Master.AttemptJoinLobbyOnMainMenuLoaded();
        }
    }

    public virtual void PlaySceneMusic()
    {
        // Any current track is faded out and dropped first, so the static field holds only the
        // newest session.
        FadeOutSceneMusic();

        backgroundMusic = SoundManager.Instance.PlaySound("MainMenuMusic", GameCamera.MainCamera.transform.position, true, true);
        backgroundMusic.FadeIn(3f);
    }

    public virtual void FadeOutSceneMusic()
    {
        if (backgroundMusic != null)
        {
            backgroundMusic.FadeOut(2f);
            // Cleared at once while the fade continues, so the sceneLoaded check sees no music and
            // can start a new track.
            backgroundMusic = null;
        }
    }

    public virtual void StopSceneMusic()
    {
        if (backgroundMusic != null)
        {
            backgroundMusic.Stop();
            // Stops without a fade and clears the field, so a later menu scene load can start the
            // music again.
            backgroundMusic = null;
        }
    }

    private void DisableUICamAudioListener()
    {
        GameObject uiCamera = GameObject.Find("UI Camera");
        if (uiCamera != null)
        {
            if (uiCamera.GetComponent<AudioListener>() != null)
                uiCamera.GetComponent<AudioListener>().enabled = false;
        }
    }

	public override void OnStateExit()
	{		
		base.OnStateExit();

		//Unsubscribe from events
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

	void LoadDynamicMainMenu()
    {
        if (!SceneManager.GetSceneByName(Data.LevelSettings.mainMenu.sceneName).isLoaded)
        {
            Master.LoadScene(Data.LevelSettings.mainMenu.sceneName);
        }
        else
        {
            Debug.Log("The main menu was already loaded");
        }
    }

    private void ShowStartVideo()
    {
        WindowManager.Instance.OpenSecondaryWindow(new VideoWindow(Data.LevelSettings.game.CutScenePath, Data.LevelSettings.game.SubtitlesInfo, string.Empty));
    }
}
