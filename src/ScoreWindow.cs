using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The score and statistics window: shown to every player at the end of a match (title VICTORY,
/// DEFEAT or GAME_FINISHED) and to observers during one. Its tabs show the score, military,
/// economy, build order and graph figures of every player, read from each player's ScoreManager
/// and kept as a snapshot, so the window can still be shown in the menu after the match is left
/// (ActivatePostMatch). Continuing after a ranked match shows the rank screen, after a survival
/// match the survival results; both come back to this window.
/// </summary>
public class ScoreWindow : UIWindow
{
	public enum ScoreWindowState
	{
		SCORE_STATE,
		MILITARY_STATE,
		ECONOMY_STATE,
		BUILD_ORDER,
		GRAPHS
	}

	#region Variables
	public static ScoreWindow Instance { get; set; }

	/// <summary>
	/// While set, closing this window leaves it in WindowManager's main slot, so the rank and
	/// survival screens can hand back to it.
	/// </summary>
	public static bool STOPSCOREWINDOW;

	/// <summary>
	/// Opacity of the window background, 0 to 1; the spectator panels use half of it.
	/// </summary>
	public static float OpacityValue = 1f;

	/// <summary>
	/// Set when Escape closed the window, so the same key press does not open it again.
	/// </summary>
	public bool closedWithEscape;

	/// <summary>
	/// Set when the window was opened again from the rank screen; continuing then leaves the match
	/// instead of showing the rank screen again.
	/// </summary>
	public bool ObserverClose;

	/// <summary>
	/// True from the end of the match until the player closed the window, so the menu shows it
	/// again when the match was left with the window still open.
	/// </summary>
	public bool showAfterMatch;

	private const float REFRESH_INTERVAL = 1f;

	private readonly string _title;
	private readonly bool _matchOver;
	private bool _postMatch;
	private ScoreWindowState _currentTab;
	private float _nextRefreshTime;

	private GameObject _menuRoot;
	private Button _continueButton;
	private Slider _opacitySlider;
	private Image _background;
	private readonly Dictionary<ScoreWindowState, Button> _tabButtons = new Dictionary<ScoreWindowState, Button>();

	/// <summary>
	/// The figures of every player when last read: one row per player, sorted by team and score.
	/// </summary>
	private List<PlayerSnapshot> _players = new List<PlayerSnapshot>();

	private class PlayerSnapshot
	{
		public ScorePanel.PlayerMessage Data;
		public string Name;
		public List<WarpartyPlayer.BuildOrderEntry> BuildOrder = new List<WarpartyPlayer.BuildOrderEntry>();
		public ScorePanel.GraphEntry LastGraphEntry;
		public int GraphEntryCount;
	}
	#endregion

	#region Properties
	public ScoreWindowState CurrentTab
	{
		get { return _currentTab; }
	}

	public string Title
	{
		get { return _title; }
	}

	/// <summary>
	/// The text of the current tab as shown, one line per row.
	/// </summary>
	public string TableText { get; private set; }
	#endregion

	public ScoreWindow(string title, ScoreWindowState tab)
	{
		_title = title ?? string.Empty;
		_matchOver = _title.Length > 0;
		showAfterMatch = _matchOver;
		ShowHand = true;
		Instance = this;
		Open(tab);
	}

	#region Open and close
	public override void Open()
	{
		Open(_currentTab);
	}

	public void Open(ScoreWindowState tab)
	{
		base.Open();
		Instance = this;
		closedWithEscape = false;
		_currentTab = tab;
		_menuRoot = UIManager.Instance != null ? UIManager.Instance.ActivateMenu("ScoreWindow", true) : null;
		if (_menuRoot != null)
		{
			FindViews();
		}
		ReadPlayers();
		Refresh();
	}

	public override void Close()
	{
		base.Close();
		RemoveListeners();
		if (UIManager.Instance != null)
		{
			UIManager.Instance.ActivateMenu("ScoreWindow", false);
		}
	}

	/// <summary>
	/// Shows the window again in the menu after the match was left, with the figures kept from the
	/// match.
	/// </summary>
	public void ActivatePostMatch()
	{
		_postMatch = true;
		Open(_currentTab);
		if (WindowManager.Instance != null)
		{
			WindowManager.Instance.OpenSecondaryWindow(this);
		}
	}

	protected override void OnBack()
	{
		closedWithEscape = true;
		if (_postMatch)
		{
			showAfterMatch = false;
		}
		Close();
	}

	/// <summary>
	/// The continue button: after a ranked match the rank screen, after survival the survival
	/// results, otherwise back to the menu; observers during a match just close the window.
	/// </summary>
	public void OnContinue()
	{
		if (!_matchOver || _postMatch)
		{
			showAfterMatch = false;
			Close();
			return;
		}
		bool ranked = PlayerProfileData.Instance != null && PlayerProfileData.Instance.rankedGame;
		if (!ObserverClose && (ranked || GameState.SurvivalMode))
		{
			// The main slot keeps this window while the next screen is shown.
			STOPSCOREWINDOW = true;
			Close();
			STOPSCOREWINDOW = false;
			UIWindow next;
			if (ranked)
			{
				next = new PromotionWindow(PlayerProfileData.Instance.CurrentRank != PlayerProfileData.Instance.OldRank, this);
			}
			else
			{
				next = new SurvivalResultWindow(this);
			}
			if (WindowManager.Instance != null)
			{
				WindowManager.Instance.OpenSecondaryWindow(next);
			}
			return;
		}
		showAfterMatch = false;
		Close();
		if (WarpartyPlayer.Local)
		{
			WarpartyPlayer.Local.DelayedGoToMenu();
		}
	}
	#endregion

	#region Update
	public override void Update()
	{
		base.Update();
		if (!Visible)
		{
			return;
		}
		if (InputController.Instance.GetButtonDown("MenuBumperLeft"))
		{
			ChangeTab(_currentTab <= ScoreWindowState.SCORE_STATE ? ScoreWindowState.GRAPHS : _currentTab - 1);
		}
		else if (InputController.Instance.GetButtonDown("MenuBumperRight"))
		{
			ChangeTab(_currentTab >= ScoreWindowState.GRAPHS ? ScoreWindowState.SCORE_STATE : _currentTab + 1);
		}
		// The figures are read again when a score manager reports a change, and once a second.
		bool changed = false;
		foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
		{
			if (player != null && player.ScoreManager != null && player.ScoreManager.UpdateScoreWindow)
			{
				player.ScoreManager.UpdateScoreWindow = false;
				changed = true;
			}
		}
		if (changed || Time.unscaledTime >= _nextRefreshTime)
		{
			ReadPlayers();
			Refresh();
		}
	}

	public void ChangeTab(ScoreWindowState tab)
	{
		_currentTab = tab;
		Refresh();
	}

	public void SetOpacity(float opacity)
	{
		OpacityValue = Mathf.Clamp01(opacity);
		ApplyOpacity();
	}
	#endregion

	#region Views
	private void FindViews()
	{
		RemoveListeners();
		Transform root = _menuRoot.transform;
		SetText(root, "TitleText", _title.Length > 0 ? Language.Get(_title) : string.Empty);
		_continueButton = UIManager.Instance.FindButton(root, "ContinueButton");
		if (_continueButton != null)
		{
			_continueButton.onClick.AddListener(OnContinue);
		}
		AddTabButton(root, "ScoreTab", ScoreWindowState.SCORE_STATE);
		AddTabButton(root, "MilitaryTab", ScoreWindowState.MILITARY_STATE);
		AddTabButton(root, "EconomyTab", ScoreWindowState.ECONOMY_STATE);
		AddTabButton(root, "BuildOrderTab", ScoreWindowState.BUILD_ORDER);
		AddTabButton(root, "GraphsTab", ScoreWindowState.GRAPHS);
		_background = UIManager.Instance.FindImage(root, "Background");
		_opacitySlider = UIManager.Instance.FindSlider(root, "OpacitySlider");
		if (_opacitySlider != null)
		{
			_opacitySlider.value = OpacityValue;
			_opacitySlider.onValueChanged.AddListener(SetOpacity);
		}
		ApplyOpacity();
	}

	private void AddTabButton(Transform root, string name, ScoreWindowState tab)
	{
		Button button = UIManager.Instance.FindButton(root, name);
		if (button != null)
		{
			button.onClick.AddListener(() => ChangeTab(tab));
			_tabButtons[tab] = button;
		}
	}

	private void RemoveListeners()
	{
		if (_continueButton != null)
		{
			_continueButton.onClick.RemoveListener(OnContinue);
		}
		foreach (Button button in _tabButtons.Values)
		{
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
			}
		}
		_tabButtons.Clear();
		if (_opacitySlider != null)
		{
			_opacitySlider.onValueChanged.RemoveListener(SetOpacity);
		}
	}

	private void ApplyOpacity()
	{
		if (_background != null)
		{
			Color color = _background.color;
			color.a = OpacityValue;
			_background.color = color;
		}
	}

	private static void SetText(Transform root, string name, string text)
	{
		Text label = UIManager.Instance.FindText(root, name);
		if (label != null)
		{
			label.text = text;
			return;
		}
		TextMeshProUGUI labelTMP = UIManager.Instance.FindTextMeshProUGUI(root, name);
		if (labelTMP != null)
		{
			labelTMP.text = text;
		}
	}
	#endregion

	#region Figures
	/// <summary>
	/// Reads every player's figures while the players exist; after the match the last snapshot
	/// stays.
	/// </summary>
	private void ReadPlayers()
	{
		_nextRefreshTime = Time.unscaledTime + REFRESH_INTERVAL;
		List<PlayerSnapshot> players = new List<PlayerSnapshot>();
		foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
		{
			if (player == null || player.ScoreManager == null || player.ScoreManager.PlayerData == null)
			{
				continue;
			}
			PlayerSnapshot snapshot = new PlayerSnapshot();
			snapshot.Data = player.ScoreManager.PlayerData;
			snapshot.Name = string.IsNullOrEmpty(snapshot.Data.Name) ? player.playerName : snapshot.Data.Name;
			snapshot.BuildOrder = new List<WarpartyPlayer.BuildOrderEntry>(player.BuildOrder);
			List<ScorePanel.GraphEntry> graph = player.ScoreManager.GraphData;
			snapshot.GraphEntryCount = graph != null ? graph.Count : 0;
			snapshot.LastGraphEntry = snapshot.GraphEntryCount > 0 ? graph[graph.Count - 1] : null;
			players.Add(snapshot);
		}
		if (players.Count == 0)
		{
			return;
		}
		players.Sort((a, b) => a.Data.TeamID != b.Data.TeamID ? a.Data.TeamID.CompareTo(b.Data.TeamID) : b.Data.Score.CompareTo(a.Data.Score));
		_players = players;
	}

	/// <summary>
	/// Builds the rows of the current tab and shows them in "ScoreTableText".
	/// </summary>
	private void Refresh()
	{
		StringBuilder sb = new StringBuilder();
		switch (_currentTab)
		{
			case ScoreWindowState.SCORE_STATE:
				sb.AppendLine(Row(Language.Get("TEAM"), "Name", "Status", "Score", "Team score", Language.Get("UNITS_KILLED"), "Buildings destroyed", "Elo"));
				foreach (PlayerSnapshot p in _players)
				{
					sb.AppendLine(Row(p.Data.TeamID.ToString(), p.Name, Status(p.Data), p.Data.Score.ToString(), p.Data.TeamScore.ToString(), p.Data.UnitsKilled.ToString(), p.Data.BuildingsDestroyed.ToString(), p.Data.ELOScore.ToString()));
				}
				break;
			case ScoreWindowState.MILITARY_STATE:
				sb.AppendLine(Row("Name", "Military score", "Army trained", "Army lost", Language.Get("UNITS_KILLED"), "Buildings destroyed"));
				foreach (PlayerSnapshot p in _players)
				{
					sb.AppendLine(Row(p.Name, p.Data.MilitaryScore.ToString(), p.Data.ArmyUnitsTrained.ToString(), p.Data.ArmyUnitsLost.ToString(), p.Data.UnitsKilled.ToString(), p.Data.BuildingsDestroyed.ToString()));
				}
				break;
			case ScoreWindowState.ECONOMY_STATE:
				sb.AppendLine(Row("Name", "Economy score", "Food", "Crystal", "Power", "Villagers trained", "APM", "Supply capped"));
				foreach (PlayerSnapshot p in _players)
				{
					sb.AppendLine(Row(p.Name, p.Data.EconomyScore.ToString(), p.Data.FoodGathered.ToString(), p.Data.CrystalGathered.ToString(), p.Data.PowerGathered.ToString(), p.Data.VillagersTrained.ToString(), p.Data.ActionsPerMinute.ToString(), Mathf.RoundToInt(p.Data.SupplyCappedCount).ToString()));
				}
				break;
			case ScoreWindowState.BUILD_ORDER:
				foreach (PlayerSnapshot p in _players)
				{
					sb.AppendLine(p.Name);
					foreach (WarpartyPlayer.BuildOrderEntry entry in p.BuildOrder)
					{
						sb.AppendLine(Row(FormatTime(entry.seconds), entry.population + "/" + entry.populationCap, BuildOrderName(entry)));
					}
				}
				break;
			case ScoreWindowState.GRAPHS:
				sb.AppendLine(Row("Name", "Snapshots", "Food/min", "Crystal/min", "Power/min", "Army", "Buildings"));
				foreach (PlayerSnapshot p in _players)
				{
					ScorePanel.GraphEntry g = p.LastGraphEntry;
					sb.AppendLine(g == null
						? Row(p.Name, "0", "-", "-", "-", "-", "-")
						: Row(p.Name, p.GraphEntryCount.ToString(), g.foodPerMinute.ToString(), g.crystalPerMinute.ToString(), g.powerPerMinute.ToString(), g.armyPopulation.ToString(), g.buildingCount.ToString()));
				}
				break;
		}
		TableText = sb.ToString();
		if (_menuRoot != null)
		{
			SetText(_menuRoot.transform, "ScoreTableText", TableText);
			foreach (KeyValuePair<ScoreWindowState, Button> tabButton in _tabButtons)
			{
				// The shown tab's button is not clickable, marking it as selected.
				tabButton.Value.interactable = tabButton.Key != _currentTab;
			}
		}
	}

	private static string Status(ScorePanel.PlayerMessage data)
	{
		if (data.Disconnected)
		{
			return Language.Get("DISCONNECTED_SERVER");
		}
		return data.Dead ? Language.Get("YOU_HAVE_BEEN_DEFEATED") : string.Empty;
	}

	private static string BuildOrderName(WarpartyPlayer.BuildOrderEntry entry)
	{
		if (entry.unitType != UnitEntityType.ET_None)
		{
			return entry.unitType.ToString();
		}
		if (entry.buildingType != BuildingEntityType.ET_None)
		{
			return entry.buildingType.ToString();
		}
		return entry.researchType.ToString();
	}

	private static string FormatTime(int seconds)
	{
		return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
	}

	private static string Row(params string[] cells)
	{
		return string.Join("\t", cells);
	}
	#endregion
}
