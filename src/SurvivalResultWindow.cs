/*
 * Shows the end-of-run survival results and then hands control back to a score window. Building
 * the window opens it at once: Open finds the "SurvivalResultScreen" root, hides the console
 * panel, fills the PC panel with time, reached wave and score, saves the wave and asks for a
 * leaderboard refresh. Open then starts two coroutines, one that loads the local Steam avatar and
 * one that waits for the refresh before showing the rank badge. Close hides the root and reopens
 * the score window. The static Shown flag is true from a successful Open until Close.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalResultWindow : UIWindow
{
    /// <summary>
    /// Reopened by Close; may be null, in which case nothing follows this window.
    /// </summary>
    private ScoreWindow _scoreWindow;
    private Transform _window;
    /// <summary>
    /// Time.time at which WaitForRankLoad began polling; used with MaxWaitTime as a timeout.
    /// </summary>
    private float _startWaitTime = 0;
    private const float MaxWaitTime = 5;
    /// <summary>
    /// Set only after the window root is found, so a failed lookup leaves it unchanged.
    /// </summary>
    public static bool Shown;

    public SurvivalResultWindow(ScoreWindow scoreWindow)
    {
        _scoreWindow = scoreWindow;
        ShowHand = true;
        Open();
    }
    
    public override void Open()
    {
        base.Open();
        _window = UIManager.Instance.FindWindowRoot("SurvivalResultScreen");
        // Without the root there is nothing to fill, so Shown stays false and no coroutines start.
        if(!_window) return;
        var pcVersion = UIManager.Instance.FindUIElement<RectTransform>(_window, "PCVersion");
        var consoleVersion = UIManager.Instance.FindUIElement<RectTransform>(_window, "ConsoleVersion");
        if (consoleVersion)
        {
            consoleVersion.gameObject.SetActive(false);
        }
        // Only the PC panel is filled; every lookup below searches inside it.
        var panel = pcVersion;
        Shown = true;
        var button = UIManager.Instance.FindButton(panel, "ScoreboardButton");
        if(button)
        {
            button.onClick.RemoveAllListeners();
            // Old listeners are removed first so that repeated Opens don't stack several Close
            // calls on one click.
            button.onClick.AddListener(Close);
            SetHighlightedGameObject(panel.gameObject, button.gameObject);
        }
        
        var timeText = UIManager.Instance.FindText(panel, "TimeText");
        if(timeText)
        {
            // SetEndTime both records the end time and returns the text shown here.
            timeText.text = WarpartyPlayer.Local.SetEndTime();
        }
        var reachedWaveText = UIManager.Instance.FindText(panel, "ReachedWaveText");
        var reachedWave = SurvivalAIPlayer.SurvivalAI.WaveCounter;
        if (reachedWaveText)
        {
            reachedWaveText.text = $"{reachedWave}";
        }
        var scoreText = UIManager.Instance.FindText(panel, "ScoreText");
        var score = SurvivalAIPlayer.SurvivalAI.GetFinalScore();
        if(scoreText)
        {
            scoreText.text = $"{score}";
        }
        // The reached wave is the run's leaderboard score (the best one is kept by SaveSurvivalScore).
        // The refresh begins before WaitForRankLoad starts, so its wait sees the refreshing flag.
        SurvivalPlayerProfileData.Instance.SaveSurvivalScore(reachedWave);
        SurvivalPlayerProfileData.Instance.RefreshSurvivalScoreBoard();
        var pic = UIManager.Instance.FindImage(panel, "ProfilePicture");
        if (pic)
        {
            // The root is activated only inside WaitForRankLoad, which starts only when the
            // profile picture image exists.
            LevelCoroutineHelper.BeginCoroutine(TryToGetSteamPicture(pic, 10,  Steamworks.SteamUser.GetSteamID()));
            LevelCoroutineHelper.BeginCoroutine(WaitForRankLoad());
        }
    }

    /// <summary>
    /// Polls once per frame until the leaderboard refresh ends or MaxWaitTime passes, then shows
    /// the root and the badge for the player's rank. For example, polling that starts at time 10
    /// ends once time exceeds 15, even if the refresh is still running.
    /// </summary>
    private IEnumerator WaitForRankLoad()
    {
        _startWaitTime = Time.time;
        while (SurvivalPlayerProfileData.Instance.SurvivalLeaderboardRefreshing && Time.time - _startWaitTime <= MaxWaitTime)
        {
            yield return null;
        }
        _window.gameObject.SetActive(true);
        var badgeHolder = UIManager.Instance.FindUIElement<RectTransform>(_window, "Panels");
        if (badgeHolder)
        {
            var rank = SurvivalPlayerProfileData.Instance.SurvivalRank;
            // Exactly the child whose name equals the rank's text in upper case stays active; a
            // rank printing as "Gold" keeps only "GOLD". If no child matches, every badge is
            // hidden.
            foreach (Transform child in badgeHolder.transform)
            {
                child.gameObject.SetActive(child.name == rank.ToString().ToUpper());
            }
        }
    }

    public override void Close()
    {
        // The root is hidden separately, and the score window opens only after this window is
        // closed.
        base.Close();
        if(_window)
        {
            _window.gameObject.SetActive(false);
        }
        if(_scoreWindow != null)
            _scoreWindow.Open();
        Shown = false;
    }
    
    
    //Steam pfps

    IEnumerator TryToGetSteamPicture(Image pic, float tries, Steamworks.CSteamID id)
    {
        // Retries every 0.2 seconds, so 10 tries span about 2 seconds. A handle of -1 counts as
        // not ready yet; any other value ends the loop, whether or not a texture results.
        for(int i = 0; i < tries; i++)
        {
            int i_Avatar = -1;
            i_Avatar = Steamworks.SteamFriends.GetLargeFriendAvatar(id);
            if(i_Avatar != -1)
            {
                // Get the Avatar
                Texture2D t_Avatar = GetAvatar(id);
                if(t_Avatar != null)
                {
                    //Assign it to our image
                    pic.sprite = Sprite.Create(t_Avatar, new Rect(0, 0, t_Avatar.width, t_Avatar.height), new Vector2());
                }
                yield break;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
    /// <summary>
    /// Builds a texture from the avatar image data, or returns null after logging if the size is
    /// unknown or zero. If the RGBA copy fails, the texture is still flipped and returned, without
    /// the loaded data.
    /// </summary>
    private Texture2D GetAvatar(Steamworks.CSteamID id)
    {
        int i_Avatar = Steamworks.SteamFriends.GetLargeFriendAvatar(id);

        uint ImageWidth;
        uint ImageHeight;
        bool success = Steamworks.SteamUtils.GetImageSize(i_Avatar, out ImageWidth, out ImageHeight);

        if(success && ImageWidth > 0 && ImageHeight > 0)
        {
            byte[] Image = new byte[ImageWidth * ImageHeight * 4 * 25]; 
            Texture2D returnTexture = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, true);
            success = Steamworks.SteamUtils.GetImageRGBA(i_Avatar, Image, (int)(ImageWidth * ImageHeight * 4 * 25));
            if(success)
            {
                returnTexture.LoadRawTextureData(Image);
                returnTexture.Apply();
            }

            // The raw rows are loaded as if row 0 were the bottom, so FlipTexture turns the
            // picture the right way up.
            return FlipTexture(returnTexture);
        }
        Debug.LogError("Couldn't get avatar.");
        return null;
    }

    /// <summary>
    /// Mirrors rows vertically into a new texture: pixel (i, j) goes to (i, height - j - 1), so
    /// with height 64, row 0 becomes row 63. The copy uses the default texture format.
    /// </summary>
    private Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width,original.height);

        int xN = original.width;
        int yN = original.height;


        for (int i=0;i<xN;i++)
        {
            for (int j=0;j<yN;j++)
            {
                flipped.SetPixel(i,yN-j-1, original.GetPixel(i,j));
            }
        }
        flipped.Apply();

        return flipped;
    }
}
