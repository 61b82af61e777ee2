/*
 * Shows a paged leaderboard from PlayerProfileData's full or friends score list, twenty rows at a
 * time, with a detail panel for either the local player or a chosen row. Open finds every widget
 * by name under the menu root, wires the buttons, fills both dropdowns and the badge list, shows
 * the player's own profile, collects the row components and then draws the first page. Paging,
 * filter and division changes all set _currentlyViewingNumber and call RefreshLeaderboard, which
 * fills the rows and uses CheckForExtra to decide whether the right arrow stays usable. Update
 * polls the dropdown values, counts down to the season end and spins a logo while loading. A
 * refresh asks PlayerProfileData to download again, and a coroutine polls its
 * LeaderboardRefreshing flag before redrawing and returning the panel to the player's own profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LeaderboardWindow : UIWindow
{
	/// <summary>
	/// Menu root returned by ActivateMenu; every Find call in Open searches beneath it.
	/// </summary>
	protected GameObject _menuRoot;

	protected Button _backBtn;

	protected Button _leftArrowBtn;

	protected Button _rightArrowBtn;

	protected Button _backToOwnProfileBtn;

	protected Button _refreshLeaderboardButton;

	protected Text _infoSectionRankPoints;

	protected Text _infoSectionScore;

	protected Text _infoSectionGamesPlayed;

	protected Text _infoSectionWinGames;

	protected Text _infoSectionLostGames;

	protected Text _infoSectionName;

	protected Text _infoSectionRank;

	protected Text _cvFirstNumber;

	protected Text _cvLastNumber;

	protected Text _rrMinutes;

	protected Text _rrHours;

	protected Text _rrDays;

	protected Image _infoSectionProfilePic;

	protected Image _leaderboardRefreshDownloadImage;

	protected Image _animationLogo;

	protected Image _noRankBadge;

	/// <summary>
	/// Division badges in the same order as the division options, minus ALL; they are matched to a
	/// rank by GameObject name.
	/// </summary>
	protected List<Image> _badges = new List<Image>();

	protected Dropdown _filterBy;

	protected Dropdown _divisionList;

	/// <summary>
	/// One-based rank of the first row on the page; RefreshLeaderboard reads list index
	/// _currentlyViewingNumber - 1.
	/// </summary>
	protected int _currentlyViewingNumber = 1;

	/// <summary>
	/// Highest rank paging can reach; rows past it are not filled.
	/// </summary>
	protected int _maxNumber = 200;

	protected int _minNumber = 1;

	/// <summary>
	/// Rows per page, and also how many LBListItemNumber objects Open looks for.
	/// </summary>
	protected int _numbersListed = 20;

	protected bool _friendFilter;

	/// <summary>
	/// Index of the row whose view button is currently wired to ChangeBackToOwnProfile, meaning the
	/// row whose profile is on show.
	/// </summary>
	private int _backToOwnProfileIndex;

	/// <summary>
	/// Row widgets in screen order; entry n shows rank _currentlyViewingNumber + n.
	/// </summary>
	public List<LeaderboardListItem> _leaderboardScores = new List<LeaderboardListItem>();

	/// <summary>
	/// Last dropdown values seen by Update; both start at 0, matching the values Open sets, so no
	/// change fires on the first frame.
	/// </summary>
	protected int _previousFilterValue;

	protected int _previousDivisionValue;

	/// <summary>
	/// Either "ALL" or the localized division label; RefreshLeaderboard compares it with
	/// Language.Get of each entry's upper-cased rankName.
	/// </summary>
	protected string _division = "ALL";

	private DateTime _seasonEnd = new DateTime(2018, 11, 30, 23, 59, 59);

	/// <summary>
	/// _currentSeason indexes this list in Open, so it must stay within its four entries or Open
	/// throws.
	/// </summary>
	private List<DateTime> _seasonEndDateList = new List<DateTime>
	{
		new DateTime(2018, 11, 30, 23, 59, 59),
		new DateTime(2019, 2, 28, 23, 59, 59),
		new DateTime(2019, 5, 31, 23, 59, 59),
		new DateTime(2019, 8, 31, 23, 59, 59)
	};

	protected int _currentSeason;

	/// <summary>
	/// True while a download is pending; Update rotates the logo only then.
	/// </summary>
	protected bool _loading;

	/// <summary>
	/// Constructing the window opens it at once.
	/// </summary>
	public LeaderboardWindow()
	{
		Open();
	}

	public override void Open()
	{
		base.Open();
		// Must run first, since every later lookup searches under _menuRoot.
		_menuRoot = UIManager.Instance.ActivateMenu("LeaderboardWindow", state: true);
		_backBtn = UIManager.Instance.FindButton(_menuRoot.transform, "LeaderboardBackButton");
		_backBtn.onClick.AddListener(OnBack);
		_leftArrowBtn = UIManager.Instance.FindButton(_menuRoot.transform, "LeftNumberArrow");
		_leftArrowBtn.onClick.AddListener(GoLeftNumber);
		// Paging starts at rank 1, so there is no earlier page.
		_leftArrowBtn.interactable = false;
		_rightArrowBtn = UIManager.Instance.FindButton(_menuRoot.transform, "RightNumberArrow");
		_rightArrowBtn.onClick.AddListener(GoRightNumber);
		_backToOwnProfileBtn = UIManager.Instance.FindButton(_menuRoot.transform, "BackToOwnProfile");
		_backToOwnProfileBtn.onClick.AddListener(ChangeBackToOwnProfile);
		_refreshLeaderboardButton = UIManager.Instance.FindButton(_menuRoot.transform, "LeaderboardRefreshButton");
		_refreshLeaderboardButton.onClick.AddListener(RefreshleaderboardWithSteam);
		SetHighlightedGameObject(_menuRoot, _rightArrowBtn.gameObject);
		_filterBy = UIManager.Instance.FindDropdown(_menuRoot.transform, "FilterDropDownButton");
		// OnChangeFilter compares the chosen option's text with Language.Get("FRIENDS"), so these
		// labels double as the filter keys.
		List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
		list.Add(new Dropdown.OptionData(Language.Get("EVERYONE")));
		list.Add(new Dropdown.OptionData(Language.Get("FRIENDS")));
		_filterBy.ClearOptions();
		_filterBy.AddOptions(list);
		_filterBy.Hide();
		_filterBy.value = 0;
		_filterBy.onValueChanged.AddListener(OnChangeFilter);
		_friendFilter = false;
		// No listener is added to this dropdown; Update notices value changes and calls
		// OnChangeDivision.
		_divisionList = UIManager.Instance.FindDropdown(_menuRoot.transform, "DevisionButton");
		List<Dropdown.OptionData> list2 = new List<Dropdown.OptionData>();
		list2.Add(new Dropdown.OptionData(Language.Get("ALL")));
		list2.Add(new Dropdown.OptionData(Language.Get("GONSTEEL")));
		list2.Add(new Dropdown.OptionData(Language.Get("CRYSTALI")));
		list2.Add(new Dropdown.OptionData(Language.Get("CRYSTALII")));
		list2.Add(new Dropdown.OptionData(Language.Get("CRYSTALIII")));
		list2.Add(new Dropdown.OptionData(Language.Get("OBSIDIANI")));
		list2.Add(new Dropdown.OptionData(Language.Get("OBSIDIANII")));
		list2.Add(new Dropdown.OptionData(Language.Get("OBSIDIANIII")));
		list2.Add(new Dropdown.OptionData(Language.Get("IRONI")));
		list2.Add(new Dropdown.OptionData(Language.Get("IRONII")));
		list2.Add(new Dropdown.OptionData(Language.Get("IRONIII")));
		list2.Add(new Dropdown.OptionData(Language.Get("BRONZEI")));
		list2.Add(new Dropdown.OptionData(Language.Get("BRONZEII")));
		list2.Add(new Dropdown.OptionData(Language.Get("BRONZEIII")));
		list2.Add(new Dropdown.OptionData(Language.Get("COPPERI")));
		list2.Add(new Dropdown.OptionData(Language.Get("COPPERII")));
		list2.Add(new Dropdown.OptionData(Language.Get("COPPERIII")));
		list2.Add(new Dropdown.OptionData(Language.Get("STONEI")));
		list2.Add(new Dropdown.OptionData(Language.Get("STONEII")));
		list2.Add(new Dropdown.OptionData(Language.Get("STONEIII")));
		_divisionList.ClearOptions();
		_divisionList.AddOptions(list2);
		_divisionList.Hide();
		_divisionList.value = 0;
		// Badges are found by the same names the rank strings use, so ChangeProfile and
		// ChangeBackToOwnProfile can compare badge names with rank names.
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
		_infoSectionProfilePic = UIManager.Instance.FindImage(_menuRoot.transform, "ProfilePicture");
		_noRankBadge = UIManager.Instance.FindImage(_menuRoot.transform, "NoRankBadge");
		_infoSectionRankPoints = UIManager.Instance.FindText(_menuRoot.transform, "RankPoints");
		_infoSectionScore = UIManager.Instance.FindText(_menuRoot.transform, "Scorepoints");
		_infoSectionGamesPlayed = UIManager.Instance.FindText(_menuRoot.transform, "GamesPlayedScore");
		_infoSectionWinGames = UIManager.Instance.FindText(_menuRoot.transform, "GamesWonScore");
		_infoSectionLostGames = UIManager.Instance.FindText(_menuRoot.transform, "GamesLostScore");
		_infoSectionName = UIManager.Instance.FindText(_menuRoot.transform, "PlayerNameText");
		_infoSectionRank = UIManager.Instance.FindText(_menuRoot.transform, "RankDevisionText");
		_cvFirstNumber = UIManager.Instance.FindText(_menuRoot.transform, "StartViewValue");
		_cvLastNumber = UIManager.Instance.FindText(_menuRoot.transform, "EndViewValue");
		_rrDays = UIManager.Instance.FindText(_menuRoot.transform, "DayTime");
		_rrHours = UIManager.Instance.FindText(_menuRoot.transform, "HoursTime");
		_rrMinutes = UIManager.Instance.FindText(_menuRoot.transform, "MinutesTime");
		_cvFirstNumber.text = _currentlyViewingNumber.ToString();
		// With the defaults this shows 1 and 20.
		_cvLastNumber.text = (_currentlyViewingNumber + (_numbersListed - 1)).ToString();
		// Runs before rows are collected, so _leaderboardScores is still empty; only the info
		// panel is filled and the row rewiring is skipped.
		ChangeBackToOwnProfile();
		// Runs i from 1 to 20 to match object names LBListItemNumber1 to LBListItemNumber20.
		for (int i = 1; i < _numbersListed + 1; i++)
		{
			// Rows without a LeaderboardListItem are skipped, so the list can hold fewer than
			// twenty entries.
			LeaderboardListItem component = UIManager.Instance.FindText(_menuRoot.transform, "LBListItemNumber" + i).gameObject.GetComponent<LeaderboardListItem>();
			if (component != null)
			{
				// A fresh local per iteration gives each click handler its own row index.
				int index = i - 1;
				component.ViewprofileButton.onClick.AddListener(delegate
				{
					ChangeProfile(index);
				});
				_leaderboardScores.Add(component);
			}
		}
		// Rows must be collected before the first draw, since RefreshLeaderboard writes into them.
		RefreshLeaderboard();
		_seasonEnd = _seasonEndDateList[_currentSeason];
		_leaderboardRefreshDownloadImage = UIManager.Instance.FindImage(_menuRoot.transform, "DownloadingScoreBoardImage");
		_animationLogo = UIManager.Instance.FindImage(_menuRoot.transform, "AnimationImage");
		_leaderboardRefreshDownloadImage.gameObject.SetActive(false);
		_loading = false;
		// One-shot flag, cleared here so later opens skip the download unless it is set again.
		if (PlayerProfileData.Instance.RefreshLeaderboardOnOpen)
		{
			RefreshleaderboardWithSteam();
			PlayerProfileData.Instance.RefreshLeaderboardOnOpen = false;
		}
	}

	/// <summary>
	/// Resets to rank 1 with only the right arrow usable; RefreshLeaderboard may then disable it
	/// again if the chosen list is short.
	/// </summary>
	protected void OnChangeFilter(int value)
	{
		_rightArrowBtn.interactable = true;
		_leftArrowBtn.interactable = false;
		_currentlyViewingNumber = 1;
		_cvFirstNumber.text = _currentlyViewingNumber.ToString();
		_cvLastNumber.text = (_currentlyViewingNumber + _numbersListed - 1).ToString();
		if (_filterBy.options[value].text == Language.Get("FRIENDS"))
		{
			_friendFilter = true;
			RefreshLeaderboard();
		}
		else
		{
			_friendFilter = false;
			RefreshLeaderboard();
		}
	}

	protected void OnChangeDivision(int value)
	{
		// The option text is stripped of spaces and upper-cased before comparing with the
		// localized ALL; any other option stores its localized text as the division.
		if (_divisionList.options[value].text.Replace(" ", string.Empty).ToUpper() == Language.Get("ALL").ToUpper())
		{
			_division = "ALL";
		}
		else
		{
			_division = _divisionList.options[value].text;
		}
		_rightArrowBtn.interactable = true;
		_leftArrowBtn.interactable = false;
		_currentlyViewingNumber = 1;
		_cvFirstNumber.text = _currentlyViewingNumber.ToString();
		_cvLastNumber.text = (_currentlyViewingNumber + _numbersListed - 1).ToString();
		RefreshLeaderboard();
	}

	/// <summary>
	/// Swaps row wiring so the chosen row's button returns to the own profile while the previously
	/// tracked row gets its ChangeProfile handler back; clicking the same row twice therefore
	/// toggles. The entry to show is then found by the row's displayed name in the current list.
	/// </summary>
	private void ChangeProfile(int index)
	{
		if (_leaderboardScores != null && _leaderboardScores.Count > index)
		{
			if (_backToOwnProfileIndex < _leaderboardScores.Count && index < _leaderboardScores.Count)
			{
				// Copied into a local so the restored handler keeps the old index after the field
				// changes below.
				int lastUsedValue = _backToOwnProfileIndex;
				_leaderboardScores[lastUsedValue].ViewprofileButton.onClick.RemoveAllListeners();
				_leaderboardScores[lastUsedValue].ViewprofileButton.onClick.AddListener(delegate
				{
					ChangeProfile(lastUsedValue);
				});
				_backToOwnProfileIndex = index;
				_leaderboardScores[_backToOwnProfileIndex].ViewprofileButton.onClick.RemoveAllListeners();
				_leaderboardScores[_backToOwnProfileIndex].ViewprofileButton.onClick.AddListener(ChangeBackToOwnProfile);
			}
			List<PlayerProfileData.leaderboardInfo> list = PlayerProfileData.Instance.FullLeaderboardList;
			if (_friendFilter)
			{
				list = PlayerProfileData.Instance.FriendLeaderboardList;
			}
			_backToOwnProfileBtn.gameObject.SetActive(true);
			for (int i = 0; i < _leaderboardScores.Count; i++)
			{
				// Every view button gets its disabled sprite, then only the chosen row gets the
				// pressed one.
				_leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
			}
			_leaderboardScores[index].ViewprofileButtonImage.sprite = _leaderboardScores[index].ViewprofileButton.spriteState.pressedSprite;
			for (int j = 0; j < list.Count; j++)
			{
				// Matching is by name, so the first entry with that name is shown; if none
				// matches, the panel keeps its previous data.
				if (list[j].playerName == _leaderboardScores[index].PlayerName.text)
				{
					_infoSectionRankPoints.text = list[j].PlayerRank.ToString();
					_infoSectionScore.text = list[j].elorank.ToString();
					// Games played is derived, so 7 lost and 12 won shows 19.
					_infoSectionGamesPlayed.text = (list[j].lostGames + list[j].winGames).ToString();
					_infoSectionWinGames.text = list[j].winGames.ToString();
					_infoSectionLostGames.text = list[j].lostGames.ToString();
					_infoSectionName.text = list[j].playerName;
					_infoSectionRank.text = Language.Get(list[j].rankName).ToUpper();
					// The no-rank badge is hidden only when some badge name equals the entry's
					// rankName.
					for (int k = 0; k < _badges.Count; k++)
					{
						if (_badges[k].name == list[j].rankName)
						{
							_badges[k].gameObject.SetActive(true);
							_noRankBadge.gameObject.SetActive(false);
						}
						else
						{
							_badges[k].gameObject.SetActive(false);
						}
					}
					// The Image is a MonoBehaviour, so it can host the avatar coroutine, which
					// makes up to 10 tries.
					_infoSectionProfilePic.StartCoroutine(TryToGetSteamPicture(10f, list[j].steamId));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Resets every row to the disabled sprite and gives the tracked row back a ChangeProfile
	/// handler; that handler reads _backToOwnProfileIndex when clicked, not when added.
	/// </summary>
	private void ChangeBackToOwnProfile()
	{
		for (int i = 0; i < _leaderboardScores.Count; i++)
		{
			_leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
		}
		if (_backToOwnProfileIndex < _leaderboardScores.Count)
		{
			_leaderboardScores[_backToOwnProfileIndex].ViewprofileButton.onClick.RemoveAllListeners();
			_leaderboardScores[_backToOwnProfileIndex].ViewprofileButton.onClick.AddListener(delegate
			{
				ChangeProfile(_backToOwnProfileIndex);
			});
		}
		_infoSectionRankPoints.text = PlayerProfileData.Instance.Ranking.ToString();
		_infoSectionScore.text = PlayerProfileData.Instance.ELOScore.ToString();
		_infoSectionGamesPlayed.text = PlayerProfileData.Instance.PlayedGames.ToString();
		_infoSectionWinGames.text = PlayerProfileData.Instance.GamesWon.ToString();
		_infoSectionLostGames.text = PlayerProfileData.Instance.GamesLost.ToString();
		_infoSectionName.text = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
		// New players get the UNRANKED label and the no-rank badge; others have their upper-cased
		// CurrentRank matched against badge names.
		if (PlayerProfileData.Instance.newPlayer)
		{
			_infoSectionRank.text = Language.Get("UNRANKED");
		}
		else
		{
			_infoSectionRank.text = Language.Get(PlayerProfileData.Instance.CurrentRank.ToString().ToUpper()).ToUpper();
		}
		for (int j = 0; j < _badges.Count; j++)
		{
			if (PlayerProfileData.Instance.newPlayer)
			{
				_badges[j].gameObject.SetActive(false);
				_noRankBadge.gameObject.SetActive(true);
				continue;
			}
			if (_badges[j].name == PlayerProfileData.Instance.CurrentRank.ToString().ToUpper())
			{
				_badges[j].gameObject.SetActive(true);
				_noRankBadge.gameObject.SetActive(false);
			}
			else
			{
				_badges[j].gameObject.SetActive(false);
			}
		}
		// Hidden because the own profile is now on show.
		_backToOwnProfileBtn.gameObject.SetActive(false);
		_infoSectionProfilePic.StartCoroutine(TryToGetSteamPicture(10f, SteamUser.GetSteamID()));
	}

	protected override void OnBack()
	{
		base.OnBack();
		Close();
	}

	public override void Close()
	{
		base.Close();
		// Reopens the main menu on its multiplayer section before hiding this menu and removing
		// button listeners.
		WindowManager.Instance.OpenWindow(new MainMenuWindow());
		MainMenuWindow.instance.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);
		UIManager.Instance.ActivateMenu("LeaderboardWindow", state: false);
		_backBtn.onClick.RemoveAllListeners();
		_refreshLeaderboardButton.onClick.RemoveAllListeners();
		// The bool cast uses Unity's object check, so destroyed buttons are skipped.
		if ((bool)_leftArrowBtn)
		{
			_leftArrowBtn.interactable = true;
			_leftArrowBtn.onClick.RemoveAllListeners();
		}
		if ((bool)_rightArrowBtn)
		{
			_rightArrowBtn.interactable = true;
			_rightArrowBtn.onClick.RemoveAllListeners();
		}
	}

	protected void GoLeftNumber()
	{
		// At 41 this gives 21 > 2, so the page moves to 21 and left stays usable; at 21 it gives 1
		// > 2, so the page clamps to 1 and left is disabled.
		if (_currentlyViewingNumber - _numbersListed > _minNumber + 1)
		{
			_currentlyViewingNumber -= _numbersListed;
			_cvFirstNumber.text = _currentlyViewingNumber.ToString();
			_cvLastNumber.text = (_currentlyViewingNumber + _numbersListed - 1).ToString();
			_leftArrowBtn.interactable = true;
		}
		else
		{
			_currentlyViewingNumber = _minNumber;
			_cvFirstNumber.text = _currentlyViewingNumber.ToString();
			_cvLastNumber.text = (_currentlyViewingNumber + _numbersListed - 1).ToString();
			_leftArrowBtn.interactable = false;
		}
		_rightArrowBtn.interactable = true;
		RefreshLeaderboard();
		// Rows show new players after paging, so any pressed sprite is cleared.
		for (int i = 0; i < _leaderboardScores.Count; i++)
		{
			_leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
		}
	}

	protected void GoRightNumber()
	{
		// From 141, 141 + 40 = 181 < 200, so the page moves to 161; from 161, 201 is not below
		// 200, so the page moves to 181, shows 200 as its end and disables right.
		if (_currentlyViewingNumber + _numbersListed * 2 < _maxNumber)
		{
			_currentlyViewingNumber += _numbersListed;
			_cvFirstNumber.text = _currentlyViewingNumber.ToString();
			_cvLastNumber.text = (_currentlyViewingNumber + _numbersListed - 1).ToString();
			_rightArrowBtn.interactable = true;
		}
		else
		{
			_currentlyViewingNumber += _numbersListed;
			_cvFirstNumber.text = _currentlyViewingNumber.ToString();
			_cvLastNumber.text = _maxNumber.ToString();
			_rightArrowBtn.interactable = false;
		}
		_leftArrowBtn.interactable = true;
		RefreshLeaderboard();
		for (int i = 0; i < _leaderboardScores.Count; i++)
		{
			_leaderboardScores[i].ViewprofileButtonImage.sprite = _leaderboardScores[i].ViewprofileButton.spriteState.disabledSprite;
		}
	}

	public override void Update()
	{
		// Polling catches value changes even without a listener; the filter dropdown also has one,
		// so OnChangeFilter can run from both paths.
		if (_previousFilterValue != _filterBy.value)
		{
			_previousFilterValue = _filterBy.value;
			OnChangeFilter(_filterBy.value);
		}
		if (_previousDivisionValue != _divisionList.value)
		{
			_previousDivisionValue = _divisionList.value;
			OnChangeDivision(_divisionList.value);
		}
		base.Update();
		// Each part is taken from a fresh subtraction; 3 days, 4 hours and 5 minutes left shows 3,
		// 4 and 5, and the values go negative after the season end.
		_rrDays.text = (_seasonEnd - DateTime.Now).Days.ToString();
		_rrHours.text = (_seasonEnd - DateTime.Now).Hours.ToString();
		_rrMinutes.text = (_seasonEnd - DateTime.Now).Minutes.ToString();
		if (_loading)
		{
			// A negative Z axis times deltaTime spins the logo at 500 degrees per second, whatever
			// the frame rate.
			_animationLogo.rectTransform.Rotate(-new Vector3(0f, 0f, 1f) * Time.deltaTime * 500f);
		}
	}

	/// <summary>
	/// Hides every row, picks the full or friends list, fills rows either from a straight slice or
	/// from entries of the chosen division, then settles whether the right arrow stays usable.
	/// </summary>
	protected virtual void RefreshLeaderboard()
	{
		for (int i = 0; i < _leaderboardScores.Count; i++)
		{
			_leaderboardScores[i].gameObject.SetActive(false);
		}
		List<PlayerProfileData.leaderboardInfo> list = PlayerProfileData.Instance.FullLeaderboardList;
		if (_friendFilter)
		{
			list = PlayerProfileData.Instance.FriendLeaderboardList;
		}
		if (_division == "ALL")
		{
			int num = 0;
			// Covers one index more than a page, so the extra pass reaches the else branch with j
			// at the first entry after the page; from rank 1, j = 20 asks CheckForExtra whether a
			// 21st entry exists.
			for (int j = _currentlyViewingNumber - 1; j < _currentlyViewingNumber + _numbersListed; j++)
			{
				// The last test stops at rank _maxNumber; from rank 181 at most 20 rows, ranks 181
				// to 200, are filled.
				if (j < list.Count && num < _leaderboardScores.Count && num <= _maxNumber - _currentlyViewingNumber)
				{
					_leaderboardScores[num].LoseGames.text = list[j].lostGames.ToString();
					_leaderboardScores[num].PlayerName.text = list[j].playerName.ToString();
					_leaderboardScores[num].PlayerRank.text = (_currentlyViewingNumber + num).ToString();
					_leaderboardScores[num].WinGames.text = list[j].winGames.ToString();
					_leaderboardScores[num].ELOScore.text = list[j].elorank.ToString();
					_leaderboardScores[num].gameObject.SetActive(true);
				}
				else
				{
					CheckForExtra(list, j, _division);
					break;
				}
				num++;
			}
		}
		else
		{
			// Counts matching entries from 1 and skips them until reaching the page start, so from
			// rank 21 the first 20 matches are skipped and the next ones are collected.
			int num2 = 1;
			List<PlayerProfileData.leaderboardInfo> list2 = new List<PlayerProfileData.leaderboardInfo>();
			for (int k = 0; k < list.Count; k++)
			{
				if (k < list.Count)
				{
					if (_division == Language.Get(list[k].rankName.ToUpper()))
					{
						if (num2 < _currentlyViewingNumber)
						{
							num2++;
						}
						else
						{
							list2.Add(list[k]);
						}
					}
					// The page is full at twenty rows, or at the row count or the rank cap;
					// CheckForExtra then looks at entry k, the one that filled it.
					if (list2.Count >= _leaderboardScores.Count || list2.Count > _maxNumber - _currentlyViewingNumber || list2.Count >= _numbersListed)
					{
						CheckForExtra(list, k, _division);
						break;
					}
					// For the top division the scan stops once matches pass GonSteelRankAmount,
					// and no further page is offered.
					if (_division == Language.Get("GONSTEEL") && num2 + list2.Count > PlayerProfileData.Instance.GonSteelRankAmount)
					{
						_rightArrowBtn.interactable = false;
						break;
					}
				}
				else
				{
					CheckForExtra(list, k, _division);
					break;
				}
			}
			if (list2.Count <= _leaderboardScores.Count)
			{
				for (int l = 0; l < list2.Count; l++)
				{
					_leaderboardScores[l].LoseGames.text = list2[l].lostGames.ToString();
					_leaderboardScores[l].PlayerName.text = list2[l].playerName.ToString();
					// The rank shown is the position within the division, not within the whole
					// list.
					_leaderboardScores[l].PlayerRank.text = (_currentlyViewingNumber + l).ToString();
					_leaderboardScores[l].WinGames.text = list2[l].winGames.ToString();
					_leaderboardScores[l].ELOScore.text = list2[l].elorank.ToString();
					_leaderboardScores[l].gameObject.SetActive(true);
				}
			}
			// Fewer matches than a page means the division has no more entries.
			if (list2.Count < _numbersListed)
			{
				_rightArrowBtn.interactable = false;
			}
		}
		// Applies to both branches: a whole list shorter than a page never has a second page.
		if (list.Count < _numbersListed)
		{
			_rightArrowBtn.interactable = false;
		}
	}

	/// <summary>
	/// Enables the right arrow only when the entry at index exists, belongs to the filter or the
	/// filter is ALL, and the page ends below _maxNumber; from rank 181, 181 + 19 = 200 fails the
	/// last test.
	/// </summary>
	private void CheckForExtra(List<PlayerProfileData.leaderboardInfo> locaList, int index, string filter)
	{
		if (locaList.Count > index && (filter == Language.Get(locaList[index].rankName.ToUpper()) || filter == "ALL") && _currentlyViewingNumber + _numbersListed - 1 < _maxNumber)
		{
			_rightArrowBtn.interactable = true;
		}
		else
		{
			_rightArrowBtn.interactable = false;
		}
	}

	/// <summary>
	/// Reads the large avatar's size and RGBA bytes into an uncompressed texture, then flips it
	/// because Unity texture rows start at the bottom; returns null when no size is available.
	/// </summary>
	protected Texture2D GetAvatar(CSteamID id)
	{
		int largeFriendAvatar = SteamFriends.GetLargeFriendAvatar(id);
		uint pnWidth;
		uint pnHeight;
		bool imageSize = SteamUtils.GetImageSize(largeFriendAvatar, out pnWidth, out pnHeight);
		if (imageSize && pnWidth > 0 && pnHeight > 0)
		{
			byte[] array = new byte[pnWidth * pnHeight * 100];
			Texture2D texture2D = new Texture2D((int)pnWidth, (int)pnHeight, TextureFormat.RGBA32, mipChain: false, linear: true);
			imageSize = SteamUtils.GetImageRGBA(largeFriendAvatar, array, (int)(pnWidth * pnHeight) * 100);
			if (imageSize)
			{
				texture2D.LoadRawTextureData(array);
				texture2D.Apply();
			}
			// When GetImageRGBA fails, the unfilled texture is still flipped and returned.
			return FlipTexture(texture2D);
		}
		Debug.Log("Couldn't get avatar.");
		return null;
	}

	protected Texture2D FlipTexture(Texture2D original)
	{
		// Copies pixel by pixel into a new texture, moving row j to row height - j - 1; with a
		// height of 4, row 0 becomes row 3.
		Texture2D texture2D = new Texture2D(original.width, original.height);
		int width = original.width;
		int height = original.height;
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				texture2D.SetPixel(i, height - j - 1, original.GetPixel(i, j));
			}
		}
		texture2D.Apply();
		return texture2D;
	}

	/// <summary>
	/// Polls up to tries times, 0.2 seconds apart, treating a handle of -1 as not yet available;
	/// any other handle ends the coroutine whether or not a sprite was made.
	/// </summary>
	protected IEnumerator TryToGetSteamPicture(float tries, CSteamID id)
	{
		int i = 0;
		while ((float)i < tries)
		{
			i++;
			int avatar = -1;
			avatar = SteamFriends.GetLargeFriendAvatar(id);
			if (avatar != -1)
			{
				Texture2D avatar2 = GetAvatar(id);
				if (avatar2 != null)
				{
					// A zero pivot anchors the sprite at its bottom-left corner.
					_infoSectionProfilePic.sprite = Sprite.Create(avatar2, new Rect(0f, 0f, avatar2.width, avatar2.height), default(Vector2));
				}
				yield break;
			}
			Debug.Log("Didnt find an image so ill keep trying " + (tries - (float)i) + " more times");
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// The download is started before the coroutine; a coroutine runs up to its first yield at
	/// once, so if LeaderboardRefreshing is already false the redraw happens inside this call.
	/// </summary>
	protected virtual void RefreshleaderboardWithSteam()
	{
		PlayerProfileData.Instance.RefreshScoreBoard();
		_loading = true;
		_leaderboardRefreshDownloadImage.gameObject.SetActive(true);
		_infoSectionProfilePic.StartCoroutine(RefreshWhenLeaderboardIsDownloaded());
	}

	private IEnumerator RefreshWhenLeaderboardIsDownloaded()
	{
		// Checked once a second, so the redraw can lag the download by up to a second.
		while (PlayerProfileData.Instance.LeaderboardRefreshing)
		{
			yield return new WaitForSeconds(1f);
		}
		RefreshLeaderboard();
		_loading = false;
		_leaderboardRefreshDownloadImage.gameObject.SetActive(false);
		// Returns the panel to the player's own data, which also rewires the tracked row's button.
		ChangeBackToOwnProfile();
	}
}
