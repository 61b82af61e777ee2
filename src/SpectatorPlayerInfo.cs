/*
 * Builds and refreshes one spectator row showing a single player's name, faction icon, resources,
 * population, talents, research upgrades and running production. Init fills the fixed parts and
 * hooks a talent-picked event and the vision toggle. After that, Update polls the player every
 * frame, rebuilds the talent list when flagged, regenerates the upgrade icons when new research
 * appears and adds production rows for new sources. The vision toggle shares a ToggleGroup with
 * the other rows, and SpectatorDetails.CurrentVisionHolder follows whichever toggle is on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpectatorPlayerInfo : MonoBehaviour
{
    [Header("Player name")]
    public TextMeshProUGUI Name;
    public Image FactionImage;
    public Sprite MikaIcon;
    public Sprite CharIcon;
    public Sprite SageIcon;

    [Header("Resources")]
    public TextMeshProUGUI FoodText;
    public TextMeshProUGUI CrystalText;
    public TextMeshProUGUI WorkerText;
    public TextMeshProUGUI PopulationText;
    public TextMeshProUGUI PowerText;
    public TextMeshProUGUI ZombiesText;

    [Header("Talents")]
    public LayoutGroup TalentList;
    public GameObject RedTalentPrefab;
    public GameObject BlueTalentPrefab;
    public GameObject BaseTalentPrefab;

    [Header("Upgrades")]
    public LayoutGroup UpgradeList;
    public GameObject UpgradePrefab;

    [Header("Production")]
    public LayoutGroup ProductionList;
    public GameObject productionDetailsPrefab;

    [Header("Misc")]
    public Toggle VisionIndicator;

    [Header("Background")]
    public RectTransform BackgroundRect;
    public Image Background;
    public TextMeshProUGUI InProduction;

    /// <summary>
    /// Set only by Init; Update treats a null value as the signal to destroy this row.
    /// </summary>
    public WarpartyPlayer AssignedPlayer { get; private set; }
    /// <summary>
    /// Raised by the talent-picked listener and cleared by RefreshTalentList, so a pick is shown on
    /// the next Update rather than inside the event.
    /// </summary>
    private bool _refreshTalents;

    /// <summary>
    /// Remembers the color last applied to Background, so Update rewrites it only when the shared
    /// opacity has changed.
    /// </summary>
    public Color _backGroundColor = Color.black;

    /// <summary>
    /// Production rows created by this panel; destroyed ones read as null and are pruned at the
    /// start of each CheckProduction.
    /// </summary>
    List<SpectatorProductionEntry> spectatorProductionEntries = new List<SpectatorProductionEntry>();
    /// <summary>
    /// Research entries currently shown: ungrouped entries accumulate, while each research group
    /// keeps one slot holding its newest entry.
    /// </summary>
    List<WarpartyPlayer.BuildOrderEntry> eventualUpgradeList = new List<WarpartyPlayer.BuildOrderEntry>();
    const int _backgroundAdder = 20;
    const int _upgradeOverflowNumber = 18;

    public void Init(WarpartyPlayer player, ToggleGroup toggleGroup)
    {
       // Wraps "[team] name" in a rich-text color tag built from the player's color, so team 2
       // shows as "[2] " followed by the name, all in that color.
       Name.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(player.cPlayerColor) + ">[" + player.iTeamID + "] " + player.playerName + "</color>";
        name = player.playerName;
        AssignedPlayer = player;

        RefreshTalentList();

        // The listener only sets a flag; the actual rebuild runs in Update.
        AssignedPlayer.PlayerTalentManager.EventTalentPicked.AddListener(P => _refreshTalents = true);


        // These unfiltered icons do not last: the first CheckUpgrades starts from an empty
        // eventualUpgradeList, flags new data if any research exists, and replaces them with the
        // grouped view.
        foreach (var i in AssignedPlayer.BuildOrder)
        {
            AddUpgrade(i);
        }

        VisionIndicator.group = toggleGroup;
        // Only the switch-on sets the holder; switching off is handled in Update, which clears the
        // holder once no toggle in the group is on.
        VisionIndicator.onValueChanged.AddListener(value =>
        {
            if (value)
                SpectatorDetails.CurrentVisionHolder = AssignedPlayer;
        });

        // Background is optional; without it the opacity sync in Update is skipped.
        if (Background != null)
        {
            _backGroundColor = Background.color;
        }

        // Faction types other than these three leave the prefab's sprite in place.
        switch (player.GetFactionType())
        {
            case FactionType.FT_Mika:
                FactionImage.sprite = MikaIcon;
                break;
            case FactionType.FT_Char:
                FactionImage.sprite = CharIcon;
                break;
            case FactionType.FT_Sage:
                FactionImage.sprite = SageIcon;
                break;
        }
    }

    /// <summary>
    /// Creates one talent icon: GetTalentDetails fills the localization key, icon and color type by
    /// ref, the type picks the blue, red or neutral prefab, and then the tooltip, the child named
    /// "Icon" and the object name are set before it is parented under TalentList.
    /// </summary>
    void AddTalent(SaveGame.TalentSave talent)
    {
        GameObject g = null;

        string talentKey = string.Empty;    // key is used for localization
        Sprite icon = null;
        TalentManager.TalentType talentType = TalentManager.TalentType.NEUTRAL;

        AssignedPlayer.PlayerTalentManager.GetTalentDetails(talent.talentName, ref talentKey, ref icon, ref talentType);

        switch (talentType)
        {
            case TalentManager.TalentType.BLUE:
                g = Instantiate(BlueTalentPrefab);
                break;
            case TalentManager.TalentType.RED:
                g = Instantiate(RedTalentPrefab);
                break;
            case TalentManager.TalentType.NEUTRAL:
                g = Instantiate(BaseTalentPrefab);
                break;
        }

        g.GetComponent<InfoPanelTrigger>().Init(GetFormattedResearchDescription(talent.talentName, talentKey), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        g.transform.Find("Icon").GetComponent<Image>().sprite = icon;
        g.name = talent.talentName;
        // Passing false keeps the prefab's local position and scale, so the LayoutGroup places it.
        g.transform.SetParent(TalentList.transform, false);
    }

    /// <summary>
    /// Adds one research icon under UpgradeList, resolving the name key, description key and
    /// building icon from the entry's faction, unit, building and research types; entries that are
    /// not research are ignored.
    /// </summary>
    void AddUpgrade(WarpartyPlayer.BuildOrderEntry buildOrderEntry)
    {
        if (buildOrderEntry.researchType == ActionTypeResearch.AT_None)
            return; // not research build order entry

        string nameKey = string.Empty;
        string descriptionKey = string.Empty;
        Sprite buildingIcon = null;

        GameObject g = Instantiate(UpgradePrefab);

        Data.BuildOrderDisplayData.GetLocalizationAndIcon(buildOrderEntry.faction, buildOrderEntry.unitType, buildOrderEntry.buildingType, buildOrderEntry.researchType, 
            out nameKey, out descriptionKey, out buildingIcon);

        g.GetComponent<InfoPanelTrigger>().Init(GetFormattedResearchDescription(nameKey, descriptionKey), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        g.GetComponent<Image>().sprite = buildingIcon;
        g.name = nameKey;
        g.transform.SetParent(UpgradeList.transform, false);
    }

    /// <summary>
    /// Creates a row that tracks a building's construction queue and records it, so CheckProduction
    /// will not add a second row for the same collection.
    /// </summary>
    void AddProductionEntry(EntityConstructionAbilityCollectionComponent constructionAbilityCollectionComponent)
    {
        SpectatorProductionEntry g = Instantiate(productionDetailsPrefab).GetComponent<SpectatorProductionEntry>();
        g.Init(constructionAbilityCollectionComponent);
        g.transform.SetParent(ProductionList.transform, false);
        spectatorProductionEntries.Add(g);
    }


    /// <summary>
    /// Same as AddProductionEntry, but the row is linked to a rebuildable construction yard instead
    /// of a queue.
    /// </summary>
    void AddConstructionEntry(EntityRebuildableComponent constructionYard)
    {
        SpectatorProductionEntry g = Instantiate(productionDetailsPrefab).GetComponent<SpectatorProductionEntry>();
        g.Init(constructionYard);
        g.transform.SetParent(ProductionList.transform, false);
        spectatorProductionEntries.Add(g);
    }

    void Update()
    {
        // Returning right after Destroy keeps the rest of Update from reading the missing player.
        if (AssignedPlayer == null)
        {
            Destroy(gameObject);
            return;
        }

        if (_refreshTalents)
        {
            RefreshTalentList();
        }

        FoodText.text = AssignedPlayer.oPlayerResources.iCurrentFood.ToString();
        CrystalText.text = AssignedPlayer.oPlayerResources.iCurrentCrystal.ToString();
        PowerText.text = AssignedPlayer.PowerHandler.GetPowerAmount().ToString();
        WorkerText.text = AssignedPlayer.VillagerCount.ToString();

        // Shows cost over cap, e.g. 48/50; at or above the cap, as with 50/50, the text is wrapped
        // in a red-orange color tag.
        string populationCap = AssignedPlayer.oPopManager.CurrentPopulationCost + "/" + AssignedPlayer.oPopManager.currentPopulationCap;

        if (AssignedPlayer.oPopManager.CurrentPopulationCost >= AssignedPlayer.oPopManager.currentPopulationCap)
            populationCap = "<color=#FF4D2FFF>" + populationCap + "</color>";

        PopulationText.text = populationCap;

        // The zombies row's parent is shown only while the player's Necromancy reference evaluates
        // true, and the count is written only then.
        ZombiesText.transform.parent.gameObject.SetActive(AssignedPlayer.Necromancy);
        if (AssignedPlayer.Necromancy)
        {
            ZombiesText.text = AssignedPlayer.Necromancy.Zombies + "/" + AssignedPlayer.Necromancy.MaxAmount;
        }

        CheckUpgrades();
        CheckProduction();

        // Keeps this toggle in step when the holder was cleared elsewhere, such as by cycling
        // vision past the last player.
        if(SpectatorDetails.CurrentVisionHolder == null && VisionIndicator.isOn)
        {
            VisionIndicator.isOn = false;
        }

        // Every row runs this, so once the group has no toggle on, the holder is reset to null,
        // which passes false to the fog-of-war toggle.
        if(!VisionIndicator.group.AnyTogglesOn())
        {
            SpectatorDetails.CurrentVisionHolder = null;
        }

        // Background alpha follows half the shared slider value, e.g. a slider at 0.8 gives alpha
        // 0.4; the cached color avoids reassigning it every frame.
        if (Background != null && _backGroundColor.a != SpectatorUI.OpacityValue / 2)
        {
            Background.color = new Color(Background.color.r, Background.color.g, Background.color.b, (SpectatorUI.OpacityValue / 2));
            _backGroundColor = Background.color;
        }
    }

    /// <summary>
    /// Merges the player's research history into eventualUpgradeList and rebuilds the icons only
    /// when something changed. Ungrouped research is appended once; for a grouped entry, only the
    /// last entry of that group in the history is taken, replacing the group's slot or being
    /// appended. Example: history A1(G), B, A2(G) gives [B, A2]; when A3(G) arrives later, A2's
    /// slot becomes A3, giving [B, A3].
    /// </summary>
    void CheckUpgrades()
    {
        List<WarpartyPlayer.BuildOrderEntry> onlyResearchList = AssignedPlayer.BuildOrder.Where(e => e.researchType != ActionTypeResearch.AT_None).ToList();

        // Writing data into eventualUpgradeList
        bool newDataHasBeenWritten = false;

        foreach (var entry in onlyResearchList)
        {
            if (eventualUpgradeList.Contains(entry))
                continue; // We already saved this upgrade and modification, no need to write in the list again

            if (entry.researchTypeGroup == ActionTypeResearchGroup.ATG_NONE)
            {
                eventualUpgradeList.Add(entry);
                newDataHasBeenWritten = true;
            }
            else if (entry == onlyResearchList.LastOrDefault(e => e.researchTypeGroup == entry.researchTypeGroup)) // By checking the last one, we should always have the newest getting added
            {
                // Finds the slot already holding this group, if any, so the newer entry replaces
                // it instead of adding a second icon for the same group.
                int index = eventualUpgradeList.FindIndex(e => entry.researchTypeGroup == e.researchTypeGroup);

                if (index >= 0)
                    eventualUpgradeList[index] = entry;
                else
                    eventualUpgradeList.Add(entry);

                newDataHasBeenWritten = true;
            }
        }

        if (newDataHasBeenWritten)   // Search was complete and a new one needs to be created
        {
            // Destroy the currently displayed ones
            for (int i = 0; i < UpgradeList.transform.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay
                // stable while this loop runs.
                Destroy(UpgradeList.transform.GetChild(i).gameObject);
            }

            foreach (var finalEntry in eventualUpgradeList)
            {
                AddUpgrade(finalEntry);
            }
        }
    }

    /// <summary>
    /// Only adds rows; removal is left to SpectatorProductionEntry, which destroys itself when its
    /// source or tracked item is gone.
    /// </summary>
    void CheckProduction()
    {
        List<EntityConstructionAbilityCollectionComponent> constructionCollections =
            LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(AssignedPlayer);

        // Destroyed rows compare equal to null under Unity's object equality, so this drops rows
        // that ended and lets their source get a new row below.
        spectatorProductionEntries.RemoveAll(a => a == null);

        // Add all new buildings to the production list
        foreach (var collection in constructionCollections)
        {
            // Empty queues and owners without a building component get no row;
            // SpectatorProductionEntry.Init reads the first queue item, so the count check has to
            // come first.
            if (collection.aConstructionqueue.Count <= 0)
                continue;
            if (!collection.oEntity.HasBuildingComponent)
                continue;

            // One row per collection; a row follows only the item at the queue front when it was
            // created, and after that row is gone the next front item gets a fresh row.
            if (!spectatorProductionEntries.Any(e => e.LinkedConstructionCollection == collection))
            {
                AddProductionEntry(collection);
            }
        }

        // Get construction yards in production
        List<EntityRebuildableComponent> constructionYards =
            LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityRebuildableComponent>(AssignedPlayer);


        // Every owned rebuildable component gets a row as long as no row links it yet.
        foreach (var construction in constructionYards)
        {
            if (!spectatorProductionEntries.Any(e => e.LinkedConstructionYard == construction))
            {
                AddConstructionEntry(construction);
            }
        }
    }

    /// <summary>
    /// Setting isOn fires the toggle's listener, which makes this player the vision holder when
    /// state is true.
    /// </summary>
    public void ToggleVision(bool state)
    {
        VisionIndicator.isOn = state;
    }

    /// <summary>
    /// Builds tooltip text: the localized name in the orange settings color, then a blank line and
    /// the localized description in the yellow one.
    /// </summary>
    string GetFormattedResearchDescription(string nameKey, string descriptionKey)
    {
        string formattedName = string.Empty;

        formattedName += "<color=#" + Data.UISettings.skillInfoOrangeColorHex + ">" + Language.Get(nameKey) + "</color>\n";

        string formattedDescription = Language.Get(descriptionKey);

        if (formattedDescription.Length >= 0)
        {
            formattedName += "\n";
            formattedName += "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + formattedDescription + "</color>";
        }

        return formattedName;
    }

    /// <summary>
    /// Rebuilds the talent icons from completedTalents and clears the refresh flag; called from
    /// Init and from Update after a talent was picked.
    /// </summary>
    public void RefreshTalentList()
    {
        List<SaveGame.TalentSave> allTalents = AssignedPlayer.PlayerTalentManager.completedTalents;

        // Destroy the currently displayed ones
        for (int i = 0; i < TalentList.transform.childCount; i++)
        {
            Destroy(TalentList.transform.GetChild(i).gameObject);
        }

        foreach (var talent in allTalents)
        {
            AddTalent(talent);
        }

        _refreshTalents = false;
    }
}
