/*
 * A wiki menu button that fills the shared wiki info panel with one entity's data when clicked,
 * and shows a tooltip when hovered. Awake finds the button, the optional icon and the WikiWindow's
 * "WikiInfo" transform, and builds the tooltip. ShowInformation calls WikiWindow's
 * ClearInformation and then a fixed series of setup methods, each of which finds named children
 * under that panel and sets their text, sprites or active state. Every WikiButton writes into the
 * same panel, so each click overwrites whatever the previous button left there. Most text comes
 * from Language.Get, using codes read from the construction ability or from components on the
 * prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Implementing IPointerEnterHandler makes Unity's EventSystem call OnPointerEnter when the pointer
/// moves over this object, which is where the tooltip gets placed.
/// </summary>
public class WikiButton : MonoBehaviour, IPointerEnterHandler {
    [Tooltip("Set the models scale")]
    public float ModelScaleAmount = 1f;
    /// <summary>
    /// Only read through GetComponent, for the icon, name, description, resources, stats and build
    /// list. It is never instantiated; the 3D viewer uses EntityModel.
    /// </summary>
    public GameObject EntityPrefab;
    /// <summary>
    /// When set, this gives the displayed name before any prefab component does. It is also the
    /// only source for the costs panel, and it is checked for the chieftain action type.
    /// </summary>
    public BaseConstructionAbility EntityConstructionAbility;
    /// <summary>
    /// The object actually cloned into the wiki model viewer, separate from EntityPrefab.
    /// </summary>
    public GameObject EntityModel;
    [Tooltip("Only needed if the animator controler in the prefab is wrong or missing")]
    public RuntimeAnimatorController OverrideEntityAnimation;
    [Tooltip("Only needed if the icon in the prefab is wrong or missing")]
    public Sprite OverrideEntityIcon;
    [Tooltip("If it exists it will be shown instead of the 3D viewer")]
    public Sprite SpriteToReplace3DModel;
    [Tooltip("Flavor text will apear under the description in the info section")]
    public string FlavorTextLanguageCode = string.Empty;
    [Tooltip("Set the models y offset")]
    public float ModelYOffSet;
    [Tooltip("Set the models y rotation")]
    public float ModelYRotation;
    [Tooltip("Refrence to the wiki button that builds this entity")]
    public GameObject BuiltByWikiButton;
    [Tooltip("Will show description text in the tooltip aswell as in the info section")]
    public bool ShowDescriptionTextInToolTip;
    [Tooltip("Will show the entities costs in the tool tip")]
    public bool ShowCostsInToolTip;
    [Tooltip("Will not allow it to be clicked so it will only be able to show the tool tip")]
    public bool OnlyShowToolTip;
    [Tooltip("Will only show text")]
    public bool StatsToolTip = false;
    private Button _button;
    private Image _icon;
    /// <summary>
    /// The "WikiInfo" child of the WikiWindow menu. It is one panel shared by every WikiButton, and
    /// every SetUp method writes into it.
    /// </summary>
    private Transform _wikiInfo;
    /// <summary>
    /// Found on the "Button" child rather than on this object. It is configured in SetUpToolTip and
    /// moved in OnPointerEnter.
    /// </summary>
    private InfoPanelTrigger _infoPanelTrigger;
    private Image _entityIcon;

    void Awake() {
        // Needs a child named exactly "Button". Transform.Find returns null when there is none,
        // and the GetComponent call would then throw.
        _button = transform.Find("Button").GetComponent<Button>();
        if (!OnlyShowToolTip) {
            _button.onClick.AddListener(ShowInformation);
        }

        // If we only want to show the tooltip change selection color
        if (OnlyShowToolTip) {
            _button.transition = Selectable.Transition.None;
        }

        // Check to see if the button contains a child called icon, many of the wiki buttons do not have this.
        bool hasIconChild = false;
        // When an "Icon" child exists, the entity sprite goes there; otherwise it goes on the
        // Button's own Image. ShowInformation later reads the sprite from the same place.
        if (transform.Find("Icon") != null) {
            hasIconChild = true;
            _icon = transform.Find("Icon").GetComponent<Image>();
        }
        // For an active object, Unity calls OnEnable right after Awake, so on first activation the
        // tooltip is built here and again in OnEnable.
        SetUpToolTip();

        // Set the icon that will be used to replace the prefab icon
        if (OverrideEntityIcon != null) {
            if (hasIconChild) {
                _icon.sprite = OverrideEntityIcon;
            } else {
                _button.GetComponent<Image>().sprite = OverrideEntityIcon;
            }
        }
        else if (EntityPrefab != null && EntityPrefab.GetComponent<EntityUIComponent>() != null) {
            if (hasIconChild) {
                _icon.sprite = EntityPrefab.GetComponent<EntityUIComponent>().portrait;
            } else {
                _button.GetComponent<Image>().sprite = EntityPrefab.GetComponent<EntityUIComponent>().portrait;
            }
        }
        // UIManager must already be able to return the "WikiWindow" menu when this Awake runs, or
        // the chained calls throw.
        _wikiInfo = UIManager.Instance.FindMenu("WikiWindow").transform.Find("WikiInfo");
        _entityIcon = _wikiInfo.Find("EntityIcon").GetComponent<Image>();
    }

    /// <summary>
    /// Click handler. The panel is cleared first, then each setup step writes its own section.
    /// SetUpCanBuildAndBuiltBy runs last because it can switch off sections and clone other
    /// WikiButtons into the panel.
    /// </summary>
    public void ShowInformation() {
        WikiWindow.instance.ClearInformation();
        SetFlavorText();
        SetUpCosts();
        SetUpResources();
        SetUpStats();
        _wikiInfo.Find("Name").gameObject.SetActive(true);
        _wikiInfo.Find("Name").GetComponent<TextMeshProUGUI>().text = GetEntitiesName();
        // Each branch sets all three objects (model, background mask, 2D sprite), so nothing is
        // left over from a previous click that used the other mode.
        if (SpriteToReplace3DModel != null) {
            UIManager.Instance.FindMenu("WikiWindow").transform.Find("3DModelMask").Find("3DModel").gameObject.SetActive(false);
            UIManager.Instance.FindMenu("WikiWindow").transform.Find("Background Canvas Mask").gameObject.SetActive(true);
            _wikiInfo.Find("2DSprite").gameObject.SetActive(true);
            _wikiInfo.Find("2DSprite").GetComponent<Image>().sprite = SpriteToReplace3DModel;
        }
        else {
            UIManager.Instance.FindMenu("WikiWindow").transform.Find("3DModelMask").Find("3DModel").gameObject.SetActive(true);
            UIManager.Instance.FindMenu("WikiWindow").transform.Find("Background Canvas Mask").gameObject.SetActive(false);
            _wikiInfo.Find("2DSprite").gameObject.SetActive(false);
        }
        _entityIcon.gameObject.SetActive(true);
        // This reads _icon, which Awake only assigns when the button has an "Icon" child. Without
        // one, the sprite on the Button's own Image is used.
        _entityIcon.sprite = _icon != null ? _icon.sprite : _button.GetComponent<Image>().sprite;
        // The model becomes a child of the window's wiki model transform. With no EntityModel,
        // nothing is spawned, even though the 3D viewer may have just been enabled above.
        if (EntityModel != null) {
            GameObject instantiatedModel = Instantiate(EntityModel, WikiWindow.instance.GetWikiModel());

            // If we have an OverrideArminationController then change out the modles animation controller
            if (OverrideEntityAnimation != null) {
                if (instantiatedModel.GetComponent<Animator>() == null) {
                    instantiatedModel.AddComponent<Animator>();
                }
                instantiatedModel.GetComponent<Animator>().runtimeAnimatorController = OverrideEntityAnimation;
            }
            else if (EntityPrefab != null && EntityPrefab.GetComponent<Animator>() != null && instantiatedModel.GetComponent<Animator>() != null) {
                // Keep the animations from the prefab if no animator override controller
                instantiatedModel.GetComponent<Animator>().runtimeAnimatorController = EntityPrefab.GetComponent<Animator>().runtimeAnimatorController;
            }

            // With a local scale of (1,1,1) and ModelScaleAmount 1.5, the scale becomes
            // (1.5,1.5,1.5). A ModelYOffSet of 0.2 puts the model 0.2 world units above the
            // parent's origin.
            instantiatedModel.transform.localPosition = new Vector3(0, 0, 0);
            instantiatedModel.transform.localRotation = new Quaternion(0, 0, 0, 0);
            instantiatedModel.transform.localScale = new Vector3(instantiatedModel.transform.localScale.x * ModelScaleAmount, instantiatedModel.transform.localScale.y * ModelScaleAmount, instantiatedModel.transform.localScale.z * ModelScaleAmount);
            instantiatedModel.transform.position = new Vector3(instantiatedModel.transform.position.x, instantiatedModel.transform.position.y + ModelYOffSet, instantiatedModel.transform.position.z);
            instantiatedModel.transform.localRotation = Quaternion.Euler(instantiatedModel.transform.rotation.x, ModelYRotation, instantiatedModel.transform.rotation.z);
        }

        // Runs after the model step, so the related-button sections reflect the entity that was
        // just shown.
        SetUpCanBuildAndBuiltBy();
    }

    /// <summary>
    /// Builds the fixed tooltip string. It is called from Awake, from OnEnable, and by another
    /// WikiButton after that button has changed its icon and flavor fields. UpdatePosition is
    /// turned off here because OnPointerEnter places the tooltip itself.
    /// </summary>
    private void SetUpToolTip() {
        _infoPanelTrigger = _button.GetComponent<InfoPanelTrigger>();
        _infoPanelTrigger.UpdatePosition = false;
        string toolTipString = string.Empty;

        // A stats tooltip ignores both Show flags. Otherwise the name always comes first, and each
        // enabled part goes on its own line. With both flags on, the text is name, newline,
        // description, newline, costs.
        if (StatsToolTip) {
            toolTipString = Language.Get(FlavorTextLanguageCode);
        }
        else {
            // Decide what we will show in the tool tip
            if (ShowDescriptionTextInToolTip && ShowCostsInToolTip) {
                toolTipString = GetEntitiesName() + "\n" + GetDescriptionText() + "\n" + GetCostsAsText();
            }
            else if (ShowDescriptionTextInToolTip) {
                toolTipString = GetEntitiesName() + "\n" + GetDescriptionText();
            }
            else if (ShowCostsInToolTip) {
                toolTipString = GetEntitiesName() + "\n" + GetCostsAsText();
            }
            else {
                toolTipString = GetEntitiesName();
            }
        }
        _infoPanelTrigger.Init(toolTipString, InfoPanelTrigger.ToolTipType.TTT_MAIN_MENU);
    }

    /// <summary>
    /// Priority: the construction ability's sName, then the prefab's Power PowerName, then its
    /// EntityUIComponent nameLanguageCode. If none applies, the result is empty. `EntityPrefab
    /// &amp;&amp;` uses Unity's bool conversion, which is false for null or destroyed objects.
    /// </summary>
    private string GetEntitiesName() {
        string entitiesName = string.Empty;
        if (EntityConstructionAbility != null) {
            entitiesName += Language.Get(EntityConstructionAbility.sName);
        }
        else if (EntityPrefab && EntityPrefab.GetComponent<Power>() != null) {
            entitiesName += Language.Get(EntityPrefab.GetComponent<Power>().PowerName);
        }
        else if (EntityPrefab && EntityPrefab.GetComponent<EntityUIComponent>() != null) {
            entitiesName = Language.Get(EntityPrefab.GetComponent<EntityUIComponent>().nameLanguageCode);
        }
        return entitiesName;
    }

    /// <summary>
    /// The flavor line is appended in italics after a newline. When the description is empty, the
    /// text therefore starts with a blank line, for example "\n&lt;i&gt;…&lt;/i&gt;".
    /// </summary>
    private void SetFlavorText() {
        string flavorText = string.Empty;
        flavorText += GetDescriptionText();
        if (FlavorTextLanguageCode.Length != 0) {
            flavorText = flavorText + "\n" + "<i>" + Language.Get(FlavorTextLanguageCode) + "</i>";
        }

        // Set the flavor text
        _wikiInfo.Find("FlavorText").GetComponent<TextMeshProUGUI>().text = flavorText;
    }

    /// <summary>
    /// The priority here differs from GetEntitiesName: a Power component wins over the construction
    /// ability. The ability's description is only used when EntityPrefab is also set. Power text is
    /// passed through PowerUI.GetPowerDescription together with the component.
    /// </summary>
    private string GetDescriptionText() {
        string description = string.Empty;
        if (EntityPrefab && EntityPrefab.GetComponent<Power>() != null) {
            description = PowerUI.GetPowerDescription(Language.Get(EntityPrefab.GetComponent<Power>().PowerDescription), EntityPrefab.GetComponent<Power>());
        }
        else if (EntityPrefab && EntityConstructionAbility != null) {
            description = Language.Get(EntityConstructionAbility.sDescription);
        }
        else if (EntityPrefab && EntityPrefab.GetComponent<EntityUIComponent>() != null) {
            description = Language.Get(EntityPrefab.GetComponent<EntityUIComponent>().descriptionLanguageCode);
        }
        else {
            description = string.Empty;
        }
        return description;
    }

    /// <summary>
    /// Shows the costs block only when a construction ability is set and at least one of its five
    /// costs is above zero. Each cost row is shown only for a positive value. Without an ability,
    /// the block is hidden.
    /// </summary>
    private void SetUpCosts() {
        // Set up costs
        Transform costs = _wikiInfo.Find("Costs");
        bool costHasValues = false;
        if (EntityConstructionAbility != null) {
            costs.gameObject.SetActive(true);
            int foodCostNumber = EntityConstructionAbility.GetFoodCost();
            int crystalCostNumber = EntityConstructionAbility.GetCrystalCost();
            int populationCostNumber = EntityConstructionAbility.ActualPopulationCost();
            int powerCostNumber = EntityConstructionAbility.GetPowerCost();
            // Construction time is truncated to an int, so 12.7 shows as 12. Anything under 1,
            // such as 0.5, becomes 0 and does not count as a cost.
            int timeCostnumber = (int)EntityConstructionAbility.fConstructionTime;
            if (foodCostNumber > 0) {
                costs.Find("Food").gameObject.SetActive(true);
                costs.Find("Food").Find("FoodNumber").GetComponent<TextMeshProUGUI>().text = foodCostNumber.ToString();
            }
            else {
                costs.Find("Food").gameObject.SetActive(false);
            }
            if (crystalCostNumber > 0) {
                costs.Find("Crystal").gameObject.SetActive(true);
                costs.Find("Crystal").Find("CrystalNumber").GetComponent<TextMeshProUGUI>().text = crystalCostNumber.ToString();
            }
            else {
                costs.Find("Crystal").gameObject.SetActive(false);
            }
            if (populationCostNumber > 0) {
                costs.Find("Population").gameObject.SetActive(true);
                costs.Find("Population").Find("PopulationNumber").GetComponent<TextMeshProUGUI>().text = populationCostNumber.ToString();
            }
            else {
                costs.Find("Population").gameObject.SetActive(false);
            }
            if (powerCostNumber > 0) {
                costs.Find("Power").gameObject.SetActive(true);
                costs.Find("Power").Find("PowerNumber").GetComponent<TextMeshProUGUI>().text = powerCostNumber.ToString();
            }
            else {
                costs.Find("Power").gameObject.SetActive(false);
            }
            if (timeCostnumber > 0) {
                costs.Find("Time").gameObject.SetActive(true);
                costs.Find("Time").Find("TimeNumber").GetComponent<TextMeshProUGUI>().text = timeCostnumber.ToString();
            }

            if (foodCostNumber > 0 || crystalCostNumber > 0 || populationCostNumber > 0 || powerCostNumber > 0 || timeCostnumber > 0) {
                costHasValues = true;
            }
        }
        _wikiInfo.Find("Costs").gameObject.SetActive(costHasValues);
    }

    /// <summary>
    /// Shows one resource row for what the prefab yields: a finite food gatherer's base maximum,
    /// otherwise a crystal gatherer's, otherwise a fixed rate for a shrine.
    /// </summary>
    private void SetUpResources() {
        // Set up Resources
        Transform resources = _wikiInfo.Find("Resources");
        // These child lookups run before the EntityPrefab null check, so the Resources hierarchy
        // and its number labels must exist even for entries without a prefab.
        Transform food = resources.Find("Food");
        TextMeshProUGUI foodNumber = food.Find("FoodNumber").GetComponent<TextMeshProUGUI>();
        Transform crystal = resources.Find("Crystal");
        TextMeshProUGUI crystalNumber = crystal.Find("CrystalNumber").GetComponent<TextMeshProUGUI>();
        Transform UseItUp = resources.Find("Power");
        TextMeshProUGUI showingText = UseItUp.Find("PowerNumber").GetComponent<TextMeshProUGUI>();
        bool hasResources = false;
        if (EntityPrefab == null) {
            return;
        }

        if (EntityPrefab.GetComponent<EntityFoodGatherComponent>() || EntityPrefab.GetComponent<EntityCrystalGatherComponent>() || EntityPrefab.GetComponent<ShrineCaptureLogic>()) {
           
            // A food gatherer with HasInfiniteAmount drops through to the later checks. A prefab
            // whose only gatherer is infinite food ends with hasResources false, so the panel is
            // hidden.
            if (EntityPrefab.GetComponent<EntityFoodGatherComponent>() != null && !EntityPrefab.GetComponent<EntityFoodGatherComponent>().HasInfiniteAmount){
                hasResources = true;
                if (food != null) {
                    food.gameObject.SetActive(true);
                }
                if (crystal != null) {
                    crystal.gameObject.SetActive(false);
                }
                if (UseItUp != null) {
                    UseItUp.gameObject.SetActive(false);
                }
                foodNumber.text = EntityPrefab.GetComponent<EntityFoodGatherComponent>().iBaseMaxResource.ToString();
            }
            else if (EntityPrefab.GetComponent<EntityCrystalGatherComponent>() != null){
                hasResources = true;
                if (food != null) {
                    food.gameObject.SetActive(false);
                }
                if (crystal != null) {
                    crystal.gameObject.SetActive(true);
                }
                if (UseItUp != null) {
                    UseItUp.gameObject.SetActive(false);
                }
                crystalNumber.text = EntityPrefab.GetComponent<EntityCrystalGatherComponent>().iBaseMaxResource.ToString();
            }
            else if (EntityPrefab.GetComponent<ShrineCaptureLogic>() != null) {
                hasResources = true;
                if (food != null) {
                    food.gameObject.SetActive(false);
                }
                if (crystal != null) {
                    crystal.gameObject.SetActive(false);
                }
                if (UseItUp != null) {
                    UseItUp.gameObject.SetActive(true);
                }
                // A fixed rate text. Sprite index 2 is the same one GetCostsAsText uses for power
                // costs.
                showingText.text = "1 <sprite=2>       / " + Language.Get("SECONDS");
            }
        }
        if (resources != null) {
            resources.gameObject.SetActive(hasResources);
        }
    }

    /// <summary>
    /// Returns TextMeshPro sprite tags, each padded with spaces before its number, joined with no
    /// separator. For example, food 50, crystal 0 and population 1 give "&lt;sprite=0&gt;
    /// 50&lt;sprite=3&gt;        1". Construction time is not included.
    /// </summary>
    private string GetCostsAsText() {
        string costAsString = string.Empty;
        if (EntityConstructionAbility != null) {
            int foodCostNumber = EntityConstructionAbility.GetFoodCost();
            int crystalCostNumber = EntityConstructionAbility.GetCrystalCost();
            int populationCostNumber = EntityConstructionAbility.ActualPopulationCost();
            int powerCostNumber = EntityConstructionAbility.GetPowerCost();
            if (foodCostNumber > 0) {
                costAsString += "<sprite=0>        " + foodCostNumber.ToString();
            }
            if (crystalCostNumber > 0) {
                costAsString += "<sprite=1>        " + crystalCostNumber.ToString();

            }
            if (populationCostNumber > 0) {
                costAsString += "<sprite=3>        " + populationCostNumber.ToString();

            }
            if (powerCostNumber > 0) {
                costAsString += "<sprite=2>        " + powerCostNumber.ToString();

            }
        }
        else if (EntityPrefab.GetComponent<Power>() != null) {
            costAsString += "<sprite=2>        " + EntityPrefab.GetComponent<Power>().PowerUsageCost;
        }
        return costAsString;
    }

    /// <summary>
    /// Fills the stats block from prefab components in a fixed order: health, vision, movement,
    /// weapon, then healer. Only the health and weapon components set hasStats. A prefab with only
    /// vision or healing data still ends with the block hidden.
    /// </summary>
    private void SetUpStats() {
        // Set up Stats
        Transform stats = _wikiInfo.Find("Stats");
        bool hasStats = false;
        if (EntityPrefab == null) {
            stats.gameObject.SetActive(false);
            return;
        }
        if (EntityPrefab.GetComponent<EntityHealthComponent>() != null) {
            hasStats = true;
            stats.Find("Health").Find("HealthNumber").GetComponent<TextMeshProUGUI>().text = EntityPrefab.GetComponent<EntityHealthComponent>().MaxHealth.ToString();
            // Armor is a byte, so the value shown is always between 0 and 255.
            byte armourNum = EntityPrefab.GetComponent<EntityHealthComponent>().Armor;
            stats.Find("Armour").gameObject.SetActive(true);
            stats.Find("Armour").Find("ArmourNumber").GetComponent<TextMeshProUGUI>().text = armourNum.ToString();
            int regenNum = EntityPrefab.GetComponent<EntityHealthComponent>().HealthRegen;
            stats.Find("RegenerationRate").gameObject.SetActive(true);
            stats.Find("RegenerationRate").Find("RegenerationRateNumber").GetComponent<TextMeshProUGUI>().text = regenNum.ToString();
            string category = FormatDamageableCategory(EntityPrefab.GetComponent<EntityHealthComponent>().eDamageableCategory);
            // FormatDamageableCategory returns empty for categories it has no case for. The
            // UnitType row is then hidden.
            if (category.Length != 0) {
                stats.Find("UnitType").gameObject.SetActive(true);
                stats.Find("UnitType").Find("UnitTypeNumber").GetComponent<TextMeshProUGUI>().text = category;
            }
            else {
                stats.Find("UnitType").gameObject.SetActive(false);
            }
        }

        if (EntityPrefab.GetComponent<BaseEntity>() != null) {
            stats.Find("LineOfSight").gameObject.SetActive(true);
            stats.Find("LineOfSight").Find("LineOfSightNumber").GetComponent<TextMeshProUGUI>().text = EntityPrefab.GetComponent<BaseEntity>().ActualVisionRange.ToString();
        }

        if (EntityPrefab.GetComponent<Entity_Unit>() != null && EntityPrefab.GetComponent<EntityUIComponent>()) {
            Entity_Unit unit = EntityPrefab.GetComponent<Entity_Unit>();
            EntityUIComponent uiComponent = EntityPrefab.GetComponent<EntityUIComponent>();
            stats.Find("Speed").gameObject.SetActive(true);
            stats.Find("Speed").Find("SpeedNumber").GetComponent<TextMeshProUGUI>().text = unit.MovementSpeed.ToString();
            // Attack speed is looked up by faction and name code. The row is hidden when the value
            // is 0 or less, but its text is written either way, with two decimals (1.5 shows
            // "1.50").
            float attackSpeed = Data.UnitAttackSpeedStats.GetUnitAttackSpeed(unit.FactionType, uiComponent.nameLanguageCode);
            stats.Find("AttackSpeed").gameObject.SetActive(attackSpeed > 0);
            stats.Find("AttackSpeed").Find("AttackSpeedNumber").GetComponent<TextMeshProUGUI>().text = attackSpeed.ToString("F2");
        }
        else {
            stats.Find("Speed").gameObject.SetActive(false);
            stats.Find("AttackSpeed").gameObject.SetActive(false);
        }

        if (EntityPrefab.GetComponent<EntityWeaponComponent>() != null) {
            hasStats = true;
            float damage = EntityPrefab.GetComponent<EntityWeaponComponent>().fDamage;
            float aoEDamageFallOff =EntityPrefab.GetComponent<EntityWeaponComponent>().oAutoAttackDescription.AoEDamageFallOff;
            int AoERange = (int)EntityPrefab.GetComponent<EntityWeaponComponent>().oAutoAttackDescription.fAoERange;

            string aoEMultiplierText = string.Empty;
            string aoERange = string.Empty;
            // The AoE suffixes appear only when the range truncates to at least 1. An fAoERange of
            // 2.8 becomes 2 and gives "10 (0.5x AoE)" and "<min> (2 AoE)". An fAoERange of 0.9
            // becomes 0 and adds no suffix.
            if (AoERange > 0) {
                aoEMultiplierText = " (" + aoEDamageFallOff + "x AoE)";
                aoERange = " (" + AoERange + " AoE)";
            }

            stats.Find("Damage").gameObject.SetActive(true);
            stats.Find("Damage").Find("DamageNumber").GetComponent<TextMeshProUGUI>().text = damage.ToString() + aoEMultiplierText;
            stats.Find("Range").gameObject.SetActive(true);
            // The Range row shows the weapon's MinimumRange, plus the AoE suffix when there is
            // one.
            stats.Find("Range").Find("RangeNumber").GetComponent<TextMeshProUGUI>().text = EntityPrefab.GetComponent<EntityWeaponComponent>().MinimumRange.ToString() + aoERange;
            float armourPen = EntityPrefab.GetComponent<EntityWeaponComponent>().fArmorPen;
            stats.Find("ArmourPenetration").gameObject.SetActive(true);
            stats.Find("ArmourPenetration").Find("ArmourPenetrationNumber").GetComponent<TextMeshProUGUI>().text = armourPen.ToString();
        }
        else {
            stats.Find("Damage").gameObject.SetActive(false);
            stats.Find("ArmourPenetration").gameObject.SetActive(false);
            stats.Find("Range").gameObject.SetActive(false);
        }

        // Runs after the weapon block, so for a healer the Range row ends up showing the healing
        // range instead of the weapon range. It also shows that row when there is no weapon.
        if (EntityPrefab.GetComponent<EntityAiBehaviourHealer>() != null) {
            float healingNumber = EntityPrefab.GetComponent<EntityAiBehaviourHealer>().fHealthIncreasePerHeal;
            float healingRange = EntityPrefab.GetComponent<EntityAiBehaviourHealer>().fHealingRange;
            stats.Find("Healing").gameObject.SetActive(true);
            stats.Find("Healing").Find("HealingNumber").GetComponent<TextMeshProUGUI>().text = healingNumber.ToString();
            stats.Find("Range").gameObject.SetActive(true);
            stats.Find("Range").Find("RangeNumber").GetComponent<TextMeshProUGUI>().text = healingRange.ToString();
        } else {
            stats.Find("Healing").gameObject.SetActive(false);
        }
        stats.gameObject.SetActive(hasStats);
    }

    /// <summary>
    /// Starts by hiding the power, can-build and active-ability sections. Each later block can
    /// switch them back, and a later block overrides an earlier one. The built-by section is
    /// decided on its own at the end.
    /// </summary>
    private void SetUpCanBuildAndBuiltBy() {
        _wikiInfo.Find("PowerButtons").gameObject.SetActive(false);
        _wikiInfo.Find("CanBuildButtons").gameObject.SetActive(false);
        _wikiInfo.Find("ActiveAbilityButton").gameObject.SetActive(false);

        // Chieftain abilities show the power groups. The group is picked by substring on the
        // translated name from GetEntitiesName, so the match depends on the localized text. If no
        // substring matches, the three subgroups keep their previous states.
        if (EntityConstructionAbility != null && EntityConstructionAbility.ActionTypeUnit == ActionTypeUnit.AT_Chieftain) {
            _wikiInfo.Find("PowerButtons").gameObject.SetActive(true);
            _wikiInfo.Find("CanBuildButtons").gameObject.SetActive(false);
            if (WikiWindow.instance.CurrentTab() != WikiWindow.ChieftainTab.CT_Sage) {
                _wikiInfo.Find("ActiveAbilityButton").gameObject.SetActive(false);
            }

            if (GetEntitiesName().Contains("Mika")) {
                _wikiInfo.Find("PowerButtons").Find("MikaPowers").gameObject.SetActive(true);
                _wikiInfo.Find("PowerButtons").Find("CharPowers").gameObject.SetActive(false);
                _wikiInfo.Find("PowerButtons").Find("SagePowers").gameObject.SetActive(false);
            } else if (GetEntitiesName().Contains("Char")) {
                _wikiInfo.Find("PowerButtons").Find("MikaPowers").gameObject.SetActive(false);
                _wikiInfo.Find("PowerButtons").Find("CharPowers").gameObject.SetActive(true);
                _wikiInfo.Find("PowerButtons").Find("SagePowers").gameObject.SetActive(false);
            } else if (GetEntitiesName().Contains("Sage")) {
                _wikiInfo.Find("PowerButtons").Find("MikaPowers").gameObject.SetActive(false);
                _wikiInfo.Find("PowerButtons").Find("CharPowers").gameObject.SetActive(false);
                _wikiInfo.Find("PowerButtons").Find("SagePowers").gameObject.SetActive(true);
            }
        }
        if (EntityPrefab != null && EntityPrefab.GetComponent<EntityConstructionAbilityCollectionComponent>() != null) {
            _wikiInfo.Find("PowerButtons").gameObject.SetActive(false);
            _wikiInfo.Find("CanBuildButtons").gameObject.SetActive(true);
            if (WikiWindow.instance.CurrentTab() != WikiWindow.ChieftainTab.CT_Sage) {
                _wikiInfo.Find("ActiveAbilityButton").gameObject.SetActive(false);
            }



            List<string> buildOrderListEntitiesList = new List<string>();
            // Each ability asset name is split on '_', and the parts from index 3 on are joined
            // with no separator. For example, "A_B_C_Hut_Big" gives "HutBig", and a name with
            // three or fewer parts gives "". These strings must equal button GameObject names.
            foreach (BaseConstructionAbility description in EntityPrefab.GetComponent<EntityConstructionAbilityCollectionComponent>().aAbilityDescriptions) {
                string[] buildingNamesStrings = description.name.Split('_');
                string buildingName = string.Empty;

                for (int i = 3; i < buildingNamesStrings.Length; i++) {
                    buildingName += buildingNamesStrings[i];
                }
                buildOrderListEntitiesList.Add(buildingName);
            }

            // Get the buttons that should be added to the tooltip, based on what built it
            string buttonType = string.Empty;

            // The buttons are copied from the button container of the currently selected chieftain
            // tab.
            switch (WikiWindow.instance.CurrentTab()) {
                case WikiWindow.ChieftainTab.CT_Mika:
                    buttonType = "WikiButtonsMika";
                    break;
                case WikiWindow.ChieftainTab.CT_Char:
                    buttonType = "WikiButtonsChar";
                    break;
                case WikiWindow.ChieftainTab.CT_Sage:
                    buttonType = "WikiButtonsSage";
                    break;
                default:
                    break;
            }
            // Only groups whose names contain Buildings, Units or Upgrades are scanned. A name
            // that appears in more than one group is cloned once per match. Each clone carries its
            // WikiButton, so it runs its own Awake and works as a clickable entry.
            foreach (Transform buttonParent in UIManager.Instance.FindMenu("WikiWindow").transform.Find(buttonType)) {
                if (buttonParent.name.Contains("Buildings") || buttonParent.name.Contains("Units") || buttonParent.name.Contains("Upgrades")) {
                    foreach (Transform button in buttonParent) {
                        if (buildOrderListEntitiesList.Contains(button.name)) {
                            Instantiate(button, _wikiInfo.Find("CanBuildButtons").Find("CanBuild"));
                        }
                    }
                }
            }
        }

        // Reuses the single AbilityButton already in the panel. Its icon and tooltip code are
        // overwritten, then SetUpToolTip rebuilds its tooltip text and Awake applies the new
        // OverrideEntityIcon to its sprite.
        if (EntityPrefab != null && EntityPrefab.GetComponent<UnitActiveAbility>() != null) {
            UnitActiveAbility activeAbility = EntityPrefab.GetComponent<UnitActiveAbility>();
            if (WikiWindow.instance.CurrentTab() != WikiWindow.ChieftainTab.CT_Sage) {
                _wikiInfo.Find("PowerButtons").gameObject.SetActive(false);
            }

            _wikiInfo.Find("CanBuildButtons").gameObject.SetActive(false);

            
            GameObject activeAbilityButton = _wikiInfo.Find("ActiveAbilityButton").gameObject;
           
                activeAbilityButton.SetActive(true);
                WikiButton wikibutton = activeAbilityButton.transform.Find("AbilityButton").GetComponent<WikiButton>();
                wikibutton.OverrideEntityIcon = activeAbility.AbilityIcon;
                wikibutton.FlavorTextLanguageCode = activeAbility.TooltipCode;
                // Update tool tip info
                wikibutton.SetUpToolTip();
                wikibutton.Awake();
            }
        

        // The clone is placed at a fixed anchored position of (22.5, -22.5) inside BuiltBy.
        if (BuiltByWikiButton != null) {
            _wikiInfo.transform.Find("BuildByButtons").gameObject.SetActive(true);
            GameObject wikibutton = Instantiate(BuiltByWikiButton, _wikiInfo.transform.Find("BuildByButtons").Find("BuiltBy"));
            // Move the built by button to the center top of the build by button window
            wikibutton.GetComponent<RectTransform>().anchoredPosition = new Vector3(22.5f, -22.5f, 0f);
        }
        else {
            _wikiInfo.transform.Find("BuildByButtons").gameObject.SetActive(false);
        }
    }

    // Return name of the given catergory
    private string FormatDamageableCategory(EDamageableCategory cat) {
        string formattedName = string.Empty;
        GameObject inf = _wikiInfo.Find("Stats").Find("UnitType").Find("InfantryIcon").gameObject;
        GameObject ranged = _wikiInfo.Find("Stats").Find("UnitType").Find("RangedIcon").gameObject; 
        GameObject beast = _wikiInfo.Find("Stats").Find("UnitType").Find("BeastIcon").gameObject;
        GameObject beastRanged = _wikiInfo.Find("Stats").Find("UnitType").Find("Beast+RangedIcon").gameObject;
        GameObject standard = _wikiInfo.Find("Stats").Find("UnitType").Find("StandardIcon").gameObject;
        GameObject building = _wikiInfo.Find("Stats").Find("UnitType").Find("BuildingIcon").gameObject;
        GameObject large = _wikiInfo.Find("Stats").Find("UnitType").Find("LargeIcon").gameObject;
        GameObject dino = _wikiInfo.Find("Stats").Find("UnitType").Find("WildDinoIcon").gameObject;
        inf.SetActive(false);
        ranged.SetActive(false);
        beast.SetActive(false);
        beastRanged.SetActive(false);
        standard.SetActive(false);
        building.SetActive(false);
        large.SetActive(false);
        dino.SetActive(false);
        switch (cat) {
            case EDamageableCategory.Cat_Unit_Melee:
                formattedName = Language.Get("INFANTRY_CATEGORY");
                inf.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_Mounted:
                formattedName = Language.Get("BEAST_CATEGORY");
                beast.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_Ranged:
                formattedName = Language.Get("RANGED_CATEGORY");
                ranged.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_MountedRanged:
                formattedName = Language.Get("BEAST_CATEGORY") + " + " + Language.Get("RANGED_CATEGORY");
                beastRanged.SetActive(true);
                break;
            case EDamageableCategory.Cat_Building:
                formattedName = Language.Get("BUILDING_CATEGORY");
                building.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_Player:
                formattedName = Language.Get("STANDARD_UNIT_CATEGORY");
                standard.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_Large:
                formattedName = Language.Get("LARGE_UNIT_CATEGORY");
                large.SetActive(true);
                break;
            case EDamageableCategory.Cat_Unit_Beast:
                formattedName = Language.Get("WILD_DINO_CATEGORY");
                dino.SetActive(true);
                break;
            default:
                formattedName = string.Empty;
                break;
        }
        return formattedName;
    }

    /// <summary>
    /// Normal tooltips sit 32 units right of and 32 below the button. Stats tooltips are shifted
    /// left by Screen.width / 12 and down by Screen.height / 25, using integer division: on a 1920
    /// by 1080 screen that is 160 and 43.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        if (!StatsToolTip) {
            _infoPanelTrigger.SetLocationOfMainMenuToolTip(new Vector3(transform.position.x + 32f, transform.position.y - 32f, transform.position.z));
        }
        else {
            _infoPanelTrigger.SetLocationOfMainMenuToolTip(new Vector3(transform.position.x - (Screen.width / 12), transform.position.y - (Screen.height / 25), transform.position.z));
        }
    }

    /// <summary>
    /// Rebuilds the tooltip each time the object is enabled, so Language.Get is queried again and
    /// any field changes made while it was disabled take effect.
    /// </summary>
    private void OnEnable() {
        SetUpToolTip();
    }
}
