/*
 * Runs a two-player king-of-the-hill match in which each player's score counts down and the first
 * to reach zero wins. Start sets starting scores, finds the score labels under the player UI,
 * picks the two non-spectating players and subscribes to shrine capture and loss events. Those
 * events set which player owns the shrine. On the server, Update removes points on a fixed
 * interval, subtracting more from the shrine owner, and settles the match at zero. Every instance
 * redraws both scores each frame, and OnDestroy undoes the subscriptions and the UI changes.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Photon.Realtime;

public class KingOfTheHill : MonoBehaviour
{
    /// <summary>
    /// Taken from both players on each tick when neither owns the shrine.
    /// </summary>
    public int RegularPointDeduction = 1;
    /// <summary>
    /// Taken from the owner alone on each tick, so holding the shrine brings that player to zero
    /// faster: from 1000 at 2 per tick takes 500 ticks.
    /// </summary>
    public int ShrineOwnedPointDeduction = 2;
    public int StartingPoints = 1000;
    public float TimeBetweenPointDeductions = 1.0f;

    private float _timer;

    private TextMeshProUGUI _localPlayerScore;
    private TextMeshProUGUI _enemyPlayerScore;

    private Transform _KotHUI;

    private WarpartyPlayer _playerOne;
    private WarpartyPlayer _playerTwo;

    private void Start()
    {
        // Loaded games keep their saved scores instead of being reset.
        if (!GameState.loadFromSave)
        {
            // Set initial points
            foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
            {
                player.KingOfTheHillPointValue = StartingPoints;
            }
        }

        Transform ui = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;

        _KotHUI = ui.transform.Find("TopUIPanel").Find("KingOfTheHill");
        _KotHUI.gameObject.SetActive(true);
        _localPlayerScore = _KotHUI.Find("KingOfTheHillInfo").Find("Local").GetComponent<TextMeshProUGUI>();
        _enemyPlayerScore = _KotHUI.Find("KingOfTheHillInfo").Find("Enemy").GetComponent<TextMeshProUGUI>();

        // KotH will only ever have two players
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Spectating)
            {
                continue;
            }

            // The first non-spectating player fills _playerOne; any later one is written to
            // _playerTwo.
            if (_playerOne)
            {
                _playerTwo = player;
            }
            else
            {
                _playerOne = player;
            }
        }

        ShrineCaptureLogic.NotifyWhenShrineIsCaptured.AddListener(ShrineCaptured);
        ShrineCaptureLogic.NotifyWhenShrineIsLost.AddListener(ShrineLost);
    }

    public void ShrineCaptured(ShrineCaptureLogic shrine, WarpartyPlayer player)
    {
        // Any capturing player other than _playerOne is treated as _playerTwo.
        if (player == _playerOne)
        {
            _playerOne.OwnsKotHShrine = true;
            _playerTwo.OwnsKotHShrine = false;
        }
        else
        {
            _playerOne.OwnsKotHShrine = false;
            _playerTwo.OwnsKotHShrine = true;
        }
    }

    public void ShrineLost(ShrineCaptureLogic shrine, WarpartyPlayer player)
    {
        _playerOne.OwnsKotHShrine = false;
        _playerTwo.OwnsKotHShrine = false;
    }

    private void Update()
    {
        if (WarpartyNetworkBehaviour.isServer)
        {
            // Scoring pauses while the loading window shows and stops once player one is no longer
            // playing.
            if (!WindowManager.Instance.IsLoadingWindowVisible && _playerOne.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing)
            {
                _timer += Time.deltaTime;

                if (_timer > TimeBetweenPointDeductions)
                {
                    // Resetting to zero drops the overshoot, so each tick comes slightly later
                    // than TimeBetweenPointDeductions.
                    _timer = 0;

                    // Take away points; the shrine owner counts down faster

                    if (_playerOne.OwnsKotHShrine)
                    {
                        _playerOne.KingOfTheHillPointValue -= ShrineOwnedPointDeduction;
                    }
                    else if (_playerTwo.OwnsKotHShrine)
                    {
                        _playerTwo.KingOfTheHillPointValue -= ShrineOwnedPointDeduction;
                    }
                    else
                    {
                        _playerOne.KingOfTheHillPointValue -= RegularPointDeduction;
                        _playerTwo.KingOfTheHillPointValue -= RegularPointDeduction;
                    }

                    // Clamping keeps a score from going below zero, so the display stops at zero.
                    _playerOne.KingOfTheHillPointValue = _playerOne.KingOfTheHillPointValue > 0 ? _playerOne.KingOfTheHillPointValue : 0;
                    _playerTwo.KingOfTheHillPointValue = _playerTwo.KingOfTheHillPointValue > 0 ? _playerTwo.KingOfTheHillPointValue : 0;

                    // Reaching zero is a win for that player; both checks run, so a tie on the
                    // same tick triggers both blocks.
                    if (_playerOne.KingOfTheHillPointValue <= 0)
                    {
                        _playerOne.SetVictorious();
                        _playerTwo.MarkThisPlayerDefeated();
                    }

                    if (_playerTwo.KingOfTheHillPointValue <= 0)
                    {
                        _playerTwo.SetVictorious();
                        _playerOne.MarkThisPlayerDefeated();
                    }
                }
            }
        }

        // The Local label always shows player one and the Enemy label player two, each tinted with
        // that player's colour as a rich-text tag.
        _localPlayerScore.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(_playerOne.cPlayerColor) + ">" + _playerOne.KingOfTheHillPointValue + "</color>";
        _enemyPlayerScore.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(_playerTwo.cPlayerColor) + ">" + _playerTwo.KingOfTheHillPointValue + "</color>";
    }

    protected void OnDestroy()
    {
        // The shrine events are static, so listeners are removed here to keep them from calling a
        // destroyed component.
        ShrineCaptureLogic.NotifyWhenShrineIsCaptured.RemoveListener(ShrineCaptured);
        ShrineCaptureLogic.NotifyWhenShrineIsLost.RemoveListener(ShrineLost);

        _localPlayerScore.text = string.Empty;
        _enemyPlayerScore.text = string.Empty;

        this._KotHUI.gameObject.SetActive(false);
    }
}
