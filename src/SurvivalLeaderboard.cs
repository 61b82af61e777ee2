/*
 * Runs the survival-mode leaderboard window: a paged list of players from
 * SurvivalPlayerProfileData plus an info section that shows one profile. Open finds the widgets
 * and fills both dropdowns. It then shows the local player's own profile, binds each list row to
 * ChangeProfile and draws the page with RefreshLeaderboard. Update polls both dropdowns and spins
 * the loading logo while _loading is set. A Steam refresh waits in a coroutine for the download,
 * redraws the page and returns to the own profile; Close goes back to the main menu's survival
 * section.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class SurvivalLeaderboard : LeaderboardWindow
{
    Text _infoSectionHighestWave;
    Text _infoSectionRankScore;

    public override void Open()
    {
        _menuRoot = UIManager.Instance.ActivateMenu("SurvivalLeaderboardWindow", true);
        this._backBtn = UIManager.Instance.FindButton(_menuRoot.transform, "LeaderboardBackButton");
        this._backBtn.onClick.AddListener(OnBack);
        this._leftArrowBtn = UIManager.Instance.FindButton(_menuRoot.transform, "LeftNumberArrow");
        this._leftArrowBtn.onClick.AddListener(GoLeftNumber);
        // The left arrow starts disabled; Close makes both arrows interactable again.
        this._leftArrowBtn.interactable = false;
        this._rightArrowBtn = UIManager.Instance.FindButton(_menuRoot.transform, "RightNumberArrow");
        this._rightArrowBtn.onClick.AddListener(GoRightNumber);
        this._backToOwnProfileBtn = UIManager.Instance.FindButton(_menuRoot.transform, "BackToOwnProfile");
        this._backToOwnProfileBtn.onClick.AddListener(ChangeBackToOwnProfile);

        _refreshLeaderboardButton = UIManager.Instance.FindButton(_menuRoot.transform, "LeaderboardRefreshButton");
        _refreshLeaderboardButton.onClick.AddListener(RefreshleaderboardWithSteam);

        SetHighlightedGameObject(_menuRoot, _rightArrowBtn.gameObject);

        this._filterBy = UIManager.Instance.FindDropdown(_menuRoot.transform, "FilterDropDownButton");
        List<Dropdown.OptionData> menuOptions = new List<Dropdown.OptionData>();
        // Option 0 is everyone and option 1 is friends. Setting value to 0 matches _friendFilter
        // being false, and the listener is added only after that assignment, so the assignment
        // does not reach it.
        menuOptions.Add(new Dropdown.OptionData(Language.Get("EVERYONE")));
        menuOptions.Add(new Dropdown.OptionData(Language.Get("FRIENDS")));
        this._filterBy.ClearOptions();
        this._filterBy.AddOptions(menuOptions);
        this._filterBy.Hide();
        this._filterBy.value = 0;
        _filterBy.onValueChanged.AddListener(OnChangeFilter);
        _friendFilter = false;

        this._divisionList = UIManager.Instance.FindDropdown(_menuRoot.transform, "DevisionButton");
        List<Dropdown.OptionData> divOptions = new List<Dropdown.OptionData>();
        // ALL comes first and is the option that value 0 selects below; the other seven are tier-I
        // rank keys, each passed through Language.Get.
        divOptions.Add(new Dropdown.OptionData(Language.Get("ALL")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("GONSTEEL")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("CRYSTALI")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("OBSIDIANI")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("IRONI")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("BRONZEI")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("COPPERI")));
        divOptions.Add(new Dropdown.OptionData(Language.Get("STONEI")));

        this._divisionList.ClearOptions();
        this._divisionList.AddOptions(divOptions);
        this._divisionList.Hide();
        this._divisionList.value = 0;

        // Each badge is found by a GameObject name equal to an uppercased rank value, 19 in all;
        // ChangeProfile and ChangeBackToOwnProfile show the one whose name matches the rank's
        // ToString().ToUpper().
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "GONSTEEL"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "CRYSTALI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "CRYSTALII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "CRYSTALIII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "OBSIDIANI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "OBSIDIANII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "OBSIDIANIII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "IRONI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "IRONII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "IRONIII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "BRONZEI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "BRONZEII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "BRONZEIII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "COPPERI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "COPPERII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "COPPERIII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "STONEI"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "STONEII"));
        _badges.Add(UIManager.Instance.FindImage(_menuRoot.transform, "STONEIII"));

        this._infoSectionProfilePic = UIManager.Instance.FindImage(_menuRoot.transform, "ProfilePicture");
        this._noRankBadge = UIManager.Instance.FindImage(_menuRoot.transform, "NoRankBadge");

        this._infoSectionGamesPlayed = UIManager.Instance.FindText(_menuRoot.transform, "GamesPlayedScore");
        this._infoSectionHighestWave = UIManager.Instance.FindText(_menuRoot.transform, "HighestWaveScore");
        this._infoSectionRankScore = UIManager.Instance.FindText(_menuRoot.transform, "RankScore");
        this._infoSectionName = UIManager.Instance.FindText(_menuRoot.transform, "PlayerNameText");
        this._infoSectionRank = UIManager.Instance.FindText(_menuRoot.transform, "RankDevisionText");

        this._cvFirstNumber = UIManager.Instance.FindText(_menuRoot.transform, "StartViewValue");
        this._cvLastNumber = UIManager.Instance.FindText(_menuRoot.transform, "EndViewValue");
        this._rrDays = UIManager.Instance.FindText(_menuRoot.transform, "DayTime");
        this._rrHours = UIManager.Instance.FindText(_menuRoot.transform, "HoursTime");
        this._rrMinutes = UIManager.Instance.FindText(_menuRoot.transform, "MinutesTime");

        // Shows the visible range, e.g. _currentlyViewingNumber 11 with _numbersListed 10 shows 11
        // to 20.
        _cvFirstNumber.text = _currentlyViewingNumber.ToString();
        _cvLastNumber.text = (_currentlyViewingNumber + (_numbersListed - 1)).ToString();
        
        // own profile as start page
        ChangeBackToOwnProfile();

        for (int i = 1; i < _numbersListed + 1; i++)
        {
            // Rows are found by the names LBListItemNumber1 up to LBListItemNumber plus
            // _numbersListed; a row without a LeaderboardListItem is not bound or added.
            LeaderboardListItem item = UIManager.Instance.FindText(_menuRoot.transform, "LBListItemNumber" + i.ToString()).gameObject.GetComponent<LeaderboardListItem>();
            if (item != null)
            {
                // A fresh copy on each pass, so each lambda keeps its own index; capturing i would
                // hand every button the loop's final value. E.g. row 3 calls ChangeProfile(2).
                int inx = i - 1;
                item.ViewprofileButton.onClick.AddListener(() => ChangeProfile(inx));
                _leaderboardScores.Add(item);
            }
        }

        RefreshLeaderboard();

        // Found after the first draw; hiding the download image and clearing _loading keeps Update
        // from spinning the logo.
        this._leaderboardRefreshDownloadImage = UIManager.Instance.FindImage(_menuRoot.transform, "DownloadingScoreBoardImage");
        this._animationLogo = UIManager.Instance.FindImage(_menuRoot.transform, "AnimationImage");
        this._leaderboardRefreshDownloadImage.gameObject.SetActive(false);
        _loading = false;
    }

    /// <summary>
    /// Shows the profile for the row at index by matching that row's displayed name against the
    /// active list, friends or everyone. The first entry with that name wins. If none matches, only
    /// the button sprites and the back-to-own button change.
    /// </summary>
    private void ChangeProfile(int index)
    {
        if (_leaderboardScores == null || _leaderboardScores.Count <= index) return;

        List<SurvivalPlayerProfileData.leaderboardInfoSurvival> locaList = SurvivalPlayerProfileData.Instance.SurvivalFullLeaderboardList;
        if (_friendFilter) locaList = SurvivalPlayerProfileData.Instance.SurvivalFriendLeaderboardList;

        _backToOwnProfileBtn.gameObject.SetActive(true);

        for (int i = 0; i < _leaderboardScores.Count; i++)
        {
            // Every row's button gets its disabled sprite, then the chosen row gets its pressed
            // sprite to mark the selection.
            _leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
        }
        _leaderboardScores[index].ViewprofileButtonImage.sprite = _leaderboardScores[index].ViewprofileButton.spriteState.pressedSprite;

        for (int i = 0; i < locaList.Count; i++)
        {
            SurvivalPlayerProfileData.leaderboardInfoSurvival data = locaList[i];
            if (data.name == _leaderboardScores[index].PlayerName.text)
            {
                this._infoSectionGamesPlayed.text = locaList[i].playedSurvivalGames.ToString();
                this._infoSectionHighestWave.text = locaList[i].survivalHighestWave.ToString();
                this._infoSectionRankScore.text = locaList[i].survivalRanking.ToString();
                this._infoSectionName.text = locaList[i].name;
                this._infoSectionRank.text = Language.Get(locaList[i].survivalRank.ToString().ToUpper()).ToUpper();

                // Only a matching badge hides _noRankBadge; if no badge name matches the rank, all
                // badges hide and _noRankBadge keeps its previous state.
                for (int ib = 0; ib < _badges.Count; ib++)
                {
                    if (_badges[ib].name == locaList[i].survivalRank.ToString().ToUpper())
                    {
                        _badges[ib].gameObject.SetActive(true);
                        _noRankBadge.gameObject.SetActive(false);
                    }
                    else _badges[ib].gameObject.SetActive(false);
                }
                // The picture coroutine runs on the profile picture's Image, so it lives with that
                // image's GameObject.
                this._infoSectionProfilePic.StartCoroutine(TryToGetSteamPicture(10, locaList[i].steamId));
                break;
            }
        }
    }

    /// <summary>
    /// Resets the info section to the local player: stats come from SurvivalPlayerProfileData, the
    /// name from the logged-in user's Steam persona, and every row selection is cleared.
    /// </summary>
    private void ChangeBackToOwnProfile()
    {
        for (int i = 0; i < _leaderboardScores.Count; i++)
        {
            _leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
        }

        this._infoSectionGamesPlayed.text = SurvivalPlayerProfileData.Instance.PlayedSurvivalGames.ToString();
        this._infoSectionHighestWave.text = SurvivalPlayerProfileData.Instance.HighestSurvivalRound.ToString();
        this._infoSectionRankScore.text = SurvivalPlayerProfileData.Instance.SurvivalRanking.ToString();
        this._infoSectionName.text = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
        if (SurvivalPlayerProfileData.Instance.newSurvivalPlayer) this._infoSectionRank.text = Language.Get("UNRANKED");
        else this._infoSectionRank.text = Language.Get(SurvivalPlayerProfileData.Instance.SurvivalRank.ToString().ToUpper()).ToUpper();

        for (int i = 0; i < _badges.Count; i++)
        {
            // A new player gets UNRANKED and the no-rank badge, with every rank badge hidden;
            // otherwise only the badge named after SurvivalRank shows.
            if (SurvivalPlayerProfileData.Instance.newSurvivalPlayer)
            {
                _badges[i].gameObject.SetActive(false);
                _noRankBadge.gameObject.SetActive(true);
            }
            else if (_badges[i].name == SurvivalPlayerProfileData.Instance.SurvivalRank.ToString().ToUpper())
            {
                _badges[i].gameObject.SetActive(true);
                _noRankBadge.gameObject.SetActive(false);
            }
            else _badges[i].gameObject.SetActive(false);
        }

        _backToOwnProfileBtn.gameObject.SetActive(false);

        this._infoSectionProfilePic.StartCoroutine(TryToGetSteamPicture(10, SteamUser.GetSteamID()));
    }

    public override void Close()
    {
        WindowManager.Instance.OpenWindow(new MainMenuWindow());
        MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.SurvivalMode);

        UIManager.Instance.ActivateMenu("SurvivalLeaderboardWindow", false);
        this._backBtn.onClick.RemoveAllListeners();
        this._refreshLeaderboardButton.onClick.RemoveAllListeners();

        // Restoring interactable undoes any disabling done while paging, e.g. RefreshLeaderboard
        // turning the right arrow off on the last page.
        if (_leftArrowBtn != null) { _leftArrowBtn.interactable = true; _leftArrowBtn.onClick.RemoveAllListeners(); }
        if (_rightArrowBtn != null) { _rightArrowBtn.interactable = true; _rightArrowBtn.onClick.RemoveAllListeners(); }
    }

    public override void Update()
    {
        // Both dropdowns are compared each frame with the last seen values, so a change made by
        // the user or by code reaches OnChangeFilter or OnChangeDivision on the next frame.
        if (_previousFilterValue != _filterBy.value)
        {
            _previousFilterValue = _filterBy.value;
            OnChangeFilter(_filterBy.value);
        }
        if (_previousDivisionValue != _divisionList.value)
        {
            _previousDivisionValue = (int)_divisionList.value;
            OnChangeDivision(_divisionList.value);
        }
        if (_loading)
        {
            // Rotates about -z by 500 degrees per second; e.g. a 0.02 s frame turns it 10 degrees.
            this._animationLogo.rectTransform.Rotate((-new Vector3(0, 0, 1) * Time.deltaTime) * 500);
        }
    }

    /// <summary>
    /// Hides every row, then refills rows from the full or friend list, starting at the 1-based
    /// rank _currentlyViewingNumber. It sets the right arrow's interactable state through
    /// CheckForExtra and the count checks at the end.
    /// </summary>
    protected override void RefreshLeaderboard()
    {
        for(int j = 0; j < _leaderboardScores.Count; j++)
        {
            _leaderboardScores[j].gameObject.SetActive(false);
        }

        List<SurvivalPlayerProfileData.leaderboardInfoSurvival> locaList = SurvivalPlayerProfileData.Instance.SurvivalFullLeaderboardList;
        if (_friendFilter) locaList = SurvivalPlayerProfileData.Instance.SurvivalFriendLeaderboardList;

        if(_division == "ALL")
        {
            int li = 0;
            // i walks 0-based list indices from _currentlyViewingNumber - 1, while li is the row
            // slot. A row is filled only while the entry exists, a row is free and the rank stays
            // within _maxNumber. E.g. view 11, 10 rows, 25 entries and _maxNumber 50: indices 10
            // to 19 fill ranks 11 to 20. Then i = 20 with li = 10 fails, and CheckForExtra(list,
            // 20) enables the right arrow.
            for(int i = _currentlyViewingNumber - 1; i < _currentlyViewingNumber + _numbersListed; i++)
            {
                if(i < locaList.Count && li < _leaderboardScores.Count && li <= (_maxNumber - _currentlyViewingNumber))
                {
                    _leaderboardScores[li].PlayerName.text = locaList[i].name.ToString();
                    _leaderboardScores[li].PlayerRank.text = (_currentlyViewingNumber + li).ToString();
                    _leaderboardScores[li].WinGames.text = locaList[i].playedSurvivalGames.ToString();
                    _leaderboardScores[li].ELOScore.text = locaList[i].survivalHighestWave.ToString();

                    _leaderboardScores[li].gameObject.SetActive(true);
                }
                else
                {
                    CheckForExtra(locaList, i);
                    break;
                }
                li++;
            }
        }
        else
        {
            // realindex counts matches to skip: the first _currentlyViewingNumber - 1 entries
            // whose localized rank equals _division are passed over, and later ones are collected.
            // E.g. view 3 skips two matches and shows the third as rank 3.
            int realindex = 1;
            List<SurvivalPlayerProfileData.leaderboardInfoSurvival> totalList = new List<SurvivalPlayerProfileData.leaderboardInfoSurvival>();

            for (int i = 0; i < locaList.Count; i++)
            {
                if(i < locaList.Count)
                {
                    if (_division == Language.Get(locaList[i].survivalRank.ToString().ToUpper()))
                    {
                        if (realindex < _currentlyViewingNumber) realindex += 1;
                        else
                        {
                            totalList.Add(locaList[i]);
                        }
                    }
                    // Collection stops once the page is full by row count, by _maxNumber or by
                    // _numbersListed. Here i is already an index inside locaList, so CheckForExtra
                    // decides the right arrow only by whether the page end is below _maxNumber.
                    if (totalList.Count >= _leaderboardScores.Count || totalList.Count > (_maxNumber - _currentlyViewingNumber) || totalList.Count >= _numbersListed)
                    {
                        CheckForExtra(locaList, i);
                        break;
                    }
                }
                else
                {
                    CheckForExtra(locaList, i);
                    break;
                }
            }

            if(totalList.Count <= _leaderboardScores.Count)
            {
                for (int j = 0; j < totalList.Count; j++)
                {
                    _leaderboardScores[j].PlayerName.text = totalList[j].name.ToString();
                    _leaderboardScores[j].PlayerRank.text = (_currentlyViewingNumber + j).ToString();
                    _leaderboardScores[j].WinGames.text = totalList[j].playedSurvivalGames.ToString();
                    _leaderboardScores[j].ELOScore.text = totalList[j].survivalHighestWave.ToString();

                    _leaderboardScores[j].gameObject.SetActive(true);
                }
            }
            // Fewer matches than a full page means there is no next page for this division.
            if (totalList.Count < _numbersListed) this._rightArrowBtn.interactable = false;
        }

        // A list shorter than one page disables the right arrow, whatever the division.
        if(locaList.Count < _numbersListed) this._rightArrowBtn.interactable = false;
    }

    /// <summary>
    /// Asks SurvivalPlayerProfileData to download the scores again, shows the download image and
    /// sets _loading so Update spins the logo. It then waits in a coroutine hosted on the profile
    /// picture image.
    /// </summary>
    protected override void RefreshleaderboardWithSteam()
    {
        SurvivalPlayerProfileData.Instance.RefreshSurvivalScoreBoard();
        _loading = true;
        this._leaderboardRefreshDownloadImage.gameObject.SetActive(true);
        this._infoSectionProfilePic.StartCoroutine(RefreshWhenLeaderboardIsDownloaded());
    }

    private IEnumerator RefreshWhenLeaderboardIsDownloaded()
    {
        // Checked once a second. When SurvivalLeaderboardRefreshing clears, the page is redrawn
        // from the new lists and the loading state ends. The info section then returns to the own
        // profile, which also clears any row selection.
        while (SurvivalPlayerProfileData.Instance.SurvivalLeaderboardRefreshing)
        {
            yield return new WaitForSeconds(1);
        }
        RefreshLeaderboard();
        _loading = false;
        this._leaderboardRefreshDownloadImage.gameObject.SetActive(false);
        ChangeBackToOwnProfile();
    }

    /// <summary>
    /// Enables the right arrow only if locaList has an entry at index and the current page's last
    /// rank, _currentlyViewingNumber + _numbersListed - 1, is below _maxNumber. E.g. view 41 with
    /// 10 listed and _maxNumber 50 gives 50, which is not below 50, so the arrow turns off.
    /// </summary>
    private void CheckForExtra(List<SurvivalPlayerProfileData.leaderboardInfoSurvival> locaList,  int index)
    {
        if (locaList.Count > index && _currentlyViewingNumber + _numbersListed - 1 < _maxNumber) this._rightArrowBtn.interactable = true;
        else this._rightArrowBtn.interactable = false;
    }
}
