/*
 * Shows the post-match rank screen: the Elo score and its change, the rank badge, a progress bar
 * and the player's Steam avatar. Open finds the menu widgets and compares CurrentRank with OldRank
 * from PlayerProfileData to choose a same-rank or rank-change mode. It then sets the bar's
 * starting fill and computes endValue. Update runs every frame and eases the bar toward its
 * target. On a rank change it first runs the bar to full or empty, resets it, shows the promoted
 * or demoted label and cross-fades the old badge into the new one. Close removes the button
 * listeners and resets the animation flags.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class PromotionWindow : UIWindow
{
    private GameObject _menuRoot;
    private Button QuitButton;
    private Button ScoreboardButton;

    private Text _rank;
    private Text _yourEloScoreText;
    private Text _eloChange;
    private Image _profilePic;
    private Image _progressbar;
    private Image _oldRankImage;
    private Image _newRankImage;
    /// <summary>
    /// Badges are matched to ranks by GameObject name against the upper-cased rank enum name, so
    /// the order of this list carries no meaning.
    /// </summary>
    List<Image> _badges = new List<Image>();

    /// <summary>
    /// Target fill in 0..1: the score's position in its 100-point band, or ELOScore/1000 at
    /// Gonsteel. It is set in Open and read in every Update.
    /// </summary>
    private float endValue;
    /// <summary>
    /// Multiplier on Time.deltaTime in each Lerp; the first phase of a rank change doubles it.
    /// </summary>
    private float fillSpeed = 1;

    private ScoreWindow _scoreWindow;

    /// <summary>
    /// True when the rank changed; it selects the two-phase animation in Update.
    /// </summary>
    private bool _promotion;
    /// <summary>
    /// Once set during a rank change, Update cross-fades the badges every frame. Update itself
    /// never clears it.
    /// </summary>
    private bool _barFull;

    /// <summary>
    /// False when LastEloPointsExtra is negative; it decides whether the bar grows or shrinks.
    /// </summary>
    private bool _won = true;
    /// <summary>
    /// During a rank change, true while the bar is still running to full or empty, before it resets
    /// for the new rank.
    /// </summary>
    private bool firstBar = true;

    public PromotionWindow(bool promotion, ScoreWindow scoreWindow)
    {
        // _scoreWindow must be assigned before Open, because Open wires the scoreboard button from
        // it.
        _scoreWindow = scoreWindow;
        Open();
    }

    public override void Open()
    {
        base.Open();
        // ActivateMenu returns the menu root, and every widget lookup below searches under it.
        _menuRoot = UIManager.Instance.ActivateMenu("RankScreen", true);
        QuitButton = UIManager.Instance.FindButton(_menuRoot.transform, "QuitButton");
        QuitButton.onClick.AddListener(Quit);
        ScoreboardButton = UIManager.Instance.FindButton(_menuRoot.transform, "ScoreboardButton");

        // Without a score window the scoreboard button gets no listener.
        if (_scoreWindow != null)
        {
            // Sets ObserverClose before reopening the score window, then closes this screen; Quit
            // sets the same flag to false instead.
            ScoreboardButton.onClick.AddListener(delegate {
                _scoreWindow.ObserverClose = true;
                _scoreWindow.Open();
                Close();
            });
        }

        _rank = UIManager.Instance.FindText(_menuRoot.transform, "RankText");
        _yourEloScoreText = UIManager.Instance.FindText(_menuRoot.transform, "YourEloScore");
        _eloChange = UIManager.Instance.FindText(_menuRoot.transform, "EloChangeScore");

        // These names must equal the upper-cased rank enum names for the matching loops below to
        // find a badge.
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

        _profilePic = UIManager.Instance.FindImage(_menuRoot.transform, "ProfilePicture");
        _progressbar = UIManager.Instance.FindImage(_menuRoot.transform, "FillBarFilling");
        // The coroutine is hosted by the profile picture image and polls Steam up to 10 times, 0.2
        // s apart.
        _profilePic.StartCoroutine(TryToGetSteamPicture(10, SteamUser.GetSteamID()));

        // Same rank: only the matching badge is shown, fully opaque, and the bar later moves
        // straight to endValue.
        if (PlayerProfileData.Instance.CurrentRank == PlayerProfileData.Instance.OldRank)
        {
            _promotion = false;

            for (int i = 0; i < _badges.Count; i++)
            {
                if (_badges[i].name == PlayerProfileData.Instance.CurrentRank.ToString().ToUpper())
                {
                    Color color = _badges[i].color;

                    color.a = 1.0f;
                    _badges[i].color = color;
                    _badges[i].gameObject.SetActive(true);
                }
                else
                {
                    _badges[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            _promotion = true;
            // Every badge is hidden first. Then the new badge is shown transparent and the old one
            // opaque, so Update can fade between them. Both ranks need a badge, because Update
            // reads both images' colors.
            for (int i = 0; i < _badges.Count; i++)
            {
                _badges[i].gameObject.SetActive(false);
                if (_badges[i].name == PlayerProfileData.Instance.CurrentRank.ToString().ToUpper())
                {
                    _newRankImage = _badges[i];

                    Color color = _newRankImage.color;

                    color.a = 0.0f;
                    _newRankImage.color = color;
                    _newRankImage.gameObject.SetActive(true);
                }
                if (_badges[i].name == PlayerProfileData.Instance.OldRank.ToString().ToUpper())
                {
                    _oldRankImage = _badges[i];
                    _oldRankImage.gameObject.SetActive(true);

                    Color color = _oldRankImage.color;

                    color.a = 1.0f;
                    _oldRankImage.color = color;
                    _oldRankImage.gameObject.SetActive(true);
                }
            }

            // Both labels stay hidden until the first animation phase ends in Update.
            UIManager.Instance.FindText(_menuRoot.transform, "PromotedText").gameObject.SetActive(false);
            UIManager.Instance.FindText(_menuRoot.transform, "DemotedText").gameObject.SetActive(false);

            // The start fill is the pre-match score's place in its 100-point band. A promotion to
            // 215 after +30 gives (215-30)%100/100 = 0.85, and the bar runs up to full. A demotion
            // to 185 after -30 gives (185+30)%100/100 = 0.15, and the bar drains to empty.
            if (PlayerProfileData.Instance.CurrentRank > PlayerProfileData.Instance.OldRank)
                _progressbar.fillAmount = (PlayerProfileData.Instance.ELOScore - Mathf.Abs(PlayerProfileData.Instance.LastEloPointsExtra)) % 100 / 100f;
            else
                _progressbar.fillAmount = (PlayerProfileData.Instance.ELOScore + Mathf.Abs(PlayerProfileData.Instance.LastEloPointsExtra)) % 100 / 100f;

            // Restarts the rank-change animation at its first phase.
            firstBar = true;
        }
        _yourEloScoreText.text = PlayerProfileData.Instance.ELOScore.ToString();

        _eloChange.text = PlayerProfileData.Instance.LastEloPointsExtra.ToString();
        // On a loss in the same-rank case the bar starts full and falls to endValue.
        if (PlayerProfileData.Instance.LastEloPointsExtra < 0)
        {
            if (!_promotion)
                _progressbar.fillAmount = 1f;
            _won = false;
        }

        // The upper-cased rank name also serves as the localization key.
        _rank.text = Language.Get(PlayerProfileData.Instance.CurrentRank.ToString().ToUpper()).ToUpper();
        // For example, an ELOScore of 1237 gives 37/100 = 0.37.
        endValue = (PlayerProfileData.Instance.ELOScore % 100f) / 100f;
        _barFull = false;

        // At Gonsteel the bar shows the score over 1000 instead of a 100-point band; for example,
        // 850 gives 0.85.
        if (PlayerProfileData.Instance.CurrentRank == PlayerProfileData.rank.Gonsteel)
            endValue = (PlayerProfileData.Instance.ELOScore) / 1000f;
    }


    /// <summary>
    /// Lerp with a per-frame factor closes a fixed fraction of the remaining gap each frame, so it
    /// slows as it nears the target. For that reason each branch stops within a 0.01 margin instead
    /// of waiting for an exact hit.
    /// </summary>
    public override void Update()
    {
        if (_promotion)
        {
            // Second phase: the bar moves from its reset value toward endValue while the badges
            // fade.
            if (!firstBar)
            {
                if (_won)
                {
                    if (_progressbar != null && _progressbar.fillAmount < endValue - 0.01f)
                    {
                        _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, endValue, Time.deltaTime * fillSpeed);
                    }
                    else
                    {
                        _barFull = true;
                    }
                }
                else
                {
                    if (_progressbar != null && _progressbar.fillAmount > endValue + 0.01f)
                    {
                        _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, endValue, Time.deltaTime * fillSpeed);
                    }
                    else
                    {
                        _barFull = true;
                    }
                }

                // Each frame moves the alpha a fraction of the remaining way, so the fade eases
                // out and keeps running for as long as the window is open.
                if (_promotion && _barFull)
                {
                    Color oldColor = _oldRankImage.color;

                    oldColor.a = Mathf.Lerp(oldColor.a, 0, Time.deltaTime * fillSpeed);
                    _oldRankImage.color = oldColor;


                    Color newColor = _newRankImage.color;

                    newColor.a = Mathf.Lerp(newColor.a, 1, Time.deltaTime * fillSpeed);
                    _newRankImage.color = newColor;
                }
            }
            else
            {
                // First phase of a win: the bar fills at double speed until 0.95, which counts as
                // full, then resets to 0 for the new band.
                if (_won)
                {
                    if (_progressbar != null && _progressbar.fillAmount < 0.95f)
                    {
                        _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, 1, Time.deltaTime * fillSpeed * 2);
                    }
                    else
                    {
                        // Setting _barFull here starts the badge fade on the next frame, alongside
                        // the bar's second run.
                        firstBar = false;
                        _progressbar.fillAmount = 0;
                        UIManager.Instance.FindText(_menuRoot.transform, "PromotedText").gameObject.SetActive(true);
                        UIManager.Instance.FindText(_menuRoot.transform, "DemotedText").gameObject.SetActive(false);
                        _barFull = true;
                    }
                }
                else
                {
                    // First phase of a loss: the bar drains to 0.01, then refills to 1, so the
                    // second phase falls to endValue in the lower band.
                    if (_progressbar != null && _progressbar.fillAmount > 0.01)
                    {
                        _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, 0, Time.deltaTime * fillSpeed * 2);
                    }
                    else
                    {
                        firstBar = false;
                        _progressbar.fillAmount = 1f;
                        UIManager.Instance.FindText(_menuRoot.transform, "PromotedText").gameObject.SetActive(false);
                        UIManager.Instance.FindText(_menuRoot.transform, "DemotedText").gameObject.SetActive(true);
                        _barFull = true;
                    }
                }
            }
        }
        else
        {
            // Same rank: there is a single phase, and the badges do not change.
            if (_won)
            {
                if (_progressbar != null && _progressbar.fillAmount < endValue - 0.01f)
                {
                    _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, endValue, Time.deltaTime * fillSpeed);
                }
            }
            else
            {
                if (_progressbar != null && _progressbar.fillAmount > endValue + 0.01f)
                {
                    _progressbar.fillAmount = Mathf.Lerp(_progressbar.fillAmount, endValue, Time.deltaTime * fillSpeed);
                }
            }
        }
    }
    /// <summary>
    /// Resetting the flags here means a later Open starts again from the first phase.
    /// </summary>
    public override void Close()
    {
        base.Close();
        UIManager.Instance.ActivateMenu("RankScreen", false);
        QuitButton.onClick.RemoveAllListeners();
        ScoreboardButton.onClick.RemoveAllListeners();
        UIManager.Instance.FindText(_menuRoot.transform, "PromotedText").gameObject.SetActive(false);
        UIManager.Instance.FindText(_menuRoot.transform, "DemotedText").gameObject.SetActive(false);

        _promotion = false;
        _barFull = false;
        firstBar = true;
    }

    /// <summary>
    /// Reads the large Steam avatar into an RGBA32 texture. A failed or zero-size GetImageSize
    /// returns null. If GetImageRGBA fails, the texture is still flipped and returned without pixel
    /// data. The flip is needed because Steam's rows run top to bottom, while Texture2D rows start
    /// at the bottom.
    /// </summary>
    private Texture2D GetAvatar(CSteamID id)
    {
        int winningAvatar = SteamFriends.GetLargeFriendAvatar(id);
        uint width;
        uint height;

        bool isValid = SteamUtils.GetImageSize(winningAvatar, out width, out height);
        if (isValid && width > 0 && height > 0)
        {
            byte[] avatar = new byte[width * height * 4 * 25];

            Texture2D returnTexture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
            isValid = SteamUtils.GetImageRGBA(winningAvatar, avatar, (int)(width * height * 4 * 25));

            if (isValid)
            {
                returnTexture.LoadRawTextureData(avatar);
                returnTexture.Apply();
            }
            return FlipTexture(returnTexture);
        }
        else
        {
            Debug.LogError("Couldn't get avatar.");
            return null;
        }
    }
    /// <summary>
    /// Returns a flipped texture for Steam Avatars (for Y axis)
    /// </summary>
    private Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);

        int xN = original.width;
        int yN = original.height;

        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                // Row j moves to yN - j - 1: with a height of 184, row 0 lands on 183 and row 183
                // on 0.
                flipped.SetPixel(i, yN - j - 1, original.GetPixel(i, j));
            }
        }
        flipped.Apply();

        return flipped;
    }
    /// <summary>
    /// GetLargeFriendAvatar returns -1 while Steam is still loading the avatar, so the loop waits
    /// 0.2 s between attempts. With 10 tries it gives up silently after about 2 s. Once a handle
    /// arrives it stops, even if GetAvatar then returns null.
    /// </summary>
    private IEnumerator TryToGetSteamPicture(float tries, CSteamID id)
    {
        int i = 0;
        while (i < tries)
        {
            i++;
            int avatar = -1;
            avatar = SteamFriends.GetLargeFriendAvatar(id);
            if (avatar != -1)
            {
                Texture2D tex = GetAvatar(id);

                if (tex != null)
                    _profilePic.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2());
                yield break;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Closes this screen and leaves the match by marking the local player disconnected. On the
    /// server, players on other teams are set victorious and the local player's team is defeated.
    /// If there is no local player, or it has no HumanPlayer, the method returns right after
    /// closing.
    /// </summary>
    private void Quit()
    {
        if (_scoreWindow != null)
            _scoreWindow.ObserverClose = false;
        Close();
        if (!WarpartyPlayer.Local)
        {
            return;
        }
        var localHumanPlayer = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
        if (localHumanPlayer == null)
        {
            return;
        }
        localHumanPlayer.eCurrentVictoryState = WarpartyPlayer.VictoryState.VS_Disconnected;
        int myTeamID = localHumanPlayer.iTeamID;
        if (WarpartyNetworkBehaviour.isServer)
        {
            foreach (WarpartyPlayer allGamePlayer in WarpartyPlayer.AllGamePlayers)
            {
                if (allGamePlayer.iTeamID != myTeamID)
                {
                    allGamePlayer.SetVictorious();
                    continue;
                }
                allGamePlayer.HasBeenDefeated(loading: false);
            }
        }
        if (_scoreWindow != null)
        {
            _scoreWindow.Close();
        }
        // The score menu is deactivated directly, whether or not a score window was passed in.
        UIManager.Instance.ActivateMenu("ScoreWindow", state: false);
        WarpartyPlayer.Local.GetComponent<HumanPlayer>().DelayedGoToMenu();
    }
}
