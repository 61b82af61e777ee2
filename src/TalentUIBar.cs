/*
 * Drives the talent part of the player's top bar. The constructor finds the banner buttons, the
 * pick button, the prompt stripes, the chieftain portrait and the health bar under the "PlayerUI"
 * menu, and wires their click handlers. Update is called from outside each frame: it rebuilds the
 * picked-talent list when the talent manager's picked event has set a flag, tracks the chieftain's
 * health, and pulses the pick button while a phase is open. The pick button toggles a banner
 * showing the manager's current blue and red offers, and clicking either banner completes that
 * talent's phase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TalentUIBar
{
	/// <summary>
	/// Overwritten by every construction, so it refers to the most recently built bar.
	/// </summary>
	public static TalentUIBar Instance;

	private Talent _blueTalent;

	private Talent _redTalent;

	private TalentUIBar.UITalent _blueTalentButton = new TalentUIBar.UITalent();

	private TalentUIBar.UITalent _redTalentButton = new TalentUIBar.UITalent();

	private Button _pickTalentButton;

	private Image _chieftainImage;

	private Image _chieftainHealthBar;

	private GameObject _bannerArt;

	private HumanPlayer _player;

	private BaseEntity _chieftain;

	private LayoutGroup _pickedTalentList;

	private Image _chooseTalentStripe_0;

	private Image _chooseTalentStripe_1;

	private Image _chooseTalentStripe_2;

	private Image _chooseTalentStripe_3;

	private GameObject _chooseTalent;

	/// <summary>
	/// True while the blue/red banner is open, which makes Update skip the prompt and the pulsing.
	/// </summary>
	private bool _isShowingTalents;

	/// <summary>
	/// Set by the talent-picked listener and cleared by RefreshTalentList, so the list is rebuilt
	/// on the next Update call rather than inside the event.
	/// </summary>
	private bool _refreshTalents;

	/// <summary>
	/// Together with the 0.1 PingPong length in Update, this makes the pick button's x/y scale
	/// swing between 1.0 and 1.1.
	/// </summary>
	private float _minScale = 1f;

	private float _pulseSpeed = 0.5f;

	private float _talentSelectionPulseSpeed = 1.5f;

	/// <summary>
	/// When false in campaign mode, Update stops re-enabling the prompt and the pick button each
	/// frame.
	/// </summary>
	private bool _allowCampaignTalents = true;

	public bool AllowCampaignTalents
	{
		get
		{
			return this._allowCampaignTalents;
		}
		set
		{
			this._allowCampaignTalents = value;
			// Unity's bool conversion is false for unassigned or destroyed objects, so the setter
			// only touches UI objects that still exist.
			if (this._chooseTalent)
			{
				this._chooseTalent.SetActive(value);
			}
			if (this._pickTalentButton)
			{
				this._pickTalentButton.interactable = value;
			}
		}
	}

	public TalentUIBar(HumanPlayer p)
	{
		TalentUIBar.Instance = this;
		this._player = p;
		// Every Find path below is relative to this menu root. A missing child makes Find return
		// null, and the chained call on that null throws.
		GameObject gameObject = UIManager.Instance.ActivateMenu("PlayerUI", true);
		GameObject talentBar = gameObject.transform.Find("TopUIPanel").Find("TalentBar").gameObject;
		this._blueTalentButton.TalentBtn = talentBar.transform.Find("BannerArt").Find("BlueBannerBtn").GetComponent<Button>();
		// Clearing the script-added listeners first keeps clicks from firing duplicate handlers
		// when a new bar is built over the same UI objects.
		this._blueTalentButton.TalentBtn.onClick.RemoveAllListeners();
		this._blueTalentButton.TalentBtn.onClick.AddListener(new UnityAction(this.OnClickBlueTalent));
		this._blueTalentButton.TalentImage = this._blueTalentButton.TalentBtn.transform.Find("Image").GetComponent<Image>();
		this._blueTalentButton.InfoTrigger = this._blueTalentButton.TalentBtn.GetComponent<InfoPanelTrigger>();
		this._redTalentButton.TalentBtn = talentBar.transform.Find("BannerArt").Find("RedBannerBtn").GetComponent<Button>();
		this._redTalentButton.TalentBtn.onClick.RemoveAllListeners();
		this._redTalentButton.TalentBtn.onClick.AddListener(new UnityAction(this.OnClickRedTalent));
		this._redTalentButton.TalentImage = this._redTalentButton.TalentBtn.transform.Find("Image").GetComponent<Image>();
		this._redTalentButton.InfoTrigger = this._redTalentButton.TalentBtn.GetComponent<InfoPanelTrigger>();
		this._pickTalentButton = talentBar.transform.Find("TalentBtn").GetComponent<Button>();
		this._pickTalentButton.onClick.RemoveAllListeners();
		this._pickTalentButton.onClick.AddListener(new UnityAction(this.OnTalentButtonClicked));
		this._chooseTalent = talentBar.transform.Find("ChooseTalent").gameObject;
		this._chooseTalentStripe_0 = this._chooseTalent.transform.Find("ChooseYourTalent_MidStripe").GetComponent<Image>();
		this._chooseTalentStripe_1 = this._chooseTalent.transform.Find("ChooseYourTalent_OffCenterStripe").GetComponent<Image>();
		this._chooseTalentStripe_2 = this._chooseTalent.transform.Find("ChooseYourTalent_MidOffCenterStripe").GetComponent<Image>();
		this._chooseTalentStripe_3 = this._chooseTalent.transform.Find("ChooseYourTalent_EdgeStripe").GetComponent<Image>();
		this._chieftainImage = talentBar.transform.Find("TalentBtn").Find("Image").GetComponent<Image>();
		this._chieftainHealthBar = talentBar.transform.Find("HealthBar").GetComponent<Image>();
		// Depends on _chieftainImage, which is assigned just above.
		this.SetChieftain(this._player.GetPlayerFactionType());
		this._bannerArt = talentBar.transform.Find("BannerArt").gameObject;
		// The banner stays hidden until the pick button is clicked.
		this._bannerArt.SetActive(false);
		this._pickedTalentList = talentBar.transform.Find("PlayerPickedTalentList").GetComponent<LayoutGroup>();
		this.RefreshTalentList();
		// The listener only sets a flag, so the list is rebuilt at most once per Update, however
		// many picks are reported.
		this._player.PlayerTalentManager.EventTalentPicked.AddListener(delegate(WarpartyPlayer P)
		{
			this._refreshTalents = true;
		});
	}

	/// <summary>
	/// Returns the bar to its prompt-visible state. Update hides the prompt again on its next call
	/// if the phase is -1.
	/// </summary>
	public void Restart()
	{
		this._bannerArt.gameObject.SetActive(false);
		this._isShowingTalents = false;
		this._chooseTalent.SetActive(true);
		this._pickTalentButton.interactable = true;
	}

	/// <summary>
	/// Any faction other than these three leaves the portrait sprite unchanged. The Suzn faction
	/// uses SageImage.
	/// </summary>
	public void SetChieftain(ChooseFactionType type)
	{
		switch (type)
		{
		case ChooseFactionType.FactionType_FactionMika:
			this._chieftainImage.sprite = this._player.MikaImage;
			break;
		case ChooseFactionType.FactionType_FactionChar:
			this._chieftainImage.sprite = this._player.CharImage;
			break;
		case ChooseFactionType.FactionType_FactionSuzn:
			this._chieftainImage.sprite = this._player.SageImage;
			break;
		}
	}

	/// <summary>
	/// Stores the talent so that OnClickBlueTalent can pass its phase and name to CompletePhase.
	/// </summary>
	public void SetTalentToBlue(Talent talent)
	{
		this._blueTalentButton.TalentImage.sprite = talent.TalentImage;
		this._blueTalentButton.InfoTrigger.Init(Language.Get(talent.TalentName), Language.Get(talent.TalentDescription), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
		this._blueTalent = talent;
	}

	public void SetTalentToRed(Talent talent)
	{
		this._redTalentButton.TalentImage.sprite = talent.TalentImage;
		this._redTalentButton.InfoTrigger.Init(Language.Get(talent.TalentName), Language.Get(talent.TalentDescription), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
		this._redTalent = talent;
	}

	/// <summary>
	/// If several chieftains exist, the last one found wins. If none exists, _chieftain stays null
	/// and Update searches again next frame.
	/// </summary>
	private void FindChieftain()
	{
		foreach (BaseEntity baseEntity in LevelCollectionManager.Instance.GetPlayerEntities(this._player))
		{
			if (baseEntity.UnitEntityType == UnitEntityType.ET_Chieftain)
			{
				this._chieftain = baseEntity;
			}
		}
	}

	public void Update()
	{
		if (this._refreshTalents)
		{
			this.RefreshTalentList();
		}
		// Unity's null comparison is also true once the entity is destroyed, so the bar empties
		// and the search repeats.
		if (this._chieftain == null)
		{
			this._chieftainHealthBar.fillAmount = 0f;
			this.FindChieftain();
		}
		else
		{
			// For example, 50/150 = 0.333 is above 0.33 and picks the medium sprite. Exactly 0.66
			// also falls to medium, because both tests are strict.
			float num = this._chieftain.HealthComponent.GetHealth() / this._chieftain.HealthComponent.MaxHealth;
			this._chieftainHealthBar.fillAmount = num;
			if (num > 0.66f)
			{
				this._chieftainHealthBar.sprite = this._player.HighHealth;
			}
			else if (num > 0.33f)
			{
				this._chieftainHealthBar.sprite = this._player.MediumHealth;
			}
			else
			{
				this._chieftainHealthBar.sprite = this._player.LowHealth;
			}
		}
		// A phase value of -1 hides the prompt, disables the button and ends the frame before the
		// banner and campaign checks.
		if (this._player.PlayerTalentManager.AtPhase() == -1)
		{
			this._chooseTalent.SetActive(false);
			this._pickTalentButton.interactable = false;
			return;
		}
		if (this._isShowingTalents)
		{
			return;
		}
		if (GameState.campaignMode && !this.AllowCampaignTalents)
		{
			return;
		}
		this._chooseTalent.SetActive(true);
		this._pickTalentButton.interactable = true;
		Vector3 localScale = this._pickTalentButton.transform.localScale;
		// The PingPong argument grows at 0.5 per second over a length of 0.1, so one up-and-down
		// cycle takes 0.4 s. At t = 0.1 the scale is 1.05.
		float num2 = this._minScale + Mathf.PingPong(Time.time * this._pulseSpeed, 0.1f);
		localScale.x = num2;
		localScale.y = num2;
		this._pickTalentButton.transform.localScale = localScale;
		this.BlinkingChooseTalent();
	}

	/// <summary>
	/// Each stripe's alpha ping-pongs between 0 and 1, and each stripe starts 0.1 s later than the
	/// one before, so the fade ripples from the middle stripe to the edge. At t = 1, stripe 0 has
	/// alpha PingPong(1.5, 1) = 0.5 and stripe 1 has PingPong(1.35, 1) = 0.65.
	/// </summary>
	private void BlinkingChooseTalent()
	{
		float a = Mathf.PingPong(Time.time * this._talentSelectionPulseSpeed, 1f);
		this._chooseTalentStripe_0.color = new Color(1f, 1f, 1f, a);
		a = Mathf.PingPong((Time.time - 0.1f) * this._talentSelectionPulseSpeed, 1f);
		this._chooseTalentStripe_1.color = new Color(1f, 1f, 1f, a);
		a = Mathf.PingPong((Time.time - 0.2f) * this._talentSelectionPulseSpeed, 1f);
		this._chooseTalentStripe_2.color = new Color(1f, 1f, 1f, a);
		a = Mathf.PingPong((Time.time - 0.3f) * this._talentSelectionPulseSpeed, 1f);
		this._chooseTalentStripe_3.color = new Color(1f, 1f, 1f, a);
	}

	/// <summary>
	/// The prompt is hidden either way. A second click closes the banner, and the blue and red
	/// offers are fetched again each time it opens.
	/// </summary>
	public void OnTalentButtonClicked()
	{
		this._chooseTalent.SetActive(false);
		this._isShowingTalents = !this._isShowingTalents;
		if (this._isShowingTalents)
		{
			this._bannerArt.gameObject.SetActive(true);
			this.SetTalentToBlue(this._player.PlayerTalentManager.GetBlueTalent());
			this.SetTalentToRed(this._player.PlayerTalentManager.GetRedTalent());
		}
		else
		{
			this._bannerArt.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Uses the talent stored by SetTalentToBlue when the banner was last opened, and closes the
	/// banner before completing the phase.
	/// </summary>
	public void OnClickBlueTalent()
	{
		if (this._player == null)
		{
			return;
		}
		this._isShowingTalents = false;
		this._bannerArt.gameObject.SetActive(false);
		this._player.PlayerTalentManager.CompletePhase(this._blueTalent.Phase, this._blueTalent.TalentName);
	}

	public void OnClickRedTalent()
	{
		if (this._player == null)
		{
			return;
		}
		this._isShowingTalents = false;
		this._bannerArt.gameObject.SetActive(false);
		this._player.PlayerTalentManager.CompletePhase(this._redTalent.Phase, this._redTalent.TalentName);
	}

	public void RefreshTalentList()
	{
		List<SaveGame.TalentSave> completedTalents = this._player.PlayerTalentManager.completedTalents;
		// Unity defers Destroy until the end of the frame, so childCount stays stable while this
		// loop runs. The old and new entries both exist until then.
		for (int i = 0; i < this._pickedTalentList.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(this._pickedTalentList.transform.GetChild(i).gameObject);
		}
		foreach (SaveGame.TalentSave talent in completedTalents)
		{
			this.AddTalent(talent);
		}
		this._refreshTalents = false;
	}

	private void AddTalent(SaveGame.TalentSave talent)
	{
		GameObject gameObject = null;
		string text = string.Empty;
		Sprite talentImage = null;
		TalentManager.TalentType type = TalentManager.TalentType.NEUTRAL;
		// Fills the description key, sprite and type by reference. The NEUTRAL default and the
		// empty values stay in place wherever the call leaves them unchanged.
		this._player.PlayerTalentManager.GetTalentDetails(talent.talentName, ref text, ref talentImage, ref type);
		// Only BLUE, RED and NEUTRAL select a prefab.
		switch (type)
		{
		case TalentManager.TalentType.BLUE:
			gameObject = (UnityEngine.Object.Instantiate(ResourceLoadHelper.Load("Prefabs/UI/TalentBar/UI_PlayerTalentBlue")) as GameObject);
			break;
		case TalentManager.TalentType.RED:
			gameObject = (UnityEngine.Object.Instantiate(ResourceLoadHelper.Load("Prefabs/UI/TalentBar/UI_PlayerTalentRed")) as GameObject);
			break;
		case TalentManager.TalentType.NEUTRAL:
			gameObject = (UnityEngine.Object.Instantiate(ResourceLoadHelper.Load("Prefabs/UI/TalentBar/UI_PlayerTalentNeutral")) as GameObject);
			break;
		}
		gameObject.GetComponent<InfoPanelTrigger>().Init(this.GetFormattedTalentDescription(talent.talentName, text), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		gameObject.transform.Find("Icon").GetComponent<Image>().sprite = talentImage;
		// The entry is named after the talent's name key.
		gameObject.name = talent.talentName;
		// Passing false keeps the prefab's local transform values, so the LayoutGroup positions
		// the entry.
		gameObject.transform.SetParent(this._pickedTalentList.transform, false);
	}

	/// <summary>
	/// Builds rich text with the localized name in orange, then a blank line and the localized
	/// description in yellow. An empty localized description leaves only the name line, for example
	/// "&lt;color=#…&gt;Name&lt;/color&gt;\n".
	/// </summary>
	private string GetFormattedTalentDescription(string nameKey, string descriptionKey)
	{
		string text = string.Empty;
		text = text + "<color=#" + Data.UISettings.skillInfoOrangeColorHex + ">" + Language.Get(nameKey) + "</color>\n";
		string text2 = Language.Get(descriptionKey);
		if (text2.Length > 0)
		{
			text += "\n";
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + text2 + "</color>";
		}
		return text;
	}

	/// <summary>
	/// Groups the button, icon image and tooltip trigger of one banner.
	/// </summary>
	private class UITalent
	{
		public Button TalentBtn;

		public Image TalentImage;

		public InfoPanelTrigger InfoTrigger;
	}
}
