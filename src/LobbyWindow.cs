/*
 * Drives the lobby screen. Open finds its widgets by name under the "LobbyWindow" menu, fills each
 * settings dropdown together with a parallel ID list, and builds one minimap instance per map.
 * Other code then picks one of three views: host (editable dropdowns), client (read-only info
 * labels) or local. It wires callbacks through the Enable and Link methods and pushes synced
 * values through the Update methods, which also save backup strings. Update polls the shared
 * LobbySettingsHook map id, the local player's ready flag and the online state. Close unhooks the
 * listeners and destroys the minimaps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LobbyWindow : UIWindow
{
	/// <summary>
	/// Records where the lobby was opened from. GetOriginWindow turns this into the window to go
	/// back to, then resets it to None.
	/// </summary>
	public enum LobbyCreationOrigin
	{
		None,
		AISkirmish,
		CreateLobbyWindow,
		RankedMatch
	}

	/// <summary>
	/// One entry per map in the map dropdown: the instantiated minimap object, its image named
	/// after the level, the level id and that image's spawn buttons sorted by name. The list of
	/// entries is kept in the same order as the dropdown options, so a dropdown index is also an
	/// index into that list.
	/// </summary>
	private struct minimapInfo
	{
		public GameObject headObject;

		public Image minimapImage;

		public int id;

		public List<LobbySpawnButton> mapSpawnButtons;
	}

	/// <summary>
	/// Each ID list is filled in Open in step with its dropdown's options, so option i stands for
	/// list[i]. IndexOf on the list turns a stored setting back into a dropdown index, and gives -1
	/// when the setting is not among the options.
	/// </summary>
	public List<int> permissionIDs = new List<int>();

	public List<int> resourceIDs = new List<int>();

	public List<int> VillagerAmountIDs = new List<int>();

	public List<int> maxPlayersIDs = new List<int>();

	public List<int> showScoresIDs = new List<int>();

	public List<int> fogOfWarIDs = new List<int>();

	public List<int> GameModesIDs = new List<int>();

	/// <summary>
	/// The spectate button is enabled only while there are fewer spectators than this and no
	/// countdown has started. Update checks this on every call.
	/// </summary>
	public const int MAX_SPECTATORS = 6;

	/// <summary>
	/// The constructors set this after Open has finished, so code that runs during Open does not
	/// see this window through it.
	/// </summary>
	public static LobbyWindow instance = null;

	/// <summary>
	/// Cleared on every Update call; nothing else in this class sets it.
	/// </summary>
	public static bool connectionTypeSet = false;

	public GameObject menuRoot;

	public LobbyCreationOrigin creationOrigin = LobbyCreationOrigin.None;

	private GameObject _inviteFriendsWindow;

	private TextMeshProUGUI lobbyLeaderNameLabel;

	private Button startGameButton;

	private Button readyGameButton;

	private Button leaveLobbyButton;

	private Button inviteFriendsButton;

	private Button chatSendButton;

	private Button _addAI;

	private Text _pingHeader;

	private Text _readyHeader;

	private Text _readyButtonText;

	public InputField chatInputField;

	private ScrollRect playerListScrollRect;

	public Transform playersScrollContent;

	/// <summary>
	/// Set when the host presses start or when DisableAllLobbyButtons runs. While it is true,
	/// EnableStartButton and CheckIfStartButtonCanBeActivated do nothing, and Update keeps the
	/// spectate button disabled. Open and the EnableLobbyWindowButtons methods clear it.
	/// </summary>
	private bool _startedCountdown = false;

	public LayoutGroup spectatorList { get; private set; }

	public Button spectateButton { get; private set; }

	public Text spectateButtonText { get; private set; }

	private Dropdown mapDropDown;

	private Text _mapInfo;

	/// <summary>
	/// Each BackUp string keeps the last text an Update method wrote to its info label. Update
	/// writes all of them back to the labels once focus returns.
	/// </summary>
	private string _mapInfoBackUp;

	private Dropdown permissionsDropDown;

	private Text _permissionsInfo;

	private string _permissionsInfoBackUp;

	private Dropdown resourceTypeDropdown;

	private Text _resourceTypeInfo;

	private string _resourceTypeInfoBackUp;

	private Dropdown _villagerAmountDropdown;

	private Text _villagerAmountInfo;

	private string _villagerAmountBackUp;

	private Dropdown maxPlayersDropDown;

	private Text _maxPlayersInfo;

	private string _maxPlayersInfoBackUp;

	private Dropdown _showScoresDropDown;

	private Text _showScoresInfo;

	private string _showScoresInfoBackUp;

	private Dropdown _fogOfWarDropDown;

	private Text _fogOfWarInfo;

	private string _fogOfWarInfoBackUp;

	private Dropdown _gameModesDropDown;

	private Text _gameModesInfo;

	private string _gameModesInfoBackUp;

	/// <summary>
	/// Rebuilt by SetMapOptionsToStandard and SetMapOptionsToKotH; see minimapInfo for the ordering
	/// rule these lists keep.
	/// </summary>
	private List<minimapInfo> _minimapLists = new List<minimapInfo>();

	/// <summary>
	/// Set from OnApplicationFocus and consumed by the next Update call.
	/// </summary>
	private bool _reFocus;

	/// <summary>
	/// Tracks which state the ready button text currently shows. Update flips it whenever it
	/// differs from the local player's playerIsReady.
	/// </summary>
	private bool _ready;

	/// <summary>
	/// Update compares this with LobbySettingsHook.MapID and, on a mismatch, refreshes the minimap
	/// and map label. ChangeMinimap then stores MapID here, so the refresh runs once per change.
	/// The SetMapOptions methods store the dropdown index here, and Close stores -1.
	/// </summary>
	private int _lastMapDropDownValue = 0;

	/// <summary>
	/// Open runs inside the constructor, so creating the window builds and shows the lobby UI at
	/// once.
	/// </summary>
	public LobbyWindow(bool alreadySetAndReturnFromSettings = false)
	{
		ShowHand = true;
		Open();
		instance = this;
	}

	public LobbyWindow(int mapId, bool alreadySetAndReturnFromSettings = false)
	{
		ShowHand = true;
		Open();
		instance = this;
	}

	/// <summary>
	/// Polls shared lobby state rather than being told of changes. It restores the info labels
	/// after focus returns, refreshes the minimap when the synced map id moves, swaps the ready
	/// button text to match the local player, toggles the online-only widgets, and recomputes
	/// whether spectating is allowed.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (_reFocus)
		{
			SetAllTextFieldsOnClient(_permissionsInfoBackUp, _maxPlayersInfoBackUp, _mapInfoBackUp, _resourceTypeInfoBackUp, _villagerAmountBackUp, _showScoresInfoBackUp, _fogOfWarInfoBackUp, _gameModesInfoBackUp);
			_reFocus = false;
		}
		if (_lastMapDropDownValue != LobbySettingsHook.MapID)
		{
			ChangeMinimap(true);
			UpdateMapLabel();
		}
		// Example: the local player becomes ready while _ready is false. The text switches to
		// UNREADY and _ready becomes true, so the next call finds the two equal and does nothing.
		if (WarpartyLobbyPlayer.Local != null && WarpartyLobbyPlayer.Local.playerIsReady != _ready)
		{
			if (!_ready)
			{
				_readyButtonText.GetComponent<UITranslatable>().languageID = "UNREADY";
				_readyButtonText.GetComponent<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
			}
			else
			{
				_readyButtonText.GetComponent<UITranslatable>().languageID = "READY";
				_readyButtonText.GetComponent<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
			}
			_ready = !_ready;
		}
		// Invite, ping and ready headers are hidden while offline and shown otherwise; this is
		// reapplied on every call.
		if (WarpartyPUNManager.IsCurrentlyOffline)
		{
			inviteFriendsButton.gameObject.SetActive(false);
			_pingHeader.gameObject.SetActive(false);
			_readyHeader.gameObject.SetActive(false);
		}
		else
		{
			inviteFriendsButton.gameObject.SetActive(true);
			_pingHeader.gameObject.SetActive(true);
			_readyHeader.gameObject.SetActive(true);
		}
		connectionTypeSet = false;
		EnableSpectateButton(WarpartyLobbyPlayer.AllSpectators.Count < MAX_SPECTATORS && !_startedCountdown);
	}

	/// <summary>
	/// Finds every widget by its child name under the LobbyWindow menu, so renaming a child object
	/// breaks these lookups. The loading window is opened before the menu is activated.
	/// </summary>
	public override void Open()
	{
		WindowManager.Instance.OpenLoadingWindow();
		base.Open();
		menuRoot = UIManager.Instance.ActivateMenu("LobbyWindow");
		_inviteFriendsWindow = menuRoot.transform.Find("FriendList").gameObject;
		lobbyLeaderNameLabel = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "LobbyLeaderLabel");
		chatSendButton = UIManager.Instance.FindButton(menuRoot.transform, "SendButton");
		chatInputField = UIManager.Instance.FindInputField(menuRoot.transform, "InputField");
		chatInputField.text = string.Empty;
		_addAI = UIManager.Instance.FindButton(menuRoot.transform, "ADD_AI");
		_addAI.interactable = true;
		_addAI.gameObject.SetActive(false);
		inviteFriendsButton = UIManager.Instance.FindButton(menuRoot.transform, "InvateFriendsButton");
		inviteFriendsButton.onClick.AddListener(OnClickedInviteFriends);
		startGameButton = UIManager.Instance.FindButton(menuRoot.transform, "StartGameButton");
		// The start button stays hidden and disabled until EnableLobbySettings sets this player up
		// as host.
		startGameButton.gameObject.SetActive(false);
		startGameButton.interactable = false;
		readyGameButton = UIManager.Instance.FindButton(menuRoot.transform, "ReadyGameButton");
		readyGameButton.onClick.AddListener(PressedReadyButton);
		_ready = false;
		_readyButtonText = UIManager.Instance.FindText(menuRoot.transform, "ReadyText");
		if (readyGameButton != null)
		{
			readyGameButton.interactable = true;
			_readyButtonText.GetComponent<UITranslatable>().languageID = "READY";
			_readyButtonText.GetComponent<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
		}
		leaveLobbyButton = UIManager.Instance.FindButton(menuRoot.transform, "LeaveLobbyButton");
		playerListScrollRect = UIManager.Instance.FindScrollRect(menuRoot.transform, "PlayersListScrollRect");
		playersScrollContent = playerListScrollRect.transform.Find("Viewport").Find("Content");
		Transform transform = UIManager.Instance.FindUIElement<Transform>(menuRoot.transform, "SpectatorList");
		transform.gameObject.SetActive(true);
		spectatorList = UIManager.Instance.FindUIElement<LayoutGroup>(transform, "Content");
		spectateButton = UIManager.Instance.FindUIElement<Button>(transform, "SpectateButton");
		spectateButtonText = UIManager.Instance.FindText(transform, "SpectateButtonText");
		spectateButtonText.text = Language.Get("SPECTATE_GAME").ToUpper();
		mapDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "MapDropdown");
		_mapInfo = UIManager.Instance.FindText(menuRoot.transform, "MapInfo");
		// The map list is built early because the caption copy and ChangeMinimap at the end of
		// Open use the minimaps and dropdown value it sets up.
		SetMapOptionsToStandard();
		permissionsDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "PermissionsDropdown");
		_permissionsInfo = UIManager.Instance.FindText(menuRoot.transform, "PermissionsInfo");
		permissionsDropDown.ClearOptions();
		permissionIDs.Clear();
		List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
		foreach (MatchPermissionsType allMatchPermission in Data.MatchMakerSettings.GetAllMatchPermissions())
		{
			list.Add(new Dropdown.OptionData(Language.Get(allMatchPermission.LanguageID)));
			permissionIDs.Add((int)allMatchPermission.ID);
		}
		permissionsDropDown.AddOptions(list);
		permissionsDropDown.Hide();
		// The stored lobby type becomes an option index through permissionIDs, because the option
		// order comes from GetAllMatchPermissions.
		permissionsDropDown.value = permissionIDs.IndexOf((int)LobbySettingsHook.CurrentLobbyType);
		maxPlayersDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "MaxPlayersDropdown");
		_maxPlayersInfo = UIManager.Instance.FindText(menuRoot.transform, "MaxPlayersInfo");
		maxPlayersDropDown.ClearOptions();
		maxPlayersIDs.Clear();
		List<Dropdown.OptionData> list2 = new List<Dropdown.OptionData>();
		foreach (int item in Data.MatchMakerSettings.MaxPlayerSize)
		{
			list2.Add(new Dropdown.OptionData(item.ToString()));
			maxPlayersIDs.Add(item);
		}
		maxPlayersDropDown.AddOptions(list2);
		maxPlayersDropDown.Hide();
		// The options are the numbers in MaxPlayerSize written as text; EnableMaxPlayersDropDown
		// parses that text back into numbers.
		maxPlayersDropDown.value = maxPlayersIDs.IndexOf((int)LobbySettingsHook.MaxPlayerCount);
		resourceTypeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "ResourceTypeDropdown");
		_resourceTypeInfo = UIManager.Instance.FindText(menuRoot.transform, "ResourceTypeInfo");
		resourceTypeDropdown.ClearOptions();
		resourceIDs.Clear();
		List<Dropdown.OptionData> list3 = new List<Dropdown.OptionData>();
		// Resource options are fixed: 0 LOW, 1 STANDARD, 2 HIGH, 3 DEATHMATCH. Each ID equals its
		// index.
		list3.Add(new Dropdown.OptionData(Language.Get("LOW")));
		resourceIDs.Add(0);
		list3.Add(new Dropdown.OptionData(Language.Get("STANDARD")));
		resourceIDs.Add(1);
		list3.Add(new Dropdown.OptionData(Language.Get("HIGH")));
		resourceIDs.Add(2);
		list3.Add(new Dropdown.OptionData(Language.Get("DEATHMATCH")));
		resourceIDs.Add(3);
		resourceTypeDropdown.AddOptions(list3);
		resourceTypeDropdown.Hide();
		resourceTypeDropdown.value = resourceIDs.IndexOf((int)LobbySettingsHook.CurrentResourceIncreaseType);
		// Only starts the coroutine; the players are removed one frame later.
		LevelCoroutineHelper.BeginCoroutine(RemoveRemainingPlayersInLobby());
		_villagerAmountDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "VillagerAmountDropdown");
		_villagerAmountInfo = UIManager.Instance.FindText(menuRoot.transform, "VillagerAmountInfo");
		_villagerAmountDropdown.ClearOptions();
		VillagerAmountIDs.Clear();
		List<Dropdown.OptionData> list4 = new List<Dropdown.OptionData>();
		// The four options show the counts 2 to 5, with 4 marked as standard. The ID stored for
		// each option is the index 0 to 3, not the count, so GetVillagerStartAmount adds 2 back.
		for (int i = 0; i < 4; i++)
		{
			if (i + 2 == 4)
			{
				list4.Add(new Dropdown.OptionData("4 (" + Language.Get("STANDARD") + ")"));
			}
			else
			{
				list4.Add(new Dropdown.OptionData((2 + i).ToString()));
			}
			VillagerAmountIDs.Add(i);
		}
		_villagerAmountDropdown.AddOptions(list4);
		_villagerAmountDropdown.Hide();
		// This looks up StartVillagerAmount minus 2 among the indices 0 to 3, as
		// EnableVillagerAmountDropdown does; an amount of 4 yields index 2 in both
		// places.
		_villagerAmountDropdown.value = VillagerAmountIDs.IndexOf((int)LobbySettingsHook.StartVillagerAmount - 2);
		_showScoresDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "ShowScoresDropdown");
		_showScoresInfo = UIManager.Instance.FindText(menuRoot.transform, "ShowScoresInfo");
		_showScoresDropDown.ClearOptions();
		showScoresIDs.Clear();
		List<Dropdown.OptionData> list5 = new List<Dropdown.OptionData>();
		// Index 0 hides scores and index 1 shows them, matching the "0" and "1" strings that
		// SetShowScoresInfo accepts.
		list5.Add(new Dropdown.OptionData(Language.Get("HIDE_SCORES")));
		showScoresIDs.Add(0);
		list5.Add(new Dropdown.OptionData(Language.Get("SHOW_SCORES")));
		showScoresIDs.Add(1);
		_showScoresDropDown.AddOptions(list5);
		_showScoresDropDown.Hide();
		_showScoresDropDown.value = showScoresIDs.IndexOf((int)LobbySettingsHook.ShowScores);
		_fogOfWarDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "FogOfWarDropdown");
		_fogOfWarInfo = UIManager.Instance.FindText(menuRoot.transform, "FogOfWarInfo");
		_fogOfWarDropDown.ClearOptions();
		fogOfWarIDs.Clear();
		List<Dropdown.OptionData> list6 = new List<Dropdown.OptionData>();
		// Index 0 is the standard revealed mode and index 1 is full vision.
		list6.Add(new Dropdown.OptionData(Language.Get("REVEALED") + " (" + Language.Get("STANDARD") + ")"));
		fogOfWarIDs.Add(0);
		list6.Add(new Dropdown.OptionData(Language.Get("FULL_VISION")));
		fogOfWarIDs.Add(1);
		_fogOfWarDropDown.AddOptions(list6);
		_fogOfWarDropDown.Hide();
		_fogOfWarDropDown.value = fogOfWarIDs.IndexOf((int)LobbySettingsHook.FogOfWar);
		_gameModesDropDown = UIManager.Instance.FindDropdown(menuRoot.transform, "GameModesDropdown");
		_gameModesInfo = UIManager.Instance.FindText(menuRoot.transform, "GameModesInfo");
		_gameModesDropDown.ClearOptions();
		GameModesIDs.Clear();
		List<Dropdown.OptionData> list7 = new List<Dropdown.OptionData>();
		list7.Add(new Dropdown.OptionData(Language.Get("STANDARD")));
		GameModesIDs.Add(0);
		// The demo build offers only STANDARD. Other builds add REGICIDE, and add KING_OF_THE_HILL
		// only when the build enables it. A stored mode that is not offered gives IndexOf -1.
		if (!Data.BuildTypeData.ActiveBuildType.IsSteamDemoVersion)
		{
			list7.Add(new Dropdown.OptionData(Language.Get("REGICIDE")));
			GameModesIDs.Add(1);
			if (Data.ActiveBuildType.KingOfTheHillEnabled)
			{
				list7.Add(new Dropdown.OptionData(Language.Get("KING_OF_THE_HILL")));
				GameModesIDs.Add(2);
			}
		}
		_gameModesDropDown.AddOptions(list7);
		_gameModesDropDown.Hide();
		_gameModesDropDown.value = GameModesIDs.IndexOf((int)LobbySettingsHook.GameModeId);
		_pingHeader = UIManager.Instance.FindText(menuRoot.transform, "PingHeader");
		_readyHeader = UIManager.Instance.FindText(menuRoot.transform, "ReadyHeader");
		// Leftover AI lobby players are removed locally, walking the array from the end.
		AIWarpartyLobbyPlayer[] array = Object.FindObjectsOfType<AIWarpartyLobbyPlayer>();
		for (int num = array.Length - 1; num >= 0; num--)
		{
			array[num].DestroyAILobbyPlayerLocally();
		}
		leaveLobbyButton.interactable = true;
		inviteFriendsButton.interactable = true;
		// Open starts from the host layout: dropdowns shown, read-only info labels hidden and Add
		// AI disabled. The client and local layouts are applied afterwards through the
		// DeactivateDropdowns methods.
		_startedCountdown = false;
		mapDropDown.gameObject.SetActive(true);
		permissionsDropDown.gameObject.SetActive(true);
		maxPlayersDropDown.gameObject.SetActive(true);
		resourceTypeDropdown.gameObject.SetActive(true);
		_villagerAmountDropdown.gameObject.SetActive(true);
		_showScoresDropDown.gameObject.SetActive(true);
		_fogOfWarDropDown.gameObject.SetActive(true);
		_gameModesDropDown.gameObject.SetActive(true);
		_mapInfo.gameObject.SetActive(false);
		_permissionsInfo.gameObject.SetActive(false);
		_maxPlayersInfo.gameObject.SetActive(false);
		_resourceTypeInfo.gameObject.SetActive(false);
		_villagerAmountInfo.gameObject.SetActive(false);
		_showScoresInfo.gameObject.SetActive(false);
		_fogOfWarInfo.gameObject.SetActive(false);
		_gameModesInfo.gameObject.SetActive(false);
		_addAI.enabled = false;
		_addAI.interactable = false;
		// The info labels are seeded from the dropdown captions, so the client view has text
		// before any synced value arrives.
		_permissionsInfo.text = permissionsDropDown.captionText.text;
		_maxPlayersInfo.text = maxPlayersDropDown.captionText.text;
		_mapInfo.text = mapDropDown.captionText.text;
		_resourceTypeInfo.text = resourceTypeDropdown.captionText.text;
		_villagerAmountInfo.text = _villagerAmountDropdown.captionText.text;
		// SetShowScoresInfo acts only on "0" or "1", so passing the caption here leaves the
		// show-scores label as it was.
		SetShowScoresInfo(_showScoresDropDown.captionText.text);
		_fogOfWarInfo.text = _fogOfWarDropDown.captionText.text;
		_gameModesInfo.text = _gameModesDropDown.captionText.text;
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "PermissionsLabel").gameObject.SetActive(true);
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "MaxPlayersLabel").gameObject.SetActive(true);
		// With false, ChangeMinimap shows the current map and resets spawn requests without
		// renumbering. UpdateSpawnLocationNumbers then renumbers only that map's buttons.
		ChangeMinimap(false);
		UpdateSpawnLocationNumbers(false);
		// The leave button starts as the highlighted element.
		SetHighlightedGameObject(menuRoot, leaveLobbyButton.gameObject);
	}

	/// <summary>
	/// Finds the minimap entry whose id is the current MapID and asks each of its spawn buttons to
	/// recalculate its numbers.
	/// </summary>
	public void UpdateSpawnLocationNumbers(bool clearOldOnes = false)
	{
		// A default minimapInfo has id 0, which can be a real level id, so -1000 marks "not
		// found". In that case the method returns without doing anything.
		minimapInfo minimapInfo = new minimapInfo
		{
			id = -1000
		};
		foreach (minimapInfo minimapList in _minimapLists)
		{
			if (minimapList.id == LobbySettingsHook.MapID)
			{
				minimapInfo = minimapList;
				break;
			}
		}
		if (minimapInfo.id == -1000)
		{
			return;
		}
		foreach (LobbySpawnButton mapSpawnButton in minimapInfo.mapSpawnButtons)
		{
			mapSpawnButton.RecalculateNumbers();
		}
	}

	/// <summary>
	/// Client view: every dropdown is hidden and its read-only info label is shown instead.
	/// </summary>
	public void DeactivateDropdownsOnClient()
	{
		mapDropDown.gameObject.SetActive(false);
		permissionsDropDown.gameObject.SetActive(false);
		maxPlayersDropDown.gameObject.SetActive(false);
		resourceTypeDropdown.gameObject.SetActive(false);
		_villagerAmountDropdown.gameObject.SetActive(false);
		_showScoresDropDown.gameObject.SetActive(false);
		_fogOfWarDropDown.gameObject.SetActive(false);
		_gameModesDropDown.gameObject.SetActive(false);
		_mapInfo.gameObject.SetActive(true);
		_permissionsInfo.gameObject.SetActive(true);
		_maxPlayersInfo.gameObject.SetActive(true);
		_resourceTypeInfo.gameObject.SetActive(true);
		_villagerAmountInfo.gameObject.SetActive(true);
		_showScoresInfo.gameObject.SetActive(true);
		_fogOfWarInfo.gameObject.SetActive(true);
		_gameModesInfo.gameObject.SetActive(true);
	}

	/// <summary>
	/// Local view: the editable dropdowns are shown except permissions and max players. Those two
	/// dropdowns and their labels are hidden, and every info label is hidden.
	/// </summary>
	public void DeactivateDropdownsInLocalGame()
	{
		mapDropDown.gameObject.SetActive(true);
		resourceTypeDropdown.gameObject.SetActive(true);
		_villagerAmountDropdown.gameObject.SetActive(true);
		_showScoresDropDown.gameObject.SetActive(true);
		_fogOfWarDropDown.gameObject.SetActive(true);
		_gameModesDropDown.gameObject.SetActive(true);
		permissionsDropDown.gameObject.SetActive(false);
		maxPlayersDropDown.gameObject.SetActive(false);
		_mapInfo.gameObject.SetActive(false);
		_permissionsInfo.gameObject.SetActive(false);
		_maxPlayersInfo.gameObject.SetActive(false);
		_resourceTypeInfo.gameObject.SetActive(false);
		_villagerAmountInfo.gameObject.SetActive(false);
		_showScoresInfo.gameObject.SetActive(false);
		_fogOfWarInfo.gameObject.SetActive(false);
		_gameModesInfo.gameObject.SetActive(false);
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "PermissionsLabel").gameObject.SetActive(false);
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "MaxPlayersLabel").gameObject.SetActive(false);
	}

	/// <summary>
	/// Online host view: every dropdown and both labels are shown, and every info label is hidden.
	/// </summary>
	public void DeactivateDropdownsInOnlineGame()
	{
		mapDropDown.gameObject.SetActive(true);
		resourceTypeDropdown.gameObject.SetActive(true);
		_villagerAmountDropdown.gameObject.SetActive(true);
		_showScoresDropDown.gameObject.SetActive(true);
		_fogOfWarDropDown.gameObject.SetActive(true);
		_gameModesDropDown.gameObject.SetActive(true);
		permissionsDropDown.gameObject.SetActive(true);
		maxPlayersDropDown.gameObject.SetActive(true);
		_mapInfo.gameObject.SetActive(false);
		_permissionsInfo.gameObject.SetActive(false);
		_maxPlayersInfo.gameObject.SetActive(false);
		_resourceTypeInfo.gameObject.SetActive(false);
		_villagerAmountInfo.gameObject.SetActive(false);
		_showScoresInfo.gameObject.SetActive(false);
		_fogOfWarInfo.gameObject.SetActive(false);
		_gameModesInfo.gameObject.SetActive(false);
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "PermissionsLabel").gameObject.SetActive(true);
		UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "MaxPlayersLabel").gameObject.SetActive(true);
	}

	/// <summary>
	/// Writes all info labels at once; Update calls it with the backup strings. The show-score
	/// value goes through SetShowScoresInfo, so it must be "0" or "1" to change that label.
	/// </summary>
	public void SetAllTextFieldsOnClient(string permissions, string players, string map, string resourceType, string villagerAmount, string showScore, string fogOfWar, string gameMode)
	{
		_permissionsInfo.text = permissions;
		_maxPlayersInfo.text = players;
		_mapInfo.text = map;
		_resourceTypeInfo.text = resourceType;
		_villagerAmountInfo.text = villagerAmount;
		SetShowScoresInfo(showScore);
		_fogOfWarInfo.text = fogOfWar;
		_gameModesInfo.text = gameMode;
	}

	/// <summary>
	/// Builds the window to return to from creationOrigin. AI skirmish and ranked open the main
	/// menu on its single-player or multiplayer section. CreateLobbyWindow closes the loading
	/// window and opens the lobby list. None gives null. The origin is reset afterwards, so a
	/// second call returns null.
	/// </summary>
	public UIWindow GetOriginWindow()
	{
		UIWindow uIWindow = null;
		LobbyCreationOrigin lobbyCreationOrigin = creationOrigin;
		if (lobbyCreationOrigin != 0)
		{
			if (lobbyCreationOrigin == LobbyCreationOrigin.AISkirmish)
			{
				MainMenuWindow mainMenuWindow = new MainMenuWindow();
				mainMenuWindow.ShowSubCategory(MainMenuWindow.SubCategory.SinglePlayer);
				uIWindow = mainMenuWindow;
			}
			if (lobbyCreationOrigin == LobbyCreationOrigin.CreateLobbyWindow)
			{
				WindowManager.Instance.CloseLoadingWindow(false);
				uIWindow = new LobbyListWindow();
			}
			if (lobbyCreationOrigin == LobbyCreationOrigin.RankedMatch)
			{
				MainMenuWindow mainMenuWindow2 = new MainMenuWindow();
				mainMenuWindow2.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);
				uIWindow = mainMenuWindow2;
			}
		}
		creationOrigin = LobbyCreationOrigin.None;
		return uIWindow;
	}

	/// <summary>
	/// Waits one frame, then destroys the game object of every WarpartyPlayer in the scene.
	/// </summary>
	private IEnumerator RemoveRemainingPlayersInLobby()
	{
		yield return null;
		WarpartyPlayer[] array = Object.FindObjectsOfType<WarpartyPlayer>();
		foreach (WarpartyPlayer remainingPlayers in array)
		{
			Object.Destroy(remainingPlayers.gameObject);
		}
	}

	/// <summary>
	/// The checks run in order, and the first failure disables start. They require: no countdown
	/// started; SteamConnect present, whose player count is refreshed, and whose absence leaves the
	/// button untouched; at least two humans when online; every player not owned by the host ready;
	/// at least two teams; and 2 up to maxPlayersOnMap players. Example: online, two ready humans
	/// on teams 1 and 2, a map for 4 players: count 2, so start is enabled. With both on team 1,
	/// start is disabled.
	/// </summary>
	public void CheckIfStartButtonCanBeActivated()
	{
		if (_startedCountdown)
		{
			return;
		}
		if (SteamConnect.Instance == null)
		{
			return;
		}
		SteamConnect.Instance.SetCurrentPlayersCount();
		if (!WarpartyPUNManager.IsCurrentlyOffline && WarpartyLobbyPlayer.AllHuman.Count <= 1)
		{
			EnableStartButton(false);
			return;
		}
		foreach (WarpartyLobbyPlayer all in WarpartyLobbyPlayer.All)
		{
			// Entries owned by the current host do not need to be ready.
			if (!(all == null) && !all.OwnedByCurrentHost && !all.IsPlayerReady())
			{
				EnableStartButton(false);
				return;
			}
		}
		bool allOnSameTeam = true;
		List<WarpartyLobbyPlayer> allGamePlayers = WarpartyLobbyPlayer.AllGamePlayers;
		// Each player is compared with the first one. An empty list leaves allOnSameTeam true, so
		// start is disabled and index 0 is never read.
		foreach (WarpartyLobbyPlayer item in allGamePlayers)
		{
			if (!(item == null) && item.teamNumber != allGamePlayers[0].teamNumber)
			{
				allOnSameTeam = false;
			}
		}
		if (allOnSameTeam)
		{
			EnableStartButton(false);
		}
		else
		{
			int count = allGamePlayers.Count;
			if (LobbySettingsManager.Instance != null && LobbySettingsManager.Instance.selectedLeveltype != null && count > 1 && count <= LobbySettingsManager.Instance.selectedLeveltype.maxPlayersOnMap)
			{
				EnableStartButton(true);
			}
			else
			{
				Debug.Log("Checking start button : Not enough players or too many for the current map");
				EnableStartButton(false);
			}
		}
	}

	/// <summary>
	/// Unhooks the listeners set through the Enable and Link methods and sets the start and ready
	/// buttons active again. It closes the friend list and deactivates the menu. It then sets every
	/// spawn button to -1 and destroys the minimap instances, so a later Open rebuilds them.
	/// </summary>
	public override void Close()
	{
		base.Close();
		inviteFriendsButton.onClick.RemoveAllListeners();
		_addAI.onClick.RemoveAllListeners();
		startGameButton.onClick.RemoveAllListeners();
		leaveLobbyButton.onClick.RemoveAllListeners();
		chatSendButton.onClick.RemoveAllListeners();
		startGameButton.gameObject.SetActive(true);
		readyGameButton.onClick.RemoveAllListeners();
		readyGameButton.gameObject.SetActive(true);
		mapDropDown.onValueChanged.RemoveAllListeners();
		if ((bool)spectateButton)
		{
			spectateButton.onClick.RemoveAllListeners();
		}
		_inviteFriendsWindow.GetComponent<FriendlistUI>().Toggle(false);
		UIManager.Instance.ActivateMenu("LobbyWindow", false);
		if (readyGameButton != null)
		{
			readyGameButton.interactable = true;
		}
		foreach (minimapInfo minimapList in _minimapLists)
		{
			if (minimapList.mapSpawnButtons != null)
			{
				foreach (LobbySpawnButton mapSpawnButton in minimapList.mapSpawnButtons)
				{
					mapSpawnButton.SetPlayerNumber(-1);
				}
			}
			Object.Destroy(minimapList.headObject);
		}
		_minimapLists.Clear();
		_lastMapDropDownValue = -1;
	}

	/// <summary>
	/// The dropdown index equals the resource ID, because resourceIDs holds 0 to 3 in order.
	/// </summary>
	public int GetStartResourceType()
	{
		return resourceTypeDropdown.value;
	}

	/// <summary>
	/// Example: index 2, shown as "4 (standard)", returns 4.
	/// </summary>
	public int GetVillagerStartAmount()
	{
		return _villagerAmountDropdown.value + 2;
	}

	public void DisplayDirectServerWarning(bool enabled)
	{
		if (enabled)
		{
			Debug.Log("DisplayDirectServerWarning " + enabled);
		}
	}

	/// <summary>
	/// Host setup. The start button's listeners are added in this order: the caller's start
	/// callback, hiding the Steam lobby from the list and closing it to joins, locking the lobby
	/// controls (which sets _startedCountdown), then calling GameStarted on every player. The host
	/// is marked ready and gets an Add AI button that adds a medium AI.
	/// </summary>
	public void EnableLobbySettings(UnityAction startCallback)
	{
		startGameButton.onClick.RemoveAllListeners();
		startGameButton.onClick.AddListener(startCallback);
		startGameButton.onClick.AddListener(delegate
		{
			SteamConnect.Instance.SetLobbyListed(false);
			SteamConnect.Instance.SetLobbyJoinable(false);
		});
		startGameButton.onClick.AddListener(DisableButtonsOnStartClicked);
		startGameButton.onClick.AddListener(DisablePlayersOnStartClicked);
		startGameButton.gameObject.SetActive(true);
		readyGameButton.gameObject.SetActive(false);
		WarpartyLobbyPlayer.Local.playerIsReady = true;
		_addAI.onClick.RemoveAllListeners();
		_addAI.onClick.AddListener(delegate
		{
			AddAI(AI_PlayerManager.DifficultyLevel.MEDIUM_AI);
		});
		_addAI.enabled = true;
		_addAI.interactable = true;
		_addAI.gameObject.SetActive(true);
		readyGameButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Undoes EnableLobbySettings: start and Add AI are hidden with their listeners removed, and
	/// the ready button is shown again.
	/// </summary>
	public void DisableLobbySettings()
	{
		startGameButton.onClick.RemoveAllListeners();
		startGameButton.gameObject.SetActive(false);
		_addAI.onClick.RemoveAllListeners();
		_addAI.gameObject.SetActive(false);
		readyGameButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Before attaching the new listener, selects the dropdown entry whose minimap id matches the
	/// current MapID. If no entry matches, the value stays as it was.
	/// </summary>
	public void EnableMapDropDown(UnityAction<int> mapSelected)
	{
		for (int i = 0; i < _minimapLists.Count; i++)
		{
			if (LobbySettingsHook.MapID == _minimapLists[i].id)
			{
				mapDropDown.value = i;
				break;
			}
		}
		mapDropDown.interactable = true;
		mapDropDown.onValueChanged.RemoveAllListeners();
		mapDropDown.onValueChanged.AddListener(mapSelected);
	}

	/// <summary>
	/// The stored resource type is used directly as the index, which holds because the resource IDs
	/// equal their indices.
	/// </summary>
	public void EnableResourceTypeDropDown(UnityAction<int> resourceTypeSelected)
	{
		resourceTypeDropdown.value = (int)LobbySettingsHook.CurrentResourceIncreaseType;
		resourceTypeDropdown.interactable = true;
		resourceTypeDropdown.onValueChanged.RemoveAllListeners();
		resourceTypeDropdown.onValueChanged.AddListener(resourceTypeSelected);
	}

	/// <summary>
	/// Listeners are removed before the value is set, so setting it cannot call an earlier
	/// callback; the new callback is attached only afterwards. Example: a StartVillagerAmount of 5
	/// selects index 3.
	/// </summary>
	public void EnableVillagerAmountDropdown(UnityAction<int> villagerAmountSelected)
	{
		_villagerAmountDropdown.onValueChanged.RemoveAllListeners();
		_villagerAmountDropdown.value = LobbySettingsHook.StartVillagerAmount - 2;
		_villagerAmountDropdown.interactable = true;
		_villagerAmountDropdown.onValueChanged.AddListener(villagerAmountSelected);
	}

	/// <summary>
	/// The stored setting is used directly as the index; the show-scores IDs 0 and 1 equal their
	/// indices.
	/// </summary>
	public void EnableShowScoresDropdown(UnityAction<int> showScores)
	{
		_showScoresDropDown.value = (int)LobbySettingsHook.ShowScores;
		_showScoresDropDown.interactable = true;
		_showScoresDropDown.onValueChanged.RemoveAllListeners();
		_showScoresDropDown.onValueChanged.AddListener(showScores);
	}

	/// <summary>
	/// The stored setting is used directly as the index; the fog IDs 0 and 1 equal their indices.
	/// </summary>
	public void EnableFogOfWarDropdown(UnityAction<int> fogOfWar)
	{
		_fogOfWarDropDown.value = (int)LobbySettingsHook.FogOfWar;
		_fogOfWarDropDown.interactable = true;
		_fogOfWarDropDown.onValueChanged.RemoveAllListeners();
		_fogOfWarDropDown.onValueChanged.AddListener(fogOfWar);
	}

	/// <summary>
	/// When a LobbySettingsManager exists, the game mode is reset to standard (0) through it and
	/// the dropdown shows standard. Otherwise the stored mode id is used as the index.
	/// </summary>
	public void EnableGameModesDropdown(UnityAction<int> gameModes)
	{
		if (LobbySettingsManager.Instance != null)
		{
			LobbySettingsManager.Instance.CmdUpdateGameMode(0);
			_gameModesDropDown.value = GameModesIDs.IndexOf(0);
		}
		else
		{
			_gameModesDropDown.value = (int)LobbySettingsHook.GameModeId;
		}
		_gameModesDropDown.interactable = true;
		_gameModesDropDown.onValueChanged.RemoveAllListeners();
		_gameModesDropDown.onValueChanged.AddListener(gameModes);
	}

	/// <summary>
	/// The stored lobby type value is used directly as the dropdown index.
	/// </summary>
	public void EnablePermissionsDropDown(UnityAction<int> permissionSelected)
	{
		permissionsDropDown.value = (int)LobbySettingsHook.CurrentLobbyType;
		permissionsDropDown.onValueChanged.RemoveAllListeners();
		permissionsDropDown.onValueChanged.AddListener(permissionSelected);
		permissionsDropDown.interactable = true;
	}

	/// <summary>
	/// Finds the option whose text parses to the stored MaxPlayerCount. Open wrote every option
	/// text as a plain integer, so int.Parse succeeds. With no match, the value stays as it was.
	/// </summary>
	public void EnableMaxPlayersDropDown(UnityAction<int> maxPlayersSelected)
	{
		List<Dropdown.OptionData> options = maxPlayersDropDown.options;
		for (int i = 0; i < options.Count; i++)
		{
			if (int.Parse(options[i].text) == LobbySettingsHook.MaxPlayerCount)
			{
				maxPlayersDropDown.value = i;
				break;
			}
		}
		maxPlayersDropDown.onValueChanged.RemoveAllListeners();
		maxPlayersDropDown.onValueChanged.AddListener(maxPlayersSelected);
		maxPlayersDropDown.interactable = true;
	}

	/// <summary>
	/// Maps the selected dropdown index to a level id, relying on _minimapLists following the
	/// option order. It throws when the list is empty.
	/// </summary>
	public int GetCurrentMapSaveID()
	{
		return _minimapLists[mapDropDown.value].id;
	}

	/// <summary>
	/// Replaces any earlier leave callback with the given one.
	/// </summary>
	public void LinkLeaveLobbyButton(UnityAction leaveCallback)
	{
		leaveLobbyButton.onClick.RemoveAllListeners();
		leaveLobbyButton.onClick.AddListener(leaveCallback);
	}

	/// <summary>
	/// The end-edit handler sends only when a submit button or Enter is down in that frame, so
	/// leaving the field by clicking elsewhere sends nothing. After sending, the field is focused
	/// again for the next message.
	/// </summary>
	public void LinkChatSendButton(UnityAction sendCallback)
	{
		chatSendButton.onClick.RemoveAllListeners();
		chatSendButton.onClick.AddListener(sendCallback);
		chatInputField.onEndEdit.RemoveAllListeners();
		chatInputField.onEndEdit.AddListener(delegate(string val)
		{
			if (Rewired.ReInput.players.SystemPlayer.GetButtonDown("UISubmit") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				sendCallback();
				chatInputField.ActivateInputField();
				chatInputField.Select();
			}
		});
	}

	/// <summary>
	/// Sets the client label for a synced resource type and saves it as the backup. Type 1 uses the
	/// DEFAULT_BTN text rather than the dropdown's STANDARD text. Values outside 0 to 3 leave the
	/// label unchanged but still copy it into the backup.
	/// </summary>
	public void UpdateResourceType(int type)
	{
		switch (type)
		{
		case 0:
			_resourceTypeInfo.text = Language.Get("LOW");
			break;
		case 1:
			_resourceTypeInfo.text = Language.Get("DEFAULT_BTN");
			break;
		case 2:
			_resourceTypeInfo.text = Language.Get("HIGH");
			break;
		case 3:
			_resourceTypeInfo.text = Language.Get("DEATHMATCH");
			break;
		}
		_resourceTypeInfoBackUp = _resourceTypeInfo.text;
	}

	/// <summary>
	/// Receives the actual count, not the dropdown index, and shows it as plain text.
	/// </summary>
	public void UpdateVillagerAmount(int amount)
	{
		_villagerAmountInfo.text = amount.ToString();
		_villagerAmountBackUp = _villagerAmountInfo.text;
	}

	/// <summary>
	/// The number becomes the text "0" or "1", from which SetShowScoresInfo picks the localized
	/// label.
	/// </summary>
	public void UpdateShowScores(int amount)
	{
		SetShowScoresInfo(amount.ToString());
		_showScoresInfoBackUp = _showScoresInfo.text;
	}

	/// <summary>
	/// Finds the label lazily if Open has not set it yet. Only "0" (hide) and "1" (show) change the
	/// text; null, empty or any other string leaves it as it was.
	/// </summary>
	private void SetShowScoresInfo(string number)
	{
		if (_showScoresInfo == null)
		{
			_showScoresInfo = UIManager.Instance.FindText(menuRoot.transform, "ShowScoresInfo");
		}
		if (_showScoresInfo != null && number != null && !(number == string.Empty))
		{
			if (number.Equals("0"))
			{
				_showScoresInfo.text = Language.Get("HIDE_SCORES");
			}
			else if (number.Equals("1"))
			{
				_showScoresInfo.text = Language.Get("SHOW_SCORES");
			}
		}
	}

	/// <summary>
	/// Values other than 0 and 1 leave the label unchanged, but it is still saved as the backup.
	/// </summary>
	public void UpdateFogOfWarType(int type)
	{
		switch (type)
		{
		case 0:
			_fogOfWarInfo.text = Language.Get("REVEALED");
			break;
		case 1:
			_fogOfWarInfo.text = Language.Get("FULL_VISION");
			break;
		}
		_fogOfWarInfoBackUp = _fogOfWarInfo.text;
	}

	/// <summary>
	/// Besides the label, a mode change rebuilds the map dropdown. Modes 0 and 1 use the standard
	/// skirmish maps and mode 2 the King of the Hill maps. Mode 2 changes nothing when the build
	/// disables it.
	/// </summary>
	public void UpdateGameModeId(int type)
	{
		switch (type)
		{
		case 0:
			_gameModesInfo.text = Language.Get("STANDARD");
			SetMapOptionsToStandard();
			break;
		case 1:
			_gameModesInfo.text = Language.Get("REGICIDE");
			SetMapOptionsToStandard();
			break;
		case 2:
			if (Data.ActiveBuildType.KingOfTheHillEnabled)
			{
				_gameModesInfo.text = Language.Get("KING_OF_THE_HILL");
				SetMapOptionsToKotH();
			}
			break;
		}
		_gameModesInfoBackUp = _gameModesInfo.text;
	}

	/// <summary>
	/// Tears down the previous minimaps, then rebuilds from skirmish level types (the online set
	/// unless offline). Each level's minimap prefab is instantiated under the "Minimap" image. It
	/// is kept only if it has an image named after the level and GameModeType 0, and demo builds
	/// also skip levels not playable in the demo. An option is added only for kept entries, so the
	/// options and _minimapLists stay aligned.
	/// </summary>
	private void SetMapOptionsToStandard()
	{
		foreach (minimapInfo minimapList in _minimapLists)
		{
			if (minimapList.mapSpawnButtons != null)
			{
				foreach (LobbySpawnButton mapSpawnButton in minimapList.mapSpawnButtons)
				{
					mapSpawnButton.SetPlayerNumber(-1);
				}
			}
			Object.Destroy(minimapList.headObject);
		}
		_minimapLists.Clear();
		mapDropDown.ClearOptions();
		List<LevelType> availableLevelTypes = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Skirmish, !WarpartyPUNManager.IsCurrentlyOffline);
		List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
		mapDropDown.ClearOptions();
		Image minimap = UIManager.Instance.FindImage(menuRoot.transform, "Minimap");
		foreach (LevelType levelType in availableLevelTypes)
		{
			if (Data.BuildTypeData.ActiveBuildType.IsSteamDemoVersion && !levelType.PlayableInDemo)
			{
				continue;
			}
			// Instantiation happens before the checks, so rejected entries are destroyed again
			// below.
			GameObject gameObject = Object.Instantiate(levelType.MiniMapObjectWithSpawnPoints, minimap.transform);
			if (gameObject == null)
			{
				continue;
			}
			minimapInfo item = default(minimapInfo);
			item.minimapImage = UIManager.Instance.FindImage(gameObject.transform, levelType.nameCode);
			if (item.minimapImage == null || levelType.GameModeType != 0)
			{
				Object.Destroy(gameObject.gameObject);
				continue;
			}
			// Kept minimaps start hidden; ChangeMinimap shows the one for the current map.
			gameObject.SetActive(false);
			list.Add(new Dropdown.OptionData(Language.Get(levelType.nameCode)));
			item.headObject = gameObject;
			item.id = levelType.levelId;
			if ((bool)item.minimapImage)
			{
				item.mapSpawnButtons = item.minimapImage.GetComponentsInChildren<LobbySpawnButton>().ToList();
				// Sorting by object name gives the spawn buttons a fixed order that does not
				// depend on hierarchy order.
				item.mapSpawnButtons.Sort((LobbySpawnButton x, LobbySpawnButton y) => x.name.CompareTo(y.name));
			}
			_minimapLists.Add(item);
		}
		mapDropDown.AddOptions(list);
		mapDropDown.Hide();
		// FindIndex gives -1 when the current MapID is not among the kept maps.
		mapDropDown.value = _minimapLists.FindIndex((minimapInfo e) => e.id == LobbySettingsHook.MapID);
		_lastMapDropDownValue = mapDropDown.value;
		// On the server, the current map id is pushed to the settings manager after the rebuild.
		if (LobbySettingsManager.Instance != null && WarpartyNetworkBehaviour.isServer)
		{
			LobbySettingsManager.Instance.CmdUpdateDropdownMapIndex(LobbySettingsHook.MapID);
		}
	}

	/// <summary>
	/// The same rebuild as SetMapOptionsToStandard, but for King of the Hill levels and without the
	/// demo or image filtering. Every level gets an option and an entry. A level without its named
	/// image keeps a null spawn button list.
	/// </summary>
	private void SetMapOptionsToKotH()
	{
		foreach (minimapInfo minimapList in _minimapLists)
		{
			if (minimapList.mapSpawnButtons != null)
			{
				foreach (LobbySpawnButton mapSpawnButton in minimapList.mapSpawnButtons)
				{
					mapSpawnButton.SetPlayerNumber(-1);
				}
			}
			Object.Destroy(minimapList.headObject);
		}
		_minimapLists.Clear();
		mapDropDown.ClearOptions();
		List<LevelType> availableLevelTypesForGameMode = Data.LevelSettings.GetAvailableLevelTypesForGameMode(LobbySettingsHook.GameMode.GM_King_Of_The_Hill);
		List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
		Image minimap = UIManager.Instance.FindImage(menuRoot.transform, "Minimap");
		foreach (LevelType item3 in availableLevelTypesForGameMode)
		{
			minimapInfo item = default(minimapInfo);
			list.Add(new Dropdown.OptionData(Language.Get(item3.nameCode)));
			GameObject headObject = Object.Instantiate(item3.MiniMapObjectWithSpawnPoints, minimap.transform);
			item.headObject = headObject;
			item.id = item3.levelId;
			item.minimapImage = UIManager.Instance.FindImage(headObject.transform, item3.nameCode);
			if ((bool)item.minimapImage)
			{
				item.mapSpawnButtons = item.minimapImage.GetComponentsInChildren<LobbySpawnButton>().ToList();
				item.mapSpawnButtons.Sort((LobbySpawnButton x, LobbySpawnButton y) => x.name.CompareTo(y.name));
			}
			_minimapLists.Add(item);
		}
		mapDropDown.AddOptions(list);
		mapDropDown.Hide();
		// The index is looked up in the level type list, which lines up with _minimapLists because
		// every level was appended.
		mapDropDown.value = availableLevelTypesForGameMode.FindIndex((LevelType e) => e.levelId == LobbySettingsHook.MapID);
		_lastMapDropDownValue = mapDropDown.value;
		if (LobbySettingsManager.Instance != null && WarpartyNetworkBehaviour.isServer)
		{
			LobbySettingsManager.Instance.CmdUpdateDropdownMapIndex(LobbySettingsHook.MapID);
		}
	}

	/// <summary>
	/// Shows the localized LOBBY_LEADER prefix followed by the given name.
	/// </summary>
	public void UpdateLeadername(string str)
	{
		lobbyLeaderNameLabel.text = Language.Get("LOBBY_LEADER") + ": " + str;
	}

	/// <summary>
	/// Does nothing without a LobbySettingsManager or a selected level type. Otherwise it shows the
	/// level's localized name and backs it up.
	/// </summary>
	public void UpdateMapLabel()
	{
		if (LobbySettingsManager.Instance == null)
		{
			return;
		}
		if ((bool)_mapInfo && LobbySettingsManager.Instance.selectedLeveltype != null)
		{
			_mapInfo.text = Language.Get(LobbySettingsManager.Instance.selectedLeveltype.nameCode);
			_mapInfoBackUp = _mapInfo.text;
		}
	}

	/// <summary>
	/// The argument is cast to a permission type id, whose language key gives the label text. The
	/// label is updated only when it exists.
	/// </summary>
	public void UpdatePermissions(int dropdownIndex)
	{
		if ((bool)_permissionsInfo)
		{
			_permissionsInfo.text = Language.Get(Data.MatchMakerSettings.MatchPermissionId2Object((MatchPermissionsType.TypeID)dropdownIndex).LanguageID);
			_permissionsInfoBackUp = _permissionsInfo.text;
		}
	}

	public void UpdateMaxPlayers(int maxPlayers)
	{
		_maxPlayersInfo.text = maxPlayers.ToString();
		_maxPlayersInfoBackUp = _maxPlayersInfo.text;
	}

	/// <summary>
	/// Returns true only when a LobbyChatUI was found and cleared.
	/// </summary>
	public bool CleanChat()
	{
		bool result = false;
		LobbyChatUI lobbyChatUI = Object.FindObjectOfType<LobbyChatUI>();
		if (lobbyChatUI != null)
		{
			lobbyChatUI.Clean();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Ignored once the countdown has started, so no caller can change the start button during it.
	/// </summary>
	public void EnableStartButton(bool state)
	{
		if (_startedCountdown)
		{
			return;
		}
		if (startGameButton != null)
		{
			startGameButton.interactable = state;
		}
	}

	/// <summary>
	/// Writes only on a change, since Update calls this on every call.
	/// </summary>
	public void EnableSpectateButton(bool state)
	{
		if (spectateButton != null && spectateButton.interactable != state)
		{
			spectateButton.interactable = state;
		}
	}

	public void OnTogglePublicClicked()
	{
	}

	/// <summary>
	/// Compares the count of all game players with the selected map's maxPlayersOnMap.
	/// LobbySettingsManager.Instance and its selected level type must both be set.
	/// </summary>
	public bool HasReachedMaxAmountOfPlayers()
	{
		return WarpartyLobbyPlayer.AllGamePlayers.Count >= LobbySettingsManager.Instance.selectedLeveltype.maxPlayersOnMap;
	}

	/// <summary>
	/// Counts the players whose teamNumber equals teamId. Example: with PlayersPerTeam 2 and two
	/// players on team 1, the result for team 1 is true.
	/// </summary>
	public bool HasReachedMaxAmountOfPlayersInTeam(int teamId)
	{
		int num = 0;
		foreach (WarpartyLobbyPlayer allGamePlayer in WarpartyLobbyPlayer.AllGamePlayers)
		{
			if (allGamePlayer.teamNumber == teamId)
			{
				num++;
			}
		}
		return num >= LobbySettingsManager.Instance.selectedLeveltype.PlayersPerTeam;
	}

	/// <summary>
	/// When the map is full, a message window is shown and no AI is added. Otherwise a
	/// random-faction AI of the given difficulty is added, and the Add AI button is highlighted.
	/// </summary>
	public void AddAI(AI_PlayerManager.DifficultyLevel aiType)
	{
		if (HasReachedMaxAmountOfPlayers())
		{
			WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("NO_MORE_SPACE"), Language.Get("OK_CONFIRM")));
			return;
		}
		LobbySettingsManager.Instance.AddAI(aiType, null, ChooseFactionType.FactionType_Random);
		SetHighlightedGameObject(menuRoot, _addAI.gameObject);
	}

	/// <summary>
	/// Adds a random-faction AI of the given difficulty through LobbySettingsManager.
	/// </summary>
	public void AddClientAI(int playerID, AI_PlayerManager.DifficultyLevel aiType, int team, int colorIdx)
	{
		LobbySettingsManager.Instance.AddAI(aiType, null, ChooseFactionType.FactionType_Random);
	}

	/// <summary>
	/// Only records the flag. Losing focus stores false; regaining it makes the next Update write
	/// the backup texts back to the labels.
	/// </summary>
	public void OnApplicationFocus(bool hasFocus)
	{
		_reFocus = hasFocus;
	}

	/// <summary>
	/// Waits for the end of the frame and closes any existing console overlay. It then opens a new
	/// overlay whose prompts depend on role: the server gets ADD_AI and START_THE_GAME, clients get
	/// READY.
	/// </summary>
	public IEnumerator delayedConsoleWindowLobby()
	{
		yield return new WaitForEndOfFrame();
		if (ConsoleOverlay != null)
		{
			ConsoleOverlay.Close();
			ConsoleOverlay = null;
		}
		if (WarpartyNetworkBehaviour.isServer)
		{
			ConsoleOverlay = new ConsoleMainMenuOverlayWindow(string.Empty, "ADD_AI", ConsoleInputButtons.ControllerButton.ActionTopRow1, "START_THE_GAME", ConsoleInputButtons.ControllerButton.ActionTopRow2);
		}
		else
		{
			ConsoleOverlay = new ConsoleMainMenuOverlayWindow(string.Empty, "READY", ConsoleInputButtons.ControllerButton.ActionTopRow2, string.Empty, ConsoleInputButtons.ControllerButton.ActionBottomRow2);
		}
	}

	/// <summary>
	/// Back input does nothing in the lobby.
	/// </summary>
	protected override void OnBack()
	{
	}

	private void OnClickedInviteFriends()
	{
		_inviteFriendsWindow.GetComponent<FriendlistUI>().Toggle(true);
	}

	/// <summary>
	/// Makes the host controls interactable again and clears _startedCountdown.
	/// </summary>
	public void EnableLobbyWindowButtonsForServer()
	{
		EnableStartButton(true);
		leaveLobbyButton.interactable = true;
		inviteFriendsButton.interactable = true;
		mapDropDown.interactable = true;
		_addAI.interactable = true;
		permissionsDropDown.interactable = true;
		maxPlayersDropDown.interactable = true;
		_startedCountdown = false;
	}

	/// <summary>
	/// Client version: leave and invite are enabled, the countdown flag is cleared, and the ready
	/// button is left non-interactable.
	/// </summary>
	public void EnableLobbyWindowButtonsForClient()
	{
		leaveLobbyButton.interactable = true;
		inviteFriendsButton.interactable = true;
		_startedCountdown = false;
		if (readyGameButton != null)
		{
			readyGameButton.interactable = false;
		}
	}

	/// <summary>
	/// EnableStartButton(false) must run before _startedCountdown is set. Once the flag is true,
	/// that call is ignored and the start button would stay clickable.
	/// </summary>
	private void DisableButtonsOnStartClicked()
	{
		EnableStartButton(false);
		EnableSpectateButton(false);
		leaveLobbyButton.interactable = false;
		inviteFriendsButton.interactable = false;
		mapDropDown.interactable = false;
		_addAI.interactable = false;
		permissionsDropDown.interactable = false;
		maxPlayersDropDown.interactable = false;
		_startedCountdown = true;
		if (readyGameButton != null)
		{
			readyGameButton.interactable = false;
		}
	}

	/// <summary>
	/// Calls GameStarted on each AI lobby player found among the player list rows, then on every
	/// entry of WarpartyLobbyPlayer.All.
	/// </summary>
	public void DisablePlayersOnStartClicked()
	{
		for (int i = 0; i < playersScrollContent.childCount; i++)
		{
			if (playersScrollContent.GetChild(i).GetComponent<AIWarpartyLobbyPlayer>() != null)
			{
				playersScrollContent.GetChild(i).GetComponent<AIWarpartyLobbyPlayer>().GameStarted();
			}
		}
		List<WarpartyLobbyPlayer> all = WarpartyLobbyPlayer.All;
		foreach (WarpartyLobbyPlayer item in all)
		{
			item.GameStarted();
		}
	}

	/// <summary>
	/// Moves a row to the front whenever its PlayerNumber is lower than the lowest seen so far;
	/// stepping i back makes the loop check the row that shifted into that slot. Example: numbers
	/// 3,1,2 become 1,3,2. Every row needs a PlayerNumber child whose text parses as an integer, or
	/// int.Parse throws.
	/// </summary>
	public void SortPlayerScrollContent()
	{
		if (playersScrollContent.childCount == 0)
		{
			return;
		}
		int num = int.Parse(playersScrollContent.GetChild(0).Find("PlayerNumber").GetComponent<Text>().text);
		for (int i = 1; i < playersScrollContent.childCount; i++)
		{
			int num2 = int.Parse(playersScrollContent.GetChild(i).Find("PlayerNumber").GetComponent<Text>().text);
			if (num2 < num)
			{
				playersScrollContent.GetChild(i).SetAsFirstSibling();
				num = num2;
				i--;
			}
		}
	}

	/// <summary>
	/// Passes the click to the local lobby player, which holds the ready state; Update then updates
	/// the button text to match.
	/// </summary>
	private void PressedReadyButton()
	{
		if (WarpartyLobbyPlayer.Local != null)
		{
			WarpartyLobbyPlayer.Local.OnReadyBtnClicked();
		}
	}

	/// <summary>
	/// Locks the lobby controls and sets _startedCountdown, in the same order as
	/// DisableButtonsOnStartClicked. The spectate button is left to Update, which keeps it disabled
	/// while the flag is set.
	/// </summary>
	public void DisableAllLobbyButtons()
	{
		EnableStartButton(false);
		leaveLobbyButton.interactable = false;
		inviteFriendsButton.interactable = false;
		mapDropDown.interactable = false;
		_addAI.interactable = false;
		permissionsDropDown.interactable = false;
		maxPlayersDropDown.interactable = false;
		_startedCountdown = true;
		if (readyGameButton != null)
		{
			readyGameButton.interactable = false;
		}
	}

	/// <summary>
	/// Shows the minimap whose id equals MapID, hides the others, and skips entries without an
	/// image. For the shown map, if a local player exists, it and every AI send a spawn request of
	/// -1, -1; with clearPlayerSpawns, the spawn buttons of every map also recalculate their
	/// numbers. MapID is then stored, so Update stops calling this until the id changes.
	/// </summary>
	public void ChangeMinimap(bool clearPlayerSpawns)
	{
		for (int i = 0; i < _minimapLists.Count(); i++)
		{
			minimapInfo minimapInfo = _minimapLists[i];
			if (minimapInfo.minimapImage == null || minimapInfo.minimapImage.gameObject == null)
			{
				continue;
			}
			minimapInfo minimapInfo2 = _minimapLists[i];
			if (minimapInfo2.id == LobbySettingsHook.MapID)
			{
				_minimapLists[i].headObject.SetActive(true);
				if ((bool)WarpartyLobbyPlayer.Local)
				{
					WarpartyLobbyPlayer.Local.CmdRequestSpawning(-1, -1);
					if (clearPlayerSpawns)
					{
						foreach (minimapInfo minimapList in _minimapLists)
						{
							if (minimapList.mapSpawnButtons != null)
							{
								foreach (LobbySpawnButton mapSpawnButton in minimapList.mapSpawnButtons)
								{
									mapSpawnButton.RecalculateNumbers();
								}
							}
						}
					}
					foreach (AIWarpartyLobbyPlayer allAi in WarpartyLobbyPlayer.AllAi)
					{
						allAi.CmdRequestSpawning(-1, -1);
					}
				}
			}
			else
			{
				_minimapLists[i].headObject.SetActive(false);
			}
		}
		_lastMapDropDownValue = LobbySettingsHook.MapID;
	}
}
