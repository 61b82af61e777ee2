/*
 * Drives a construction site that counts up build time and swaps itself for the finished building.
 * The master client tracks the assigned builder villagers and mirrors each change to the other
 * peers over RPC, which also starts or stops the scaffold particles and build sounds there. Each
 * peer advances its own fConstructionTimer, scaled by the number of builders. Once the timer
 * reaches fTimeTillConstruct, the server spawns oBuildingToConstruct and carries over damage,
 * queue, attack state, rally point and villager targets. Clients show a timer text or a timer bar
 * and raise the building model as work progresses. Destroying the site before it finishes refunds
 * part of its cost.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class EntityRebuildableComponent : EntityBuildingSubComponent
{
    [Header("Rebuildable building settings")]
    public float fTimeTillConstruct = 5.0f;
    public int iResourceCost = 5;
    public float EntityHeight = 3.0f;
    public Vector3 vScaffoldingScale = Vector3.one;

    /// <summary>
    /// Backing field for bConstructing; it is written only after the change hook has run.
    /// </summary>
    private bool m_bConstructing;

    public EntityBuildingComponent oBuildingToConstruct;

    public AudioClip[] BuildingCompleteSounds;
    public GameObject oScaffoldObject;
    public GameObject oIceScaffoldObject;
    private GameObject oConstructionTimerBar;

    public bool bUseConstructionTimer = false;

    [Header("Construction yard settings")]
    public bool bStartConstructionAtSpawn = false;

    public Sprite researchIcon = null;

    /// <summary>
    /// Build progress in seconds. It is not part of the network stream, so each peer accumulates
    /// its own value.
    /// </summary>
    public float fConstructionTimer = 0.0f;

    /// <summary>
    /// The setter calls Hook_OnConstructingChanged before storing the new value, so inside the hook
    /// bConstructing still holds the old value.
    /// </summary>
    [HideInInspector]
    public bool bConstructing
    {
        get { return m_bConstructing; }
        set
        {
            if (value != m_bConstructing)
                Hook_OnConstructingChanged(value);

            m_bConstructing = value;
        }
    }

    /// <summary>
    /// These three costs are the bases for the 75% refund given when the site is destroyed
    /// unfinished.
    /// </summary>
    [HideInInspector]
    public int fFoodCost = 0;
    public int fCrystalCost = 0;
    public int fPowerCost = 0;

    /// <summary>
    /// On the server this list is filled by AddBuilder. On other peers it is rebuilt from the add
    /// and remove RPCs, and SharedUpdate uses its count for build speed.
    /// </summary>
    private List<EntityAIBehaviourVillager> _villagers = new List<EntityAIBehaviourVillager>();
    /// <summary>
    /// Each builder after the first adds this factor times the previous builder's share.
    /// </summary>
    private float _buildSpeedDR = 0.5f;

    /// <summary>
    /// Set once the finished building has been spawned, so CheckBuildingCompletion never spawns it
    /// twice.
    /// </summary>
    public bool HasCreatedBuilding { get; private set; }
    private Text constructionTimer;

    

    /// <summary>
    /// Cached from the scaffold in OnStartClient and stays null when no scaffold was made, for
    /// example on Sage sites.
    /// </summary>
    private ParticleSystem[] pConstructionParticleEffect;

    [SerializeField]
    private GameObject _constructionTimerPrefab;

    [SerializeField]
    private GameObject _constructionTimerBarPrefab;

    [Header("Animations")]
    public AnimationClip oStartBuildAnimClip;
    public AnimationClip oBuildIdleAnimClip;

    public AnimationClip oCompletedAnimationClip;

    protected string sTriggerCompletedAnimation = "TriggerCompleted";

    public bool IsArctic = false;

    /// <summary>
    /// Invoked once on every peer by PUNRpcConstructionCompletion, then cleared.
    /// </summary>
    public System.Action onConstructionCompletion;

    /// <summary>
    /// True while no build sound coroutine is running; it keeps a second loop from starting.
    /// </summary>
    private bool _startBuildSound = true;
    /// <summary>
    /// Set by StopBuildSound to end the StartBuildSound loop early.
    /// </summary>
    private bool _buildDone = false;

    /// <summary>
    /// Taken from whichever UI object was created last, either the timer text or the bar, and used
    /// to hide it while the entity is not visible.
    /// </summary>
    private CanvasGroup canvasGroup;
    private ConstructionTimeBar constructionTimeBar;

    /// <summary>
    /// Reads must happen in the same order as writes: fTimeTillConstruct first, then bConstructing.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            // updated value goes to others
            stream.SendNext(fTimeTillConstruct);
            stream.SendNext(bConstructing);

        }
        if (stream.IsReading)
        {
            fTimeTillConstruct = (float)stream.ReceiveNext();
            // Assigning through the property means a received change also runs
            // Hook_OnConstructingChanged on this client.
            bConstructing = (bool)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Only the master client may add builders. A repeated villager is ignored, so it is never
    /// counted twice toward build speed.
    /// </summary>
    public void AddBuilder(EntityAIBehaviourVillager villager)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AddBuilder on a non-master client");
            return;
        }

        if (_villagers.Contains(villager)) return;

        _villagers.Add(villager);
        RpcAddBuilder(villager.gameObject);
    }

    public void RpcAddBuilder(GameObject villager)
    {
        RPC("PUNRpcAddBuilder", villager);
    }


    /// <summary>
    /// On non-master peers the villager is added to the local list. A host that is also a client
    /// already holds it and only refreshes its effects. Effects play only if the villager is
    /// currently in the BS_Build state.
    /// </summary>
    [PunRPC]
    public void PUNRpcAddBuilder(GameObject villager)
    {
        if (!isServer || isClient)
        {
            if (!isServer)
                _villagers.Add(villager.GetComponent<EntityAIBehaviourVillager>());

            ActivateEffects(villager.GetComponent<EntityAIBehaviourVillager>().GetCurrentBuilderState() == EntityAIBehaviourVillager.BuilderState.BS_Build);
        }
    }

    /// <summary>
    /// Server only. The RPC that follows removes the villager on the other peers and stops effects
    /// there once no builders remain.
    /// </summary>
    public void RemoveBuilder(EntityAIBehaviourVillager villager)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call RemoveBuilder on a non-master client");
            return;
        }
        _villagers.Remove(villager);
        RpcRemoveBuilder(villager.gameObject);
    }

    public void RpcRemoveBuilder(GameObject villager)
    {
        RPC("PUNRpcRemoveBuilder", villager);
    }

    /// <summary>
    /// On a host that is also a client the villager is already gone from the list, so Remove does
    /// nothing and only the empty check matters.
    /// </summary>
    [PunRPC]
    public void PUNRpcRemoveBuilder(GameObject villager)
    {
        if (!isServer || isClient)
        {
            _villagers.Remove(villager.GetComponent<EntityAIBehaviourVillager>());
            if (_villagers.Count == 0) DeactivateEffects();
        }
    }

    /// <summary>
    /// Clearing the delegate after it is invoked means a repeated RPC cannot fire the completion
    /// callbacks again.
    /// </summary>
    [PunRPC]
    public void PUNRpcConstructionCompletion()
    {
        if (onConstructionCompletion != null)
        {
            onConstructionCompletion();
            onConstructionCompletion = null;
        }

    }

    /// <summary>
    /// Construction either starts straight away or waits, depending on bStartConstructionAtSpawn.
    /// The despawn listener later shows the completion alert.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();

        bConstructing = bStartConstructionAtSpawn;

        oEntity.EventOnDespawn.AddListener(OnEntityDespawn);

        AIPlayer aiPlayer = GetOwner().GetComponent<AIPlayer>();

        // For an AI owner this advances its economy build list, except when the game is being
        // restored from a save.
        if (aiPlayer && !GameState.loadFromSave)
            aiPlayer.PlayerManager.GetSettings().EconomySettings.PositionInList++;
    }

    /// <summary>
    /// Non-Sage sites get a scaffold. Sage sites instead enable the wisp effect whose colour
    /// matches the team colour, and a colour that matches none of the eight listed enables nothing.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        
        if (oEntity.FactionType != FactionType.FT_Sage)
        {
            bool isIce = false;
            if (LevelGameState.Instance != null && LevelGameState.Instance.levelType != null)
            {
                // && binds tighter than ||, so ice applies on ice maps, or for a Mika owner on a
                // map marked ice for Mika.
                isIce = LevelGameState.Instance.levelType.IsIceMap || oEntity.HasOwner && GetOwner().GetFactionType() == FactionType.FT_Mika && LevelGameState.Instance.levelType.IsIceForMika;
            }


            GameObject oScaffoldingObject = null;

            // The ice scaffold is used only if one is assigned; otherwise the regular scaffold is
            // used on ice as well.
            oScaffoldingObject = GameObject.Instantiate((isIce && oIceScaffoldObject) ? oIceScaffoldObject : oScaffoldObject, transform.position, transform.rotation, transform);
            if (oScaffoldingObject)
            {
                // The scaffold scales with the entity radius; for example, a radius of 2 doubles
                // vScaffoldingScale.
                oScaffoldingObject.transform.localScale = vScaffoldingScale * oEntity.Radius;

                pConstructionParticleEffect = oScaffoldingObject.GetComponentsInChildren<ParticleSystem>();

                // If the site is visible to the local player, the scaffold is shown and the finish
                // sounds are registered.
                if (Utility.IsPointVisibleForLocalPlayer(transform.position))
                {
                    oScaffoldingObject.GetComponent<CheckObjectVisionForLocalPlayer>().CheckIsVisible(true);

                    EffectSoundManager.AddSoundData(BuildingCompleteSounds, oEntity.UnitEntityType, oEntity.BuildingEntityType, SoundDataCollection.SoundType.ST_BuildingFinished, oEntity.DinoType, PowerType.PT_None, oEntity.FactionType, 1);
                }
                else
                {
                    oScaffoldingObject.GetComponent<CheckObjectVisionForLocalPlayer>().CheckIsVisible(false);
                }
            }
        }
        if (oEntity.FactionType == FactionType.FT_Sage)
        {
            Color cPlayerColor = oEntity.GetTeamColor();
            if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Purple])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_PURPLE").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Orange])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_ORANGE").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Blue])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_BLUE").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Green])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_GREEN").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Cyan])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_CYAN").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Yellow])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_YELLOW").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Red])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_RED").gameObject.SetActive(true);
            } else if (cPlayerColor == Data.LocalGameSettings.aPlayercolors[(int)PlayerColors.PC_Pink])
            {
                gameObject.transform.Find("WispAnimated").Find("body_1").Find("Wisp_FX_PINK").gameObject.SetActive(true);

            }
        }
    }

    /// <summary>
    /// Prefabs not assigned in the inspector are loaded from Resources as a fallback.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        if (!_constructionTimerPrefab)
        {
            _constructionTimerPrefab = Resources.Load("Prefabs/UI/ConstructionTimer") as GameObject;
        }
        if (!_constructionTimerBarPrefab)
        {
            _constructionTimerBarPrefab = Resources.Load("Prefabs/UI/HPBars/ConstructionTimerBar") as GameObject;
        }
    }

    /// <summary>
    /// Runs only on clients. In timer mode the text is created the first time construction turns
    /// on. In bar mode the bar is created once and then re-initialised on every change.
    /// </summary>
    protected void Hook_OnConstructingChanged(bool bNewConstructing)
    {
        if (!isClient) return;

        // bConstructing still holds the old value here, so materials refresh only on a switch from
        // off to on, and only when a scaffold prefab is set.
        if (!bConstructing)
            if (bNewConstructing == true)
                if (oScaffoldObject != null)
                    if (oEntity.UIComponent)
                        oEntity.UIComponent.RefreshMaterials();

        if (bUseConstructionTimer)
        {
            if (bNewConstructing == true && constructionTimer == null)
            {
                constructionTimer = CreateConstructionTimer();
            }
        }
        else
        {
            if (oConstructionTimerBar == null)
            {
                oConstructionTimerBar = CreateConstructionBar();
            }

            if (oConstructionTimerBar != null)
            {
                constructionTimeBar = oConstructionTimerBar.GetComponent<ConstructionTimeBar>();
                constructionTimeBar.Init(oEntity);
            }
        }
    }

    /// <summary>
    /// The finished alert and sound are given only to a local human owner, and only if the timer
    /// had reached its target, which tells a completed site from one removed early.
    /// </summary>
    public void OnEntityDespawn()
    {
        if (GetOwner() != null &&
            GetOwner().isLocalPlayer && 
            GetOwner() is HumanPlayer &&
            fConstructionTimer >= fTimeTillConstruct &&
            oEntity != null)
        {
            string locaHeader = string.Empty;
            string locaBody = string.Empty;
            Sprite icon;
            Data.BuildOrderDisplayData.GetLocalizationAndIcon(oEntity.FactionType, oEntity.UnitEntityType, oEntity.BuildingEntityType, ActionTypeResearch.AT_None, out locaHeader, out locaBody, out icon);
            // show header text only on building  finished
            if (!string.IsNullOrEmpty(locaHeader))
            {
                string loca = Language.Get(locaHeader);
                // failsafe
                if (loca.Contains("MISSING_NAMECODE:"))
                {
                    // A lookup that returns the missing-name marker falls back to the generic
                    // building-finished alert.
                    AlertManager.Instance.ShowAlert(AlertManager.AlertType.BuildingFinished);
                    Debug.Log("No language Found for this build: " + loca);
                }
                else
                {
                    AlertManager.Instance.ShowAlert(AlertManager.AlertType.Finished, null, string.Empty, loca);
                }
            }
            else
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertType.BuildingFinished);
            }

            EffectSoundManager.PlaySound(oEntity.UnitEntityType, oEntity.BuildingEntityType, SoundDataCollection.SoundType.ST_BuildingFinished, oEntity.DinoType, PowerType.PT_None, oEntity.FactionType, false, this.transform.position);
        }

        // The bar lives under a shared UI parent, not under this object, so it has to be destroyed
        // here.
        if (oConstructionTimerBar != null)
            Destroy(oConstructionTimerBar);
    }

    /// <summary>
    /// The build sound is stopped only when a bar is shown. constructionTimeBar is set only in bar
    /// mode, so timer-text sites never play or stop it.
    /// </summary>
    private void DeactivateEffects()
    {
        if (WarpartyPlayer.Local != null)
        {
            if (constructionTimeBar != null && constructionTimeBar.iConstrutionBar.enabled)
            {
                StopBuildSound();
            }
        }

        if (pConstructionParticleEffect == null)
            return;

        foreach (ParticleSystem ps in pConstructionParticleEffect)
        {
            if (ps.isPlaying)
                ps.Stop();
        }
    }

    private void ActivateEffects(bool building)
    {
        if (WarpartyPlayer.Local != null)
        {
            // No new sound loop starts while one is still running.
            if (_startBuildSound && constructionTimeBar != null && constructionTimeBar.iConstrutionBar.enabled)
            {
                _buildDone = false;
                StartCoroutine(StartBuildSound());
            }
        }

        if (pConstructionParticleEffect == null)
            return;

        foreach (ParticleSystem ps in pConstructionParticleEffect)
        {
            if (ps.isStopped)
                ps.Play();
        }
    }

    /// <summary>
    /// Plays the build sound right away and then every 6 seconds, at most 5 times (about 30
    /// seconds), unless StopBuildSound ends it first.
    /// </summary>
    private IEnumerator StartBuildSound()
    {
        _buildDone = false;
        _startBuildSound = false;
        int timeout = 0;
        while (!_buildDone && timeout < 5)
        {
            timeout++;
            if (WarpartyPlayer.Local)
                WarpartyPlayer.Local.PlayBuildSounds(transform.position);
            yield return new WaitForSeconds(6.0f);
        }
        _startBuildSound = true;
    }

    /// <summary>
    /// Sets the done flag so any running loop exits after its current wait, and allows a new loop
    /// to start.
    /// </summary>
    private void StopBuildSound()
    {
        _buildDone = true;
        if (WarpartyPlayer.Local != null)
        {
            WarpartyPlayer.Local.StopBuildSounds(transform.position);
        }
        _startBuildSound = true;
    }

    /// <summary>
    /// Only the master client spawns the finished building.
    /// </summary>
    protected override void ServerSideUpdate()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerSideUpdate on a non-master client");
            return;
        }
        base.ServerSideUpdate();

        // Reads as (constructing with at least one builder) or Sage, so Sage sites are checked
        // without any builders.
        if (bConstructing && _villagers.Count > 0 || oEntity.FactionType == FactionType.FT_Sage)
        {
            CheckBuildingCompletion();
        }
    }

    public void CheckBuildingCompletion()
    {
        // Spawns the finished building once the timer reaches its target. Every later call is
        // ignored because HasCreatedBuilding is then set.
        if (fConstructionTimer >= fTimeTillConstruct && !HasCreatedBuilding)
        {
            HasCreatedBuilding = true;

            // The site's rotation is combined with the prefab's own rotation.
            BaseEntity pNewEntity = Utility.CreateEntity<BaseEntity>(transform.position, transform.rotation *
                oBuildingToConstruct.transform.rotation, oBuildingToConstruct.oEntity, GetOwner());

            if (pNewEntity.HasHealthComponent)
            {
                EntityHealthComponent oldHealth = oEntity.HealthComponent;
                EntityHealthComponent newHealth = pNewEntity.HealthComponent;

                // Damage carries over as an absolute amount; for example, old max 500 at 400 (100
                // damage) and new max 1000 gives 900.
                newHealth.SetHealth(newHealth.GetMaxHealth() - (oldHealth.GetMaxHealth() - oldHealth.GetHealth()));
            }

            if (pNewEntity.HasAbilityCollection)
            {
                // Queued orders, attack state and the first rally point are copied so the player's
                // setup survives the swap.
                foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem in oEntity.AbilityCollection.aConstructionqueue)
                {
                    pNewEntity.AbilityCollection.AddToConstructionQueue(queueItem.oConstrucionAbilityTarget, queueItem.vTargetLocation, queueItem.vTargetRotation);
                }

                pNewEntity.AbilityCollection.SetUnitAttackState(oEntity.AbilityCollection.UnitAttackState);

                // Only the first rally point entry is read; it is followed as a target if it has
                // one, otherwise used as a position.
                if (oEntity.AbilityCollection.CanPlaceRallyPoint)
                {
                    if (oEntity.AbilityCollection.RallyPointPositionList[0].Target)
                        pNewEntity.AbilityCollection.SetFlagTarget(oEntity.AbilityCollection.RallyPointPositionList[0].Target);
                    else
                        pNewEntity.AbilityCollection.SetFlagLocation(oEntity.AbilityCollection.RallyPointPositionList[0].Position);
                }
            }

            if (oEntity.FactionType == FactionType.FT_Sage)
            {
                // Villagers whose only target is this farm site are pointed at the new building.
                // The Sage branch and the other branch do the same.
                List<EntityAIBehaviourVillager> villagerList1 = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner());

                foreach (EntityAIBehaviourVillager villager in villagerList1)
                {
                    if (villager.AttackSequenceTargets.Count == 1 && villager.AttackSequenceTargets[0].Target == oEntity &&
                        oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        villager.AttackSequenceTargets[0].Target = pNewEntity;
                    }
                }
            }
            else
            {
                List<EntityAIBehaviourVillager> villagerList2 = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner());

                foreach (EntityAIBehaviourVillager villager in villagerList2)
                {
                    if (villager.AttackSequenceTargets.Count == 1 && villager.AttackSequenceTargets[0].Target == oEntity &&
                        oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        villager.AttackSequenceTargets[0].Target = pNewEntity;
                    }
                }
            }

            // The site is cleaned up before the RPC runs the completion callbacks on all peers.
            CleanupEntity(pNewEntity);

            RPC("PUNRpcConstructionCompletion");
        }
    }

    protected override void SharedUpdate()
    {
        base.SharedUpdate();

        // A destroyed yard builds no further, so it neither completes nor loses its refund.
        if (oEntity.HealthComponent.GetHealth() <= 0)
            return;

        // Speed factor: Sage sites always build at 1. Other sites build at 0 with no builders, so
        // they stall, and at 1, 1.5 or 1.75 with one, two or three builders, since each extra
        // builder adds half of the previous builder's share.
        float fMod = 0.0f;

        if (oEntity.FactionType == FactionType.FT_Sage)
        {
            fMod = 1.0f;
        }
        else
        {
            bool bFirst = true;
            float fBaseAdd = 1.0f;
            for (int i = 0; i < _villagers.Count; ++i)
            {
                if (!bFirst)
                {
                    fBaseAdd *= _buildSpeedDR;
                    fMod += fBaseAdd;
                }
                else
                    fMod = 1.0f;

                bFirst = false;
            }
        }
        // A god-mode owner builds 30 times faster.
        if (GetOwner() != null && GetOwner().bGodmode)
        {
            fConstructionTimer += fMod * Time.deltaTime * 30.0f;
        }
        else
        {
            fConstructionTimer += fMod * Time.deltaTime;
        }
    }

    /// <summary>
    /// Updates the timer text, or the bar and rising model, and keeps either anchored above the
    /// site on screen.
    /// </summary>
    protected override void ClientSideUpdate()
    {
        base.ClientSideUpdate();

        if (bUseConstructionTimer)
        {
            if (constructionTimer != null)
            {
                float timeLeft = (fTimeTillConstruct - fConstructionTimer);

                // Under one second the text shows one decimal, so 0.46 reads "0.5"; otherwise it
                // rounds to whole seconds, so 3.6 reads "4".
                if (timeLeft < 1)
                {
                    constructionTimer.text = System.Math.Round(timeLeft, 1).ToString();
                }
                else
                {
                    constructionTimer.text = Mathf.RoundToInt(timeLeft).ToString();
                }


                Vector3 screenPoint = GameCamera.MainCamera.WorldToScreenPoint(transform.position);
                // The offset grows with UI scale and zoom; for example, at scale 1 and zoom 0.5 it
                // is 60 × 1.25 = 75 pixels.
                Vector3 pos = new Vector3(0.0f, 60.0f * UIManager.Instance.ScreenScalePercentage() * (1.0f + GameCamera.Instance.CurrentZoomPercentage / 2.0f), 0.0f);
                Vector3 newPos = screenPoint + pos;
                constructionTimer.GetComponent<RectTransform>().position = new Vector3((int)newPos.x, (int)newPos.y, (int)newPos.z);
                // Hides the text while the entity is not visible, without destroying it.
                canvasGroup.alpha = oEntity.bIsVisible ? 1.0f : 0.0f;
                
            }
        }
        else
        {
            if (constructionTimeBar != null)
            {
                constructionTimeBar.UpdateTimer(fConstructionTimer, fTimeTillConstruct);
                if (oEntity.bIsVisible)
                {
                    var originalPosition = oEntity.transform.position;
                    // The model starts EntityHeight below the entity and rises to its height as
                    // progress goes from 0 to 1; for example, with 3.0 at half progress it sits
                    // 1.5 lower.
                    var value = Mathf.Lerp(originalPosition.y - EntityHeight, oEntity.transform.position.y, fConstructionTimer / fTimeTillConstruct);
                    oEntity.DummyComp.transform.position = new Vector3(oEntity.DummyComp.transform.position.x, value, oEntity.DummyComp.transform.position.z);
                }
                else
                {
                    // While the entity is not visible the model is placed at full height.
                    oEntity.DummyComp.transform.position = new Vector3(oEntity.DummyComp.transform.position.x, oEntity.transform.position.y, oEntity.DummyComp.transform.position.z);
                }
                Vector3 screenPoint = GameCamera.MainCamera.WorldToScreenPoint(transform.position);
                Vector3 pos = new Vector3(0.0f, 60.0f * UIManager.Instance.ScreenScalePercentage() * (1.0f + GameCamera.Instance.CurrentZoomPercentage / 2.0f), 0.0f);
                Vector3 newPos = screenPoint + pos;
                constructionTimeBar.RectTransform.position = new Vector3((int)newPos.x, (int)newPos.y, (int)newPos.z);
                canvasGroup.alpha = oEntity.bIsVisible ? 1.0f : 0.0f;
            }
        }
    }
 

    /// <summary>
    /// Destroys the UI element that the active display mode created, since it lives outside this
    /// object.
    /// </summary>
    void OnDestroy()
    {
        if (bUseConstructionTimer)
        {
            if (constructionTimer != null)
            {
                Destroy(constructionTimer.gameObject);
            }
        }
        else
        {
            if (oConstructionTimerBar != null)
                Destroy(oConstructionTimerBar);
        }

        // The build sound is stopped only if this site belongs to the local player.
        if (oEntity != null && oEntity.GetOwner() != null && WarpartyPlayer.Local != null)
        {
            if (oEntity.GetOwner() == WarpartyPlayer.Local)
            {
                StopBuildSound();
            }
        }

        if (GetOwner())
        {
            // A refund is given only if construction did not finish.
            if (fConstructionTimer < fTimeTillConstruct)
            {
                float percentRefunded = 0.75f;

                // Casting to int drops the fraction; for example, a food cost of 10 refunds 7.
                int foodRefund = (int)((float)fFoodCost * (percentRefunded));
                int crystalRefund = (int)((float)fCrystalCost * (percentRefunded));
                int powerRefund = (int)((float)fPowerCost * (percentRefunded));

                // Refunds are applied only on the server, so resources are not changed once per
                // peer.
                if (isServer)
                {
                    GetOwner().oPlayerResources.ChangeFoodAmount(foodRefund);
                    GetOwner().oPlayerResources.ChangeCrystalAmount(crystalRefund);
                    GetOwner().PowerHandler.SetPowerAmount(GetOwner().PowerHandler.GetPowerAmount() + powerRefund);
                }
            }
        }
    }

    

    /// <summary>
    /// Parents the timer text under the health bar canvas at unit scale and caches its CanvasGroup
    /// for visibility.
    /// </summary>
    private Text CreateConstructionTimer()
    {
        var go = Instantiate(_constructionTimerPrefab);
        go.transform.SetParent(HealthBarManager.Instance.HPBarsParent.transform);
        go.transform.localScale = Vector3.one;
        canvasGroup = go.GetComponent<CanvasGroup>();
        return go.GetComponent<Text>();
    }

    /// <summary>
    /// Works like CreateConstructionTimer, but parents the bar under the construction bars canvas.
    /// </summary>
    private GameObject CreateConstructionBar()
    {
        var go = Instantiate(_constructionTimerBarPrefab);
        go.transform.SetParent(HealthBarManager.Instance.ConstructionBarsParent.transform);
        go.transform.localScale = Vector3.one;
        canvasGroup = go.GetComponent<CanvasGroup>();
        return go;
    }
}
