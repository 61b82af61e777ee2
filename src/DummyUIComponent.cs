using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DummyUIComponent : MonoBehaviour
{
    [HideInInspector]
    public static List<GatherNodeClusterMinimapIcon> GatherNodeClusters = new List<GatherNodeClusterMinimapIcon>();
    /// <summary>
    /// A new gather node joins an existing cluster when it lies closer than this distance to any
    /// node already in that cluster.
    /// </summary>
    private float MaxDistanceToContainInCluster = 20f;
    [HideInInspector]
    public static EntityUIType EntityTypeToShow = EntityUIType.ET_None;
    /// <summary>
    /// Players recorded by RegisterPlayerAsHasSeenEntity; the spectator path in Update checks the
    /// current vision holder against this list.
    /// </summary>
    protected List<WarpartyPlayer> playerHasSeenEntity = new List<WarpartyPlayer>();
    private MapManager _mapManager;
    private bool _hasInitMapManager;
    /// <summary>
    /// Looks up the MapManager lazily and caches it; it keeps returning false, and retries the
    /// lookup on each read, until LevelGameState supplies a non-null manager.
    /// </summary>
    public bool HasInitMapManager
    {
        get
        {
            if (!_hasInitMapManager)
            {
                _mapManager = LevelGameState.Instance.MapManager;
                if (_mapManager != null)
                {
                    _hasInitMapManager = true;
                }
            }
            return _hasInitMapManager;
        }
    }

    /// <summary>
    /// Same lazy lookup as HasInitMapManager, but returns the manager, which can be null before the
    /// level has one.
    /// </summary>
    public MapManager MapManager
    {
        get
        {
            if (!_hasInitMapManager)
            {
                _mapManager = LevelGameState.Instance.MapManager;
                if (_mapManager != null)
                {
                    _hasInitMapManager = true;
                }
            }
            return _mapManager;
        }
    }
    
    /// <summary>
    /// Tracks whether ObjectToHideWhenInVsion is active; it should be the opposite of
    /// IsVisibleForLocalPlayer, and Update flips it when the two match.
    /// </summary>
    private bool _isActive;
    
    public bool HasBeenVisibleForLocalPlayer;
    [HideInInspector]
    public BaseEntity LinkedEntity;
    [HideInInspector]
    public bool HasHealthComponent;
    [HideInInspector]
    public bool HasWeaponComponent;
    [HideInInspector]
    public bool HasGatherComponent;
    [HideInInspector]
    public static bool UpdateMinimapIcon = false;
    [HideInInspector]
    public Sprite Portrait;
    [HideInInspector]
    public bool IsVisibleForLocalPlayer;

    [HideInInspector]
    public LatestStatCollector LatestStats = new LatestStatCollector();
    [HideInInspector]
    public WarpartyPlayer Owner;
    /// <summary>
    /// Starts true, so the first SetVisible(true) returns early and leaves renderers as they are,
    /// while SetVisible(false) does switch them off.
    /// </summary>
    private bool bIsVisible = true;
    private List<Projector> aProjectors = new List<Projector>();
    private float _radius;
    [HideInInspector]
    public bool bMinimapIconSizeIsConstant;
    [HideInInspector]
    public Vector3 vMinimapIconSize = new Vector3(5f, 5f, 5f);
    [HideInInspector]
    public Texture2D oMinimapTexOverride;
    [HideInInspector]
    public bool bOverrideIconColor;
    [HideInInspector]
    public Color cIconColourOverride = Color.white;
    /// <summary>
    /// Set once a visibility request has been sent to the MapManager, so Update sends at most one
    /// until ShouldDestroy answers and clears it.
    /// </summary>
    private bool _pendingVisibilityUpdate;
    private GameObject oSelectionProjector;
    private Texture2D oSelectionMarkerTexture;
    private bool bOverrideSelectionMarkerColor;
    private Color cSelectionMarkerColorOverride = Color.white;
    private List<Renderer> aModelRenderers = new List<Renderer>();
    /// <summary>
    /// Copied from the entity's UI component in Initialize; when true, RefreshMaterials swaps model
    /// shaders for their fill variants.
    /// </summary>
    private bool bHasSilhouetteFill = true;
    
    private bool _isSelectable;
    private EntityUIType EntityUiType;
    public UnitEntityType DummyUnitEntityType;
    public BuildingEntityType DummyBuildingEntityType;
    /// <summary>
    /// The cluster icon this gather node was added to, if any; ShouldDestroy removes the node from
    /// it.
    /// </summary>
    private GatherNodeClusterMinimapIcon _linkedWithCluster;

    public bool ShouldHideObjectWhenInVision;
    public bool HideInObserverMode;
    public GameObject ObjectToHideWhenInVsion;

    private bool _isFlashing;
    private BoneTracker _minimapIcon;
    private BoneTracker _blackBorder;

    public string nameLanguageCode { get; set; }
    public string descriptionLanguageCode { get; set; }

    protected BoneTracker oMinimapIcon
    {
        get
        {
            return _minimapIcon;
        }
        set
        {
            _minimapIcon = value;
        }
    }

    private Renderer[] renderers;
    private SkinnedMeshRenderer[] skinnedMeshRenderers;
    private ShrineCaptureLogic linkedShrine;
    
    private Light[] _lights;
    
    private bool _initialized;
    
    private bool _isSelected;
    private bool _updatedMiniMapIcon;
    
    /// <summary>
    /// Runs once per frame. It handles the broadcast icon refresh, then syncs visibility from the
    /// linked entity, or asks the MapManager about it once the entity is gone.
    /// </summary>
    public void Update()
    {
        // The instance that handled the flag last frame clears it now, so every dummy gets one
        // frame to see it. For example, if the flag is set in frame N, all dummies refresh in N
        // and it is cleared in N+1.
        if (_updatedMiniMapIcon)
        {
            _updatedMiniMapIcon = false;
            UpdateMinimapIcon = false;
        }
        if (UpdateMinimapIcon)
        {
            _updatedMiniMapIcon = true;
            // Only dummies the local player can see or has seen get icon updates; never-seen
            // dummies keep their icons hidden.
            if (IsVisibleForLocalPlayer || HasBeenVisibleForLocalPlayer)
            {
                RefreshMinimapIcons(true);
            }
        }
        if (_initialized && LinkedEntity != null)
        {
            IsVisibleForLocalPlayer = LinkedEntity.bIsVisible;

            // Equality means the hide-object state is stale. For example, if the entity just left
            // vision, visibility is false while _isActive is still false, so _isActive becomes
            // true and the object is shown again.
            if (ShouldHideObjectWhenInVision && _isActive == IsVisibleForLocalPlayer)
            {
                _isActive = !IsVisibleForLocalPlayer;
                ObjectToHideWhenInVsion.SetActive(_isActive);
                if (linkedShrine && _isActive)
                {
                    if (linkedShrine.CurrentOwner != null)
                    {
                        if(linkedShrine.GetCaptureState() == ShrineCaptureLogic.CaptureState.CS_Returning)
                        {
                            ChangeShrineColor(linkedShrine.NeutralColor);
                        }
                        else
                        {
                            ChangeShrineColor(linkedShrine.CurrentOwner.cPlayerColor);
                        }
                    }
                    else
                    {
                        ChangeShrineColor(linkedShrine.NeutralColor);
                    }
                    SetShrineAnimation(ActivateTrigger);
                }
            }
            
            if (IsVisibleForLocalPlayer)
            {
                // Stats are copied only while the entity is in view, so out of sight LatestStats
                // keeps the last seen values.
                UpdateStats();
            }

            // When spectating, the dummy follows the currently chosen vision holder rather than
            // the local player's own history. Always-shown resource and capture-point types are
            // excluded.
            if (WarpartyPlayer.Local && WarpartyPlayer.Local.eCurrentVictoryState==WarpartyPlayer.VictoryState.VS_Spectating)
            {
                if (LinkedEntity.BuildingEntityType != BuildingEntityType.ET_BerryBush &&
                    LinkedEntity.BuildingEntityType != BuildingEntityType.ET_Crystal &&
                    LinkedEntity.BuildingEntityType != BuildingEntityType.ET_CapturePoint)
                {
                    // Hide a dummy shown before if the vision holder can't see it now and has
                    // never seen the entity; HasBeenVisibleForLocalPlayer is reset so it can be
                    // shown again later.
                    if (HasBeenVisibleForLocalPlayer && !IsVisibleForLocalPlayer && CurrentVisionHolderHasSeenEntity() == false)
                    {
                        SetVisible(false);
                        RefreshMaterials();
                        RefreshMinimapIcons(false);

                        HasBeenVisibleForLocalPlayer = false;
                    }

                    if (HasBeenVisibleForLocalPlayer == false)
                    {
                        // Show it when it is visible now or the vision holder has already seen it;
                        // a null vision holder counts as having seen it.
                        if (IsVisibleForLocalPlayer || CurrentVisionHolderHasSeenEntity())
                        {
                            SetVisible(true);
                            RefreshMaterials();
                            RefreshMinimapIcons(false);

                            HasBeenVisibleForLocalPlayer = true;
                        }
                    }
                }
            }
            else if(HasBeenVisibleForLocalPlayer == false && IsVisibleForLocalPlayer)
            {
                SetVisible(IsVisibleForLocalPlayer);
                RefreshMaterials();
                RefreshMinimapIcons(false);

                HasBeenVisibleForLocalPlayer = true;

                LinkedEntity.SetPlayerAsHasSeenOnAllClients();
            }
        }
        else if (_initialized &&
                 _pendingVisibilityUpdate == false)
        {
            MapManager.RequestVisibilityUpdateForDummies(this);

            _pendingVisibilityUpdate = true;
        }
    }

    /// <summary>
    /// True when no vision holder is chosen or the chosen one is in playerHasSeenEntity.
    /// </summary>
    public bool CurrentVisionHolderHasSeenEntity()
    {
        return SpectatorDetails.CurrentVisionHolder == null ||
            playerHasSeenEntity.Contains(SpectatorDetails.CurrentVisionHolder);
    }

    public void RegisterPlayerAsHasSeenEntity(WarpartyPlayer playerHasSeen)
    {
        // Ignores null (or destroyed) players and duplicates, so each player is listed once.
        if (playerHasSeen && playerHasSeenEntity.Contains(playerHasSeen)==false)
        {
            playerHasSeenEntity.Add(playerHasSeen);
        }
    }

    /// <summary>
    /// No-op when the state does not change, which stops particles from restarting and projectors
    /// from being toggled every call.
    /// </summary>
    public void SetVisible(bool bVisible)
    {
        if (this.bIsVisible == bVisible)
          return;
        this.SetRenderers(bVisible);
        this.bIsVisible = bVisible;
    }

    /// <summary>
    /// Handles the MapManager's visibility answer. The dummy is removed when it is in view, or, for
    /// a dummy owned by the local player, when its entity is gone; otherwise it stays as a
    /// remembered image.
    /// </summary>
    public void ShouldDestroy(bool bVisible)
    {
        // Cleared first so Update may send a new request if the dummy survives.
        _pendingVisibilityUpdate = false;

        if (bVisible || Owner==WarpartyPlayer.Local && LinkedEntity == null)
        {
            if (oMinimapIcon)
            {
                Destroy(oMinimapIcon.gameObject);
            }
            Destroy(this.gameObject);
            
            // Unity destroys objects at the end of the frame, so the node can still be removed
            // from its cluster after Destroy is called.
            if (_linkedWithCluster)
            {
                _linkedWithCluster.RemoveFromList(this);
            }

        }
    }

    /// <summary>
    /// Requires RefreshCachedRenderers to have filled _lights and renderers, which Initialize does;
    /// null entries (destroyed children) are skipped.
    /// </summary>
    public void SetRenderers(bool bEnabled)
    {
        if (_lights.Length > 0)
        {
            foreach (var renderer in _lights)
            {
                if (renderer != null)
                {
                    renderer.enabled = bEnabled;
                }
            }
        }

        if (renderers.Length > 0)
        {
            foreach (var oRenderer in renderers)
            {
                if (oRenderer != null)
                {
                    oRenderer.enabled = bEnabled;
                }
            }
        }

        // Particles and projectors are looked up fresh each call, including inactive children, so
        // objects switched off earlier are found again.
        var particles = GetComponentsInChildren<ParticleSystem>(true);
        foreach (var p in particles)
        {
            if (bEnabled)
            {
                p.Play();
            }
            else
            {
                p.Stop();
            }
        }

        var projectors = GetComponentsInChildren<Projector>(true);
        foreach (var p in projectors)
        {
            p.gameObject.SetActive(bEnabled);
        }
    }

    /// <summary>
    /// Coroutine that brightens every material for 0.15 seconds and then restores the saved colors.
    /// A second call while one is running exits at once, so saved colors are never overwritten
    /// mid-flash.
    /// </summary>
    public IEnumerator HighlightFlash()
    {
        if (_isFlashing)
        {
            yield break;
        }
        _isFlashing = true;
        
        _saveFlashColors.Clear();
        
        // For each material, three colors are saved in a fixed order (_MainColor, _Color,
        // _BaseMaterialTinting); white stands in for a missing property. Restoring reads them back
        // in the same order.
        foreach (var oRenderer in renderers)
        {
            if (oRenderer != null)
            {
                foreach (Material oMaterial in oRenderer.materials)
                {
                    _saveFlashColors.Add(oMaterial.HasProperty("_MainColor") ? oMaterial.GetColor("_MainColor") : Color.white);
                    _saveFlashColors.Add(oMaterial.HasProperty("_Color") ? oMaterial.GetColor("_Color") : Color.white);
                    _saveFlashColors.Add(oMaterial.HasProperty("_BaseMaterialTinting") ? oMaterial.GetColor("_BaseMaterialTinting") : Color.white);
                    // A value of 3 on each channel is above 1, which makes the material glow
                    // brighter than its normal tint.
                    oMaterial.SetColor("_MainColor", new Color(3f, 3f, 3f));
                    oMaterial.SetColor("_Color", new Color(3f, 3f, 3f));
                    oMaterial.SetColor("_BaseMaterialTinting", new Color(3f, 3f, 3f));
                }
            }
        }
        
        // Only skinned renderers not already in renderers are added, so no material is brightened
        // twice and the color list stays aligned.
        Renderer[] skinned = skinnedMeshRenderers.Except(renderers).ToArray();
        foreach (var oRenderer in skinned)
        {
            if (oRenderer != null)
            {
                foreach (Material oMaterial in oRenderer.materials)
                {
                    _saveFlashColors.Add(oMaterial.HasProperty("_MainColor") ? oMaterial.GetColor("_MainColor") : Color.white);
                    _saveFlashColors.Add(oMaterial.HasProperty("_Color") ? oMaterial.GetColor("_Color") : Color.white);
                    _saveFlashColors.Add(oMaterial.HasProperty("_BaseMaterialTinting") ? oMaterial.GetColor("_BaseMaterialTinting") : Color.white);
                    oMaterial.SetColor("_MainColor", new Color(3f, 3f, 3f));
                    oMaterial.SetColor("_Color", new Color(3f, 3f, 3f));
                    oMaterial.SetColor("_BaseMaterialTinting", new Color(3f, 3f, 3f));
                }
            }
        }

        yield return new WaitForSeconds(0.15f);
        // Starts at -1 because each read pre-increments: the first material reads indices 0, 1 and
        // 2. The walk must visit renderers in the same order as the save loops, or colors land on
        // the wrong material.
        int colorIdx = -1;
        foreach (var oRenderer in renderers)
        {
            if (oRenderer != null)
            {
                foreach (Material oMaterial in oRenderer.materials)
                {
                    oMaterial.SetColor("_MainColor", _saveFlashColors[++colorIdx]);
                    oMaterial.SetColor("_Color", _saveFlashColors[++colorIdx]);
                    oMaterial.SetColor("_BaseMaterialTinting", _saveFlashColors[++colorIdx]);
                }
            }
        }
        foreach (var oRenderer in skinned)
        {
            if (oRenderer != null)
            {
                foreach (Material oMaterial in oRenderer.materials)
                {
                    oMaterial.SetColor("_MainColor", _saveFlashColors[++colorIdx]);
                    oMaterial.SetColor("_Color", _saveFlashColors[++colorIdx]);
                    oMaterial.SetColor("_BaseMaterialTinting", _saveFlashColors[++colorIdx]);
                }
            }
        }
        _isFlashing = false;
    }

    /// <summary>
    /// Returns the centre of the collider's bounds, or the transform position when the object has
    /// no collider.
    /// </summary>
    public Vector3 GetColliderCentrePosition()
    {
        Collider oCol = GetComponent<Collider>();
        if (oCol != null)
        {
            return oCol.bounds.center;
        }

        return transform.position;
    }

    /// <summary>
    /// Rebuilds aModelRenderers and sets up each material for the entity layer: team color,
    /// silhouette fill shaders and render queue. Needs LinkedEntity set.
    /// </summary>
    public void RefreshMaterials()
    {
        aModelRenderers.Clear();
        // Particle renderers and the child named after this object plus "_Outline" are left out,
        // so their layer and materials are not changed.
        foreach (Renderer rRender in GetComponentsInChildren<Renderer>(true).Where(
                e => e.GetType() != typeof(ParticleSystemRenderer) && e.gameObject.name != name + "_Outline"))
        {
            aModelRenderers.Add(rRender);
            rRender.gameObject.layer = PlayerRenderingManagerComponent.iEntityLayer;
            foreach (Material mMaterial in rRender.materials)
            {
                if (mMaterial.HasProperty("_TeamColor"))
                {
                    mMaterial.SetColor("_TeamColor", LinkedEntity.GetTeamColor());
                }

                // Each standard model shader is swapped for its fill variant; materials with other
                // shaders keep theirs.
                if (bHasSilhouetteFill)
                {
                    if (mMaterial.shader == Data.LocalGameSettings.oModelShader)
                        mMaterial.shader = Data.LocalGameSettings.oModelFillShader;
                    if (mMaterial.shader == Data.LocalGameSettings.EntityModelEmissive)
                        mMaterial.shader = Data.LocalGameSettings.oEmissiveModelFillShader;
                    if (mMaterial.shader == Data.LocalGameSettings.oModelCutoutShader)
                        mMaterial.shader = Data.LocalGameSettings.oCutoutModelFillShader;
                    if (mMaterial.shader == Data.LocalGameSettings.EntityModelEmissiveCutout)
                        mMaterial.shader = Data.LocalGameSettings.oEmissiveCutoutFillShader;
                }

                // Still-water materials use the transparent queue, non-units (UnitEntityType
                // ET_None) use the outline queue, and units use the team-mask queue.
                if (mMaterial.shader == Data.LocalGameSettings.StillWaterShader)
                {
                    mMaterial.renderQueue = Data.LocalGameSettings.iEntityTransparentTeamMaskRenderQueue;
                }
                else if (LinkedEntity.UnitEntityType == UnitEntityType.ET_None)
                {
                    mMaterial.renderQueue = Data.LocalGameSettings.iEntityOutlineRenderQueue;
                }
                else
                {
                    mMaterial.renderQueue = Data.LocalGameSettings.iEntityTeamMaskMaterialRenderQueue;
                }
            }
        }

        // The linked entity's cached renderers and visibility are refreshed as well, so the entity
        // and its dummy stay consistent after material changes.
        LinkedEntity.RefreshCachedRenderers();
        LinkedEntity.SetRenderers(LinkedEntity.bIsVisible);
    }

    /// <summary>
    /// Only acts on a real change: it flags the action panel to refresh and turns every stored
    /// projector on or off to match.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if (_isSelected != selected)
        {
            ActionButtonPanelUI.ShouldRefreshSelection = true;
            _isSelected = selected;
            foreach (Projector oProj in aProjectors)
            {
                oProj.enabled = _isSelected;
            }
        }
    }

    /// <summary>
    /// Only active children are found, since includeInactive is not passed; call again after the
    /// hierarchy changes.
    /// </summary>
    public void RefreshCachedRenderers()
    {
        renderers = this.GetComponentsInChildren<Renderer>();
        skinnedMeshRenderers = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        _lights = this.GetComponentsInChildren<Light>();
    }

    /// <summary>
    /// Sets up the dummy from the real entity. The steps run in order: copy data, cache renderers,
    /// set up selection, then choose always-visible or hidden.
    /// </summary>
    public void Initialize(BaseEntity entity)
    {
        LinkedEntity = entity;
        EntityUiType = LinkedEntity.EntityUIType;
        this.Owner = LinkedEntity.GetOwner();

        StealMinimapIconInfoFromEntity();

        Portrait = LinkedEntity.UIComponent.portrait;
        HasHealthComponent = LinkedEntity.HasHealthComponent;
        HasWeaponComponent = LinkedEntity.HasWeaponComponent;
        HasGatherComponent = LinkedEntity.HasGatherComponent;
        linkedShrine = LinkedEntity.GetComponent<ShrineCaptureLogic>();
        if (HasGatherComponent)
        {
            LatestStats.IsCrystalResource = LinkedEntity.GatherComponent.GetComponent<EntityCrystalGatherComponent>() != null;
        }

        _radius = LinkedEntity.Radius;

        RefreshCachedRenderers();

        // Set before the rest of setup, so Update treats the dummy as ready from its next frame
        // on.
        _initialized = true;

        bHasSilhouetteFill = LinkedEntity.UIComponent.bHasSilhouetteFill;
        oSelectionMarkerTexture = LinkedEntity.UIComponent.oSelectionMarkerTexture;
        cSelectionMarkerColorOverride = LinkedEntity.UIComponent.cSelectionMarkerColorOverride;
        bOverrideSelectionMarkerColor = LinkedEntity.UIComponent.bOverrideSelectionMarkerColor;
        _isSelectable = LinkedEntity.UIComponent.bSelectable;
        if (_isSelectable)
        {
            RefreshProjectors();
        }

        DummyUnitEntityType = LinkedEntity.UnitEntityType;
        DummyBuildingEntityType = LinkedEntity.BuildingEntityType;

        // Outside campaign mode, berry bushes and crystals, and in every mode capture points, are
        // always shown: stats are read once after one second, and the dummy is revealed right
        // away.
        if ((!GameState.campaignMode && (LinkedEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush
             || LinkedEntity.BuildingEntityType == BuildingEntityType.ET_Crystal))
             || LinkedEntity.BuildingEntityType==BuildingEntityType.ET_CapturePoint)
        {
            Invoke(nameof(UpdateStats), 1f);
            if (LinkedEntity.BuildingEntityType == BuildingEntityType.ET_CapturePoint)
             {
                 RefreshMinimapIcons();
             }
             else
             {
                 bool added = false;
                 // The node joins the first cluster of its own building type that has any member
                 // within MaxDistanceToContainInCluster. For example, with members at 15 and 30
                 // units away, 15 < 20, so it joins.
                 foreach (GatherNodeClusterMinimapIcon oGatherNodeClusterMinimapIcon in GatherNodeClusters)
                 {
                     if (oGatherNodeClusterMinimapIcon.LinkedEntityType == this.DummyBuildingEntityType)
                     {
                         foreach (DummyUIComponent oGatherNode in oGatherNodeClusterMinimapIcon.GatherNodeUIElements)
                         {
                             if (Vector3.Distance(oGatherNode.transform.position, this.transform.position) <
                                 this.MaxDistanceToContainInCluster)
                             {
                                 this._linkedWithCluster = oGatherNodeClusterMinimapIcon;
                                 oGatherNodeClusterMinimapIcon.AddGatherNodeToCluster(this);
                                 added = true;
                                 break;
                             }
                         }
                     }
         
                     if (added)
                     {
                         break;
                     }
                 }
                 // No nearby cluster of this type was found, so a new cluster object is created
                 // with this node as its first member.
                 if (!added)
                 {
                     GameObject oGatherNodeClusterMinimapIconGameObject = new GameObject();
                     oGatherNodeClusterMinimapIconGameObject.name = "CrystalCluster";
                     GatherNodeClusterMinimapIcon oGatherNodeClusterMinimapIcon = oGatherNodeClusterMinimapIconGameObject.AddComponent<GatherNodeClusterMinimapIcon>();
                     oGatherNodeClusterMinimapIcon.AddGatherNodeToCluster(this);
                     GatherNodeClusters.Add(oGatherNodeClusterMinimapIcon);
                     this._linkedWithCluster = oGatherNodeClusterMinimapIcon;
                 }
             }

            _isActive = true;
            SetVisible(true);
            HasBeenVisibleForLocalPlayer = true;
            RefreshMaterials();
        }
        else
        {
            SetVisible(false);
        }
        
    }

    /// <summary>
    /// Copies the entity's minimap icon settings and text codes so the dummy can draw them after
    /// the entity is gone.
    /// </summary>
    public void StealMinimapIconInfoFromEntity()
    {
        vMinimapIconSize = LinkedEntity.UIComponent.vMinimapIconSize;
        bMinimapIconSizeIsConstant = LinkedEntity.UIComponent.bMinimapIconSizeIsConstant;
        oMinimapTexOverride = LinkedEntity.UIComponent.oMinimapTexOverride;
        bOverrideIconColor = LinkedEntity.UIComponent.bOverrideIconColor;
        cIconColourOverride = LinkedEntity.UIComponent.cIconColourOverride;
        nameLanguageCode = LinkedEntity.UIComponent.nameLanguageCode;
        descriptionLanguageCode = LinkedEntity.UIComponent.descriptionLanguageCode;
    }

    /// <summary>
    /// Copies current stats from the entity's components into LatestStats. Returns early if the
    /// entity or a component it should have is missing; later sections are then skipped too, so for
    /// example a missing health component also stops weapon and gather stats from updating.
    /// </summary>
    public void UpdateStats()
    {
        if (!LinkedEntity)
        {
            return;
        }
        if (HasHealthComponent)
        {
            if (!LinkedEntity.HealthComponent)
            {
                return;
            }

            LatestStats.CurrentHealth = LinkedEntity.HealthComponent.GetHealth();
            LatestStats.MaxHealth = LinkedEntity.HealthComponent.GetMaxHealth();
            LatestStats.Armor = LinkedEntity.HealthComponent.GetArmorValue();
            LatestStats.HealthRegeneration = LinkedEntity.HealthComponent.GetHealthRegeneration();
            LatestStats.ArmorOnSpawn = LinkedEntity.HealthComponent.ArmorOnSpawn;
            LatestStats.HealthRegenerationOnSpawn = LinkedEntity.HealthComponent.HealthRegenOnSpawn;
        }
        if (HasWeaponComponent)
        {
            if (!LinkedEntity.WeaponComponent)
            {
                return;
            }

            LatestStats.Damage = LinkedEntity.WeaponComponent.fDamage;
            LatestStats.Range = LinkedEntity.WeaponComponent.MinimumRange;
            LatestStats.ArmorPenetration = LinkedEntity.WeaponComponent.GetArmorPen();
            LatestStats.DamageOnSpawn = LinkedEntity.WeaponComponent.DamageOnSpawn;
            LatestStats.RangeOnSpawn = LinkedEntity.WeaponComponent.RangeOnSpawn;
            LatestStats.ArmorPenetrationOnOnSpawn = LinkedEntity.WeaponComponent.ArmPenOnSpawn;
        }
        if (HasGatherComponent)
        {
            if (!LinkedEntity.GatherComponent)
            {
                return;
            }

            LatestStats.CurrentResourceAmount = LinkedEntity.GatherComponent.iCurrentResource;
            LatestStats.MaxResourceAmount = LinkedEntity.GatherComponent.iMaxResource;
        }
    }

    /// <summary>
    /// Creates or updates this dummy's minimap icon and, if the UI sets a border width, a black
    /// border quad. Types that are always shown are skipped.
    /// </summary>
    public void RefreshMinimapIcons(bool enableIcons = false)
    {
        if (!this.LinkedEntity || (!GameState.campaignMode && (LinkedEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush
                                                               || LinkedEntity.BuildingEntityType == BuildingEntityType.ET_Crystal)) || LinkedEntity.BuildingEntityType == BuildingEntityType.ET_CapturePoint)
        {
            return;
        }

        Vector3 pos = base.transform.position;
        // The icon height is the shared minimap icon height plus this entity's layer offset, so
        // overlapping icons can be stacked.
        pos.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight
            + LinkedEntity.UIComponent.minimapLayerOffset;

        Vector3 size = this.vMinimapIconSize;
        if (this.bMinimapIconSizeIsConstant)
        {
            // A constant size is read as a percentage of the larger terrain side. For example, a
            // size of 5 on a 1000 by 800 terrain gives 5/100 × 1000 = 50 per axis.
            size = (this.vMinimapIconSize / 100f)
                * Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x,
                LevelGameState.Instance.oTerrain.terrainData.size.z);
        }
        
        RefreshBoneTrackerWithIcon(ref _minimapIcon,
                pos,
                _isSelected ? Color.white : (this.bOverrideIconColor ? this.cIconColourOverride : LinkedEntity.GetTeamColor()),
                size,
                "minimapIcon_" + this.LinkedEntity.name,
                enableIcons);
        oMinimapIcon = _minimapIcon;

        if (LinkedEntity.UIComponent.blackBorderWidth > 0)
        {
            // The border is placed 0.1 lower and made larger on x and y only. For example, size
            // (5,5,5) with a border width of 2 becomes (7,7,5), so it frames the icon from below.
            pos.y -= 0.1f;
            RefreshBoneTrackerWithIcon(ref _blackBorder,
                    pos,
                    Color.black,
                    size + (new Vector3(1f, 1f) * LinkedEntity.UIComponent.blackBorderWidth),
                    "minimapBorder_" + this.LinkedEntity.name,
                    enableIcons);
            if (_blackBorder)
            {
                // Keeps the border's tracking in step with the icon so the two move together.
                _blackBorder.SyncUpdateWithOther(_minimapIcon);
            }
        }
    }

    /// <summary>
    /// Reuses the existing icon object or creates one from the minimap quad template under the
    /// minimap parent, then sets its placement, material and tracking. The ref parameter lets a new
    /// BoneTracker be stored in the caller's field.
    /// </summary>
    private void RefreshBoneTrackerWithIcon(ref BoneTracker icon, Vector3 pos, Color color, Vector3 size, string name, bool enableIcons = false)
    {
        
        GameObject gameObject = icon ? icon.gameObject : null;
        if (!gameObject)
        {
            gameObject = UnityEngine.Object.Instantiate<GameObject>(Data.LocalGameSettings.oMinimapQuad,
                pos, Data.LocalGameSettings.oMinimapQuad.transform.rotation);
            icon = gameObject.AddComponent<BoneTracker>();
            gameObject.name = name;
            gameObject.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);
        }
        gameObject.transform.position = pos;
        gameObject.transform.rotation = Data.LocalGameSettings.oMinimapQuad.transform.rotation;
        gameObject.transform.localScale = size;

        // The renderer's existing material is reused when present, otherwise a new one is made
        // from the minimap icon shader.
        Material material = (!icon.oRenderer || !icon.oRenderer.material)
            ? new Material(Data.LocalGameSettings.oMinimapIconShader)
            : icon.oRenderer.material;
        material.SetTexture("_MainTex", this.oMinimapTexOverride != null ?
            this.oMinimapTexOverride : Data.LocalGameSettings.oDefaultMinimapIconTex);
        material.SetColor("_TeamColor", color);

        // When a type filter is active and this entity's type fails the bitmask test, the icon is
        // hidden whatever the caller asked.
        if (EntityTypeToShow != EntityUIType.ET_None  &&
            Utility.CompareSourceToBitmask(LinkedEntity.EntityUIType, EntityTypeToShow) == false)
        {
            enableIcons = false;
        }
        

        icon.oRenderer.material = material;
        icon.oTransformTracker = base.transform;
        // The offset keeps the icon's height above the dummy, so the tracker follows the dummy
        // horizontally while holding that height.
        icon.oOffset = new Vector3(0f, gameObject.transform.position.y - base.transform.position.y, 0f);
        icon.oAttachedEntity = this.LinkedEntity;
        
        icon.oRenderer.enabled = enableIcons;

    }

    /// <summary>
    /// Replaces any earlier selection marker with a new one, sized by the entity radius and colored
    /// by the override or the team color. The new marker starts disabled until SetSelected turns it
    /// on.
    /// </summary>
    public void RefreshProjectors()
    {
        if (oSelectionProjector != null)
        {
            aProjectors.Remove(this.oSelectionProjector.GetComponent<Projector>());
            UnityEngine.Object.Destroy(oSelectionProjector);
        }

        Projector svp = this.AddProjector(_radius, oSelectionMarkerTexture,
            bOverrideSelectionMarkerColor ? cSelectionMarkerColorOverride : LinkedEntity.GetTeamColor(),
            false,
            -67108865,
            "SelectionMarker");
        this.oSelectionProjector = (svp == null ? null : svp.gameObject);
    }

    /// <summary>
    /// Attaches a circular marker raised 5 units above the entity's centre offset and adds it to
    /// aProjectors, so SetSelected switches it with the rest. A null result is also added.
    /// </summary>
    public Projector AddProjector(float size, Texture2D oTexture, Color color, bool enabled, int ignoreLayers, string sName = "Range indicator")
    {
        Projector p = Utility.AttachCircleRangeMarker(size, this.gameObject, oTexture, color, enabled, ignoreLayers,
            LinkedEntity.GetCenterOffset() + new Vector3(0f, 5f, 0f), sName);
        this.aProjectors.Add(p);
        return p;
    }

    /// <summary>
    /// Returns false while the level, local player, rendering manager or fog projector is missing;
    /// returns true when fog is off or a camera transition is running; otherwise checks the dummy's
    /// position and radius against the local player's vision.
    /// </summary>
    public bool IsVisible()
    {
        if (LevelGameState.Instance == null ||
             WarpartyPlayer.Local == null ||
            WarpartyPlayer.Local.oRenderingManager == null ||
            WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector == null)
        {
            return false;
        }

        if (!WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector.enabled)
        {
            return true;
        }

        if (CameraTransitionAction.IsActive)
        {
            return true;
        }

        return Utility.IsPointVisibleForLocalPlayer(this.transform.position, _radius);
    }
    /// <summary>
    /// Saved colors for HighlightFlash, three entries per material.
    /// </summary>
    private List<Color> _saveFlashColors = new List<Color>();
    private string DeactivateTrigger = "DeactivateTrigger";
    private string ActivateTrigger = "ActivateTrigger";

    private Animator _animator;
    private bool _activated;

    /// <summary>
    /// Sets the emissive color on every skinned-mesh material that has one, and replaces each
    /// shrine particle system's color over lifetime with a flat gradient of that color, keeping the
    /// original alpha keys so the fading is unchanged.
    /// </summary>
    private void ChangeShrineColor(Color c)
    {
        foreach (var r in skinnedMeshRenderers)
        {
            foreach (var m in r.materials)
            {
                if (m.HasProperty("_EmissiveColor"))
                {
                    m.SetColor("_EmissiveColor", c);
                }
            }
        }
        foreach (var particle in linkedShrine.ParticleSystem)
        {
            if (particle == null)
            {
                continue;
            }
            // The module struct writes straight through to the particle system, so turning it on
            // here enables color over lifetime even if it was off.
            var col = particle.colorOverLifetime;
            if (!col.enabled)
            {
                col.enabled = true;
            }

            GradientAlphaKey[] alphaKeys = col.color.gradient.alphaKeys;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) },
                alphaKeys
            );
            col.color = gradient;
        }
    }
    
    private void SetShrineAnimation(string trigger)
    {
        if (!this._animator) this._animator = GetComponentInChildren<Animator>();
        _animator.Play(linkedShrine._animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, linkedShrine._animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
    }

    /// <summary>
    /// Snapshot of the linked entity's last known stats, kept so they can still be read when the
    /// entity is out of sight. "OnSpawn" fields hold the component's values at spawn.
    /// </summary>
    public class LatestStatCollector
    {
        public float CurrentHealth;
        public float MaxHealth;
        public float Armor;
        public float ArmorOnSpawn;
        public float HealthRegeneration;
        public float HealthRegenerationOnSpawn;
        public float MovementSpeed;
        public float MovementSpeedOnSpawn;
        public float Damage;
        public float DamageOnSpawn;
        public float Range;
        public float RangeOnSpawn;
        public float ArmorPenetration;
        public float ArmorPenetrationOnOnSpawn;
        public int CurrentResourceAmount;
        public int MaxResourceAmount;
        public bool IsCrystalResource;
    }
}
