/*
 * Moves crystals from an interacting entity's crystal storage into this drop-off's own crystal
 * storage or, when it has none, into its owner's player-wide crystal pool. Start caches the local
 * storage that Interact credits. The two resource properties look that storage up again on every
 * read and fall back to the owner's pool in the same order. A successful deposit also adds the
 * moved amount to the owner's crystals-mined milestone.
 */
using UnityEngine;

public class EntityCrystalDropoffComponent : EntityDropOffComponent
{
    /// <summary>
    /// Cached in Start. When it is null, Interact credits the owner's crystal pool instead.
    /// </summary>
    private EntityCrystalStorageComponent _crystalStorageComponent;

    protected override void Start()
    {
        base.Start();

        _crystalStorageComponent = GetComponent<EntityCrystalStorageComponent>();
    }

    #region AbstractEntityProperties
    /// <summary>
    /// Returns true only when a positive amount was moved. In drain mode the amount is the
    /// interactor's full capacity; otherwise it is Power plus AdditionalPowerRate, truncated to
    /// int. Either way it is then clamped to what the interactor currently holds. Example: Power
    /// 4.5, rate 1.0 and 3 held gives (int)5.5 = 5, clamped to 3.
    /// </summary>
    public override bool Interact(BaseEntity interactor)
    {
        EntityCrystalStorageComponent oInteractorStorage = interactor.GetComponent<EntityCrystalStorageComponent>();
        if (!Utility.IsNullOrDestroyed(oInteractorStorage))
        {
            int iAmount =
                bDrainEntireContainerInOneInteract
                    ? oInteractorStorage.MaxResources
                    : (int)(oInteractorStorage.Power + oInteractorStorage.AdditionalPowerRate);

            if (iAmount > oInteractorStorage.iCurrentResource)
            {
                iAmount = oInteractorStorage.iCurrentResource;
            }

            
            // An empty interactor, or a non-positive per-call amount, ends the interaction with
            // nothing changed.
            if (iAmount <= 0)
            {
                return false;
            }
            
            
            oInteractorStorage.ChangeResourceAmount(-iAmount);

            if (_crystalStorageComponent != null)
            {
                _crystalStorageComponent.ChangeResourceAmount(iAmount);
            }
            else if (GetOwner() != null)
            {
                GetOwner().oPlayerResources.ChangeCrystalAmount(iAmount);
            }

            //Update milestone tracker
            if (GetOwner() != null)
            {
                // The milestone counts the amount taken from the interactor, whether it went to
                // local storage or to the pool.
                GetOwner().UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.CRYSTALS_MINED, iAmount);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the local crystal storage's count when present, otherwise the owner's pool total,
    /// and 0 when there is neither.
    /// </summary>
    public override int iCurrentResource
    {
        get
        {
            if (GetComponent<EntityCrystalStorageComponent>() != null)
            {
                return GetComponent<EntityCrystalStorageComponent>().iCurrentResource;
            }
            else
            {
                if (GetOwner() != null)
                {
                    return GetOwner().oPlayerResources.iCurrentCrystal;
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// Uses the same fallback order as iCurrentResource, but for capacity.
    /// </summary>
    public override int iMaxResource
    {
        get
        {
            if (GetComponent<EntityCrystalStorageComponent>() != null)
            {
                return GetComponent<EntityCrystalStorageComponent>().MaxResources;
            }
            else
            {
                if (GetOwner() != null)
                {
                    return GetOwner().oPlayerResources.iMaxCrystal;
                }
            }

            return 0;
        }
    }

    #endregion

}
