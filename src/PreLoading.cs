/*
 * Runs the boot scene. It shows three splash logos for three seconds each while the game and UI
 * scenes load additively with activation held back. Once the logos end, Update releases both
 * loads, or switches to GoToMainMenu if the loads never started. The static OnSceneLoaded handler
 * unloads this boot scene once. It unhooks itself when the main menu scene loads, after unloading
 * every other scene. The load operations and the unload flag are static, so they outlive this
 * component.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreLoading : MonoBehaviour
{
	/// <summary>
	/// The splash canvas survives scene changes, and sound effects stay muted from this point.
	/// Steps that follow must leave the first logo as the only visible image.
	/// </summary>
	public void Start()
	{
		if (SteamConnect.Instance != null)
		{
			Debug.Log("SteamManager Early Init, this will be run again in the master, but init only once");
		}
		this.telberexLogo.GetComponent<Image>().enabled = false;
		this.taldarenLogo.GetComponent<Image>().enabled = false;
		this.renvanexLogo.GetComponent<Image>().enabled = false;
		this.loadingWindow.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(this.splashCanvas);
		this.ChangeLogo(PreLoading.LogoType.LOGO_Telberex);
		SoundManager.Instance.MuteAllSoundEffects(true);
		base.StartCoroutine(this.LoadScenesAsync());
		PreLoading._thisScene = SceneManager.GetActiveScene();
		// Hooked as a static method, so it keeps responding after this object's scene is unloaded.
		SceneManager.sceneLoaded += PreLoading.OnSceneLoaded;
	}

	/// <summary>
	/// Each load starts a frame apart, and both set allowSceneActivation to false. The game scene
	/// is requested first, so later activation follows the same order.
	/// </summary>
	private IEnumerator LoadScenesAsync()
	{
		yield return null;
		PreLoading.asyncGameSceneLoading = Master.LoadSceneAsync(Data.LevelSettings.game.sceneName, LoadSceneMode.Additive);
		PreLoading.asyncGameSceneLoading.allowSceneActivation = false;
		yield return null;
		PreLoading.asyncUISceneLoading = Master.LoadSceneAsync(Data.LevelSettings.UIScene.sceneName, LoadSceneMode.Additive);
		PreLoading.asyncUISceneLoading.allowSceneActivation = false;
		yield return null;
		yield break;
	}

	public void Update()
	{
		if (!this.movedToMainMenu && this.logoType == PreLoading.LogoType.READY)
		{
			if (PreLoading.asyncGameSceneLoading != null && PreLoading.asyncUISceneLoading != null)
			{
				// Unity reports progress 0.9 when a load is ready and waits on
				// allowSceneActivation, so above 0.89 means the game scene is fully loaded. The
				// queued UI load only proceeds after that, and activates once it finishes.
				if (PreLoading.asyncGameSceneLoading.progress > 0.89f)
				{
					PreLoading.asyncGameSceneLoading.allowSceneActivation = true;
					PreLoading.asyncUISceneLoading.allowSceneActivation = true;
				}
			}
			else
			{
				// movedToMainMenu is set at once inside GoToMainMenu, so this branch starts the
				// coroutine only one time.
				base.StartCoroutine(this.GoToMainMenu());
			}
		}
		else
		{
			this.UpdateLogo();
		}
		if (this.loadingCircle != null)
		{
			this.UpdateLoadingCircle();
		}
	}

	/// <summary>
	/// The first scene loaded other than the boot scene unloads the boot scene. The static flag
	/// stops that from happening again for the rest of the run.
	/// </summary>
	private static void OnSceneLoaded(Scene loadedScene, LoadSceneMode mode)
	{
		Debug.Log(string.Concat(new object[]
		{
			"Preloading is responding to sceneloaded \"",
			loadedScene.name,
			"\" mode: ",
			mode
		}));
		if (loadedScene != PreLoading._thisScene && !PreLoading._deletedLoadingScene)
		{
			SceneManager.UnloadSceneAsync(PreLoading._thisScene);
			PreLoading._deletedLoadingScene = true;
		}
		if (loadedScene.name == Data.LevelSettings.mainMenu.sceneName)
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene sceneAt = SceneManager.GetSceneAt(i);
				if (sceneAt.name != Data.LevelSettings.mainMenu.sceneName)
				{
					SceneManager.UnloadSceneAsync(sceneAt);
				}
			}
			SceneManager.sceneLoaded -= PreLoading.OnSceneLoaded;
		}
	}

	/// <summary>
	/// The first test is a plain if, not else if, so the second test runs in the same frame.
	/// logoStartTime has just been reset, so the elapsed time is about zero and no second logo is
	/// skipped. The full sequence reaches READY after about nine seconds.
	/// </summary>
	public void UpdateLogo()
	{
		if (this.logoType == PreLoading.LogoType.LOGO_Telberex && Time.time - this.logoStartTime > this.LogoIndividualWaitTime)
		{
			this.ChangeLogo(PreLoading.LogoType.LOGO_TALDAREN);
		}
		if (this.logoType == PreLoading.LogoType.LOGO_TALDAREN && Time.time - this.logoStartTime > this.LogoIndividualWaitTime)
		{
			this.ChangeLogo(PreLoading.LogoType.LOGO_RENVANEX);
		}
		else if (this.logoType == PreLoading.LogoType.LOGO_RENVANEX && Time.time - this.logoStartTime > this.LogoIndividualWaitTime)
		{
			this.ChangeLogo(PreLoading.LogoType.READY);
		}
	}

	private void UpdateLoadingCircle()
	{
		// Unscaled time keeps the circle spinning when the time scale is zero. At 250 degrees a
		// second and 60 frames a second, it turns about 4.2 degrees clockwise per frame.
		this.zAngle -= this.animationSpeed * Time.unscaledDeltaTime;
		this.loadingCircle.transform.eulerAngles = new Vector3(0f, 0f, this.zAngle);
	}

	private IEnumerator GoToMainMenu()
	{
		this.movedToMainMenu = true;
		// Waits one real second, then destroys the circle and loads the game scene in Single mode,
		// which replaces the loaded scenes.
		yield return new WaitForSecondsRealtime(1f);
		if (this.loadingCircle != null)
		{
			UnityEngine.Object.Destroy(this.loadingCircle);
		}
		Master.LoadScene(Data.LevelSettings.game.sceneName, LoadSceneMode.Single);
		yield break;
	}

	/// <summary>
	/// Only the Telberex and Taldaren images are hidden when leaving them, so the Renvanex image
	/// stays enabled after READY. Entering READY leaves logoStartTime unchanged and refreshes the
	/// loading window's font and translated text.
	/// </summary>
	private void ChangeLogo(PreLoading.LogoType nextLogo)
	{
		if (this.logoType == PreLoading.LogoType.LOGO_Telberex)
		{
			this.telberexLogo.GetComponent<Image>().enabled = false;
		}
		else if (this.logoType == PreLoading.LogoType.LOGO_TALDAREN)
		{
			this.taldarenLogo.GetComponent<Image>().enabled = false;
		}
		if (nextLogo == PreLoading.LogoType.LOGO_Telberex)
		{
			this.logoStartTime = Time.time;
			this.telberexLogo.GetComponent<Image>().enabled = true;
		}
		else if (nextLogo == PreLoading.LogoType.LOGO_TALDAREN)
		{
			this.logoStartTime = Time.time;
			this.taldarenLogo.GetComponent<Image>().enabled = true;
		}
		else if (nextLogo == PreLoading.LogoType.LOGO_RENVANEX)
		{
			this.logoStartTime = Time.time;
			this.renvanexLogo.GetComponent<Image>().enabled = true;
		}
		else if (nextLogo == PreLoading.LogoType.READY)
		{
			this.loadingWindow.SetActive(true);
			this.loadingWindow.GetComponentInChildren<FontUpdater>().SetFont();
			this.loadingWindow.GetComponentInChildren<UITranslatable>().UpdateText(false);
		}
		this.logoType = nextLogo;
	}

	/// <summary>
	/// Creates the logo object on the first call only and keeps it across scene loads; later calls
	/// only swap its sprite and resize it to the screen.
	/// </summary>
	private void ChangeBackgroundLogo(string logoPath)
	{
		this.logoStartTime = Time.time;
		if (this.logoSprite == null)
		{
			this.logoSprite = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/logoTALDAREN"), new Vector3(0f, 1f, 1f), Quaternion.identity);
			this.logoSprite.name = "logoSprite";
			UnityEngine.Object.DontDestroyOnLoad(this.logoSprite);
		}
		this.logoSprite.GetComponent<Image>().sprite = Resources.Load<Sprite>(logoPath);
		SpriteFunctions.ResizeSpriteToScreen(this.logoSprite, Camera.main, 1.5f, 1.5f, true);
	}

	public float LogoIndividualWaitTime
	{
		get
		{
			return 3f;
		}
	}

	/// <summary>
	/// Starts at INITIAL; Start moves it to the first logo.
	/// </summary>
	private PreLoading.LogoType logoType;

	private GameObject logoSprite;

	private float logoStartTime;

	public GameObject splashCanvas;

	public GameObject telberexLogo;

	public GameObject taldarenLogo;

	public GameObject renvanexLogo;

	public GameObject loadingWindow;

	public GameObject loadingCircle;

	private float zAngle;

	private float animationSpeed = 250f;

	private bool movedToMainMenu;

	public static AsyncOperation asyncGameSceneLoading;

	public static AsyncOperation asyncUISceneLoading;

	private static Scene _thisScene;

	private static bool _deletedLoadingScene;

	public enum LogoType
	{
		INITIAL,
		LOGO_Telberex,
		LOGO_TALDAREN,
		LOGO_RENVANEX,
		READY
	}
}
