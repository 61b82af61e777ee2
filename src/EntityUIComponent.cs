/*
 * Drives an entity's client-side presentation: the floating health and shrine bars, a minimap icon
 * with an optional black border, the selection projector, team-coloured materials and a rich-text
 * stat summary. ClientPostOwnershipInit runs once on clients, caches sibling components, builds
 * the bars, icons and projectors, and rewrites materials. After that, ClientSideUpdate checks
 * minimap visibility about once a second. Select, DeSelect and the mouse handlers toggle the
 * selection projector and the health bar, and rebuild the icons so they change colour. Death and
 * destroy tear down the bars and hide the icon, and revive rebuilds the health bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Expects a sibling entity (oEntity) with health, weapon, gather and storage components that are
/// each optional. A missing component only removes its part of the UI or stat text.
/// </summary>
public class EntityUIComponent : BaseEntityComponent
{
    /// <summary>
    /// Chooses how ClientSideUpdate decides whether the minimap icon renders. NVT_AlwaysRender is
    /// turned into MVT_AlwaysRenderOnceSeen during init when the local player hides the map until
    /// seen.
    /// </summary>
    public enum MinimapIconVisibilityType
    {
        MVT_RenderOnEntityVisible,
        MVT_RenderOnEntityInvisible,
        NVT_AlwaysRender,
        MVT_AlwaysRenderOnceSeen
    }

    [Tooltip("Does this entity have an emissive shader?")]
    public bool bIsEmissiveMaterial;

    /// <summary>
    /// Only the 0–10 range is enforced here, and only by the inspector. The value is kept on this
    /// component for other code to read when it ranks entities.
    /// </summary>
    [Tooltip("Priority will decide whose skills go in the actionpanel")] [Range(0, 10)]
    public int priority;

    [Tooltip("What should be the texture used as a selection marker for this unit?")]
    public Texture2D oSelectionMarkerTexture;
    public bool bOverrideSelectionMarkerColor;
    public Sprite portrait;

    [Header("Floating bar settings")] [Tooltip("The prefab spawned to manage the hp bar")]
    public HPBarConfiguration oHPConfigToUse;
    
    [Tooltip("Should this entity have a UI attached to it?")] [Header("UI Settings")]
    public bool bHasUI = true;
    
    [Tooltip("Should this entity have be filled?")]
    public bool bHasSilhouetteFill = true;

    /// <summary>
    /// Created by CreateHPBar and destroyed on death and on destroy. Unity's overloaded null check
    /// treats a destroyed bar as null, so a revive can build a new one.
    /// </summary>
    protected UIHealthBar _healthBar;

    /// <summary>
    /// Mirrors whether _minimapIcon is set. The oMinimapIcon setter keeps it in sync so per-frame
    /// checks avoid a Unity object comparison.
    /// </summary>
    private bool _hasMinimapIcon;
    private BoneTracker _minimapIcon;
    private BoneTracker _blackBorder;

    protected GameObject oSelectionProjector;
    /// <summary>
    /// Latch for MVT_AlwaysRenderOnceSeen. Once set, the icon stays on for the rest of this
    /// component's life.
    /// </summary>
    private bool OnceEnabledAlwaysEnabled;
    /// <summary>
    /// Seconds gathered since the last minimap visibility check. It is compared against WaitTime.
    /// </summary>
    private float WaitTimer;
    [Tooltip("Can you select this unit")]
    public bool bSelectable = true;
    public Color cSelectionMarkerColorOverride = Color.white;

    public string sUniqueSelectorID = string.Empty;
    public string nameLanguageCode = "MISSING_NAME";
    public string descriptionLanguageCode = "MISSING_DESC";

    [Header("Minimap Settings")]
    /// <summary>
    /// Should we show the minimap icon?
    /// </summary>
    public bool ShouldShowMinimapIcon = true;
    [Tooltip("Should this entity have a minimap icon")]
    public bool bHasMinimapIcon = true;
    [Tooltip("How should this minimap icon behave")]
    public MinimapIconVisibilityType eMinimapIconVisibilityType;
    [Tooltip("Is the size constant throughout all levels?")]
    public bool bMinimapIconSizeIsConstant;
    [Tooltip("a higher value means it will be rendered on top of other icons")]
    public float minimapLayerOffset;
    [Tooltip("How large is the icon on the minimap. If the icon is set to be constant in size, then this number is the size in percent that it shows on the minimap")]
    public Vector3 vMinimapIconSize = new Vector3(5, 5, 5);
    public float blackBorderWidth;
    [Tooltip("Override the minimap icon texture (the default is a simple dot)")]
    [Header("Minimap icon overrides")]
    public Texture2D oMinimapTexOverride;
    [Tooltip("Should the colour be override for this icon?")]
    public bool bOverrideIconColor;
    [Tooltip("What colour should be used if you are override the icon colour")]
    public Color cIconColourOverride = Color.white;
    
    /// <summary>
    /// Every projector made through AddProjector, searched by name in ToggleProjectors. The
    /// selection marker is removed from here before it is destroyed.
    /// </summary>
    protected List<Projector> aProjectors = new List<Projector>();
    protected List<Renderer> aOutlineRenderers = new List<Renderer>();
    /// <summary>
    /// Filled by RefreshMaterials. SetStealthMaterials only works on renderers collected here, so
    /// it has no effect until RefreshMaterials has run.
    /// </summary>
    protected List<Renderer> aModelRenderers = new List<Renderer>();
    /// <summary>
    /// Shared buffer: GetStatList and the crystal branch of GetCorrectNamesAndDesc clear it before
    /// writing into it.
    /// </summary>
    private string sEntityStatInfo = string.Empty;
    /// <summary>
    /// The throttle period in seconds for ClientSideUpdate's minimap check.
    /// </summary>
    private float WaitTime = 1;
    public int ResetValue = 1;

    public bool _isSelected
    {
        get;
        set;
    }

    public UIHealthBar GetHealthBar()
    {
        return _healthBar;
    }

    /// <summary>
    /// Setting through this property also updates _hasMinimapIcon. Code that writes _minimapIcon
    /// directly, as the ref call in RefreshMinimapIcons does, has to assign back through here
    /// afterwards.
    /// </summary>
    protected BoneTracker oMinimapIcon
    {
        get
        {
            return _minimapIcon;
        }
        set
        {
            _minimapIcon = value;
            _hasMinimapIcon = _minimapIcon != null;
        }
    }

    /// <summary>
    /// Setup order matters. The components are cached first, because the later steps and
    /// GetStatList read them. Projectors must exist before Select is re-applied for an entity that
    /// was already selected.
    /// </summary>
    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
        
        // Servers that are not clients build no UI at all, so every UI field stays null or empty
        // for them.
        if (!WarpartyNetworkBehaviour.isClient)
            return;

        if (WarpartyPlayer.Local && WarpartyPlayer.Local.HideMapUntilSeen && eMinimapIconVisibilityType == MinimapIconVisibilityType.NVT_AlwaysRender)
        {
            eMinimapIconVisibilityType = MinimapIconVisibilityType.MVT_AlwaysRenderOnceSeen;
        }

        entityHealthComponent = oEntity.HealthComponent;
        // Uses Unity's implicit bool conversion, so a missing or destroyed health component counts
        // as false.
        _hasHealthComponent = entityHealthComponent;
        entity_Unit = oEntity.GetComponent<Entity_Unit>();
        entityWeaponComponent = oEntity.GetComponent<EntityWeaponComponent>();
        entityGatherComponent = oEntity.GetComponent<EntityGatherComponent>();
        
        if(entityGatherComponent != null)
        {
            entityCrystalGatherComponent = entityGatherComponent.GetComponent<EntityCrystalGatherComponent>();
        }

        entityFoodStorageComponent = oEntity.GetComponent<EntityFoodStorageComponent>();
        entityCrystalStorageComponent = oEntity.GetComponent<EntityCrystalStorageComponent>();

        // The death and revive listeners are added every time this method runs, so the method is
        // expected to run once per entity.
        oEntity.EventOnRevive.AddListener(OnRevive);
        oEntity.EventOnDeath.AddListener(OnDeath);
        CreateHPBar(oHPConfigToUse);
        RefreshMinimapIcons();
        RefreshProjectors();
        RefreshMaterials();

        if (_isSelected)
            Select();

        if(UseShrineUi)
        {
            ShrineBar = CreateShineBar();
        }
        
        // Subscribes only when cheats are on. OnDestroy unsubscribes under the same check, so the
        // two stay paired.
        if (Cheats.HasCheatsEnabled)
        {
            Cheats.EventOnToggleSilhouette += OnToggleSilhouette;
        }
    }

    private void OnToggleSilhouette(bool enabled)
    {
        RefreshMaterials();
    }

    private EntityHealthComponent entityHealthComponent;
    private bool _hasHealthComponent;
    private Entity_Unit entity_Unit;
    private EntityWeaponComponent entityWeaponComponent;
    private EntityGatherComponent entityGatherComponent;
    private EntityCrystalGatherComponent entityCrystalGatherComponent;
    private EntityFoodStorageComponent entityFoodStorageComponent;
    private EntityCrystalStorageComponent entityCrystalStorageComponent;

    /// <summary>
    /// Builds TextMeshPro rich text one line at a time. Each section appears only if its component
    /// was cached. Example: a unit at 37.8 of 100 health with speed 5.6 gives the health line "37 /
    /// 100" in green, followed by "Speed: 5". The int casts truncate, they do not round.
    /// </summary>
    public string GetStatList()
    {
        sEntityStatInfo = string.Empty;
        if (entityHealthComponent != null)
        {
            // This first line is the health pair, shown as current / max with both values
            // truncated to whole numbers.
            sEntityStatInfo += "<color=#8AE311FF>" + (int)entityHealthComponent.GetHealth() + " / " + (int)entityHealthComponent.MaxHealth + "</color>\n";
            if (entityHealthComponent.Armor > 0)
            {
                sEntityStatInfo += "Armor: " + (int)entityHealthComponent.Armor + " (" + (int)entityHealthComponent.Armor + "%)\n";
            }

            if (entityHealthComponent.HealthRegen > 0)
            {
                sEntityStatInfo += "Health Regen: " + entityHealthComponent.HealthRegen + "\n";
            }
        }

        if (entity_Unit != null)
        {
            sEntityStatInfo += "Speed: " + (int)entity_Unit.MovementSpeed + "\n";
        }

        if (entityWeaponComponent != null)
        {
            sEntityStatInfo += "Damage: " + entityWeaponComponent.fDamage + "\n";
            if (entityWeaponComponent.fArmorPen != 0f)
            {
                sEntityStatInfo += Language.Get("ARMOR_PENETRATION") + ": " + entityWeaponComponent.fArmorPen + "\n";
            }

            sEntityStatInfo += "Range: " + (int)entityWeaponComponent.MinimumRange + "\n";
        }

        if (entityGatherComponent != null)
        {
            // Resources marked as infinite show no current/max line.
            if (!entityGatherComponent.HasInfiniteAmount)
            {
                string sResourceLogoName = string.Empty;
                
                // Food nodes picked up by walking over them show no count. Crystal nodes always
                // show one when their amount is finite.
                if (entityGatherComponent is EntityFoodGatherComponent && 
                    !entityGatherComponent.bPickupOnWalkover)
                {
                    sResourceLogoName = "<sprite name=[Food]> ";
                    sEntityStatInfo += "<color=#F3FF26FF>" + sResourceLogoName + entityGatherComponent.iCurrentResource + " / " + entityGatherComponent.iMaxResource + "</color>\n";
                }

                if (entityGatherComponent is EntityCrystalGatherComponent)
                {
                    sResourceLogoName = "<sprite name=[Crystal]> ";
                    sEntityStatInfo += "<color=#F3FF26FF>" + sResourceLogoName + entityGatherComponent.iCurrentResource + " / " + entityGatherComponent.iMaxResource + "</color>\n";
                }

            }
        }
        

        // Food storage is shown only to its owner, and only when it spawns no gather nodes on
        // death.
        if ((bool)entityFoodStorageComponent &&
            entityFoodStorageComponent.oResourceGatherNodeToSpawnOnDeath.Count <= 0 &&
            oEntity.OwnerIsLocalPlayer())
        {
            sEntityStatInfo += "<color=#F3FF26FF><sprite name=[Food]> " + entityFoodStorageComponent.iCurrentResource + " / " + entityFoodStorageComponent.GetMaxResource() + "</color>\n";
        }

        if (entityCrystalStorageComponent != null && oEntity.OwnerIsLocalPlayer())
        {
            sEntityStatInfo += "<color=#F3FF26FF><sprite name=[Crystal]> " + entityCrystalStorageComponent.iCurrentResource + " / " + entityCrystalStorageComponent.GetMaxResource() + "</color>\n";
        }
        return sEntityStatInfo;
    }

    /// <summary>
    /// Crystal nodes get a single plain "Resource:" line instead of the full stat list. Either
    /// branch leaves its result in sEntityStatInfo, not in a return value.
    /// </summary>
    private void GetCorrectNamesAndDesc()
    {
        //special case needed for crystals
        if (entityCrystalGatherComponent != null)
        {
            sEntityStatInfo = string.Empty;
            sEntityStatInfo += "Resource: " + entityCrystalGatherComponent.iCurrentResource + " / " + entityCrystalGatherComponent.iMaxResource + "\n";
        }
        else
        {
            GetStatList();
        }
    }

    /// <summary>
    /// Joins the translated name, the translated description and the stat text into three coloured
    /// blocks. The colours come from Data.UISettings hex strings, and the stat list is used as
    /// given, without translation.
    /// </summary>
    private string FormatNameAndDescription(string name, string description, string statList)
    {
        string str = string.Empty;

        //Name
        str += "<color=#" + Data.UISettings.skillInfoWhiteColorHex + ">" + Language.Get(name) + "</color>\n";

        //Description
        str += "<color=#" + Data.UISettings.skillInfoBlueColorHex + ">" + Language.Get(description) + "</color>\n";

        //Stats
        str += "<color=#" + Data.UISettings.skillInfoBlueColorHex + ">" + statList + "</color>";

        return str;
    }

    /// <summary>
    /// The marker is raised 5 units above the entity's centre offset. It is registered in
    /// aProjectors so ToggleProjectors can find it by sName.
    /// </summary>
    public Projector AddProjector(float size, Texture2D oTexture, Color color, bool enabled, int ignoreLayers, string sName = "Range indicator")
    {
        Projector projector = Utility.AttachCircleRangeMarker(size, gameObject, oTexture, color, enabled, ignoreLayers, oEntity.GetCenterOffset() + new Vector3(0f, 5f, 0f), sName);
        aProjectors.Add(projector);
        return projector;
    }

    /// <summary>
    /// Same teardown as OnDeath for the bars and the minimap icon, plus unhooking the cheat event.
    /// Selection cleanup is left to OnDeath.
    /// </summary>
    private void OnDestroy()
    {
        if (_healthBar != null)
        {
            Destroy(_healthBar.gameObject);
        }

        if(ShrineBar != null)
        {
            Destroy(ShrineBar.gameObject);
        }

        // Only hides the icon. The icon GameObject itself is not destroyed here.
        EnableMinimapRenderer(false);

        if (Cheats.HasCheatsEnabled)
        {
            Cheats.EventOnToggleSilhouette -= OnToggleSilhouette;
        }
    }

    private void OnDeath(BaseEntity source, BaseEntity killer)
    {
        if (_healthBar != null)
        {
            Destroy(_healthBar.gameObject);
        }
        if(ShrineBar != null)
        {
            Destroy(ShrineBar.gameObject);
        }

        EnableMinimapRenderer(false);

        // Unselected entities are done at this point. Selected ones must also leave the local
        // player's selection and mouse-over lists, or the player would keep a dead entity
        // selected.
        if (!_isSelected) return;
        HumanPlayer humanPlayer = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
        if (humanPlayer != null)
        {
            humanPlayer.RemoveEntityFromSelectedAndMouseOver(oEntity);
        }
    }

    private void OnRevive()
    {
        // Entities without health never had a bar to restore.
        if (entityHealthComponent != null)
        {
            CreateHPBar(oHPConfigToUse);
        }
    }

    /// <summary>
    /// Does nothing while a bar exists, so repeated calls return the same bar. Neutral teams get a
    /// neutral bar, allied-neutral teams an allied bar, and player teams get allied or enemy by
    /// comparing team IDs with the local player. Any other team setting falls back to enemy.
    /// </summary>
    public UIHealthBar CreateHPBar(HPBarConfiguration hpConfig)
    {
        if (_healthBar == null)
        {
            if (hpConfig.prefab != null)
            {
                _healthBar = Instantiate(hpConfig.prefab, transform.position, Quaternion.identity).GetComponent<UIHealthBar>();
                switch (oEntity.eTeamSetting)
                {
                    case (BaseEntity.EentityTeams.TEAM_Neutral):
                        _healthBar.Init(oEntity, hpConfig, UIHealthBar.EBarType.EBT_Neutral);
                        break;
                    case (BaseEntity.EentityTeams.TEAM_AlliedNeutral):
                        _healthBar.Init(oEntity, hpConfig, UIHealthBar.EBarType.EBT_Allied);
                        break;
                    case (BaseEntity.EentityTeams.TEAM_Player):
                        // GetOwner or WarpartyPlayer.Local can throw here. The exception is caught
                        // and logged, and the bar that was already created is kept without Init
                        // being called.
                        try
                        {
                            _healthBar.Init(oEntity, hpConfig, oEntity.GetOwner().iTeamID == WarpartyPlayer.Local.iTeamID ? UIHealthBar.EBarType.EBT_Allied : UIHealthBar.EBarType.EBT_Enemy);
                        }
                        catch
                        {
                            Debug.Log("missing Owner for oEntity: " + transform.name);
                        }
                        break;
                    default:
                        _healthBar.Init(oEntity, hpConfig, UIHealthBar.EBarType.EBT_Enemy);
                        break;
                }
            }
        }
        return _healthBar;
    }

    public bool UseShrineUi = false;
    public GameObject ShrineBarPrefab;
    public UIShrineBar ShrineBar;

    /// <summary>
    /// Works like CreateHPBar: it only creates a bar when none exists and a prefab is set. The
    /// shrine bar is always initialised in red.
    /// </summary>
    public UIShrineBar CreateShineBar()
    {
        if (ShrineBar == null)
        {
            if (ShrineBarPrefab != null)
            {
                ShrineBar = Instantiate(ShrineBarPrefab, transform.position, Quaternion.identity).GetComponent<UIShrineBar>();
                ShrineBar.Init(oEntity, Color.red);
            }
        }
        return ShrineBar;
    }


    protected override void ClientSideUpdate()
    {
        base.ClientSideUpdate();

        // if the whole unit gets invisible and was invisible on level start we ignore them
        if(!gameObject.activeSelf || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
        {
            EnableMinimapRenderer(false);
            return;
        }

        // if the unit / building doesn't need an icon (like Tower's range)
        if (!_hasMinimapIcon) return;

        // update loops are heavy, better do it only every second
        if (WaitTimer < WaitTime)
        {
            WaitTimer += Time.deltaTime;
            return;
        }
        WaitTimer = 0;

        // Dead entities hide their icon whatever the visibility type is.
        if (_hasHealthComponent && entityHealthComponent.GetHealth() <= 0)
        {
            EnableMinimapRenderer(false);
            return;
        }

        switch (eMinimapIconVisibilityType)
        {
            case MinimapIconVisibilityType.MVT_RenderOnEntityVisible:
                EnableMinimapRenderer(oEntity.bIsVisible);
                break;
            case MinimapIconVisibilityType.MVT_RenderOnEntityInvisible:
                EnableMinimapRenderer(!oEntity.bIsVisible);
                break;
            case MinimapIconVisibilityType.NVT_AlwaysRender:
                EnableMinimapRenderer(true);
                break;
            case MinimapIconVisibilityType.MVT_AlwaysRenderOnceSeen:
                if (OnceEnabledAlwaysEnabled)
                {
                    EnableMinimapRenderer(true);
                    return;
                }

                // The icon starts disabled, so this first fires when the entity becomes visible
                // (false != true). It then latches on. If the icon was left enabled by a refresh
                // while the entity was hidden, the mismatch also latches it.
                if (oMinimapIcon.oRenderer.enabled != oEntity.bIsVisible)
                {
                    this.EnableMinimapRenderer(true);
                    OnceEnabledAlwaysEnabled = true;
                }
                break;
        }
    }


    private void EnableMinimapRenderer(bool enable)
    {
        // Acts only when the requested state differs from the current one, so repeated calls cost
        // nothing. The type filter can turn a request to show into a hide, and never the reverse.
        if (_hasMinimapIcon && oMinimapIcon.oRenderer && oMinimapIcon.oRenderer.enabled != enable)
        {
            if(EntityTypeToShow != EntityUIType.ET_None)
            {
                if (!Utility.CompareSourceToBitmask(oEntity.EntityUIType, EntityTypeToShow))
                {
                    enable = false;
                }
            }
            oMinimapIcon.oRenderer.enabled = enable;

            // The border always copies the icon's final state, filter included.
            if (_blackBorder)
            {
                _blackBorder.oRenderer.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Shared by every instance. ET_None disables the minimap type filter.
    /// </summary>
    public static EntityUIType EntityTypeToShow = EntityUIType.ET_None;

    public void RefreshProjectors()
    {
        if (oSelectionProjector != null)
        {
            aProjectors.Remove(oSelectionProjector.GetComponent<Projector>());
            Destroy(oSelectionProjector);
        }

        if (bSelectable)
        {
            // The marker is created disabled, and Select turns it on by name. The last int
            // argument is a mask with every bit set except bit 26, passed through as ignoreLayers.
            Projector projector = AddProjector(Radius, oSelectionMarkerTexture, bOverrideSelectionMarkerColor ? cSelectionMarkerColorOverride : oEntity.GetTeamColor(), false, ~(1 << 26), "SelectionMarker");
            oSelectionProjector = (projector == null) ? null : projector.gameObject;
            EntityBuildingComponent component = oEntity.GetComponent<EntityBuildingComponent>();
            // ReferenceEquals checks for true null only. It skips Unity's destroyed-object
            // overload, so a destroyed but non-null reference passes this check.
            if (!ReferenceEquals(component, null) && !ReferenceEquals(oSelectionProjector, null))
            {
                component.SelectionMaker = oSelectionProjector.transform;
            }
        }
    }

    /// <summary>
    /// Rebuilds or updates the icon and the border in place. enableIcons directly sets whether they
    /// render, until the next throttled ClientSideUpdate applies the visibility rules again. Berry
    /// bushes and crystals never get icons.
    /// </summary>
    public void RefreshMinimapIcons(bool enableIcons = false)
    {
        if(oEntity == null ||
            oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush ||
            oEntity.BuildingEntityType == BuildingEntityType.ET_Crystal)
        {
            return;
        }

        if (!ShouldShowMinimapIcon)
        {
            return;
        }

        if(!gameObject.activeSelf)
        {
            return;
        }

        if (WarpartyPlayer.Local == null
            || WarpartyPlayer.Local.oRenderingManager == null
            || LevelGameState.Instance.oTerrain == null)
        {
            return;
        }

        if (bHasMinimapIcon)
        {
            Vector3 position = transform.position;
            // Icons are placed at a fixed minimap height, which the per-entity offset raises so
            // that higher offsets draw above other icons.
            position.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight + minimapLayerOffset;

            Vector3 iconSize = vMinimapIconSize;

            if (bMinimapIconSizeIsConstant)
            {
                // Turns a percentage into world units using the larger terrain side. Example: size
                // (5,5,5) on a 1000×800 terrain gives (50,50,50).
                iconSize = (vMinimapIconSize / 100) * Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x, LevelGameState.Instance.oTerrain.terrainData.size.z);
            }

            // Selected entities draw white. Otherwise the override colour is used if enabled, and
            // the team colour if not.
            RefreshBoneTrackerWithIcon(ref _minimapIcon, position, _isSelected ? Color.white : (!bOverrideIconColor ? oEntity.GetTeamColor() : cIconColourOverride), iconSize, "minimapIcon_" + oEntity.name, enableIcons);
            // Written through the property so _hasMinimapIcon reflects the icon that the ref call
            // may have just created.
            this.oMinimapIcon = _minimapIcon;

            if (blackBorderWidth > 0)
            {
                // Placing the border 0.1 below the icon keeps it drawn underneath. new
                // Vector3(1,1) has z = 0, so only x and y grow: width 2 on (50,50,50) gives
                // (52,52,50).
                position.y -= 0.1f;

                RefreshBoneTrackerWithIcon(ref _blackBorder, position, Color.black, iconSize + new Vector3(1, 1) * blackBorderWidth, "minimapBorder_" + oEntity.name, enableIcons);
                if(_blackBorder)
                {
                    // Links the border's tracking to the icon so the two move together.
                    _blackBorder.SyncUpdateWithOther(_minimapIcon);
                }
            }
        }
    }

    /// <summary>
    /// Reuses the tracker passed by ref, or creates one from the minimap quad prefab under the
    /// level's minimap parent. Either way, position, rotation, scale, texture, colour and tracking
    /// target are all rewritten on each call.
    /// </summary>
    private void RefreshBoneTrackerWithIcon(ref BoneTracker icon, Vector3 pos, Color color, Vector3 size, string name, bool enableIcons = false)
    {
        GameObject gameObject = (!icon) ? null : icon.gameObject;
        if (!gameObject)
        {
            gameObject = Instantiate(WarpartySettings.oMinimapQuad, pos, WarpartySettings.oMinimapQuad.transform.rotation);
            icon = gameObject.AddComponent<BoneTracker>();
            gameObject.name = name;
            gameObject.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);
        }
        gameObject.transform.position = pos;
        gameObject.transform.rotation = WarpartySettings.oMinimapQuad.transform.rotation;
        gameObject.transform.localScale = size;
        // The renderer's existing material is reused when there is one, so refreshes do not pile
        // up new materials.
        Material material = (!icon.oRenderer || !icon.oRenderer.material) ? new Material(WarpartySettings.oMinimapIconShader) : icon.oRenderer.material;
        material.SetTexture("_MainTex", (oMinimapTexOverride == null) ? WarpartySettings.oDefaultMinimapIconTex : oMinimapTexOverride);
        material.SetColor("_TeamColor", color);
        if (EntityTypeToShow != EntityUIType.ET_None)
        {
            if (!Utility.CompareSourceToBitmask(oEntity.EntityUIType, EntityTypeToShow))
            {
                enableIcons = false;
            }
        }

        icon.oRenderer.material = material;
        icon.oTransformTracker = base.transform;
        // The tracker keeps the icon at its current height above the entity while following it, by
        // storing the vertical gap at the time of refresh.
        icon.oOffset = new Vector3(0f, gameObject.transform.position.y - base.transform.position.y, 0f);
        icon.oAttachedEntity = this.oEntity;
        icon.oRenderer.enabled = enableIcons;
    }

    /// <summary>
    /// Only Sage villagers get a wisp effect. It is picked by matching the team colour against
    /// palette entries 0–14 in order, and the first match wins. If no entry matches, no effect is
    /// enabled. The effect objects are looked up under "body_1", and this method only ever turns
    /// them on.
    /// </summary>
    public void RefreshMaterials()
    {
        if (oEntity.UnitEntityType == UnitEntityType.ET_Villager && oEntity.FactionType == FactionType.FT_Sage)
        {
            Color color;
            color = oEntity.GetTeamColor();
            if (color == Data.LocalGameSettings.aPlayercolors[0])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_PURPLE").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[1])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_ORANGE").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[2])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_BLUE").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[3])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_GREEN").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[4])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_CYAN").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[5])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_YELLOW").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[6])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_RED").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[7])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_PINK").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[8])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_LightGreen").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[9])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_Beige").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[10])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_Brown").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[11])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_Black").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[12])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_Ice").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[13])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_DarkGreen").gameObject.SetActive(true);
            }
            else if (color == Data.LocalGameSettings.aPlayercolors[14])
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_PurpleRed").gameObject.SetActive(true);
            }

            if (GameState.SurvivalMode)
            {
                gameObject.transform.Find("body_1").Find("Wisp_FX_SurvivalPlayer").gameObject.SetActive(true);
            }
        }

        aModelRenderers.Clear();

        // Includes inactive children but skips particle renderers and the object named after this
        // one plus "_Outline". Every renderer that remains is moved to the entity layer.
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true).Where(e =>
            e.GetType() != typeof(ParticleSystemRenderer) && e.gameObject.name != name + "_Outline"))
        {
            this.aModelRenderers.Add(r);
            r.gameObject.layer = PlayerRenderingManagerComponent.iEntityLayer;
            // Reading Renderer.materials gives this renderer its own material instances, so these
            // edits do not change the shared assets.
            foreach (Material m in r.materials)
            {
                if (m.HasProperty("_TeamColor"))
                {
                    Color clr = oEntity.GetTeamColor();
                    if (Cheats.HasCheatsEnabled && !Cheats.SilhouettesEnabled)
                    {
                        // A team colour with zero alpha hides the silhouette while the cheat has
                        // silhouettes turned off.
                        clr.a = 0f;
                    }
                    m.SetColor("_TeamColor", clr);
                }
                // Each base shader is swapped for its fill variant. Materials using other shaders
                // keep theirs.
                if (bHasSilhouetteFill)
                {
                    // change shader to fillshader
                    if (m.shader == WarpartySettings.oModelShader)
                    {
                        m.shader = WarpartySettings.oModelFillShader;
                    }
                    if (m.shader == WarpartySettings.EntityModelEmissive)
                    {
                        m.shader = WarpartySettings.oEmissiveModelFillShader;
                    }
                    if (m.shader == WarpartySettings.oModelCutoutShader)
                    {
                        m.shader = WarpartySettings.oCutoutModelFillShader;
                    }
                    if (m.shader == WarpartySettings.EntityModelEmissiveCutout)
                    {
                        m.shader = WarpartySettings.oEmissiveCutoutFillShader;
                    }
                }

                // Render queue order: still-water materials first, then materials on units, and
                // everything else (such as buildings) goes to the outline queue.
                if(m.shader == Data.LocalGameSettings.StillWaterShader)
                {
                    m.renderQueue = Data.LocalGameSettings.iEntityTransparentTeamMaskRenderQueue;
                    continue;
                }

                if (oEntity.UnitEntityType != UnitEntityType.ET_None)
                {
                    m.renderQueue = WarpartySettings.iEntityTeamMaskMaterialRenderQueue;
                    continue;
                }

                m.renderQueue = WarpartySettings.iEntityOutlineRenderQueue;
            }
        }
        // Re-applies the current visibility to the renderers that were just rebuilt.
        oEntity.SetRenderers(oEntity.bIsVisible);
    }

    public virtual void HandleMouseEnter()
    {
        if (_healthBar)
            _healthBar.SetVisible(true);
    }

    public virtual void HandleMouseExit()
    {
        // A selected entity keeps its bar when the mouse leaves.
        if (_healthBar && !_isSelected)
        {
            _healthBar.SetVisible(false);
        }
    }

    public bool Select()
    {
        // Nothing changes while a rally point is being placed, and the false return tells the
        // caller so.
        if (ActionButtonPanelUI.SettingRallyPoint)
            return false;

        ToggleProjectors(true, "SelectionMarker");

        if (oEntity.HasAttackRangeCircle)
            oEntity.AttackRangeCircle.EnableProjectorForRange(true);

        if(_healthBar)
        {
            _healthBar.SetVisible(true);
        }

        _isSelected = true;
        // The refresh recolours the icon white and forces it to show until the next throttled
        // visibility check.
        RefreshMinimapIcons(true);
        return true;
    }

    public bool DeSelect()
    {
        if (ActionButtonPanelUI.SettingRallyPoint)
            return false;

        ToggleProjectors(false, "SelectionMarker");
        // Uses a null check on AttackRangeCircle, where Select uses HasAttackRangeCircle.
        AttackRangeCircle range = oEntity.AttackRangeCircle;
        if (range != null)
        {
            range.EnableProjectorForRange(false);
        }
        if (_healthBar)
        {
            _healthBar.SetVisible(false);
        }
        _isSelected = false;
        RefreshMinimapIcons(true);
        return true;
    }

    /// <summary>
    /// Swaps the base and cutout shaders for the stealth shader with alpha fStealthAlphaValue, and
    /// swaps them back when bStealth is false. A material that had _AlphaTex set goes back to the
    /// cutout shader. Materials with any other shader are kept as they are.
    /// </summary>
    public void SetStealthMaterials(bool bStealth)
    {
        foreach (Renderer r in aModelRenderers)
        {
            if (r == null)
            {
                // This returns from the whole method, so renderers after a destroyed one are left
                // unchanged.
                return;
            }

            Material[] materials = new Material[r.materials.Length];
            int i = 0;
            foreach (Material m in r.materials)
            {
                Material mat;
                if (bStealth && (m.shader == WarpartySettings.oModelShader || m.shader == WarpartySettings.oModelCutoutShader))
                {
                    mat = TransferShader(WarpartySettings.oStealthShader, m);
                    Color C = mat.GetColor("_MainColor");
                    C.a = WarpartySettings.fStealthAlphaValue;
                    mat.SetColor("_MainColor", C);
                }
                else
                {
                    if (m.shader == WarpartySettings.oStealthShader)
                    {
                        if (m.GetTexture("_AlphaTex") != null)
                        {
                            mat = TransferShader(WarpartySettings.oModelCutoutShader, m);
                        }
                        else
                        {
                            mat = TransferShader(WarpartySettings.oModelShader, m);
                        }
                    }
                    else
                    {
                        mat = m;
                    }
                }
                materials[i] = mat;
                i++;
            }
            // The whole array is assigned back, because changing the array returned by materials
            // does not reach the renderer.
            r.materials = materials;
        }
    }

    /// <summary>
    /// Builds a new material on newshader and copies the main and team colours, plus the main, bump
    /// and team-mask textures. _AlphaTex is copied only if both shaders declare it. The render
    /// queue is copied unless the caller opts out.
    /// </summary>
    public static Material TransferShader(Shader newshader, Material oldmaterial, bool bTransferRenderQueue = true)
    {
        Material material = new Material(newshader);
        material.SetColor("_MainColor", oldmaterial.GetColor("_MainColor"));
        material.SetColor("_TeamColor", oldmaterial.GetColor("_TeamColor"));
        material.SetTexture("_MainTex", oldmaterial.GetTexture("_MainTex"));
        material.SetTexture("_BumpMap", oldmaterial.GetTexture("_BumpMap"));
        material.SetTexture("_TeamMask", oldmaterial.GetTexture("_TeamMask"));
        if (bTransferRenderQueue)
        {
            material.renderQueue = oldmaterial.renderQueue;
        }
        if (material.HasProperty("_AlphaTex") && oldmaterial.HasProperty("_AlphaTex"))
        {
            material.SetTexture("_AlphaTex", oldmaterial.GetTexture("_AlphaTex"));
        }
        return material;
    }

    public void ToggleProjectors(bool bEnabled, string sName)
    {
        if (aProjectors != null && aProjectors.Count != 0)
        {
            foreach (Projector projector in aProjectors)
            {
                // Matching uses the projector's GameObject name, which must equal sName exactly.
                // Destroyed entries are skipped, not removed.
                if (!(projector == null) && !(projector.name != sName))
                {
                    projector.enabled = bEnabled;
                }
            }
        }
    }

    /// <summary>
    /// Only the attack range circle's colour field is changed. The selection marker and other
    /// projectors in aProjectors keep their colours.
    /// </summary>
    public void ChangeProjectorColors(Color c)
    {
        AttackRangeCircle range = oEntity.AttackRangeCircle;
        if (range != null)
        {
            range.cCircleRangeColor = c;
        }
    }

}
