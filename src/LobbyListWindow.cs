/*
 * Lists Steam lobbies that match filters picked in dropdowns (map, player count, resources,
 * villagers, region), and lets the player select one and join it. Open builds each filter dropdown
 * with "ANY" at index 0 and wires the buttons. Update asks for a new list every 15 seconds, or
 * right away when a filter changes, and lays entries out again when their count changes.
 * OnRefreshList turns dropdown indices into a SteamConnect.LobbyFilter. Results come back through
 * one of two callbacks that rebuild the entries; the join callback then runs OnJoinClicked on the
 * fresh list. Selection is tracked by room name id, and clicking the already selected entry joins
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class LobbyListWindow : UIWindow
{
    private GameObject menuRoot;
    private Button backButton;
    private Button createGameButton;
    private Button joinButton;
    private Button _refreshButton;
    private Dropdown playersSizeDropdown;
    private Dropdown mapPickDropdown;
    private Dropdown resourceTypeDropdown;
    private Dropdown _villagerAmountDropdown;
    private ScrollRect lobbyScrollRect;
    private Transform lobbyScrollContentRoot;
    private Dropdown regionDropdown;
    /// <summary>
    /// Cached filter values that Update compares with the dropdowns each frame; _mapId holds a
    /// level id from mapIDs, the other three hold raw dropdown indices.
    /// </summary>
    private int _mapId;
    private int _playerSize;
    private int _resourceType;
    private int _villagerAmountIndex;

    /// <summary>
    /// Runs parallel to the map dropdown options, so option i maps to mapIDs[i], with -1 at index 0
    /// for "ANY".
    /// </summary>
    public List<int> mapIDs = new List<int>();

    private float listUpdateTimer;
    /// <summary>
    /// Seconds between automatic list requests.
    /// </summary>
    private const float LIST_UPDATE_INTERVAL = 15.0f;

    private Text statusLabel;
    private StatusLabelState statusLabelState;

    private List<LobbyListEntry> serverEntries = new List<LobbyListEntry>();
    private enum StatusLabelState { Hidden, NoGamesFound, SearchingForGames }

    /// <summary>
    /// Entry count seen on the previous Update, so entries are repositioned only when the count
    /// changes.
    /// </summary>
    private int prevListSize = 0;

    /// <summary>
    /// Room name id of the highlighted entry; it stays unset until an entry is first clicked.
    /// </summary>
    private string selectedMatchID;

    public LobbyListWindow()
    {
        Open();
    }

    public override void Open()
    {
        base.Open();

        // Starting the timer at the interval makes the first Update request a list at once.
        listUpdateTimer = LIST_UPDATE_INTERVAL;

        menuRoot = UIManager.Instance.ActivateMenu("LobbyListWindow");
        backButton = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
        backButton.onClick.AddListener(OnBack);
        _refreshButton = UIManager.Instance.FindButton(menuRoot.transform, "RefreshBtn");
        _refreshButton.onClick.AddListener(OnRefreshClicked);
        createGameButton = UIManager.Instance.FindButton(menuRoot.transform, "CreateGameBtn");
        createGameButton.onClick.AddListener(OnCreateGameClicked);
        joinButton = UIManager.Instance.FindButton(menuRoot.transform, "JoinBtn");
        joinButton.onClick.AddListener(OnJoinGame);
        // Join stays disabled until MatchButtonClicked selects an entry.
        joinButton.interactable = false;

        statusLabel = UIManager.Instance.FindText(menuRoot.transform, "StatusLabel");
        lobbyScrollRect = UIManager.Instance.FindScrollRect(menuRoot.transform, "LobbyScrollView");
        // Entries are parented under the scroll view's Viewport/Content child, found by this fixed
        // path.
        lobbyScrollContentRoot = lobbyScrollRect.transform.Find("Viewport").Find("Content");

        SetHighlightedGameObject(menuRoot, createGameButton.gameObject);
        ChangeStatusLabel(StatusLabelState.SearchingForGames);

        mapPickDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "MapPickDropdown");
        mapPickDropdown.ClearOptions();

        List<Dropdown.OptionData> mapOptions = new List<Dropdown.OptionData>();
        mapIDs.Clear();
        mapOptions.Add(new Dropdown.OptionData(Language.Get("ANY")));
        // -1 goes in alongside "ANY" to keep mapIDs in step with the dropdown options added below.
        mapIDs.Add(-1);

        List<LevelType> levels = Data.LevelSettings.GetAvailableLevelTypes(LevelType.MapType.Skirmish, true);

        foreach (LevelType l in levels)
        {
            mapOptions.Add(new Dropdown.OptionData(Language.Get(l.nameCode)));
            mapIDs.Add(l.levelId);
        }

        mapPickDropdown.AddOptions(mapOptions);
        mapPickDropdown.value = 0;
        mapPickDropdown.Hide();

        playersSizeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "PlayersSizeDropdown");
        playersSizeDropdown.ClearOptions();

        List<Dropdown.OptionData> playerSizeOptions = new List<Dropdown.OptionData>();
        {
            playerSizeOptions.Add(new Dropdown.OptionData(Language.Get("ANY")));
            // Options follow "ANY" in array order, so dropdown index k (k >= 1) refers to
            // MaxPlayerSize[k-1] when OnRefreshList builds the filter.
            foreach (int i in Data.MatchMakerSettings.MaxPlayerSize)
            {
                playerSizeOptions.Add(new Dropdown.OptionData(i.ToString()));
            }
            playersSizeDropdown.AddOptions(playerSizeOptions);
        }

        playersSizeDropdown.value = 0;
        playersSizeDropdown.Hide();

        resourceTypeDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "ResourceTypeDropdown");
        resourceTypeDropdown.ClearOptions();

        List<Dropdown.OptionData> resourceTypeOptions = new List<Dropdown.OptionData>();
        {
            resourceTypeDropdown.ClearOptions();
            resourceTypeOptions.Add(new Dropdown.OptionData(Language.Get("ANY")));
            resourceTypeOptions.Add(new Dropdown.OptionData(Language.Get("LOW")));
            resourceTypeOptions.Add(new Dropdown.OptionData(Language.Get("STANDARD")));
            resourceTypeOptions.Add(new Dropdown.OptionData(Language.Get("HIGH")));
            // Index 0 is "ANY"; indices 1 to 4 become ResourceIndex 0 to 3 in the lobby filter.
            resourceTypeOptions.Add(new Dropdown.OptionData(Language.Get("DEATHMATCH")));
        }

        resourceTypeDropdown.AddOptions(resourceTypeOptions);
        resourceTypeDropdown.value = 0;
        resourceTypeDropdown.Hide();

        _villagerAmountDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "VillagerAmountDropdown");
        _villagerAmountDropdown.ClearOptions();

        var villagerAmountDropdownOptions = new List<Dropdown.OptionData>();
        {
            villagerAmountDropdownOptions.Add(new Dropdown.OptionData(Language.Get("ANY")));
            // Adds the labels 2, 3, "4 (STANDARD)" and 5, so dropdown index 1 to 4 becomes
            // VillagerAmountIndex 0 to 3 in the filter.
            for (int villagerAmount = 0; villagerAmount < 4; villagerAmount++)
            {
                if (villagerAmount + 2 == 4)
                {
                    villagerAmountDropdownOptions.Add(new Dropdown.OptionData("4 (" + Language.Get("STANDARD") + ")"));
                }
                else
                {
                    villagerAmountDropdownOptions.Add(new Dropdown.OptionData((2 + villagerAmount).ToString()));
                }
            }            
        }

        _villagerAmountDropdown.AddOptions(villagerAmountDropdownOptions);
        _villagerAmountDropdown.value = 0;
        _villagerAmountDropdown.Hide();

        regionDropdown = UIManager.Instance.FindDropdown(menuRoot.transform, "RegionDropdown");
        regionDropdown.ClearOptions();

        List<Dropdown.OptionData> regionOptions = new List<Dropdown.OptionData>();
        {
            foreach (regionTokenDescription desc in RegionTokens)
            {
                regionOptions.Add(new Dropdown.OptionData(Language.Get(desc.LanguageKey)));
            }
        }

        regionDropdown.AddOptions(regionOptions);

        // Preselects the entry whose token equals the fixed region in Photon's server settings.
        regionDropdown.value = RegionTokens.FindIndex((desc) => { return desc.RegionToken == Photon.Pun.PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion; } );

        regionDropdown.Hide();
        // Choosing a region other than the current one shows the loading window and runs the
        // region change as a coroutine; its completion callback closes the loading window and
        // requests a fresh list.
        regionDropdown.onValueChanged.AddListener((selected) =>
        {
            regionTokenDescription region = RegionTokens[selected];
            if(Photon.Pun.PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion != region.RegionToken)
            {
                WindowManager.Instance.OpenLoadingWindow();
                LevelCoroutineHelper.BeginCoroutine(WarpartyPUNRoomManager.ChangeRegion(WarpartyPUNRoomManager.PUNRoomType.RT_Online, () =>
                {
                    WindowManager.Instance.CloseLoadingWindow();
                    OnRefreshList(false);
                }, region.RegionToken));
            }
        });
        // The region dropdown and its label are hidden once they are built and wired.
        regionDropdown.gameObject.SetActive(false);
        UIManager.Instance.FindText(menuRoot.transform, "RegionLabel").gameObject.SetActive(false);
    }

    private void DropdownValueChanged(Dropdown change)
    {
        Debug.Log("CHANGE");
    }

    public override void Close()
    {
        base.Close();

        // Entry objects are destroyed first, then the listeners added in Open are removed, so a
        // later Open on the same menu objects does not stack handlers.
        CleanOldMatchEntries();

        backButton.onClick.RemoveAllListeners();
        createGameButton.onClick.RemoveAllListeners();
        playersSizeDropdown.onValueChanged.RemoveAllListeners();
        playersSizeDropdown.ClearOptions();
        mapPickDropdown.onValueChanged.RemoveAllListeners();
        mapPickDropdown.ClearOptions();
        resourceTypeDropdown.onValueChanged.RemoveAllListeners();
        resourceTypeDropdown.ClearOptions();
        _villagerAmountDropdown.onValueChanged.RemoveAllListeners();
        _villagerAmountDropdown.ClearOptions();
        _refreshButton.onClick.RemoveAllListeners();
        joinButton.onClick.RemoveAllListeners();
        regionDropdown.onValueChanged.RemoveAllListeners();

        UIManager.Instance.ActivateMenu("LobbyListWindow", false);
    }

    protected override void OnBack()
    {
        base.OnBack();

        Close();
        WindowManager.Instance.OpenWindow(new MainMenuWindow());
        MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.None);
        MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);
    }

    public override void Update()
    {
        base.Update();

        // Repositions every entry whenever the list grew or shrank since the last frame.
        if (serverEntries.Count != prevListSize)
        {
            for (int i = 0; i < serverEntries.Count; i++)
            {
                UpdateMatchPosition(i);
            }
        }

        prevListSize = serverEntries.Count;

        listUpdateTimer += Time.deltaTime;

        // Refreshes when the timer has run out or any dropdown differs from its cached value. The
        // cache is updated first so OnRefreshList reads the new filters. The timer resets only if
        // the request was accepted, so a refused request is retried on the next frame.
        if (listUpdateTimer >= LIST_UPDATE_INTERVAL || _mapId != mapIDs[mapPickDropdown.value] || _resourceType != resourceTypeDropdown.value || _playerSize != playersSizeDropdown.value || _villagerAmountIndex != _villagerAmountDropdown.value)
        {
            _mapId = mapIDs[mapPickDropdown.value];
            _resourceType = resourceTypeDropdown.value;
            _villagerAmountIndex = _villagerAmountDropdown.value;
            _playerSize = playersSizeDropdown.value;

            if (OnRefreshList(false))
                listUpdateTimer = 0.0f;
        }
    }

    private void OnCreateGameClicked()
    {
        Close();
        WindowManager.Instance.OpenWindow(new CreateLobbyWindow());
    }

    private bool OnRefreshList(bool joinGame)
    {
        // The searching label appears only when no entries exist, so results already shown stay
        // visible during a refresh.
        if (serverEntries != null && serverEntries.Count == 0)
        {
            ChangeStatusLabel(StatusLabelState.SearchingForGames);
        }
        if (SteamConnect.SteamIsActive)
        {
            // Returning false leaves listUpdateTimer running, so Update keeps retrying until
            // settings exist.
            if(Data.MatchMakerSettings == null)
            {
                return false;
            }

            // A dropdown index of 0 always becomes -1 in the filter. Other player sizes use
            // maxPlayerSize[_playerSize-1], or the last MaxPlayerSize element once the index
            // reaches past that array. For example, villager index 3 ("4 (STANDARD)") becomes 2,
            // and resource index 1 ("LOW") becomes 0.
            SteamConnect.LobbyFilter lobbyFilter =
                new SteamConnect.LobbyFilter() { checkVersion   = true,
                                                checkPlatform   = false,
                                                mapIndex        = _mapId,
                                                LobbyType       = -1,
                                                MaxPlayerSize   = _playerSize != 0 ?
                                                    ((Data.MatchMakerSettings.MaxPlayerSize.Length <= _playerSize - 1) ? 
                                                      Data.MatchMakerSettings.MaxPlayerSize[Data.MatchMakerSettings.MaxPlayerSize.Length -1] :
                                                      Data.MatchMakerSettings.maxPlayerSize[_playerSize-1])
                                                    : -1,
                                                ResourceIndex   = (_resourceType != 0) ? _resourceType - 1 : -1,
                                                VillagerAmountIndex = (_villagerAmountIndex != 0) ? _villagerAmountIndex - 1 : -1,
                                                lobbyDistanceFilter = Steamworks.ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide };

            // The two callbacks differ only in that the join variant calls OnJoinClicked once the
            // list is rebuilt, so joining checks against fresh results.
            if (joinGame)
            {
                return SteamConnect.Instance.RequestLobbyList(OnSteamMatchesReceivedJoinGame, lobbyFilter );
            }
            else
            {
                return SteamConnect.Instance.RequestLobbyList(OnSteamMatchesReceived, lobbyFilter);
            }
        }
        else
        {
            Debug.LogError("PUN NEEDS YOUR STEAM BBY");
        }

        // Returning false here also leaves the timer running, so Update asks again on the next
        // frame.
        return false;
    }

    private void OnRefreshClicked()
    {
        OnRefreshList(false);
    }

    private void OnJoinGame()
    {
        OnRefreshList(true);
    }

    private void OnSteamMatchesReceived(List<SteamConnect.LobbyDescription> lobbiesFound)
    {
        // Each response replaces the whole list, so entry order and click indices match this
        // result set.
        CleanOldMatchEntries();

        if (lobbiesFound != null)
        {
            for (int i = 0; i < lobbiesFound.Count; ++i)
            {
                AddMatchToScrollview(i, lobbiesFound[i]);
            }
        }

        if (serverEntries.Count == 0)
        {
            ChangeStatusLabel(StatusLabelState.NoGamesFound);
        }
        else
        {
            ChangeStatusLabel(StatusLabelState.Hidden);
        }
    }

    private void OnSteamMatchesReceivedJoinGame(List<SteamConnect.LobbyDescription> lobbiesFound)
    {
        CleanOldMatchEntries();

        if (lobbiesFound != null)
        {
            for (int i = 0; i < lobbiesFound.Count; ++i)
            {
                AddMatchToScrollview(i, lobbiesFound[i]);
            }
        }

        if (serverEntries.Count == 0)
        {
            ChangeStatusLabel(StatusLabelState.NoGamesFound);
        }
        else
        {
            ChangeStatusLabel(StatusLabelState.Hidden);
        }

        // Runs after the rebuild; if the selected room is no longer listed, OnJoinClicked reports
        // that the game already started.
        OnJoinClicked();
    }

    private void AddMatchToScrollview(int index, SteamConnect.LobbyDescription lobbyDesc)
    {
        GameObject newServerEntry = (GameObject)GameObject.Instantiate(Resources.Load("Network/LobbyListEntry"), Vector3.zero, Quaternion.identity);
        LobbyListEntry scripts = newServerEntry.GetComponent<LobbyListEntry>();
        scripts.Populate(lobbyDesc);
        newServerEntry.transform.name = lobbyDesc.lobbyName + "_" + lobbyDesc.lobbyID;
        newServerEntry.transform.SetParent(lobbyScrollContentRoot);
        RectTransform newServerEntryRT = (RectTransform)newServerEntry.transform;
        RectTransform contentRT = (RectTransform)lobbyScrollContentRoot.transform;
        newServerEntryRT.SetDefaultScale();
        // Entries stack 30 units apart, starting 10 below the top; the third entry (Count 2) sits
        // at y = -70.
        newServerEntryRT.SetLeftTopPosition(new Vector2(2, serverEntries.Count * -30 - 10));
        Button serverEntryButton = newServerEntry.GetComponent<Button>();
        // The captured index equals the entry's position in serverEntries, because entries are
        // added in order after the list is cleared.
        serverEntryButton.onClick.AddListener(() => { MatchButtonClicked(index); });
        serverEntries.Add(scripts);
    }

    private void UpdateMatchPosition(int index)
    {
        RectTransform serverEntryRT = (RectTransform)serverEntries[index].transform;
        RectTransform contentRT = (RectTransform)lobbyScrollContentRoot.transform;
        serverEntryRT.SetDefaultScale();
        serverEntryRT.SetLeftTopPosition(new Vector2(2, index * -30 - 10));
    }

    private void MatchButtonClicked(int index)
    {
        // Guards against an index captured before the list shrank.
        if (index >= serverEntries.Count)
            return;

        LobbyListEntry serverEntry = serverEntries[index];

        // A second click on the selected entry joins it; otherwise the old highlight is cleared
        // and this entry becomes the selection.
        if (selectedMatchID == serverEntry.MatchSettings.PUNRoomNameID)
        {
            OnJoinGame();
        }
        else
        {
            if (selectedMatchID != string.Empty)
            {
                foreach (LobbyListEntry entry in serverEntries)
                {
                    if (selectedMatchID == entry.MatchSettings.PUNRoomNameID)
                    {
                        entry.ToggleSelected(false);
                    }
                }
            }
            selectedMatchID = serverEntry.MatchSettings.PUNRoomNameID;

            joinButton.interactable = true;
            serverEntry.ToggleSelected(true);
        }
    }

    /// <summary>
    /// Same selection logic, but it takes the settings and the entry directly and ignores a call
    /// with null settings.
    /// </summary>
    private void MatchButtonClicked(MatchSettings MatchSettings, LobbyListEntry serverEntry)
    {
        if (MatchSettings == null)
            return;

        if (selectedMatchID == MatchSettings.PUNRoomNameID)
        {
            OnJoinGame();
        }
        else
        {
            if (selectedMatchID != string.Empty)
            {
                foreach (LobbyListEntry entry in serverEntries)
                {
                    if (selectedMatchID == entry.MatchSettings.PUNRoomNameID)
                    {
                        entry.ToggleSelected(false);
                    }
                }
            }
            selectedMatchID = MatchSettings.PUNRoomNameID;

            joinButton.interactable = true;
            serverEntry.ToggleSelected(true);
        }
    }

    /// <summary>
    /// The label is disabled for Hidden and shows localized text for the other two states.
    /// </summary>
    private void ChangeStatusLabel(StatusLabelState nextStatusLabelState)
    {
        statusLabelState = nextStatusLabelState;

        if (statusLabelState == StatusLabelState.Hidden)
        {
            statusLabel.enabled = false;
        }
        else if (statusLabelState == StatusLabelState.NoGamesFound)
        {
            statusLabel.enabled = true;
            statusLabel.text = Language.Get("NO_GAMES_FOUND");
        }
        else if (statusLabelState == StatusLabelState.SearchingForGames)
        {
            statusLabel.enabled = true;
            statusLabel.text = Language.Get("SEARCHING_FOR_GAMES");
        }
    }

    public void OnJoinClicked()
    {
        bool selectedMatchFound = false;

        // Rooms listed in KickedLobbyNames are refused with a wait message before the list is
        // searched.
        foreach (string kickedName in PlayerProfileData.KickedLobbyNames)
        {
            if (kickedName == selectedMatchID)
            {
                var param = Language.Get("KICK_WAIT_MESSAGE");
                WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(param, Language.Get("CONTINUE")));
                return;
            }
        }

        foreach(LobbyListEntry listEntry in serverEntries)
        {
            if(listEntry.MatchSettings.PUNRoomNameID != selectedMatchID)
            {
                continue;
            }

            // If the selected match is never found in the list, it is gone.
            selectedMatchFound = true;
            // For password-protected rooms, joining continues in PasswordWindow, which receives
            // the entry and this window.
            if(listEntry.MatchSettings.UsePassword)
            {
                WindowManager.Instance.OpenSecondaryWindow(new PasswordWindow(listEntry, this));
                return;
            }

            // This window closes before the room join begins. The selected id is then stored as
            // the current lobby, and the lobby window opens.
            Close();
            Debug.Log("JoinGameClicked name: " + listEntry.MatchSettings.GameName + " NAME: " + listEntry.MatchSettings.PUNRoomNameID);
            WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Online, listEntry.MatchSettings.PUNRoomNameID, listEntry.MatchSettings.CloudRegion);
            PlayerProfileData.CurrentLobbyId = selectedMatchID;
            WindowManager.Instance.OpenWindow(new LobbyWindow(false));
            break;
        }

        if (!selectedMatchFound)
        {
            var param = Language.Get("GAME_ALREADY_STARTED");
            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(param, Language.Get("CONTINUE")));
            // The loading window is also closed so the message is not left behind it.
            WindowManager.Instance.CloseLoadingWindow(false);
        }
    }

    private void CleanOldMatchEntries()
    {
        // Destroys every entry object before clearing the list, so no rows stay in the scroll
        // view.
        for (int i = serverEntries.Count - 1; i >= 0; i--)
        {
            GameObject.Destroy(serverEntries[i].gameObject);
        }

        serverEntries.Clear();
    }

    private struct regionTokenDescription
    {
        public string LanguageKey;
        public string RegionToken;
    }

    /// <summary>
    /// List order sets the region dropdown indices, and the value-changed handler indexes this list
    /// directly with the selected value.
    /// </summary>
    List<regionTokenDescription> RegionTokens = new List<regionTokenDescription>()
    {
        new regionTokenDescription(){ LanguageKey = "REGION_ALL", RegionToken = string.Empty},
        new regionTokenDescription(){ LanguageKey = "REGION_EUROPE", RegionToken = "eu" },
        new regionTokenDescription(){ LanguageKey = "REGION_US", RegionToken = "us" },
        new regionTokenDescription(){ LanguageKey = "REGION_ASIA", RegionToken = "asia" },
        new regionTokenDescription(){ LanguageKey = "REGION_OCEANIA", RegionToken = "au" },
        new regionTokenDescription(){ LanguageKey = "REGION_SOUTH_AMERICA", RegionToken = "sa" }
    };
}
