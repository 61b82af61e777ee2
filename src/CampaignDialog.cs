/*
 * Plays a scripted series of dialog lines. They start once, from a trigger collider (enter, exit
 * or stay, per TriggerType) or from TriggerDialog. Each frame Update checks that this dialog has
 * started, holds the shared static slot and the player is still playing. It then runs either
 * RegularDialogUpdate, which shows timed lines in a fading box, or CutsceneDialogUpdate, which
 * fades to black, moves the game camera along CameraLocation and lets a click or Space skip lines.
 * The static fields are shared by every instance and keep other dialogs waiting while one plays;
 * InstantStop frees the slot at once. Start must run first, because it finds the widgets, overlay
 * and voice source the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BoxCollider))]
[Serializable]
public class CampaignDialog : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: with CurrentlyPlayingDialog they tell Update which dialog owns the
    /// screen. CampaignDialogManager resets them in its Start.
    /// </summary>
    public static bool IsPlayingDialog;
    public static bool IsPlayingCutsceneDialog;
    public static bool IsFading;
    public static CampaignDialog CurrentlyPlayingDialog;

    private List<CampaignActionTrigger> _allTriggers;

    public bool IsCutsceneDialog;
    public List<CutsceneCameraPositions> CameraLocation;

    [SerializeField]
    public OnTriggerType TriggerType;
    [SerializeField]
    public List<CampaignDialogItem> DialogItems;
    [SerializeField]
    public List<CampaignActionTrigger> ActionToTriggerOnStart = new List<CampaignActionTrigger>();
    [SerializeField]
    public List<CampaignActionTrigger> ActionToTriggerOnEnd = new List<CampaignActionTrigger>();

    /// <summary>
    /// Index of the line being shown. DialogItems.Count means the dialog ended normally, and Count
    /// + 1 means InstantStop cut it off.
    /// </summary>
    private int currentDialogIndex;
    public bool fadingInOut;
    public float FadeSpeed = 1f;

    private GameObject menuRoot;
    private GameObject dialog;
    private CanvasGroup dialogCanvasGroup;

    private Image portrait;
    private TextMeshProUGUI label;

    private Image blackScreen;
    private float _alpha;

    /// <summary>
    /// Set once when the dialog starts, and nothing in this class sets it back to false, so each
    /// instance plays once.
    /// </summary>
    private bool HasEnteredTrigger;

    private float dialogTimer;
    /// <summary>
    /// Last line whose per-line action ran, so that action fires once even though the Delay check
    /// passes every frame.
    /// </summary>
    private int _triggeredActionDialogIndex = -1;
    /// <summary>
    /// One-way latch. Once set, Update returns at its first check, and only the first of
    /// HideMessage and FinishDialog can fire the end actions.
    /// </summary>
    private bool _stopShowingDialog;
    /// <summary>
    /// True while StartCutsceneDialog fades to black; CutsceneDialogUpdate holds the camera path
    /// until it clears.
    /// </summary>
    private bool _isFadingToBlack;

    /// <summary>
    /// Stays null until a cutscene starts, which is how CutsceneDialogUpdate and InstantStop tell
    /// whether one has begun.
    /// </summary>
    private Transform _originalLocation;
    private Vector3 _originalPosition;
    private Quaternion _originalRotation;

    [HideInInspector]
    public List<CampaignActionTrigger> AllTriggers
    {
        get
        {
            // Built on first read from the lists as they are then, so later edits to them are not
            // reflected. It holds one per-line entry for every item, including null ones.
            if (_allTriggers == null)
            {
                _allTriggers = new List<CampaignActionTrigger>();
                _allTriggers.AddRange(ActionToTriggerOnStart);
                _allTriggers.AddRange(ActionToTriggerOnEnd);
                foreach (CampaignDialogItem dialogItem in DialogItems)
                {
                    _allTriggers.Add(dialogItem.ActionToTriggerOnDialog);
                }
            }
            return _allTriggers;
        }
    }

    private AudioSource _dialogVoicelineSource;

    private bool _startCutSceneFading;

    private bool StartCutsceneFading
    {
        get => _startCutSceneFading;
        set
        {
            // Mirrored into the static IsFading so other code can see that a dialog fade is
            // running.
            _startCutSceneFading = value;
            IsFading = value;
        }
    }

    private void Start()
    {
        // Every dialog reuses a single shared object named CampaignDialogSource, so stopping its
        // AudioSource cuts off any dialog's voice line.
        GameObject dialogSource = GameObject.Find("CampaignDialogSource");
        if (dialogSource)
        {
            _dialogVoicelineSource = dialogSource.GetComponent<AudioSource>();
        }
        else
        {
            dialogSource = new GameObject();
            dialogSource.name = "CampaignDialogSource";
            _dialogVoicelineSource = dialogSource.AddComponent<AudioSource>();
        }

        FetchBlackScreenFader();
        blackScreen.color = new Color(0f, 0f, 0f, 0f);

        if (IsCutsceneDialog)
        {
            menuRoot = UIManager.Instance.ActivateMenu("DialogWindowCutscene", true);
        }
        else
        {
            menuRoot = UIManager.Instance.ActivateMenu("DialogWindowStandard", true);
        }

        dialog = menuRoot.transform.FindDeepChild("Dialog").gameObject;

        dialog.SetActive(false);

        dialogCanvasGroup = dialog.GetComponent<CanvasGroup>();

        portrait = dialog.transform.Find("Portrait").GetComponent<Image>();
        label = dialog.transform.FindDeepChild("TextMeshPro").GetComponent<TextMeshProUGUI>();
        label.font = Data.UISettings.fontAsset;

        StartCutsceneFading = false;
    }

    private IEnumerator StartCutsceneDialog()
    {
        // Blocks a second start while a fade is already running.
        if (StartCutsceneFading)
        {
            yield break;
        }
        _isFadingToBlack = true;

        StartCutsceneFading = true;
        InputController.Instance.AllowInput = false;
        PlayerUI.Instance.ToggleVisibility(false);
        CampaignObjectiveWindow.Instance.Hide();
        Cursor.visible = false;

        // The transform also marks the cutscene as started; its pose is copied for the restore in
        // FinishDialog.
        _originalLocation = GameCamera.Instance.transform;
        _originalPosition = _originalLocation.position;
        _originalRotation = _originalLocation.rotation;

        StartCutsceneFading = true;
        // The fade takes about 1/FadeSpeed seconds: at FadeSpeed 2, roughly half a second.
        _alpha = 0f;
        while (_alpha < 1f)
        {
            blackScreen.color = new Color(0f, 0f, 0f, _alpha);
            _alpha += Time.deltaTime * FadeSpeed;
            yield return null;
        }

        // The game camera is disabled so it doesn't fight the path that CutsceneDialogUpdate
        // writes to its transform.
        GameCamera.Instance.Disabled = true;

        dialogTimer = 0f;
        // The first line appears while the screen is fully black.
        ShowMessage(DialogItems[currentDialogIndex]);
        _isFadingToBlack = false;

        while (_alpha > 0f)
        {
            blackScreen.color = new Color(0f, 0f, 0f, _alpha);
            _alpha -= Time.deltaTime * FadeSpeed;
            yield return null;
        }
        _alpha = 0f;
        blackScreen.color = new Color(0f, 0f, 0f, _alpha);

        StartCutsceneFading = false;
    }

    private IEnumerator FinishDialog()
    {
        // Leaves at once if a fade is running. CutsceneDialogUpdate clears the flag before calling
        // this at a natural end, because its StopAllCoroutines would leave it stuck.
        if (StartCutsceneFading)
        {
            yield break;
        }
        StartCutsceneFading = true;

        bool stopped = _stopShowingDialog;
        _stopShowingDialog = true;
        // The end actions fire only when this call sets the latch and the dialog ran to Count.
        // After InstantStop the index is Count + 1, so they don't fire twice.
        if (!stopped && currentDialogIndex == DialogItems.Count)
        {
            TriggerOnEndAction();
        }

        _alpha = 0f;
        while (_alpha < 1f)
        {
            blackScreen.color = new Color(0f, 0f, 0f, _alpha);
            // The dialog box fades out as the black overlay fades in.
            dialogCanvasGroup.alpha = 1 - _alpha;
            _alpha += Time.deltaTime * FadeSpeed;
            yield return null;
        }

        _alpha = 1f;
        dialog.SetActive(false);
        GameCamera.Instance.Disabled = false;
        // The saved pose is put back while the screen is black, so the player doesn't see the
        // jump.
        if (_originalLocation)
        {
            GameCamera.Instance.transform.position = _originalPosition;
            GameCamera.Instance.transform.rotation = _originalRotation;
        }

        _alpha = 1f;
        while (_alpha > 0f)
        {
            blackScreen.color = new Color(0f, 0f, 0f, _alpha);
            _alpha -= Time.deltaTime * FadeSpeed;
            yield return null;
        }
        _alpha = 0f;

        StartCutsceneFading = false;
        Cursor.visible = true;
        InputController.Instance.AllowInput = true;
        PlayerUI.Instance.ToggleVisibility(true);
        CampaignObjectiveWindow.Instance.Show();
        IsPlayingCutsceneDialog = false;
        CurrentlyPlayingDialog = null;

        dialogCanvasGroup.alpha = 0f;
        dialog.SetActive(false);
    }

    private IEnumerator FadeIn()
    {
        fadingInOut = true;

        while (dialogCanvasGroup.alpha < 1f)
        {
            if (!dialogCanvasGroup.gameObject.activeSelf)
            {
                dialogCanvasGroup.gameObject.SetActive(true);
            }

            // Alpha rises by 1/messageFadeInTime per second. With 0.5 s the rate is 2 per second,
            // so it reaches full in about half a second.
            dialogCanvasGroup.alpha += Time.deltaTime * (1f / Data.UISettings.messageFadeInTime);
            yield return null;
        }

        dialogCanvasGroup.alpha = 1f;
        fadingInOut = false;
    }

    private IEnumerator FadeOut()
    {
        fadingInOut = true;

        while (dialogCanvasGroup.alpha > 0f)
        {
            dialogCanvasGroup.alpha -= Time.deltaTime * (1f / Data.UISettings.messageFadeOutTime);
            yield return null;
        }

        dialogCanvasGroup.alpha = 0f;
        dialog.SetActive(false);
        fadingInOut = false;
    }

    private void FetchBlackScreenFader()
    {
        GameObject menu = UIManager.Instance.FindMenu("FadeToBlack");
        if (menu != null)
        {
            blackScreen = menu.GetComponent<Image>();
        }
    }

    public void ShowMessage(CampaignDialogItem item)
    {
        // Shows nothing when the message is empty, or when a fixed duration is used and it is zero
        // or less.
        if (!item.UsesDurationPerCharacter && item.Duration <= 0f || string.IsNullOrEmpty(item.Message))
        {
            return;
        }

        dialog.SetActive(true);

        // The first portrait whose speaker matches is used; with no match the previous sprite
        // stays.
        foreach (UISettings.Portrait portraitObj in Data.UISettings.portraits)
        {
            if (portraitObj.speaker == item.Speaker)
            {
                portrait.sprite = portraitObj.image;
                break;
            }
        }

        label.text = Language.Get(item.Message);

        if (_dialogVoicelineSource != null)
        {
            // Any earlier line is stopped first, so voice lines never overlap.
            _dialogVoicelineSource.Stop();

            if (item.DialogAudio && SettingsSave.Instance.soundEnabled)
            {
                _dialogVoicelineSource.PlayOneShot(item.DialogAudio, SettingsSave.Instance.DialogVolumeFactor);
            }
        }

        StopCoroutine(FadeOut());
        StopCoroutine(FadeIn());

        LevelCoroutineHelper.BeginCoroutine(FadeIn());
    }

    public void HideMessage()
    {
        // Same latch as in FinishDialog: end actions fire once, and only at a natural end.
        bool stopped = _stopShowingDialog;
        _stopShowingDialog = true;
        if (!stopped && currentDialogIndex == DialogItems.Count)
        {
            TriggerOnEndAction();
        }

        StopCoroutine(FadeOut());
        StopCoroutine(FadeIn());

        LevelCoroutineHelper.BeginCoroutine(FadeOut());
    }

    public void InstantStop()
    {
        // Ignores every dialog but the one currently holding the shared slot.
        if (CurrentlyPlayingDialog != this)
        {
            return;
        }

        StopAllCoroutines();

        // Past Count, so the latch checks elsewhere skip the end actions, which run directly
        // below.
        currentDialogIndex = DialogItems.Count + 1;
        if (_dialogVoicelineSource != null)
        {
            _dialogVoicelineSource.Stop();
        }
        TriggerOnEndAction();

        dialogCanvasGroup.alpha = 0f;
        fadingInOut = false;
        dialog.SetActive(false);

        // A cutscene cut off here gives back the screen, camera, input, cursor and player UI that
        // its stopped fades would have given back.
        if (IsCutsceneDialog && _originalLocation)
        {
            StartCutsceneFading = false;
            blackScreen.color = new Color(0f, 0f, 0f, 0f);
            GameCamera.Instance.Disabled = false;
            GameCamera.Instance.transform.position = _originalPosition;
            GameCamera.Instance.transform.rotation = _originalRotation;
            Cursor.visible = true;
            InputController.Instance.AllowInput = true;
            PlayerUI.Instance.ToggleVisibility(true);
            CampaignObjectiveWindow.Instance.Show();
        }

        if (CurrentlyPlayingDialog == this)
        {
            IsPlayingCutsceneDialog = false;
            CurrentlyPlayingDialog = null;
            IsPlayingDialog = false;
        }
    }

    private void TriggerOnStartAction()
    {
        // Before a cutscene dialog, the local player's AI units lose their queued attack targets.
        if (IsCutsceneDialog && WarpartyPlayer.Local != null)
        {
            List<BaseEntity> entities = LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local);
            foreach (BaseEntity entity in entities)
            {
                if (entity.HasAIBehaviour)
                {
                    entity.AIBehaviour.AttackSequenceTargets = new List<EntityAiBehaviour.SequenceCommands>();
                    if (entity.AIBehaviour.IsMoving)
                    {
                        // A moving unit is halted by ordering it to its own position.
                        entity.AIBehaviour.HandleMoveCommand(entity.transform.position, true);
                    }
                }
            }
        }
        if (ActionToTriggerOnStart == null)
        {
            return;
        }
        foreach (CampaignActionTrigger actionTrigger in ActionToTriggerOnStart)
        {
            if (actionTrigger)
            {
                actionTrigger.ExecuteAction();
            }
        }
    }

    private void TriggerOnEndAction()
    {
        if (ActionToTriggerOnEnd == null)
        {
            return;
        }
        foreach (CampaignActionTrigger actionTrigger in ActionToTriggerOnEnd)
        {
            actionTrigger.ExecuteAction();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Each trigger callback answers only to its configured TriggerType, and any collider
        // counts.
        if (TriggerType != OnTriggerType.TT_TriggerEnter)
        {
            return;
        }

        // Starts only once and only while lines remain; Update then plays the lines.
        if (!HasEnteredTrigger && currentDialogIndex < DialogItems.Count)
        {
            HasEnteredTrigger = true;
            currentDialogIndex = 0;

            TriggerOnStartAction();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (TriggerType != OnTriggerType.TT_TriggerExit)
        {
            return;
        }

        if (!HasEnteredTrigger && currentDialogIndex < DialogItems.Count)
        {
            HasEnteredTrigger = true;
            currentDialogIndex = 0;

            TriggerOnStartAction();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (TriggerType != OnTriggerType.TT_TriggerStay)
        {
            return;
        }

        if (!HasEnteredTrigger && currentDialogIndex < DialogItems.Count)
        {
            HasEnteredTrigger = true;
            currentDialogIndex = 0;

            TriggerOnStartAction();
        }
    }

    private void RegularDialogUpdate()
    {
        // Waits until the game settings have loaded, no restart is under way and no loading screen
        // is showing.
        if (WarpartyPUNGameSettingsManager.Instance == null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || WarpartyPUNGameSettingsManager.Instance.IsRestarting || LoadingWindow.IsShowingLoadingScreen)
        {
            return;
        }

        // On the first call it claims the shared slot and shows the current line.
        if (!IsPlayingDialog)
        {
            CurrentlyPlayingDialog = this;
            IsPlayingDialog = true;
            IsPlayingCutsceneDialog = false;
            ShowMessage(DialogItems[currentDialogIndex]);
            dialogTimer = 0f;
        }

        if (currentDialogIndex >= DialogItems.Count)
        {
            CurrentlyPlayingDialog = null;
            IsPlayingDialog = false;
            IsPlayingCutsceneDialog = false;
            HideMessage();
            return;
        }

        dialogTimer += Time.deltaTime;
        // Delay only gates the line's trigger action, which runs once for its line.
        if (dialogTimer >= DialogItems[currentDialogIndex].Delay)
        {
            if (DialogItems[currentDialogIndex].ActionToTriggerOnDialog != null && _triggeredActionDialogIndex != currentDialogIndex)
            {
                _triggeredActionDialogIndex = currentDialogIndex;
                DialogItems[currentDialogIndex].ActionToTriggerOnDialog.ExecuteAction();
            }
            // Duration is counted from the line's start, not from its Delay. With Delay 1 and a
            // 30-character message, the action fires at 1 s and the next line comes at 3 s, or
            // later if the voice is still playing.
            if (dialogTimer >= DialogItems[currentDialogIndex].GetDuration())
            {
                // A line does not advance while its voice clip is still playing.
                if (_dialogVoicelineSource == null || !_dialogVoicelineSource.isPlaying)
                {
                    dialogTimer = 0f;
                    currentDialogIndex++;
                    if (currentDialogIndex >= DialogItems.Count)
                    {
                        CurrentlyPlayingDialog = null;
                        IsPlayingDialog = false;
                        IsPlayingCutsceneDialog = false;
                        StopAllCoroutines();
                        HideMessage();
                        return;
                    }
                    ShowMessage(DialogItems[currentDialogIndex]);
                }
            }
        }
    }

    private int _currentPositionInCutscene;
    private float _timeSinceLastPosition;
    private float _currentCutsceneProgress;

    private void CutsceneDialogUpdate()
    {
        // Starts the cutscene. StartCutsceneDialog sets _originalLocation before its first yield,
        // so this runs only on the first frame.
        if (_originalLocation == null)
        {
            CurrentlyPlayingDialog = this;
            IsPlayingDialog = false;
            IsPlayingCutsceneDialog = true;
            StopAllCoroutines();

            StartCoroutine(StartCutsceneDialog());
        }

        if (currentDialogIndex >= DialogItems.Count)
        {
            CurrentlyPlayingDialog = null;
            IsPlayingDialog = false;
            IsPlayingCutsceneDialog = false;
            StopAllCoroutines();
            StartCoroutine(FinishDialog());
            return;
        }

        if (WarpartyPUNGameSettingsManager.Instance == null || WarpartyPUNGameSettingsManager.Instance.IsRestarting || LoadingWindow.IsShowingLoadingScreen)
        {
            return;
        }

        // The camera path moves only once the fade to black is over, and stops after the last
        // location.
        if (CameraLocation.Count > _currentPositionInCutscene && !_isFadingToBlack)
        {
            PlayerUI.Instance.ToggleVisibility(false);
            _timeSinceLastPosition += Time.deltaTime;
            if (CameraLocation.Count > 1)
            {
                // After TimeUntilLocationReach seconds the path moves on to the next location.
                if (_timeSinceLastPosition > CameraLocation[_currentPositionInCutscene].TimeUntilLocationReach)
                {
                    _currentPositionInCutscene++;
                    _currentCutsceneProgress = 0;
                    _timeSinceLastPosition = 0;
                }
                else
                {
                    // Progress is elapsed time over the segment's time: 1 s into a 4 s segment
                    // gives 0.25.
                    _currentCutsceneProgress = _timeSinceLastPosition / CameraLocation[_currentPositionInCutscene].TimeUntilLocationReach;
                    // The first segment starts from the camera's current pose, read again every
                    // frame.
                    GameCamera.Instance.transform.position = Vector3.Lerp(_currentPositionInCutscene != 0 ? CameraLocation[_currentPositionInCutscene - 1].Location.position : GameCamera.Instance.transform.position, CameraLocation[_currentPositionInCutscene].Location.position, _currentCutsceneProgress);
                    GameCamera.Instance.transform.rotation = Quaternion.Lerp(_currentPositionInCutscene != 0 ? CameraLocation[_currentPositionInCutscene - 1].Location.rotation : GameCamera.Instance.transform.rotation, CameraLocation[_currentPositionInCutscene].Location.rotation, _currentCutsceneProgress);
                }
            }
            else
            {
                // With one location the camera is placed there directly.
                GameCamera.Instance.transform.position = CameraLocation[_currentPositionInCutscene].Location.position;
                GameCamera.Instance.transform.rotation = CameraLocation[_currentPositionInCutscene].Location.rotation;
            }
        }

        if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
        {
            // Skipping is ignored while a fade is running.
            if (!StartCutsceneFading)
            {
                dialogTimer = 0f;
                currentDialogIndex++;
                if (currentDialogIndex >= DialogItems.Count)
                {
                    StopAllCoroutines();
                    StartCoroutine(FinishDialog());
                    return;
                }
                ShowMessage(DialogItems[currentDialogIndex]);
            }
        }

        dialogTimer += Time.deltaTime;
        // Same timing rules as in RegularDialogUpdate.
        if (dialogTimer >= DialogItems[currentDialogIndex].Delay)
        {
            if (DialogItems[currentDialogIndex].ActionToTriggerOnDialog != null && _triggeredActionDialogIndex != currentDialogIndex)
            {
                _triggeredActionDialogIndex = currentDialogIndex;
                DialogItems[currentDialogIndex].ActionToTriggerOnDialog.ExecuteAction();
            }
            if (dialogTimer >= DialogItems[currentDialogIndex].GetDuration())
            {
                if (_dialogVoicelineSource == null || !_dialogVoicelineSource.isPlaying)
                {
                    dialogTimer = 0f;
                    currentDialogIndex++;
                    if (currentDialogIndex >= DialogItems.Count)
                    {
                        CurrentlyPlayingDialog = null;
                        IsPlayingDialog = false;
                        StopAllCoroutines();
                        // A fade stopped here cannot clear its flag, and FinishDialog would leave at once.
                        StartCutsceneFading = false;
                        StartCoroutine(FinishDialog());
                        return;
                    }
                    ShowMessage(DialogItems[currentDialogIndex]);
                }
            }
        }
    }

    private void Update()
    {
        // Gates in order: started and not latched, the shared slot free or held by this dialog,
        // lines left, and the local player still playing.
        if (_stopShowingDialog || !HasEnteredTrigger)
        {
            return;
        }

        if (IsPlayingCutsceneDialog || IsPlayingDialog)
        {
            if (CurrentlyPlayingDialog != null && this != CurrentlyPlayingDialog)
            {
                return;
            }
        }

        if (currentDialogIndex >= DialogItems.Count)
        {
            return;
        }

        if (WarpartyPlayer.Local == null || WarpartyPlayer.Local.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            // Once the player has won or lost or has gone, the box is faded out, which also sets
            // the latch.
            HideMessage();
            return;
        }

        if (IsCutsceneDialog)
        {
            CutsceneDialogUpdate();
            return;
        }

        RegularDialogUpdate();
    }

    public void TriggerDialog()
    {
        // The same start rules as the trigger callbacks, except that it first cuts off whichever
        // dialog is playing.
        if (!HasEnteredTrigger && currentDialogIndex < DialogItems.Count)
        {
            if (CurrentlyPlayingDialog != null)
            {
                CurrentlyPlayingDialog.InstantStop();
            }
            HasEnteredTrigger = true;
            currentDialogIndex = 0;

            TriggerOnStartAction();
        }
    }
}
