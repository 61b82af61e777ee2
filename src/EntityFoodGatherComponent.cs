/*
 * Food node behaviour on top of the shared gather logic, in one of two modes chosen by
 * bPickupOnWalkover. Interacted nodes hand out farm slot positions through GetValidLocation and
 * SetLocation and show interactor markers. Berry bushes swap to a half-size mesh once gathering
 * leaves half or less. Walkover nodes skip the base update, the markers and the depletion check.
 * Instead the server scans nearby units at a fixed interval, and Pickup heals the nearest eligible
 * one, credits its owner with all remaining food and removes the node. On clients, despawning
 * plays the pickup sound when the spot is visible to the local player.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityFoodGatherComponent : EntityGatherComponent
{
    /// <summary>
    /// A standing spot around the node; bIsOccupied marks it as already handed out.
    /// </summary>
    public class FarmLocation
    {
        public bool          bIsOccupied;
        public Vector3       vValidLocation;
    }

    protected float fSpawnTimeStamp;
    protected float fPickupTimer;

    [Header("Healing on pickup settings")]
    public int      iHealthRestoredOnPickup = 10;
    
    [Header("Interaction settings")]
    public float    fTimeBetweenPickups     = 1.0f;
    public List<FarmLocation> lFarmLocations = new List<FarmLocation>();
    private const float minDistanceBetweenLocations = 3.0f;
    
    [Header("Interaction Marker Settings")]
    public Vector3 vOffset = new Vector3(0, -24f, 0);
    private float fScale = 0.3f;

    public AudioClip[] PickupSounds;
	public bool IsBerryBush;

	public Transform ArcticFullMesh;
	public Transform ArcticHalfMesh;
	public Transform NormalFullMesh;
	public Transform NormalHalfMesh;
	public Transform[] Locations;

	private bool _meshUpdated;

	/// <summary>
	/// Updates every slot whose position equals t. Unity's Vector3 == allows a tiny tolerance, so t
	/// should be a position that came from GetValidLocation.
	/// </summary>
	public void SetLocation(Vector3 t, bool occupied)
    {
        foreach (FarmLocation f in lFarmLocations)
        {
            if (f.vValidLocation == t)
            {
                f.bIsOccupied = occupied;
            }
        }
    }
    /// <summary>
    /// Claims the first free slot in list order and marks it occupied before returning it. When no
    /// slot is free, or there are none, it returns Vector3.zero.
    /// </summary>
    public Vector3 GetValidLocation()
    {
        foreach (FarmLocation f in lFarmLocations)
        {
            if (!f.bIsOccupied)
            {
                f.bIsOccupied = true;
                return f.vValidLocation;
            }
        }
        return Vector3.zero;
    }

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();

        // Registers PickupSounds under this entity's type keys so the despawn listener below can
        // play them by the same keys.
        EffectSoundManager.AddSoundData(PickupSounds,
            oEntity.UnitEntityType,
            oEntity.BuildingEntityType,
            SoundDataCollection.SoundType.ST_FoodPickup,
            oEntity.DinoType,
            PowerType.PT_None,
            oEntity.FactionType,
            1, 0.2f);

        oEntity.EventOnDespawn.AddListener(() =>
        {
            if (Utility.IsPointVisibleForLocalPlayer(transform.position, 0.0f))
            {
                EffectSoundManager.PlaySound(oEntity.UnitEntityType,
                    oEntity.BuildingEntityType,
                    SoundDataCollection.SoundType.ST_FoodPickup,
                    oEntity.DinoType,
                    PowerType.PT_None,
                    oEntity.FactionType,
                    true,
                    transform.position,
                    true);
            }
        });
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();

        // Stamped before the walkover early return because ServerSideUpdate measures the pickup
        // delay from this time.
        fSpawnTimeStamp = Time.time;
        if (bPickupOnWalkover)
        {
            return;
        }

        // Only non-berry nodes get farm slots, one per Locations transform, taken at that
        // transform's position when the server initialises.
        if (!IsBerryBush)
        {
	        for (var i = 0; i < Locations.Length; i++)
	        {
		        lFarmLocations.Add(
		        new FarmLocation
		        {
			        vValidLocation = Locations[i].position,
			        bIsOccupied = false,
		        });
	        }
        }
    }

    protected override void CreateInteractorVisuals()
    {
        if (bPickupOnWalkover)
        {
            return;
        }

        base.CreateInteractorVisuals();
        // The marker is placed at vOffset from the node and drawn at the fixed fScale.
        _resourceInteractorManager.Init(oEntity, vOffset, fScale);
    }

    protected override void ServerSideUpdate()
    {
        // Interacted nodes take the base path (regeneration, depletion, interactor pruning);
        // walkover nodes never regenerate.
        if (!bPickupOnWalkover)
        {
            base.ServerSideUpdate();
            return;
        }

        //pickup on walkover logic
        if(bPickupOnWalkover && fTimeTillCanBePickedUp < Time.time - fSpawnTimeStamp)
        {
            // Scans are throttled: after each scan, with or without a pickup, fPickupTimer is set
            // to fTimeBetweenPickups and must count down here first.
            if(fPickupTimer > 0)
            {
                fPickupTimer += -Time.deltaTime;
                return;
            }
            BaseEntity pickupTarget = null;
            float pickupTargetDistance = float.PositiveInfinity;
            List<BaseEntity> lEntitiesToCheck;

            Vector3 position = transform.position;
            // Grid cells are 5 units wide, so x = 12 falls in cell 2. The search radius passed is
            // at least 5 even when fPickupRange is smaller, and the exact distance check below
            // narrows the result.
            lEntitiesToCheck = GridSystem.FindAllUnitsWithinRange((int) (position.x / 5), (int) (transform.position.z / 5), Mathf.Max(fPickupRange, 5));

            foreach (BaseEntity entity in lEntitiesToCheck)
            {
                // Sage-faction units never collect walkover food except in King of the Hill mode.
                if (entity.FactionType == FactionType.FT_Sage && LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_King_Of_The_Hill)
                {
                    continue;
                }
                // Only unit types in the eCollectableBy bitmask that still have health above zero
                // qualify.
                if (!Utility.CompareSourceToBitmask(entity.UnitEntityType, eCollectableBy) || !(entity.HealthComponent.GetHealth() > 0))
	                continue;
	                
	            float distance = DistanceToEntity(entity);
	            // Keeps the closest unit strictly inside fPickupRange; on equal distance the
	            // earlier unit stays.
	            if (!(distance < fPickupRange) || !(distance < pickupTargetDistance))
		            continue;
		            
	            pickupTarget = entity;
	            pickupTargetDistance = distance;
            }

            if (pickupTarget)
            {
	            Pickup(pickupTarget);
            }

	        fPickupTimer = fTimeBetweenPickups;
        }
    }
	/// <summary>
	/// The base gather runs first, so the half-mesh check sees the amount left after this gather.
	/// </summary>
	public override bool Gather(EntityStorageComponent interactorStorage, bool bForceFullPickup)
	{
		var gatherResult = base.Gather(interactorStorage, bForceFullPickup);
		if (IsBerryBush)
		{
			// All four meshes must be assigned; otherwise the bush keeps its current look.
			if (ArcticFullMesh == null || ArcticHalfMesh == null || NormalFullMesh == null || NormalHalfMesh == null)
			{
				return gatherResult;
			}

			// Uses integer halving: with a maximum of 15, the swap happens at 7 or below.
			// _meshUpdated makes this a one-time swap.
			if (m_iCurrentResource <= m_iMaxResource/2 && !_meshUpdated)
			{
				// The arctic pair is swapped when its full mesh is active in the hierarchy;
				// otherwise the normal pair is swapped.
				if (ArcticFullMesh.gameObject.activeInHierarchy)
				{
					ArcticFullMesh.gameObject.SetActive(false);
					ArcticHalfMesh.gameObject.SetActive(true);
					_meshUpdated = true;
				}
				else
				{
					NormalFullMesh.gameObject.SetActive(false);
					NormalHalfMesh.gameObject.SetActive(true);
					_meshUpdated = true;
				}
			}
		}

		return gatherResult;
	}

	protected override void DestroyEmptyNodes()
    {
        // Walkover nodes are removed by Pickup, so the base empty check here applies only to
        // interacted nodes.
        if (!bPickupOnWalkover)
        {
	        base.DestroyEmptyNodes();
        }
    }

    /// <summary>
    /// Ignores units without health, and units whose owner is missing or has no player resources.
    /// </summary>
    protected void Pickup(BaseEntity interactor)
    {
        if (!interactor || interactor.HasHealthComponent == false)
            return;
            
        WarpartyPlayer owner = interactor.GetOwner();
        if (interactor.HasOwner == false || !owner
            || !owner.oPlayerResources) return;

        if (iHealthRestoredOnPickup > 0 && interactor.HealthComponent)
        {
            interactor.HealthComponent.ChangeHealth(iHealthRestoredOnPickup, oEntity, EDamageType.DT_None, false);
        }

        // Credits the owner with everything the node still holds, then removes the node.
        owner.oPlayerResources.ChangeFoodAmount(m_iCurrentResource);

        CleanupEntity();	
    }
}
