/*
 * Builds and refreshes the resource part of the player's top bar. The constructor finds the labels
 * and tooltip triggers under the "PlayerUI" top panel and sets their fixed tooltip text. It shows
 * the zombie counter only for the Char faction and creates the TalentUIBar, which this class owns.
 * Update is called from outside; while the player is playing and no loading window shows, it
 * rewrites the hovered tooltip and the counters, then forwards to the talent bar. Restart only
 * forwards to the talent bar.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopBarUI
{
	private Transform _windowroot;

	private TextMeshProUGUI _populationSizeLabel;

	private TextMeshProUGUI _foodLabel;

	private TextMeshProUGUI _powerLabel;

	private TextMeshProUGUI _crystalsLabel;

	private TextMeshProUGUI _timeLabel;

	private TextMeshProUGUI _zombieLabel;

	private TextMeshProUGUI _crystalsVillagerCount;

	private TextMeshProUGUI _FoodVillagerCount;

	private TextMeshProUGUI _TotalVillagerCount;

	private HumanPlayer _player;

	private InfoPanelTrigger _populationToolTip;

	private InfoPanelTrigger _crystalToolTip;

	private InfoPanelTrigger _foodToolTip;

	private TalentUIBar _talentUIBar;

	public TopBarUI(HumanPlayer player)
	{
		this._player = player;
		// This is the same menu root that TalentUIBar activates, and both classes look up children
		// of it.
		this._windowroot = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
		GameObject gameObject = this._windowroot.Find("TopUIPanel").gameObject;
		GameObject populationGO = gameObject.transform.Find("ResourceBar").Find("Population").gameObject;
		GameObject crystalGO = gameObject.transform.Find("ResourceBar").Find("Crystal").gameObject;
		GameObject foodGO = gameObject.transform.Find("ResourceBar").Find("Food").gameObject;
		GameObject powerGO = gameObject.transform.Find("ResourceBar").Find("Power").gameObject;
		GameObject gameClockGO = gameObject.transform.Find("GameClockShell").Find("GameClock").gameObject;
		GameObject zombiesGO = gameObject.transform.Find("ResourceBar").Find("Zombies").gameObject;
		this._populationSizeLabel = populationGO.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
		this._foodLabel = foodGO.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
		this._powerLabel = powerGO.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
		this._crystalsLabel = crystalGO.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
		// The clock text sits in a child named GameClock under the GameClock object.
		this._timeLabel = gameClockGO.transform.Find("GameClock").GetComponent<TextMeshProUGUI>();
		this._zombieLabel = zombiesGO.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
		this._crystalsVillagerCount = crystalGO.transform.Find("VillagerCount").GetComponent<TextMeshProUGUI>();
		this._FoodVillagerCount = foodGO.transform.Find("VillagerCount").GetComponent<TextMeshProUGUI>();
		this._TotalVillagerCount = populationGO.transform.Find("VillagerCount").GetComponent<TextMeshProUGUI>();
		this._populationToolTip = populationGO.GetComponent<InfoPanelTrigger>();
		// The population, crystal and food triggers are kept in fields because their text is
		// rewritten while hovered. The power, clock and zombie tooltips are set once here.
		this._populationToolTip.Init(Language.Get("POPULATION_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
		this._crystalToolTip = crystalGO.GetComponent<InfoPanelTrigger>();
		this._crystalToolTip.Init(Language.Get("CRYSTAL_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
		this._foodToolTip = foodGO.GetComponent<InfoPanelTrigger>();
		this._foodToolTip.Init(Language.Get("FOOD_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
		powerGO.GetComponent<InfoPanelTrigger>().Init(Language.Get("POWER_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		gameClockGO.GetComponent<InfoPanelTrigger>().Init(Language.Get("TIME_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		zombiesGO.GetComponent<InfoPanelTrigger>().Init(Language.Get("ZOMBIE_INFO"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
		// The label's parent is the whole zombie group, so the group is shown only for the Char
		// faction.
		if (this._player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar)
		{
			this._zombieLabel.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			this._zombieLabel.transform.parent.gameObject.SetActive(false);
		}
		// Created last; its constructor activates the same menu again and finds the talent
		// controls.
		this._talentUIBar = new TalentUIBar(this._player);
	}

	public void Restart()
	{
		this._talentUIBar.Restart();
	}

	/// <summary>
	/// Only the first hovered trigger, checked in the order population, crystal, food, is rewritten
	/// per call. The ShowUIToolTips setting prepends the localized info line; otherwise only the
	/// counts appear, for example "Military: 4\nWorkers: 10\nTraders: 2".
	/// </summary>
	private void UpdateResourceToolTips()
	{
		if (this._populationToolTip.HasMouseHover())
		{
			if (SettingsSave.Instance.ShowUIToolTips)
			{
				this._populationToolTip.UpdateText(string.Concat(new object[]
				{
					Language.Get("POPULATION_INFO"),
					"\n",
					Language.Get("MILITARY_COUNT"),
					": ",
					this._player.MilitaryUnitCount,
					"\n",
					Language.Get("WORKER_COUNT"),
					": ",
					this._player.VillagerCount,
					"\n",
					Language.Get("TRADER_COUNT"),
					": ",
					this._player.TraderCount
				}));
			}
			else
			{
				this._populationToolTip.UpdateText(string.Concat(new object[]
				{
					Language.Get("MILITARY_COUNT"),
					": ",
					this._player.MilitaryUnitCount,
					"\n",
					Language.Get("WORKER_COUNT"),
					": ",
					this._player.VillagerCount,
					"\n",
					Language.Get("TRADER_COUNT"),
					": ",
					this._player.TraderCount
				}));
			}
		}
		else if (this._crystalToolTip.HasMouseHover())
		{
			if (SettingsSave.Instance.ShowUIToolTips)
			{
				this._crystalToolTip.UpdateText(string.Concat(new object[]
				{
					Language.Get("CRYSTAL_INFO"),
					"\n",
					Language.Get("WORKER_RESOURCE_COUNT"),
					": ",
					this._player.VillagersGatheringCrystal,
					"\n",
					Language.Get("TRADER_TRADE_COUNT"),
					": ",
					this._player.TradersGatheringCrystal
				}));
			}
			else
			{
				this._crystalToolTip.UpdateText(string.Concat(new object[]
				{
					Language.Get("WORKER_RESOURCE_COUNT"),
					": ",
					this._player.VillagersGatheringCrystal,
					"\n",
					Language.Get("TRADER_TRADE_COUNT"),
					": ",
					this._player.TradersGatheringCrystal
				}));
			}
		}
		else if (this._foodToolTip.HasMouseHover())
		{
			if (SettingsSave.Instance.ShowUIToolTips)
			{
				this._foodToolTip.UpdateText(string.Concat(new object[]
				{
					Language.Get("FOOD_INFO"),
					"\n",
					Language.Get("WORKER_RESOURCE_COUNT"),
					": ",
					this._player.VillagersGatheringFood
				}));
			}
			else
			{
				this._foodToolTip.UpdateText(Language.Get("WORKER_RESOURCE_COUNT") + ": " + this._player.VillagersGatheringFood);
			}
		}
	}

	public void Update()
	{
		// An early return freezes all labels and also skips the talent bar's Update.
		if (this._player == null || this._player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing || (WindowManager.Instance != null && WindowManager.Instance.IsLoadingWindowVisible))
		{
			return;
		}
		this.UpdateResourceToolTips();
		// Utility.sb is a shared builder. Setting its length to 0 reuses it, and its contents must
		// be read with ToString before the next reset.
		Utility.sb.Length = 0;
		Utility.sb.Append(this._player.oPopManager.CurrentPopulationCost).Append("/").Append(this._player.oPopManager.currentPopulationCap);
		// At or over the cap the text is wrapped in red. For example, a cost of 21 with a cap of
		// 20 gives "<color=#FF4D2FFF>21/20</color>".
		if (this._player.oPopManager.CurrentPopulationCost >= this._player.oPopManager.currentPopulationCap)
		{
			Utility.sb.Insert(0, "<color=#FF4D2FFF>").Append("</color>");
		}
		this._populationSizeLabel.text = Utility.sb.ToString();
		// The total villager figure counts traders as well as villagers.
		this._TotalVillagerCount.text = (this._player.VillagerCount + this._player.TraderCount).ToString();
		this._foodLabel.text = this._player.oPlayerResources.iCurrentFood.ToString();
		this._FoodVillagerCount.text = this._player.VillagersGatheringFood.ToString();
		this._powerLabel.text = this._player.PowerHandler.GetPowerAmount().ToString();
		this._crystalsLabel.text = this._player.oPlayerResources.iCurrentCrystal.ToString();
		// The crystal gatherer count likewise includes traders.
		this._crystalsVillagerCount.text = (this._player.VillagersGatheringCrystal + this._player.TradersGatheringCrystal).ToString();
		this._timeLabel.text = this._player.GetGameTime();
		// Unity's bool check on the Necromancy object. Without it, the zombie label keeps whatever
		// text it had.
		if (this._player.Necromancy)
		{
			Utility.sb.Length = 0;
			Utility.sb.Append(this._player.Necromancy.Zombies).Append("/").Append(this._player.Necromancy.MaxAmount);
			this._zombieLabel.text = Utility.sb.ToString();
		}
		// The talent bar updates only when the gate at the top of this method passes.
		this._talentUIBar.Update();
	}
}
