/*
 * Plays a full-screen video clip from the streaming assets folder between stages of the game flow.
 * The constructor stores the clip, the optional subtitles and the optional next scene, shows the
 * loading window, subscribes to sceneLoaded and, two frames later, loads the video scene. The next
 * sceneLoaded event closes the loading window and calls Open, which builds the player and starts
 * playback. Update accepts a skip key after a short delay and shows subtitles one at a time. The
 * end of the clip or a skip then loads the campaign scene when a scene name was given, or
 * otherwise returns to a menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;

public class VideoWindow : UIWindow
{
    private string _videoClipPath = string.Empty;
    private string _sceneName = string.Empty;
    /// <summary>
    /// Seconds, of either unscaled time since Open or playback time, that must pass before a skip
    /// key is honored.
    /// </summary>
    private const float MINIMUM_TIME_BEFORE_SKIP = 2f;

    /// <summary>
    /// A non-empty sceneName marks the video as campaign, so finishing or skipping loads that scene
    /// instead of returning to the menu; a null subtitles list turns off subtitle handling in
    /// Update.
    /// </summary>
    public VideoWindow(string clippath, List<LevelType.Subtitles> subtitles = null, string sceneName = "", bool loadNextVideo = false)
    {
        GameState.loadNextMission = loadNextVideo;

        _videoClipPath = clippath;
        _sceneName = sceneName;
        _subtitlesList = subtitles;
        _isCampaign = sceneName != string.Empty;

        _hasSubtitles = (null != subtitles);

        VideoWindowOpen = true;
        if (!WindowManager.Instance.IsLoadingWindowVisible)
            WindowManager.Instance.OpenLoadingWindow();

        // Open is deferred until the next scene load completes, so the menu and player are built
        // after the VideoScene load started by DelayStartLoading.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        // delayed loading to prevent screen pops.
        LevelCoroutineHelper.BeginCoroutine(DelayStartLoading(loadNextVideo));
    }

    /// <summary>
    /// Static flag, true from construction until Close, that other code can read without a
    /// reference to the window.
    /// </summary>
    public static bool VideoWindowOpen { get; set; }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        // Unsubscribes first so later scene loads, such as the mission scene loaded after the
        // video, do not reopen this window.
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        WindowManager.Instance.CloseLoadingWindow();

        Open();
    }

    /// <summary>
    /// Leaves the game only when loadNextVideo is set and a local player exists, and does so before
    /// the scene load begins.
    /// </summary>
    private IEnumerator DelayStartLoading(bool loadNextVideo)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (loadNextVideo && WarpartyPlayer.Local)
            WarpartyPlayer.Local.LeaveGame();

        Master.LoadScene("VideoScene");
    }

    public override void Open()
    {
        base.Open();

        _menuRoot = UIManager.Instance.ActivateMenu("VideoWindow", true);

        if (SoundManager.Instance != null)
            SoundManager.Instance.MuteAllSoundEffects(true);

        // Subtitle text starts hidden and empty; StartSubtitle enables it for each entry's
        // duration.
        _subtitleText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "SubtitleText");
        _subtitleText.text = string.Empty;
        _subtitleText.enabled = false;
        Cursor.visible = false;

        TextMeshProUGUI skipText = UIManager.Instance.FindTextMeshProUGUI(_menuRoot.transform, "SkipText");

        if (skipText)
            skipText.text = Language.Get("PRESS_ANY_KEY_TO_SKIP");

        Image skipImage = UIManager.Instance.FindImage(_menuRoot.transform, "SkipImage");
        _skipBorder = UIManager.Instance.FindImage(_menuRoot.transform, "SkipBorder");

        if (skipImage && _skipBorder)
        {
            skipImage.gameObject.SetActive(false);
            _skipBorder.gameObject.SetActive(false);
        }

        // The skip prompt group is hidden now and shown again by DelayedActivate after
        // MINIMUM_TIME_BEFORE_SKIP seconds of scaled time.
        RectTransform skip = UIManager.Instance.FindUIElement<RectTransform>(_menuRoot.transform, "SkipObjects");
        skip.gameObject.SetActive(false);

        LevelCoroutineHelper.BeginCoroutine(DelayedActivate(MINIMUM_TIME_BEFORE_SKIP, skip.gameObject, true));

        // The player prefab is created once and parented to the menu root; frame-ready events are
        // enabled so that FrameReady can reveal the texture once decoding has produced frames.
        if (_videoPlayer == null)
        {
            GameObject prefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/VideoPlayer"), _menuRoot.transform) as GameObject;
            _videoPlayer = prefab.GetComponent<VideoPlayer>();
            _videoPlayer.sendFrameReadyEvents = true;
            _videoPlayer.frameReady += FrameReady;
            UIManager.Instance.FindRawImage(_menuRoot.transform, "VideoTexture").color = Color.black; //this will be set white when first frames are ready
        }

        if (_videoPlayer == null)
        {
            this.Close();
            return;
        }

        try
        {
            // The clip path is relative to the streaming assets folder and is played as a URL;
            // audio track 0 gets the saved voice volume and is routed to the prefab's AudioSource,
            // made fully 2D by a spatialBlend of 0.
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = Path.Combine(Application.streamingAssetsPath, _videoClipPath);
            _videoPlayer.targetCameraAlpha = 1;
            _videoPlayer.SetDirectAudioVolume(0, SettingsSave.Instance.voiceVolume);
            // loopPointReached fires when playback reaches the end of the clip, which drives
            // EndVideo.
            _videoPlayer.loopPointReached += this.EndVideo;
            _videoPlayer.GetComponent<AudioSource>().spatialBlend = 0.0f;
            _videoPlayer.SetTargetAudioSource(0, _videoPlayer.GetComponent<AudioSource>());
            _videoPlayer.Play();
        }
        catch(Exception e)
        {
            Debug.LogError(e);
            this.Close();
        }

        // Recorded after Play so that SkipTimePassed measures the delay in unscaled time from the
        // start of playback.
        videoStartTimestamp = Time.unscaledTime;
    }

    private void FrameReady(VideoPlayer source, long frameIdx)
    {
        Debug.Log("Frameready: " + frameIdx);
        // Frame indices 0 and 1 leave the texture black; from index 2 it turns white so the video
        // shows, and the handler removes itself and turns off frame events so it runs only once.
        if (frameIdx > 1)
        {
            UIManager.Instance.FindRawImage(_menuRoot.transform, "VideoTexture").color = Color.white;
            source.frameReady -= FrameReady;
            source.sendFrameReadyEvents = false;
        }
    }

    private IEnumerator DelayedActivate(float time, GameObject obj, bool activeState)
    {
        yield return new WaitForSeconds(time);
        obj.SetActive(activeState);
    }

    private void EndVideo(VideoPlayer vp)
    {
        // Unsubscribes before finishing so that a second end-of-clip event cannot start the
        // transition again.
        _videoPlayer.loopPointReached -= this.EndVideo;
        FinishVideo();
    }

    private void FinishVideo()
    {
        if (_isCampaign)
            OnStartMission(_sceneName);
        else
            backToMenu();

        // VideoPlaying is reset only when a main menu window instance exists.
        if (MainMenuWindow.instance != null)
            MainMenuWindow.VideoPlaying = false;
    }

    /// <summary>
    /// The game state changes while the loading window covers the screen. Campaign selection opens
    /// only in campaign mode with a profile that exists and is not the tutorial; every other case
    /// opens the main menu.
    /// </summary>
    protected void backToMenu()
    {
        WindowManager.Instance.OpenLoadingWindow();
        this.Close(); // close video window

        GameState.ChangeGameState(new MainMenuGameState());

        WindowManager.Instance.CloseActiveWindow(); // close loading screen

        //Return to campaign selection window
        if (GameState.campaignMode && PlayerProfileData.Instance != null && !PlayerProfileData.Instance.IsTutorial)
            WindowManager.Instance.OpenWindow(new CampaignSelectionWindow());
        //Return to main menu
        else
            WindowManager.Instance.OpenWindow(new MainMenuWindow());
    }

    private void OnStartMission(string sceneName)
    {
        // A scene that is not in the build settings shows a message window and falls back to the
        // menu instead of attempting the load.
        if (!Application.CanStreamedLevelBeLoaded(sceneName))
        {
            Debug.LogError("Scene " + sceneName + " is not in the build settings try to re add it if it gives problems");
            WindowManager.Instance.OpenWindow(new MessageWindow("Scene " + sceneName + " is not in the build settings", Language.Get("CONTINUE")));
            backToMenu();
            return;
        }

        WindowManager.Instance.OpenLoadingWindow(false, true);

        this.Close(); // close video window

        // When the settings manager instance exists, the next mission is readied through it;
        // otherwise the scene is loaded directly through the master object.
        if(WarpartyPUNGameSettingsManager.Instance)
        {
            WarpartyPUNGameSettingsManager.Instance.ReadyNextMission(sceneName);
        }
        else
        {
            GameState.master.LoadCampaignLevel(sceneName);
        }
    }

    public override void Update()
    {
        if (_videoPlayer != null)
        {
            // A skip takes the same campaign-or-menu branch as FinishVideo.
            if (SkipTimePassed()) //Small delay before allowing skipping.
            {
                if (SkipKeyDown())
                {
                    if (_isCampaign)
                        OnStartMission(_sceneName);
                    else
                        backToMenu();
                }
            }
        }
        else
            return;

        // Only one subtitle shows at a time, because _SubPlaying blocks new coroutines until the
        // current one ends and advances _currentIndex. For example, with entries starting at 1s
        // and 4s and the first lasting 5s, the second starts only at 6s.
        if (_hasSubtitles && !_SubPlaying)
        {
            if(_currentIndex < _subtitlesList.Count)
            {
                LevelType.Subtitles currentSub = _subtitlesList[_currentIndex];

                // startTime is compared with the playback position in seconds, so subtitles follow
                // the video itself rather than the time the window has been open.
                if (currentSub.startTime <= _videoPlayer.time)
                    GameState.master.StartCoroutine(StartSubtitle(_subtitlesList[_currentIndex].subtitle, _subtitlesList[_currentIndex].duration));
            }
        }
    }

    /// <summary>
    /// Any key or mouse button press counts, except that a press of joystick buttons 0 through 6 in
    /// the same frame cancels the skip.
    /// </summary>
    private bool SkipKeyDown()
    {
        return (Input.anyKeyDown
            && !Input.GetKeyDown(KeyCode.JoystickButton0)
            && !Input.GetKeyDown(KeyCode.JoystickButton1)
            && !Input.GetKeyDown(KeyCode.JoystickButton2)
            && !Input.GetKeyDown(KeyCode.JoystickButton3)
            && !Input.GetKeyDown(KeyCode.JoystickButton4)
            && !Input.GetKeyDown(KeyCode.JoystickButton5)
            && !Input.GetKeyDown(KeyCode.JoystickButton6));
    }

    /// <summary>
    /// Either clock unlocks skipping; for example, if playback stalls at 0.5s, more than two
    /// unscaled seconds after Open still allows a skip.
    /// </summary>
    private bool SkipTimePassed()
    {
        //Small delay before allowing skipping.
        return (Time.unscaledTime - videoStartTimestamp) > MINIMUM_TIME_BEFORE_SKIP || (null != _videoPlayer && _videoPlayer.time > MINIMUM_TIME_BEFORE_SKIP);
    }

    /// <summary>
    /// Shows the localized text from the Sheet2 table for the given number of seconds, then hides
    /// it and moves to the next entry; the flag is set first so that Update cannot start a
    /// duplicate.
    /// </summary>
    private IEnumerator StartSubtitle(string text, float duration)
    {
        _SubPlaying = true;
        _subtitleText.enabled = true;
        _subtitleText.text = Language.Get(text, "Sheet2");

        yield return new WaitForSeconds(duration);

        _subtitleText.enabled = false;
        _currentIndex++;
        _SubPlaying = false;
    }

    /// <summary>
    /// Reverses Open: clears the static flag, restores the cursor and sound effects, deactivates
    /// the menu, and releases the player's render texture before destroying the player.
    /// </summary>
    public override void Close()
    {
        VideoWindowOpen = false;
        base.Close();
        Cursor.visible = true;
        _menuRoot = UIManager.Instance.ActivateMenu("VideoWindow", false);

        if (SoundManager.Instance != null)
            SoundManager.Instance.MuteAllSoundEffects(false);

        _subtitleText.StopAllCoroutines();
        
        _videoPlayer.Stop();
        _videoPlayer.targetCameraAlpha = 0f;
        _videoPlayer.targetTexture.Release();

        UnityEngine.Object.Destroy(_videoPlayer.gameObject);
    }

    private VideoPlayer _videoPlayer = null;
    private GameObject _menuRoot = null;
    private bool _isCampaign = false;
    private TextMeshProUGUI _subtitleText;
    private List<LevelType.Subtitles> _subtitlesList;
    private bool _hasSubtitles = false;
    /// <summary>
    /// Index of the next subtitle to show; it advances only when a subtitle finishes.
    /// </summary>
    private int _currentIndex = 0;
    /// <summary>
    /// True while a StartSubtitle coroutine is showing text.
    /// </summary>
    private bool _SubPlaying = false;
    private LevelType _leveltype;

    private Image _skipBorder;
    private float videoStartTimestamp;
}
