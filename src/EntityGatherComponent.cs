/*
 * Base resource node: a server-held amount that storages gather from, which can optionally
 * regenerate or drain over time. The server rolls the maximum at init and broadcasts it through
 * SetMaxResource's RPC. The current amount is streamed to clients through OnPhotonSerializeView.
 * Storages must register through AddInteractor before Interact lets them Gather. The interactor
 * count, capped by iMaxInteractors, is mirrored to clients as marker dots. Each server update
 * regenerates, removes the node once it is empty if bDestroyOnEmpty is set, and drops destroyed
 * interactors.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

public class EntityGatherComponent : BaseEntityComponent
{
    [Header("Resource settings")]
    public                  bool        HasInfiniteAmount;
    public                  int         iBaseMaxResource;
    public                  int         iBaseMinResource;
    public                  bool        bDestroyOnEmpty = true;
    public                  bool        bPickupOnWalkover;
    public                  float       fResourcesPerSecond         = 1.0f;
    public                  float       fEfficiency                 = 1.0f;
    [SerializeField]        protected   UIResourceNodeInteractorManager   _resourceInteractorManagerPrefab;
                            protected   UIResourceNodeInteractorManager   _resourceInteractorManager;
    public                  bool        bHasHealthBar               = true;
    [BitMask(typeof(UnitEntityType))]
    public  UnitEntityType  eCollectableBy;

    protected FoodResourceBar FoodResourceTimeBar;
    public List<GonCatalystEffect> CatalystsWithinRange = new List<GonCatalystEffect>();

	public EntityFoodGatherComponent FoodGatherComponent;
    public EntityCrystalGatherComponent CrystalGatherComponent;

    [Header("Interaction settings")]
    public  float   fTimeTillCanBePickedUp   = 2.0f;
    public  float   fInteractionRange        = 2.0f;
    public  float   fPickupRange             = 2.0f;     //Only used when pickup on walkover is true
    /// <summary>
    /// When false, interactors are unlimited and no marker UI is created or updated.
    /// </summary>
    [SerializeField]        protected bool _hasMaxInteractorAmount  = true;
    public                  int     iMaxInteractors                 = 3;
            protected       List<BaseEntity> lInteractors           = new List<BaseEntity>();

    protected short m_iCurrentResource;
    protected short m_iMaxResource;
    
    protected float fTimeSinceLastResourceGen;
    protected bool _hasShownAlertMessage;
    
    /// <summary>
    /// Streams only the current amount; the maximum travels by RPC instead.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
	    base.OnPhotonSerializeView(stream, info);
	    if( stream.IsWriting )
	    {
		    stream.SendNext(m_iCurrentResource);
	    }
	    if( stream.IsReading )
	    {
		    m_iCurrentResource = (short)stream.ReceiveNext();
	    }
    }
   
    public int GetCurrentInteractorNumber()
    {
        return lInteractors.Count;
    }

    /// <summary>
    /// Receives the server's broadcast. The isServer guard keeps the server from applying its own
    /// call a second time.
    /// </summary>
    [PunRPC]
    protected void PUNRpcSetMaxResource(short newMaxResource)
    {
        if (!isServer)
        {
            SetMaxResource(newMaxResource);
        }
    }

    /// <summary>
    /// Applies only on a change, so a repeated value sends no RPC. The server broadcasts the
    /// change, while clients only store it.
    /// </summary>
    public void SetMaxResource(short newMaxResource)
    {
        if (m_iMaxResource != newMaxResource)
        {
            m_iMaxResource = newMaxResource;

            if (isServer)
            {
                RPC("PUNRpcSetMaxResource", newMaxResource);
            }
        }
    }

    public int iCurrentResource
    {
        get { return m_iCurrentResource; }
    }

    public int iMaxResource
    {
        get { return m_iMaxResource; }
    }

    protected virtual void CreateInteractorVisuals()
    {
        if (!_resourceInteractorManagerPrefab)
        {
            // Falls back to loading the prefab from Resources when none is assigned; either way
            // the manager is parented to this node.
            _resourceInteractorManager = Instantiate(Resources.Load<UIResourceNodeInteractorManager>("Prefabs/UI/HPBars/NodeInteractors"), transform);
            Debug.Log("Resource interactor manager had to be loaded at runtime, assign it in the inspector instead");
        }
        else
        {
	        _resourceInteractorManager = Instantiate(_resourceInteractorManagerPrefab, transform);
        }
    }

    public override void ServerPostOwnershipInit()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }
        // Sage nodes collect the catalyst effects of the owner's non-rebuildable Gon totems whose
        // distance plus twice their radius is 15 or less. For example, a distance of 11 and a
        // radius of 2 gives 15, which counts.
        if (oEntity.FactionType == FactionType.FT_Sage)
        {
            foreach (EntityBuildingComponent building in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(GetComponent<BaseEntity>().GetOwner()))
            {
                if (!building.oEntity.HasRebuildableComponent && building.oEntity.BuildingEntityType == BuildingEntityType.ET_GonTotem &&
                    Vector3.Distance(building.transform.position, transform.position) + building.oEntity.Radius * 2 <= 15 &&
                    building.GetComponent<GonCatalystEffect>() != null)
                {
                    CatalystsWithinRange.Add(building.GetComponent<GonCatalystEffect>());
                }
            }
        }
        // Random.Range with ints excludes the upper bound, so the maximum lands in min..max-1, or
        // on min when both are equal. The node then starts full.
        SetMaxResource((short) Random.Range(iBaseMinResource, iBaseMaxResource));
        m_iCurrentResource = (short)iMaxResource;
    }

    public override void SharedPostOwnershipInit()
    {
        base.SharedPostOwnershipInit();

        // Only nodes with an interactor cap get the marker UI, and it is created only once.
        if (_hasMaxInteractorAmount && _resourceInteractorManager == null)
        {
            //Interactor visual
            CreateInteractorVisuals();
        }
    }

    protected override void ServerSideUpdate()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerSideUpdate on a non-master client");
            return;
        }

        // While this effect is active, the node neither regenerates, empties out nor prunes
        // interactors.
        if (oEntity.IsCrowdControlActive(ECrowdControl.CC_BuildingDisable))
        {
            return;
        }

        ReOrDegenerateResource();
        DestroyEmptyNodes();
        RemoveDestroyedGatherers();
    }

    public virtual bool HasSpaceLeftToInteract()
    {
        return lInteractors.Count < iMaxInteractors;
    }

    private void RemoveDestroyedGatherers()
    {
        for (int i = 0; i < lInteractors.Count; i++)
        {
            if(lInteractors[i]== null)
            {
                lInteractors.Remove(lInteractors[i]);
            }
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

		FoodGatherComponent = GetComponent<EntityFoodGatherComponent>();
        CrystalGatherComponent = GetComponent<EntityCrystalGatherComponent>();
        _initialized=true;
    }

    protected void ReOrDegenerateResource()
    {
	    if (!isServer)
	    {
		    Debug.LogWarning("Attempted to call ReOrDegenerateResource on a non-master client");
		    return;
	    }
            
	    if (fResourcesPerSecond == 0)
	    {
		    return;
	    }

	    // Regeneration stops at the maximum, and the timer only advances while the amount is below
	    // it.
	    if (fResourcesPerSecond > 0 && m_iCurrentResource < iMaxResource)
	    {
		    fTimeSinceLastResourceGen += Time.deltaTime;
		    // Adds one unit per interval of 1/rate seconds. At 2 per second the interval is 0.5 s.
		    // Subtracting the interval keeps the leftover time, and at most one unit is added per
		    // frame.
		    if (fTimeSinceLastResourceGen > 1 / (Mathf.Abs(fResourcesPerSecond) * 1))
		    {
			    m_iCurrentResource++;
			    fTimeSinceLastResourceGen -= 1.0f / Mathf.Abs(fResourcesPerSecond);
		    }
	    }
	    //You can subtract resource from a storage component by setting resources to a negative value
	    else if (fResourcesPerSecond < 0)
	    {
		    // Draining has no lower bound here; DestroyEmptyNodes removes the node once the amount
		    // reaches zero.
		    fTimeSinceLastResourceGen += Time.deltaTime;
		    if (fTimeSinceLastResourceGen > 1 / Mathf.Abs(fResourcesPerSecond))
		    {
			    m_iCurrentResource--;
			    fTimeSinceLastResourceGen -= 1.0f / Mathf.Abs(fResourcesPerSecond);
		    }
	    }
    }

    protected virtual void DestroyEmptyNodes()
    {
	    if (!isServer)
	    {
		    Debug.LogWarning("Attempted to call DestroyEmptyNodes on a non-master client");
		    return;
	    }

	    // Shows the depleted alert only when the owner is the local player, then removes the node.
	    if (m_iCurrentResource <= 0 && bDestroyOnEmpty)
	    {
		    if (GetOwner().isLocalPlayer)
		    {
			    AlertManager.Instance.ShowAlert(AlertManager.AlertType.FarmHasDepleted, transform.position);
		    }
		    CleanupEntity();
	    }
    }

    public virtual bool Interact(EntityStorageComponent interactor)
    {
        if (bPickupOnWalkover)
        {
	        return false;
        }
        // Storages must be registered through AddInteractor first, and walkover nodes are never
        // interacted with.
        if (!lInteractors.Contains(interactor.oEntity))
        {
	        return false;
        }
        return Gather(interactor, false);
    }

    public virtual bool AddInteractor(BaseEntity interactor)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AddInteractor on a non-master client");
            return false;
        }
        // Without a cap, any storage is added once and accepted, and no dot update is sent.
        if (!_hasMaxInteractorAmount)
        {
	        if (!lInteractors.Contains(interactor))
	        {
		        lInteractors.Add(interactor);
	        }
	        return true;
        }

        // An already registered storage is accepted again, and the dot count is sent once more.
        if (lInteractors.Contains(interactor))
        {
	        RpcUpdateVisualInteractorDots(lInteractors.Count);
	        return true;
        }

        if (HasSpaceLeftToInteract())
        {
            lInteractors.Add(interactor);
            RpcUpdateVisualInteractorDots(lInteractors.Count);
            return true;
        }

        return false;
    }

    private void RpcUpdateVisualInteractorDots(int amount)
    {
        RPC("PUNRpcUpdateVisualInteractorDots", amount);
    }

    [PunRPC]
    protected void PUNRpcUpdateVisualInteractorDots(int amount)
    {
        // Runs on each receiver; nodes without a cap or marker UI ignore it.
        if (_hasMaxInteractorAmount && _resourceInteractorManager != null)
        {
            _resourceInteractorManager.SetActiveInteractors(amount);
        }
    }

    public virtual void RemoveInteractor(BaseEntity interactor)
    {
	    if (!lInteractors.Contains(interactor))
	    {
		    return;
	    }

	    lInteractors.Remove(interactor);
	    RpcUpdateVisualInteractorDots(lInteractors.Count);
    }

	public virtual bool Gather(EntityStorageComponent interactorStorage, bool bForceFullPickup)
    {
        if (!Utility.IsNullOrDestroyed(interactorStorage))
        {
	        int iAmountToGive = 0;
	        // A forced pickup asks for everything left; otherwise the request is the storage's
	        // Power plus AdditionalPowerRate.
	        if (bForceFullPickup)
	        {
		        iAmountToGive = m_iCurrentResource;
	        }
	        else
	        {
		        iAmountToGive = interactorStorage.Power + interactorStorage.AdditionalPowerRate;
	        }

            // The amount is clamped first to what the node holds and then to the storage's free
            // space. Asking for 3 from a node holding 2 gives 2, and a storage at 9 of 10 then
            // takes only 1.
            if(iAmountToGive > m_iCurrentResource)
            {
				iAmountToGive = m_iCurrentResource;
            }

            if(interactorStorage.iCurrentResource + iAmountToGive > interactorStorage.MaxResources)
            {
				iAmountToGive = interactorStorage.MaxResources - interactorStorage.iCurrentResource;
            }

            // Nothing moves when the node is empty or the storage has no room, and the call
            // reports false.
            if (iAmountToGive <= 0){
				return false;
            }

            interactorStorage.ChangeResourceAmount(iAmountToGive);

	        // Infinite nodes hand out resources without losing any.
	        if (!HasInfiniteAmount)
	        {
		        m_iCurrentResource -= (short) iAmountToGive;
	        }

	        if (m_iCurrentResource <= 0 && bDestroyOnEmpty)
	        {
		        CleanupEntity();
	        }
	        return true;
        }

		return false;
    }

    public float GetInteractionRange()
    {
        return fInteractionRange;
    }

    public int ChangeResourceAmount(int delta)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ChangeResourceAmount on a non-master client");
            return m_iCurrentResource;
        }
        // Clamps to 0..iMaxResource: at 8 of 10, +5 gives 10 and -20 gives 0.
        return m_iCurrentResource = (short) Mathf.Min(iMaxResource, Mathf.Max(0, m_iCurrentResource + delta));
    }

    public void SetResourceAmount(int newResources)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetResourceAmount on a non-master client");
            return;
        }
        // Unlike ChangeResourceAmount, this applies no clamp to the maximum.
        m_iCurrentResource = (short)newResources;
    }

    public bool IsInteractable()
    {
        // Walkover nodes never count as interactable, even when they hold resources.
        return m_iCurrentResource > 0 && !bPickupOnWalkover;
    }

    public BaseEntity GetEntity()
    {
        return oEntity;
    }
}
