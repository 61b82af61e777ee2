/*
 * Runs the spectator info panel inside the PlayerUI menu for a local observer. It builds one
 * SpectatorPlayerInfo row per game player, handles the observer hotkeys for showing the panel,
 * cycling vision and opening score windows, updates the game clock and keeps the shared background
 * opacity. It is a plain class, so its owner has to call Update each frame. For other view types
 * the constructor and Restart only hide the panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpectatorUI
{
    Transform _spectatorRoot;
    LayoutGroup _playerDetailsList;
    TextMeshProUGUI _timeLabel;

    Slider _opacitySlider;
    Image _backGround;
    List<SpectatorPlayerInfo> _spectatorPlayerInfos = new List<SpectatorPlayerInfo>();

    /// <summary>
    /// Static, so the chosen opacity carries over to new SpectatorUI instances; SpectatorPlayerInfo
    /// rows read half of it for their own backgrounds.
    /// </summary>
    public static float OpacityValue = 1f;

    public SpectatorUI()
    {
        _spectatorRoot = UIManager.Instance.ActivateMenu("PlayerUI", true).transform.Find("SpectatorInfoPanel");

        if(WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
        {
            _spectatorRoot.gameObject.SetActive(false);
            return;
        }
        _spectatorRoot.gameObject.SetActive(true);

        _playerDetailsList = _spectatorRoot.Find("PlayerDetailsList").GetComponent<LayoutGroup>();


        _opacitySlider = UIManager.Instance.FindSlider(_spectatorRoot.transform, "OpacitySlider");
        // Clearing first keeps a rebuilt SpectatorUI from stacking listeners on the same slider.
        _opacitySlider.onValueChanged.RemoveAllListeners();
        _opacitySlider.onValueChanged.AddListener(a => OpacityChanged());

        _backGround = _spectatorRoot.GetComponent<Image>();
        // Set after the listener is attached, so a stored opacity that differs from the slider's
        // value reaches the background through OpacityChanged.
        _opacitySlider.value = OpacityValue;

        foreach (var currPlayer in WarpartyPlayer.AllGamePlayers)
        {
            _spectatorPlayerInfos.Add(AddPlayer(currPlayer));
        }

        // Picks the panel background that matches the number of players.
        _spectatorRoot.GetComponent<SpectatorUIWindowDetails>().Init(WarpartyPlayer.AllGamePlayers.Count);
        _timeLabel = _spectatorRoot.transform.Find("GameClock").GetComponent<TextMeshProUGUI>();
    }

    public void Update()
    {
        if (WarpartyPlayer.Local == null || WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
            return;

        if (InputController.Instance.GetButtonDown("ObserverOpenStats"))
        {
            _spectatorRoot.gameObject.SetActive(!_spectatorRoot.gameObject.activeSelf);
        }

        if(InputController.Instance.GetButtonDown("ObserverCycleVision"))
        {
            // FindIndex gives -1 when no row holds vision, so cycling starts at the first row;
            // stepping past the last row returns vision to null. With three rows the order is
            // none, 0, 1, 2, none.
            int index = _spectatorPlayerInfos.FindIndex(e => e.AssignedPlayer == SpectatorDetails.CurrentVisionHolder);

            index++;
            if(index >= _spectatorPlayerInfos.Count)
            {
                SpectatorDetails.CurrentVisionHolder = null;
            }
            else
            {
                // Going through the toggle keeps the group's toggle state and the holder
                // consistent.
                _spectatorPlayerInfos[index].ToggleVision(true);
            }
        }

        if (InputController.Instance.GetButtonDown("ObserverScore"))
        {
            WarpartyPlayer.Local.OpenScoreWindow(string.Empty, ScoreWindow.ScoreWindowState.SCORE_STATE);
        }
        if (InputController.Instance.GetButtonDown("ObserverMilitary"))
        {
            WarpartyPlayer.Local.OpenScoreWindow(string.Empty, ScoreWindow.ScoreWindowState.MILITARY_STATE);
        }
        if (InputController.Instance.GetButtonDown("ObserverEconomy"))
        {
            WarpartyPlayer.Local.OpenScoreWindow(string.Empty, ScoreWindow.ScoreWindowState.ECONOMY_STATE);
        }
        if (InputController.Instance.GetButtonDown("ObserverBuildOrder"))
        {
            WarpartyPlayer.Local.OpenScoreWindow(string.Empty, ScoreWindow.ScoreWindowState.BUILD_ORDER);
        }
        if (InputController.Instance.GetButtonDown("ObserverGraphs"))
        {
            WarpartyPlayer.Local.OpenScoreWindow(string.Empty, ScoreWindow.ScoreWindowState.GRAPHS);
        }

        if (WarpartyPlayer.Local)
        {
            _timeLabel.text = WarpartyPlayer.Local.GetGameTime();
        }
    }

    void OpacityChanged()
    {
        // The slider value is used directly as this panel's alpha, while the rows use half of it.
        _backGround.color = new Color(_backGround.color.r, _backGround.color.g, _backGround.color.b, _opacitySlider.value);
        OpacityValue = _opacitySlider.value;
    }

    /// <summary>
    /// Rebuilds the player rows on an existing instance; the lookups are repeated because a
    /// constructor that hid the panel for a non-spectator never set them.
    /// </summary>
    public void Restart()
    {
        if (WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
        {
            _spectatorRoot.gameObject.SetActive(false);
            return;
        }

        if (_playerDetailsList == null)
            _playerDetailsList = _spectatorRoot.Find("PlayerDetailsList").GetComponent<LayoutGroup>();
        if (_timeLabel == null)
            _timeLabel = _spectatorRoot.transform.Find("GameClock").GetComponent<TextMeshProUGUI>();

        // Destroy the currently displayed ones
        for (int i = 0; i < _playerDetailsList.transform.childCount; i++)
        {
            // Destruction happens at frame end, so indexing children during the loop stays stable.
            Object.Destroy(_playerDetailsList.transform.GetChild(i).gameObject);
        }
        _spectatorPlayerInfos.Clear();

        _spectatorRoot.gameObject.SetActive(true);

        foreach (var currPlayer in WarpartyPlayer.AllGamePlayers)
        {
            _spectatorPlayerInfos.Add(AddPlayer(currPlayer));
        }
    }

    SpectatorPlayerInfo AddPlayer(WarpartyPlayer player)
    {
        // Loads the row prefab by resource path on each call; every row gets the list's
        // ToggleGroup so only one vision toggle can be on.
        GameObject tempEntity = Object.Instantiate(ResourceLoadHelper.Load("Prefabs/UI/Spectator/PlayerDetails")) as GameObject;

        var info = tempEntity.GetComponent<SpectatorPlayerInfo>();
        info.Init(player, _playerDetailsList.GetComponent<ToggleGroup>());

        tempEntity.transform.SetParent(_playerDetailsList.transform, false);

        return info;
    }

    /// <summary>
    /// Changes the active state only when it differs from the requested one.
    /// </summary>
    public void SetSpectatorUIActive(bool active)
    {
        if (_spectatorRoot.gameObject.activeSelf != active)
        {
            _spectatorRoot.gameObject.SetActive(active);
        }
    }
}
