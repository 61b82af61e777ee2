/*
 * Holds one campaign objective's inspector settings and runtime progress, and turns them into a
 * colored rich-text line for the objectives list. Initialize takes a snapshot of the starting
 * state and builds the color tags. Restart rolls back to that snapshot, so Initialize has to run
 * first. FormatTextAndIcons rebuilds its cached text only when CurrentAmountChanged reports a new
 * count or a new whole-second timer value. Otherwise it rewraps the cached text in the color of
 * the current state. ObjectiveRequirementToComplete chooses which nested settings block supplies
 * the required amount shown in the progress suffix.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CampaignObjectiveItem
{
    [SerializeField] public string ObjectiveName = string.Empty;
    [SerializeField] public string ObjectiveDescription = string.Empty;
    [SerializeField] public UnitToTriggerObjective EntityToTriggerObjective = UnitToTriggerObjective.UTO_None;
    [SerializeField] public ObjectiveState CurrentObjectiveState = ObjectiveState.OS_Inactive;
    [SerializeField] public bool ShowDescription;
    [SerializeField] public List<CampaignDialog> DialogToTrigger = new List<CampaignDialog>();
    /// <summary>
    /// Selects the completion rule. FormatTextAndIcons reads only the settings block that matches
    /// it, so for example CT_Kill uses EntityKillObjective.RequiredAmount and ignores the other
    /// blocks.
    /// </summary>
    [SerializeField] public CompleteObjectiveType ObjectiveRequirementToComplete;

    #region Objective Types
    [SerializeField][Header("Trigger")]
    public TriggerObjectiveType TriggerObjective;

    /// <summary>
    /// Shares the trigger settings type. Under CT_Selection its RequiredAmount is the denominator
    /// of the progress suffix.
    /// </summary>
    [Header("Selection")]
    [SerializeField] public TriggerObjectiveType SelectionObjective;

    [SerializeField][Header("Entities To Recruit")]
    public EntityRecruitmentObjectiveType EntityRecruitmentObjective;

    [SerializeField][Header("Entities To Kill")]
    public EntityKillObjectiveType EntityKillObjective;

    [SerializeField][Header("Resources")]
    public ResourceObjectiveType ResourceObjective;

    [SerializeField][Header("Research")]
    public ResearchObjectiveType ResearchObjective;

    [SerializeField][Header("Power")]
    public PowerObjectiveType PowerObjective;

    [SerializeField][Header("ActivatedItem")]
    public ActivateItemType ItemObjective;

    [SerializeField][Header("Timer")]
    public TimerType TimeObjective;

    /// <summary>
    /// If ShrinesRequiredToCapture is above 1, a count suffix is added. With MustHoldShrine set and
    /// a positive HoldShrineDuration, the text also shows HoldShrineTimer as a time.
    /// </summary>
    [Header("Shrine")]
    public MapEntitySpawner[] SpecificShrinesToCapture;
    [SerializeField]
    public int ShrinesRequiredToCapture;
    public bool MustHoldShrine;
    public bool ResetTimerOnLoss;
    public float HoldShrineDuration;
    /// <summary>
    /// Runtime values, hidden from the inspector. CurrentAmountChanged compares HoldShrineTimer in
    /// whole seconds, so fractional ticks don't trigger a text rebuild.
    /// </summary>
    [HideInInspector]
    public float HoldShrineTimer;
    [HideInInspector]
    public bool TimerRunning;
    #endregion

    /// <summary>
    /// Inspector value of TimerRunning, captured by Initialize and written back by Restart.
    /// </summary>
    bool _startTimerRunning = false;

    #region Properties
    /// <summary>
    /// For CT_Trigger, CT_Recruit and CT_Kill, FormatTextAndIcons overwrites CurrentAmount with
    /// this list's count, so for those types this list is the real progress source.
    /// </summary>
    public List<BaseEntity> CurrentlyCollectedUnits = new List<BaseEntity>();
    public int CurrentAmount;
    public float ObjectiveCompletedTimer;
    #endregion

    public const float TIME_TO_REMOVAL = 3f;
    /// <summary>
    /// Placeholder in the localized text that FormatTextAndIcons swaps for a caller-supplied value.
    /// </summary>
    public const string REPLACE_TAG = "[value]";

    public enum UnitToTriggerObjective
    {
        UTO_Player,
        UTO_Enemy,
        UTO_None
    }

    public enum ObjectiveState
    {
        OS_Active,
        OS_Inactive,
        OS_Failed,
        OS_Completed
    }

    public enum CompleteObjectiveType
    {
        CT_Trigger,
        CT_Selection,
        CT_Recruit,
        CT_Kill,
        CT_ResourceGather,
        CT_ResearchComplete,
        CT_Power,
        CT_ShrineCapture,
        CT_ItemTrigger,
        CT_Timer
    }

    public enum ResearchCollectionType
    {
        RCT_Any,
        RCT_All,
        RCT_None
    }

    public enum ResourceType
    {
        RT_None,
        RT_Food,
        RT_Crystal,
        RT_Power,
        RT_CurrentPopulation,
        RT_MaxPopulation
    }

    public enum PowerCollectionType
    {
        RCT_Any,
        RCT_Specific,
        RCT_None
    }

    public enum RequiredItemState
    {
        RCT_Activated,
        RCT_Disabled
    }

    [System.Serializable]
    public class ObjectiveType
    {
        [BitMask(typeof(UnitEntityType))]
        public UnitEntityType UnitType;
        [BitMask(typeof(BuildingEntityType))]
        public BuildingEntityType BuildingType;
        [BitMask(typeof(DinoType))]
        public DinoType WildDinoType;
    }

    /// <summary>
    /// Used for both the trigger and the selection blocks. A RequiredAmount of 1 or less shows no
    /// count suffix.
    /// </summary>
    [System.Serializable]
    public class TriggerObjectiveType : ObjectiveType
    { 
        public OnTriggerType TriggerType;
        public int RequiredAmount;
    }

    [System.Serializable]
    public class EntityRecruitmentObjectiveType : ObjectiveType
    {
        public int RequiredAmount;
        public bool RecruitedUnitsOnly;
    }

    /// <summary>
    /// Inherits RequiredAmount from the trigger type, and that value is the kill target shown in
    /// the suffix.
    /// </summary>
    [System.Serializable]
    public class EntityKillObjectiveType : TriggerObjectiveType
    {
        [BitMask(typeof(DinoType))]
        public DinoType DinoType;
        public bool OnlyCountSpecificOwner;
        public bool KillEnemyPlayer;
        public int PlayerID;
        public string PlayerToKillName;
        public List<MapEntitySpawner> spawnsToKill;
    }

    [System.Serializable]
    public class ResourceObjectiveType
    {
        public ResourceType ResourceType;
        public int RequiredAmount;
    }

    [System.Serializable]
    public class ResearchObjectiveType
    {
        public ResearchCollectionType ResearchCollectionType = ResearchCollectionType.RCT_None;
        public List<BaseConstructionAbility> RequiredResearch = new List<BaseConstructionAbility>();
    }

    [System.Serializable]
    public class PowerObjectiveType
    {
        public int PowerToUse;
        public PowerCollectionType PowerCollectionType = PowerCollectionType.RCT_None;
    }

    [System.Serializable]
    public class ActivateItemType
    {
        public RequiredItemState ItemState;
        public List<TriggeredItem> ObjectsToWatch;
    }

    /// <summary>
    /// Timer is the value displayed for CT_Timer. The suffix appears only while RequiredTime is
    /// positive.
    /// </summary>
    [System.Serializable]
    public class TimerType
    {
        public float RequiredTime;
        public float Timer;
        public bool WasStarted;
    }

    /// <summary>
    /// Must run before formatting or Restart. It records the inspector state for Restart and builds
    /// the color tags; until then they are null and concatenate as empty text.
    /// </summary>
    public void Initialize()
    {
        _startObjectiveState = CurrentObjectiveState;
        _startTimerRunning = TimerRunning;
        InitializeColors();
    }

    /// <summary>
    /// Returns progress to the Initialize snapshot: state and timer flag are restored, the count is
    /// zeroed and the tracked entity lists are emptied.
    /// </summary>
    public void Restart()
    {
        CurrentObjectiveState = _startObjectiveState;
        TimerRunning = _startTimerRunning;
        CurrentAmount = 0;
        EnemyEntitiesExistingOnStart.Clear();
        PlayerEntitiesExistingOnStart.Clear();
        CurrentlyCollectedUnits.Clear();
    }

    private string FormattedText = string.Empty;
    private string whiteHexColorFull = "#FFFFFFFF";
    private string redHexColorFull = "#FF0000";
    private string greenHexColorFull = "#00FF00";
    /// <summary>
    /// Caches for change detection and substitution. The value -1 means nothing is recorded yet, so
    /// the first check normally reports a change and builds the text.
    /// </summary>
    int _replacedValueStartIndex = -1;
    int _replacedValueLength = -1;
    int _lastAmountRequested = -1;
    int _lastTimeRequested = -1;

    /// <summary>
    /// Reports whether the displayed number moved since the last call, and records the new value.
    /// Timers are truncated to whole seconds: 4.2 then 4.9 both give 4 and report no change, while
    /// a following 5.1 reports true.
    /// </summary>
    bool CurrentAmountChanged()
    {
        if(ObjectiveRequirementToComplete == CompleteObjectiveType.CT_Timer)
        {
            int currentTime = (int)TimeObjective.Timer;
            if(currentTime != _lastTimeRequested)
            {
                _lastTimeRequested = currentTime;
                return true;
            }
        }
        else if(ObjectiveRequirementToComplete == CompleteObjectiveType.CT_ShrineCapture)
        {
            // Shrine capture watches both the timer and the count but returns on the first
            // difference. If both change together, the count is recorded and reported on the
            // following call.
            int currentTime = (int)HoldShrineTimer;
            if (currentTime != _lastTimeRequested)
            {
                _lastTimeRequested = currentTime;
                return true;
            }

            if(CurrentAmount != _lastAmountRequested)
            {
                _lastAmountRequested = CurrentAmount;
                return true;
            }
        }
        else if(CurrentAmount != _lastAmountRequested)
        {
            _lastAmountRequested = CurrentAmount;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Formats the objective text and its icons
    /// </summary>
    public string FormatTextAndIcons(string replacingValue = "")
    {
        // Refreshes the count from the collected-unit list before change detection, so newly
        // collected units cause a rebuild.
        if(ObjectiveRequirementToComplete == CompleteObjectiveType.CT_Trigger ||
            ObjectiveRequirementToComplete == CompleteObjectiveType.CT_Recruit ||
            ObjectiveRequirementToComplete == CompleteObjectiveType.CT_Kill)
        {
            CurrentAmount = CurrentlyCollectedUnits.Count;
        }

        // When the count is unchanged, the cached text is reused and only the current state's
        // color and strikethrough are reapplied, so a state change still shows without a rebuild.
        if (!CurrentAmountChanged())
        {
            if (CurrentObjectiveState == ObjectiveState.OS_Completed)
            {
                return _greenColorCode + "<s>" + FormattedText + "</s></color>";
            }
            else
            {
                string cachedColorCode = CurrentObjectiveState == ObjectiveState.OS_Failed ? _redColorCode : _whiteColorCode;
                return cachedColorCode + FormattedText + "</color>";
            }
        }

        // Strikethrough wraps the name and description only if the objective is already complete
        // when the text is rebuilt.
        string sOpen = CurrentObjectiveState == ObjectiveState.OS_Completed ? "<s>" : string.Empty;
        string sClose = CurrentObjectiveState == ObjectiveState.OS_Completed ? "</s>" : string.Empty;

        FormattedText = "- <size=75%>" + sOpen + Language.Get(ObjectiveName);

        // Adds a progress suffix for each completion type; CT_Power and CT_ResearchComplete have
        // no case and get none. Example: CT_Kill with RequiredAmount 5 and two collected units
        // gives the translated name followed by (2 / 5).
        switch (ObjectiveRequirementToComplete)
        {
            case CompleteObjectiveType.CT_Trigger:
                {
                    if (TriggerObjective.RequiredAmount > 1)
                        FormattedText += " (" + CurrentAmount + " / " + TriggerObjective.RequiredAmount + ")";
                }
                break;
            case CompleteObjectiveType.CT_Selection:
                {
                    if (SelectionObjective.RequiredAmount > 1)
                        FormattedText += " (" + CurrentAmount + " / " + SelectionObjective.RequiredAmount + ")";
                }
                break;
            case CompleteObjectiveType.CT_Recruit:
                {
                    if (EntityRecruitmentObjective.RequiredAmount > 1)
                        FormattedText += " (" + CurrentAmount + " / " + EntityRecruitmentObjective.RequiredAmount + ")";
                }
                break;
            case CompleteObjectiveType.CT_Kill:
                {
                    if (EntityKillObjective.RequiredAmount > 1)
                        FormattedText += " (" + CurrentAmount + " / " + EntityKillObjective.RequiredAmount + ")";
                }
                break;
            case CompleteObjectiveType.CT_ResourceGather:
                {
                    if (ResourceObjective.RequiredAmount > 1)
                        FormattedText += " (" + CurrentAmount + " / " + ResourceObjective.RequiredAmount + ")";
                }
                break;
            case CompleteObjectiveType.CT_ItemTrigger:
                {
                    // Here the target is the number of watched objects, not a configured amount.
                    if (ItemObjective.ObjectsToWatch.Count > 1)
                        FormattedText += " (" + CurrentAmount + " / " + ItemObjective.ObjectsToWatch.Count + ")";
                }
                break;
            case CompleteObjectiveType.CT_Timer:
                {
                    if(TimeObjective.RequiredTime > 0f)
                        FormattedText += " [" + HumanPlayer.TimeToString(TimeObjective.Timer) + "]";
                }
                break;
            case CompleteObjectiveType.CT_ShrineCapture:
                {
                    if (ShrinesRequiredToCapture > 1)
                        FormattedText += " (" + CurrentAmount + " / " + ShrinesRequiredToCapture + ")";
                    if (MustHoldShrine && HoldShrineDuration > 0f)
                        FormattedText += " [" + HumanPlayer.TimeToString(HoldShrineTimer) + "]";
                }
                break;
        }


        // Closes the name's size tag. When ShowDescription is set, it then appends the translated
        // description on a second, smaller line.
        FormattedText = FormattedText + "</size>" + sClose
        + (ShowDescription  ? "\n- <size=60%>" + sOpen + Language.Get(ObjectiveDescription) + sClose + "</size>" : string.Empty);

        // Icon codes are looked up in the untranslated ObjectiveName, but the replacement runs
        // over the whole built text, including the description.
        foreach (var textIcon in Data.UISettings.texticons)
        {
            if (ObjectiveName.Contains(textIcon.code))
            {
                FormattedText = FormattedText.Replace(textIcon.code, "<sprite name=" + textIcon.code + ">");
            }
        }

        // The first substitution remembers where the value went. Later calls with an empty value
        // find the tag again in the freshly rebuilt FormattedText and replace it there.
        if (FormattedText.Contains(REPLACE_TAG) && replacingValue.Length > 0)
        {
            _replacedValueStartIndex = FormattedText.IndexOf(REPLACE_TAG);
            FormattedText = FormattedText.Replace(REPLACE_TAG, replacingValue);
            _replacedValueLength = replacingValue.Length;
        }
        else if(_replacedValueStartIndex > -1 && FormattedText.Contains(REPLACE_TAG))
        {
            // Runs only after a non-empty value was substituted on an earlier call. With an empty
            // replacingValue, the tag is simply deleted from the rebuilt text.
            _replacedValueStartIndex = FormattedText.IndexOf(REPLACE_TAG);
            FormattedText = FormattedText.Replace(REPLACE_TAG, replacingValue);
            _replacedValueLength = replacingValue.Length;
        }


        // Red for failed, green for completed, white otherwise. These are TextMeshPro hex color
        // tags, closed by the trailing </color>.
        string colorCode = 
            CurrentObjectiveState == ObjectiveState.OS_Failed ? _redColorCode :
            CurrentObjectiveState == ObjectiveState.OS_Completed ? _greenColorCode : _whiteColorCode;

        return colorCode + FormattedText + "</color>";
    }

    string _redColorCode;
    string _greenColorCode;
    string _whiteColorCode;
    /// <summary>
    /// Builds the color prefixes once, so each format call only concatenates them.
    /// </summary>
    void InitializeColors()
    {
        _redColorCode = "<" + redHexColorFull + ">";
        _greenColorCode = "<" + greenHexColorFull + ">";
        _whiteColorCode = "<" + whiteHexColorFull + ">";
    }

    #region RequirementData
    /// <summary>
    /// State captured by Initialize for Restart to restore.
    /// </summary>
    ObjectiveState _startObjectiveState = ObjectiveState.OS_Inactive;
    #endregion

    #region TrackedEntities
    public List<BaseEntity> PlayerEntitiesExistingOnStart = new List<BaseEntity>();
    public List<BaseEntity> EnemyEntitiesExistingOnStart = new List<BaseEntity>();
    #endregion
}
