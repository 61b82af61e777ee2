/*
 * Builds the lobby-creation form, fills its dropdowns from level and matchmaker data, and on
 * Create copies the chosen values into the static LobbySettingsHook fields, then creates an online
 * room and opens the lobby window. Open finds the widgets, fills the options and registers
 * listeners. Close removes those listeners, clears options and resets the password controls, so
 * the two calls must stay paired. SetupNewLobby turns each selected dropdown index into a setting
 * by position, so its conversions depend on the order of the option lists built in Open.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using static WindowManager;

public class CreateLobbyWindow : UIWindow
{
    private GameObject menuRoot;
    private Button backBtn;
    private Button createBtn;
    private Dropdown _mapDropdown;
    private Dropdown _resourceIncreaseTypeDropdown;
    private Dropdown _startVillagerAmountDropdown;
    private Dropdown _playersSizeDropdown;
    private Dropdown _lobbyTypeDropdown;
    private InputField _inputField; // Name
    private InputField _passwordField;
    private Toggle _passwordToggle;
    /// <summary>
    /// Level ids in the same order as the map dropdown's options, so the selected index of
    /// _mapDropdown looks up its level id here.
    /// </summary>
    public List<int> mapIDs = new List<int>();
    public enum PreviousWindowType
    {
        QuickMatchWindow,
        LobbyList,
        Lobby,
        MainMenu,
    }

    /// <summary>
    /// Constructing the window opens it at once.
    /// </summary>
    public CreateLobbyWindow()
    {
        Open();
    }

    public override void Open()
    {
        base.Open();
        // ActivateMenu returns the menu's root object, and every later Find call searches under
        // it.
        menuRoot = UIManager.Instance.ActivateMenu("CreateLobbyWindow", true);
        createBtn = UIManager.Instance.FindButton(menuRoot.transform, "CreateMatchBtn");
        createBtn.onClick.AddListener(() => OnCreateClicked());

        backBtn = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
        backBtn.onClick.AddListener(() => OnBack());

        _inputField = UIManager.Instance.FindInputField(menuRoot.transform, "MapName");
        // The default lobby name is the player's own name followed by "'s Lobby".
        _inputField.text = SteamConnect.Instance.GetPersonalName() + "'s Lobby";

        _mapDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "MapFilter");
        _mapDropdown.gameObject.SetActive(true);
        _mapDropdown.ClearOptions();
        // Cleared together with the dropdown's options so that, after a reopen, the indices in
        // mapIDs still line up with the options.
        mapIDs.Clear();

        List<Dropdown.OptionData> mapOptionList = new List<Dropdown.OptionData>();
        foreach (var level in Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Skirmish, true))
        {
            // Only standard-mode levels are offered, and a skipped level goes into neither list,
            // so the two lists stay index-for-index.
            if (level.GameModeType == LobbySettingsHook.GameMode.GM_Standard)
            {
                mapOptionList.Add(new Dropdown.OptionData(Language.Get(level.nameCode)));
                mapIDs.Add(level.levelId);
            }
        }
        _mapDropdown.AddOptions(mapOptionList);
        _mapDropdown.Hide(); // Hide because its buggy otherwise
        _mapDropdown.interactable = true;
        _mapDropdown.value = 0;

        _resourceIncreaseTypeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "ResourceIncreaseTypeFilter");
        List<Dropdown.OptionData> resourceIncreaseTypeOptionList = new List<Dropdown.OptionData>();
        _resourceIncreaseTypeDropdown.ClearOptions();
        resourceIncreaseTypeOptionList.Add(new Dropdown.OptionData(Language.Get("LOW")));
        resourceIncreaseTypeOptionList.Add(new Dropdown.OptionData(Language.Get("STANDARD")));
        resourceIncreaseTypeOptionList.Add(new Dropdown.OptionData(Language.Get("HIGH")));
        resourceIncreaseTypeOptionList.Add(new Dropdown.OptionData(Language.Get("DEATHMATCH")));
        _resourceIncreaseTypeDropdown.AddOptions(resourceIncreaseTypeOptionList);
        _resourceIncreaseTypeDropdown.Hide();
        // Index 1 is the STANDARD entry, which SetupNewLobby casts to the resource increase type.
        _resourceIncreaseTypeDropdown.value = 1;

        _startVillagerAmountDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "VillagerAmountFilter");
        // Open fills this dropdown, the player-size dropdown and the lobby-type dropdown without
        // calling ClearOptions first, so the ClearOptions calls in Close are what stop repeated
        // openings from adding duplicate entries.
        List<Dropdown.OptionData> villagerAmountOptionList = new List<Dropdown.OptionData>
        {
            new Dropdown.OptionData("2"),
            new Dropdown.OptionData("3"),
            new Dropdown.OptionData("4 (" + Language.Get("STANDARD") + ")"),
            new Dropdown.OptionData("5")
        };
        _startVillagerAmountDropdown.AddOptions(villagerAmountOptionList);
        _startVillagerAmountDropdown.Hide();
        // Index 2 selects "4 (STANDARD)", because SetupNewLobby adds 2 to the index to get the
        // villager count.
        _startVillagerAmountDropdown.value = 2;

        _playersSizeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "PlayersSizeFilter");
        var playerSizes = new List<Dropdown.OptionData>();
        foreach (var data in Data.MatchMakerSettings.MaxPlayerSize)
            playerSizes.Add(new Dropdown.OptionData(data.ToString()));

        _playersSizeDropdown.AddOptions(playerSizes);
        _playersSizeDropdown.Hide();
        // The default is the last entry of MaxPlayerSize.
        _playersSizeDropdown.value = playerSizes.Count - 1;

        _lobbyTypeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "LobbyTypeFilter");
        List<Dropdown.OptionData> lobbyTypeOptionList = new List<Dropdown.OptionData>();
        lobbyTypeOptionList.Add(new Dropdown.OptionData(Language.Get("PUBLIC_PERMISSION")));
        lobbyTypeOptionList.Add(new Dropdown.OptionData(Language.Get("FRIENDS_ONLY_PERMISSION")));
        _lobbyTypeDropdown.AddOptions(lobbyTypeOptionList);
        _lobbyTypeDropdown.Hide();
        _lobbyTypeDropdown.value = 0;


        _passwordField = UIManager.Instance.FindInputField(menuRoot.transform, "PasswordInputField");
        _passwordToggle = UIManager.Instance.FindToggle(menuRoot.transform, "PasswordToggleButton");
        _passwordField.gameObject.SetActive(false);
        _passwordToggle.isOn = false;

        // The listener ignores the value it is passed and flips the field's active state, so it
        // relies on Open having made the field inactive and turned the toggle off before the
        // listener was added.
        _passwordToggle.onValueChanged.AddListener((bool value) =>
        {
            _passwordField.gameObject.SetActive(!_passwordField.gameObject.activeSelf);
        });

        SetHighlightedGameObject(menuRoot, createBtn.gameObject);
    }

    public override void Close()
    {
        base.Close();

        backBtn.onClick.RemoveAllListeners();
        createBtn.onClick.RemoveAllListeners();
        _resourceIncreaseTypeDropdown.ClearOptions();
        _startVillagerAmountDropdown.ClearOptions();
        _playersSizeDropdown.ClearOptions();
        _lobbyTypeDropdown.ClearOptions();
        // The toggle listener is still attached here, so turning the toggle off can flip the
        // field. The next lines then clear the text and force the field inactive whatever the
        // listener did.
        _passwordToggle.isOn = false;
        _passwordField.text = string.Empty;
        _passwordField.gameObject.SetActive(false);
        _passwordToggle.onValueChanged.RemoveAllListeners();

        UIManager.Instance.ActivateMenu("CreateLobbyWindow", false);
    }

    protected override void OnBack()
    {
        base.OnBack();
        Close();
        WindowManager.Instance.OpenWindow(new LobbyListWindow());
    }

    private void OnCreateClicked()
    {
        SetupNewLobby();
    }

    private static string GetPublicIp(string serviceUrl = "https://ipinfo.io/ip")
    {
        var ip = (new WebClient()).DownloadString(serviceUrl);
        return ip;
    }

    private void SetupNewLobby(bool matchAdvertise = true)
    {

        WindowManager.Instance.OpenLoadingWindow(false, false);

        // An emptied name field falls back to the same default name Open uses.
        if (_inputField.text == string.Empty)
        {
            _inputField.text = SteamConnect.Instance.GetPersonalName() + "'s Lobby";
        }

        LobbySettingsHook.LobbyLeaderName = SteamConnect.Instance.GetPersonalName();
        LobbySettingsHook.LobbyName = _inputField.text;

        // The bounds check means an out-of-range selection leaves MaxPlayerCount at its previous
        // value. The byte cast keeps only the low 8 bits of any size above 255.
        if (Data.MatchMakerSettings.MaxPlayerSize.Length > _playersSizeDropdown.value)
            LobbySettingsHook.MaxPlayerCount = (byte)Data.MatchMakerSettings.MaxPlayerSize[_playersSizeDropdown.value];

        LobbySettingsHook.Version = Application.version;

        // With no standard levels mapIDs is empty, and MapID keeps its earlier value.
        if (mapIDs.Count > _mapDropdown.value)
            LobbySettingsHook.MapID = (byte)mapIDs[_mapDropdown.value];

        // The dropdown index is cast straight to the enum, so the options LOW, STANDARD, HIGH and
        // DEATHMATCH become the enum values 0 to 3 in that order.
        LobbySettingsHook.CurrentResourceIncreaseType = (LobbySettingsHook.ResourceIncreaseType)_resourceIncreaseTypeDropdown.value;
        // Indices 0 to 3 give 2 to 5 villagers. For example, the default index 2 gives 4.
        LobbySettingsHook.StartVillagerAmount = (byte)(_startVillagerAmountDropdown.value + 2);
        LobbySettingsHook.CurrentLobbyType = (LobbySettingsHook.LobbyType)_lobbyTypeDropdown.value;
        // Reset first so a password from an earlier lobby is not kept. A toggle that is on with an
        // empty field still yields a lobby without a password.
        LobbySettingsHook.UsePassword = false;
        LobbySettingsHook.Password = string.Empty;

        if (_passwordToggle.isOn && _passwordField.text != string.Empty)
        {
            LobbySettingsHook.UsePassword = true;
            LobbySettingsHook.Password = _passwordField.text;
        }

        // The room is created only after every LobbySettingsHook field above has been written.
        WarpartyPUNRoomManager.CreateRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Online);

        WindowManager.Instance.OpenWindow(new LobbyWindow(false));
        // creationOrigin is set on LobbyWindow.instance after the new LobbyWindow has been
        // constructed and opened.
        LobbyWindow.instance.creationOrigin = LobbyWindow.LobbyCreationOrigin.CreateLobbyWindow;

        // This window is closed only after the loading window and the lobby window have been
        // opened.
        Close();
    }
}
