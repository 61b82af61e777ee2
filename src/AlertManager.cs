/*
 * Shows on-screen alert messages from a fixed table of per-type settings, and keeps a short stack
 * of them alive and arranged. ShowAlert looks up the shared AlertMessageData for a type and skips
 * it if a single-instance alert of that type is already showing. Otherwise it instantiates the
 * alert prefab, initialises it, trims the stack and adds it. Alerts that carry a location are also
 * recorded on their shared data entry and flagged on the minimap. Update fades, expires and
 * restacks the messages; other code has to call it every frame, because this is a plain class and
 * Unity does not call it.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class AlertManager
{
    private const float DISTANCE_TO_IGNORE_INTERVAL_RESTRICTIONS = 50;
    /// <summary>
    /// Seconds a message stays before it may be removed; it is also the base of the fade
    /// computation in Update.
    /// </summary>
    private const float ALERT_MESSAGE_LIFETIME = 5;
    /// <summary>
    /// Anchored position of the newest message; older ones are stacked upward from here in steps of
    /// MESSAGE_OFFSET.
    /// </summary>
    private static readonly Vector2 BASE_MESSAGE_POSITION = new Vector2(10, 25);
    private static readonly Vector2 MESSAGE_OFFSET = new Vector2(0, 25);
    public int AmountOfStackedMessaged = 3;

    /// <summary>
    /// Each value maps to one static AlertMessageData entry through AlertType2Object; values are
    /// numbered from 0 in declaration order.
    /// </summary>
    public enum AlertType
    {
        UnderAttack = 0,
        MaxPopulationReached,
        FarmHasDepleted,
        FarmNearDepletion,
        CrystalNearDepletion,
        BuildingFinished,
        Finished,
        UpgradeFinished,
        PlayerDefeated,
        NeedMoreResources,
        CannotBuildOnLocation,
        NotEnoughPower,
        PowerInUse,
        PowerCoolingDown,
        OtherPowerBeingAimed,
        ChieftainIsDead,
        ShrineBeingCaptured,
        ShrineCaptured,
        ShrineLost,
        PlayerDisconnected,
        PlayerUpgraded,
        TooManySequenceCommands,
        CannotUsePowerHere,
        MaxAmountConstructed,
        MaxAmountOfHousesReached,
        HeroIsInDanger,
        HeroHasFallen,
        InvalidTarget

    }
    /// <summary>
    /// Divisor of the fade: alpha reaches 1 when elapsed time equals ALERT_MESSAGE_LIFETIME minus
    /// this value, which is 2 seconds with the defaults.
    /// </summary>
    public float StartFadeoutAfterSeconds = 3;
    /// <summary>
    /// Prefab loaded by Initialize and cloned for every shown alert.
    /// </summary>
    private GameObject _alertMessage;
    /// <summary>
    /// Live messages, oldest first; the last entry is drawn at BASE_MESSAGE_POSITION.
    /// </summary>
    private List<AlertMessage> activeAlertMessages = new List<AlertMessage>();
    private bool _initialized;
    #region Singleton management

    private static AlertManager alertManager = null;

    /// <summary>
    /// static singleton class
    /// </summary>
    public static AlertManager Instance
    {
        get
        {
            if (alertManager == null)
                alertManager = new AlertManager();

            return alertManager;
        }
    }

    #endregion
    #region Alert messages
    /// <summary>
    /// Entries are shared static objects, so the LastTimeUsed, timeLocations and lastLocation
    /// values written by ShowAlert collect across every alert of the same type. The delay of 15
    /// keeps an under-attack message on screen until 15 seconds have passed instead of the usual 5.
    /// Entries that omit the flag allow several copies on screen at once.
    /// </summary>
    static readonly AlertMessageData _underAttack = new AlertMessageData("UNDERATTACK_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, canHaveMultipleInstances: false, delayTime: 15);
    static readonly AlertMessageData _maxPopulationReached = new AlertMessageData("MAXPOPULATION_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, canHaveMultipleInstances: false);
    static readonly AlertMessageData _farmHasDepleted = new AlertMessageData("FARMDEPLETED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _needMoreResources = new AlertMessageData("NEEDMORERESOURCES_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _buildingFinished = new AlertMessageData("BUILDINGFINISHED_ALERT_MESSAGE", AlertMessageData.ColorType.Default, false);
    static readonly AlertMessageData _upgradeFinished = new AlertMessageData("UPGRADEFINISHED_ALERT_MESSAGE", AlertMessageData.ColorType.Default);
    static readonly AlertMessageData _finished = new AlertMessageData("FINISHED_ALERT_MESSAGE", AlertMessageData.ColorType.Default);
    static readonly AlertMessageData _playerDefeated = new AlertMessageData("PLAYERDEFEATED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning);
    static readonly AlertMessageData _farmNearDepletion = new AlertMessageData("FARMNEARDEPLETION_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _crystalNearDepletion = new AlertMessageData("CRYSTALNEARDEPLETION_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _cannotBuildHere = new AlertMessageData("CANNOTBUILD_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _notEnoughPower = new AlertMessageData("NOTENOUGHPOWER_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _powerInUse = new AlertMessageData("POWERINUSE_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _powerCoolingDown = new AlertMessageData("POWERCOOLINGDOWN_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _otherPowerBeingAimed = new AlertMessageData("OTHERPOWERBEINGAIMED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _chieftainIsDead = new AlertMessageData("CHIEFTAINISDEAD_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _shrineBeingCaptured = new AlertMessageData("SHRINEBEINGCAPTURED_ALERT_MESSAGE", AlertMessageData.ColorType.Default, false);
    static readonly AlertMessageData _shrineCaptured = new AlertMessageData("SHRINECAPTURED_ALERT_MESSAGE", AlertMessageData.ColorType.Default, false);
    static readonly AlertMessageData _shrineLost = new AlertMessageData("SHRINELOST_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _playerDisconnected = new AlertMessageData("PLAYERDISCONNECTED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning);
    static readonly AlertMessageData _playerUpgraded = new AlertMessageData("PLAYERUPGRADED_ALERT_MESSAGE", AlertMessageData.ColorType.Default);
    static readonly AlertMessageData _tooManySequenceCommands = new AlertMessageData("TOOMANYSEQUENCECOMMANDS_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _cannotUsePowerHere = new AlertMessageData("CANNOTUSEPOWERHERE_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _maxAmountConstructed = new AlertMessageData("MAXAMOUNTCONSTRUCTED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _maxAmountOfHousesReached = new AlertMessageData("MAXAMOUNTOFHOUSESREACHED_ALERT_MESSAGE", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _heroIsInDanger = new AlertMessageData("HERO_IS_IN_DANGER", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _heroHasFallen = new AlertMessageData("HERO_HAS_FALLEN", AlertMessageData.ColorType.Warning, false);
    static readonly AlertMessageData _invalidTarget = new AlertMessageData("INVALID_TARGET", AlertMessageData.ColorType.Warning, false);

    /// <summary>
    /// Returns the shared settings for a type; an unmapped value logs an error and yields null,
    /// which ShowAlert treats as nothing to show.
    /// </summary>
    public static AlertMessageData AlertType2Object(AlertType alertType)
    {
        switch (alertType)
        {
            case AlertType.UnderAttack:
                return _underAttack;
            case AlertType.MaxPopulationReached:
                return _maxPopulationReached;
            case AlertType.FarmHasDepleted:
                return _farmHasDepleted;
            case AlertType.FarmNearDepletion:
                return _farmNearDepletion;
            case AlertType.CrystalNearDepletion:
                return _crystalNearDepletion;
            case AlertType.BuildingFinished:
                return _buildingFinished;
            case AlertType.UpgradeFinished:
                return _upgradeFinished;
            case AlertType.Finished:
                return _finished;
            case AlertType.PlayerDefeated:
                return _playerDefeated;
            case AlertType.NeedMoreResources:
                return _needMoreResources;
            case AlertType.CannotBuildOnLocation:
                return _cannotBuildHere;
            case AlertType.NotEnoughPower:
                return _notEnoughPower;
            case AlertType.PowerInUse:
                return _powerInUse;
            case AlertType.PowerCoolingDown:
                return _powerCoolingDown;
            case AlertType.OtherPowerBeingAimed:
                return _otherPowerBeingAimed;
            case AlertType.ChieftainIsDead:
                return _chieftainIsDead;
            case AlertType.ShrineBeingCaptured:
                return _shrineBeingCaptured;
            case AlertType.ShrineCaptured:
                return _shrineCaptured;
            case AlertType.ShrineLost:
                return _shrineLost;
            case AlertType.PlayerDisconnected:
                return _playerDisconnected;
            case AlertType.PlayerUpgraded:
                return _playerUpgraded;
            case AlertType.TooManySequenceCommands:
                return _tooManySequenceCommands;
            case AlertType.CannotUsePowerHere:
                return _cannotUsePowerHere;
            case AlertType.MaxAmountConstructed:
                return _maxAmountConstructed;
            case AlertType.MaxAmountOfHousesReached:
                return _maxAmountOfHousesReached;
            case AlertType.HeroIsInDanger:
                return _heroIsInDanger;
            case AlertType.HeroHasFallen:
                return _heroHasFallen;
            case AlertType.InvalidTarget:
                return _invalidTarget;
            default:
                Debug.LogError("Could not find Alert Type with ID " + alertType);
                return null;
        }
    }
    #endregion
    public AlertManager()
    {
    }

    /// <summary>
    /// ShowAlert calls this itself on first use, so an explicit call only moves the prefab load
    /// earlier.
    /// </summary>
    public void Initialize()
    {
        _initialized = true;
        _alertMessage = Resources.Load<GameObject>("Prefabs/UI/AlertMessage");
    }

    /// <summary>
    /// When a location is given, the alert position is recorded and a flare is placed on the
    /// minimap; playerName and extraMessage fill the [Player] and [Extra] tags of the localised
    /// text.
    /// </summary>
    public void ShowAlert(AlertType alertType, Vector3? location = null, string playerName = "", string extraMessage = "")
    {
        if (!_initialized) { Initialize(); }

        // A type whose data disallows multiple instances is dropped while one copy is still
        // listed, so repeated alerts of that type do not stack; nothing is recorded for a dropped
        // alert.
        for (int i = 0; i < activeAlertMessages.Count; i++)
        {
            if (!activeAlertMessages[i].CanHaveMultipleInstances && activeAlertMessages[i].AlertType == alertType)
            {
                return;
            }
        }

        GameObject goAlertMessage = GameObject.Instantiate(_alertMessage);
        if (goAlertMessage == null) { return; }

        AlertMessage alertMessage = goAlertMessage.GetComponent<AlertMessage>();
        if (alertMessage == null) { return; }
        AlertMessageData data = AlertType2Object(alertType);

        if(data == null)
        {
            return;
        }
        // Init must run before UpdatePosition, because Init fetches the RectTransform that
        // UpdatePosition writes to.
        alertMessage.Init(data.Message, data.colorType, alertType, data.CanHaveMultipleInstances, data.DelayTime, playerName, extraMessage);

        // Stamped in real time, which time scale does not affect, unlike the per-message timer,
        // which adds scaled frame time.
        data.LastTimeUsed = Time.realtimeSinceStartup;


        // The newest message starts at the base position; Update then shifts every message by its
        // distance from the end of the list.
        alertMessage.UpdatePosition(BASE_MESSAGE_POSITION);

        // Trims to three before adding, so at most four messages are listed at once: with four
        // active, the oldest is destroyed and the new one brings the count back to four. The test
        // on the oldest entry uses Unity's object check, which also covers messages already
        // destroyed elsewhere.
        while (activeAlertMessages.Count > 3)
        {
            if (activeAlertMessages[0])
                GameObject.Destroy(activeAlertMessages[0].gameObject);
            activeAlertMessages.RemoveAt(0);
        }
        activeAlertMessages.Add(alertMessage);
        // Only located alerts are recorded; the shared entry's TimeLocation list gains one item
        // per located alert of that type.
        if (location != null)
        {
            data.timeLocations.Add(new AlertMessageData.TimeLocation(Time.realtimeSinceStartup,location));
            data.lastLocation = location;
            // The flare is skipped when the camera has no minimap handler; its second argument is
            // true only for UnderAttack.
            if (GameCamera.Instance.oMinimapHandler)
            {
                if (alertType == AlertType.UnderAttack)
                {
                    GameCamera.Instance.oMinimapHandler.ShowFlareOnMiniMap(location.Value, true);
                }
                else
                {
                    GameCamera.Instance.oMinimapHandler.ShowFlareOnMiniMap(location.Value, false);
                }
            }
        }
    }

    public void Update()
    {
        // Walks backwards so that RemoveAt does not shift entries still to be visited.
        for (int i = activeAlertMessages.Count - 1; i >= 0; i--)
        {
            // Unity's equality reports destroyed objects as null, so messages destroyed by other
            // code are dropped here.
            if (activeAlertMessages[i] == null)
            {
                activeAlertMessages.RemoveAt(i);
                continue;
            }

            // startTime holds elapsed seconds, so alpha = (5 - elapsed) / 3: it is 1 at 2 s, 0.5
            // at 3.5 s and 0 at 5 s, with values above 1 before 2 s.
            activeAlertMessages[i].text.alpha = (ALERT_MESSAGE_LIFETIME - activeAlertMessages[i].startTime) / StartFadeoutAfterSeconds;
            // The startTime > DELAY_TIME is a temp fix to messages disappearing at DELAY_TIME
            if (activeAlertMessages[i].startTime > ALERT_MESSAGE_LIFETIME && activeAlertMessages[i].startTime > activeAlertMessages[i].DelayTime)
            {
                // A message is removed once its elapsed time exceeds both 5 seconds and its own
                // DelayTime: 5 s for most types, 15 s for UnderAttack.
                GameObject.Destroy(activeAlertMessages[i].gameObject);
                activeAlertMessages.RemoveAt(i);
                continue;
            }

            // The index from the end sets the height: with three messages, index 2 sits at (10,
            // 25), index 1 at (10, 50) and index 0 at (10, 75).
            activeAlertMessages[i].UpdatePosition(BASE_MESSAGE_POSITION + MESSAGE_OFFSET * (activeAlertMessages.Count - 1 - i));
        }
    }
}
