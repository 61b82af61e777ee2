/*
 * Runs a faction wiki screen. Open loads the showcase scene in single mode behind a loading
 * window, finds the menu's tab button groups, toggles and highlight images, and wires each toggle
 * to its tab. When that scene finishes loading, the sceneLoaded handler finds the 3D model root,
 * shows a tab and closes the loading window. Toggles and the left and right bumpers all switch
 * tabs through ChangeTab, which also clears spawned models and copied info buttons. Close reverses
 * the subscriptions and listeners, and OnBack returns to the main menu.
 */
using System;
using System.Collections;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WikiWindow : UIWindow
{
	public enum ChieftainTab { CT_Mika, CT_Char, CT_Sage, CT_Neutral }

	public static WikiWindow instance;

	private GameObject _menuRoot, _wikiButtonsMika, _wikiButtonsChar, _wikiButtonsSage, _wikiButtonsNeutral, _wikiInfo;
	private Button _backBtn;
	private Toggle _mikaButton, _charButton, _sageButton, _neutralButton;
	private Image _mikaHighlightImage, _charHighlightImage, _sageHighlightImage, _neutralHighlightImage;
	private Transform _wikiModel;
	/// <summary>
	/// Starts as CT_Mika, the enum's first value, until ChangeTab sets it.
	/// </summary>
	private ChieftainTab _currentTab;

	public ChieftainTab CurrentTab() { return _currentTab; }

	public Transform GetWikiModel() { return _wikiModel; }

	/// <summary>
	/// Shows the button group and highlight of the tab and turns its toggle on without raising its
	/// listener again; the shown model and info are cleared.
	/// </summary>
	public void ChangeTab(ChieftainTab tab)
	{
		_currentTab = tab;
		_wikiButtonsMika.SetActive(tab == ChieftainTab.CT_Mika); _mikaHighlightImage.gameObject.SetActive(tab == ChieftainTab.CT_Mika); _mikaButton.SetIsOnWithoutNotify(tab == ChieftainTab.CT_Mika);
		_wikiButtonsChar.SetActive(tab == ChieftainTab.CT_Char); _charHighlightImage.gameObject.SetActive(tab == ChieftainTab.CT_Char); _charButton.SetIsOnWithoutNotify(tab == ChieftainTab.CT_Char);
		_wikiButtonsSage.SetActive(tab == ChieftainTab.CT_Sage); _sageHighlightImage.gameObject.SetActive(tab == ChieftainTab.CT_Sage); _sageButton.SetIsOnWithoutNotify(tab == ChieftainTab.CT_Sage);
		_wikiButtonsNeutral.SetActive(tab == ChieftainTab.CT_Neutral); _neutralHighlightImage.gameObject.SetActive(tab == ChieftainTab.CT_Neutral); _neutralButton.SetIsOnWithoutNotify(tab == ChieftainTab.CT_Neutral);
		ClearInformation();
	}

	/// <summary>
	/// Constructing the window opens it at once, with ShowHand already set.
	/// </summary>
	public WikiWindow()
	{
		this.ShowHand = true;
		this.Open();
	}

	public override void Open()
	{
		base.Open();
		WikiWindow.instance = this;
		// The handler is added before LoadScene so the load event for the showcase scene is not
		// missed.
		SceneManager.sceneLoaded += this.SceneManager_sceneLoaded;
		WindowManager.Instance.OpenLoadingWindow(false, false);
		Master.LoadScene("Wiki_Page_Showcase", LoadSceneMode.Single);
		this._menuRoot = UIManager.Instance.ActivateMenu("WikiWindow", true);
		this._wikiButtonsMika = this._menuRoot.transform.Find("WikiButtonsMika").gameObject;
		this._wikiButtonsChar = this._menuRoot.transform.Find("WikiButtonsChar").gameObject;
		this._wikiButtonsSage = this._menuRoot.transform.Find("WikiButtonsSage").gameObject;
		this._wikiButtonsNeutral = this._menuRoot.transform.Find("WikiButtonsNeutral").gameObject;
		// Only the Mika button group starts visible. All highlights are hidden below until a tab
		// is applied after the scene loads.
		this._wikiButtonsMika.SetActive(true);
		this._wikiButtonsChar.SetActive(false);
		this._wikiButtonsSage.SetActive(false);
		this._wikiButtonsNeutral.SetActive(false);
		this._wikiInfo = this._menuRoot.transform.Find("WikiInfo").gameObject;
		this._backBtn = UIManager.Instance.FindButton(this._menuRoot.transform, "BackBtn");
		this._backBtn.onClick.AddListener(new UnityAction(this.OnBack));
		this._mikaButton = UIManager.Instance.FindToggle(this._menuRoot.transform, "MikaToggle");
		// The bool is ignored, so any change of this toggle, on or off, selects its tab. The same
		// holds for the three toggles below.
		this._mikaButton.onValueChanged.AddListener(delegate(bool a)
		{
			this.ChangeTab(WikiWindow.ChieftainTab.CT_Mika);
		});
		this._charButton = UIManager.Instance.FindToggle(this._menuRoot.transform, "CharToggle");
		this._charButton.onValueChanged.AddListener(delegate(bool a)
		{
			this.ChangeTab(WikiWindow.ChieftainTab.CT_Char);
		});
		this._sageButton = UIManager.Instance.FindToggle(this._menuRoot.transform, "SageToggle");
		this._sageButton.onValueChanged.AddListener(delegate(bool a)
		{
			this.ChangeTab(WikiWindow.ChieftainTab.CT_Sage);
		});
		this._neutralButton = UIManager.Instance.FindToggle(this._menuRoot.transform, "NeutralToggle");
		this._neutralButton.onValueChanged.AddListener(delegate(bool a)
		{
			this.ChangeTab(WikiWindow.ChieftainTab.CT_Neutral);
		});
		this._charHighlightImage = UIManager.Instance.FindImage(this._charButton.transform, "PressedImage");
		this._charHighlightImage.gameObject.SetActive(false);
		this._sageHighlightImage = UIManager.Instance.FindImage(this._sageButton.transform, "PressedImage");
		this._sageHighlightImage.gameObject.SetActive(false);
		this._mikaHighlightImage = UIManager.Instance.FindImage(this._mikaButton.transform, "PressedImage");
		this._mikaHighlightImage.gameObject.SetActive(false);
		this._neutralHighlightImage = UIManager.Instance.FindImage(this._neutralButton.transform, "PressedImage");
		this._neutralHighlightImage.gameObject.SetActive(false);
		UIManager.Instance.FindTextMeshProUGUI(this._menuRoot.transform, "FactionTitle").text = Language.Get("FACTIONS");
		base.SetHighlightedGameObject(this._menuRoot, this._backBtn.gameObject);
	}

	private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		if (arg0.name == "Wiki_Page_Showcase")
		{
			this._wikiModel = GameObject.Find("3DWikiModel").transform;
			// A Unity Toggle raises onValueChanged only when its value changes, so an already-on
			// Mika toggle would not fire again. In that case the current tab is applied directly.
			// Otherwise setting isOn raises the listener, which calls ChangeTab(CT_Mika).
			if (this._mikaButton.isOn)
			{
				this.ChangeTab(this._currentTab);
			}
			else
			{
				this._mikaButton.isOn = true;
			}
			WindowManager.Instance.CloseLoadingWindow(false);
		}
	}

	public override void Close()
	{
		// Unsubscribing first stops a later load of the showcase scene from calling into a closed
		// window.
		SceneManager.sceneLoaded -= this.SceneManager_sceneLoaded;
		base.Close();
		// ClearInformation runs before _wikiModel is nulled, because it needs that root to destroy
		// the spawned models.
		this.ClearInformation();
		this._wikiModel = null;
		this._backBtn.onClick.RemoveAllListeners();
		this._mikaButton.onValueChanged.RemoveAllListeners();
		this._charButton.onValueChanged.RemoveAllListeners();
		this._sageButton.onValueChanged.RemoveAllListeners();
		this._neutralButton.onValueChanged.RemoveAllListeners();
		// The listeners are already removed, so resetting these toggles calls no ChangeTab.
		this._mikaButton.isOn = false;
		this._charButton.isOn = false;
		UIManager.Instance.ActivateMenu("WikiWindow", false);
	}

	public override void Update()
	{
		base.Update();
		// The bumpers step through the tabs in enum order and wrap around. Left from CT_Mika (0)
		// goes to CT_Neutral (3), and right from CT_Neutral goes back to CT_Mika.
		if (InputController.Instance.GetButtonDown("MenuBumperLeft", false))
		{
			if (this._currentTab <= WikiWindow.ChieftainTab.CT_Mika)
			{
				this.ChangeTab(WikiWindow.ChieftainTab.CT_Neutral);
				return;
			}
			// Enum arithmetic: for example, CT_Sage (2) minus 1 gives CT_Char (1).
			this.ChangeTab(this._currentTab - 1);
			return;
		}
		else
		{
			if (!InputController.Instance.GetButtonDown("MenuBumperRight", false))
			{
				return;
			}
			if (this._currentTab >= WikiWindow.ChieftainTab.CT_Neutral)
			{
				this.ChangeTab(WikiWindow.ChieftainTab.CT_Mika);
				return;
			}
			this.ChangeTab(this._currentTab + 1);
			return;
		}
	}

	protected override void OnBack()
	{
		// The loading window covers the switch to the main menu game state and window.
		WindowManager.Instance.OpenLoadingWindow(false, false);
		GameState.ChangeGameState(new MainMenuGameState());
		WindowManager.Instance.OpenWindow(new MainMenuWindow());
		WindowManager.Instance.CloseLoadingWindow(false);
	}

	public void ClearInformation()
	{
		// Before the showcase scene has loaded, _wikiModel is null and Unity's object check is
		// false, so only the info buttons are cleared.
		if (this._wikiModel)
		{
			foreach (Transform model in this._wikiModel)
			{
				// Unity destroys objects at the end of the frame, so removing children while
				// enumerating the transform does not disturb the loop.
				UnityEngine.Object.Destroy(model.gameObject);
			}
		}
		// The can-build and built-by buttons copied in by the last WikiButton go as well.
		foreach (Transform copy in this._wikiInfo.transform.Find("CanBuildButtons/CanBuild"))
		{
			UnityEngine.Object.Destroy(copy.gameObject);
		}
		foreach (Transform copy in this._wikiInfo.transform.Find("BuildByButtons/BuiltBy"))
		{
			UnityEngine.Object.Destroy(copy.gameObject);
		}
	}
}
