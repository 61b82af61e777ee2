using UnityEngine;

public class EntityFoodDropoffComponent : EntityDropOffComponent
{
    private EntityFoodStorageComponent _foodStorageComponent;

    protected override void Start()
    {
        base.Start();
        
        _foodStorageComponent = GetComponent<EntityFoodStorageComponent>();
    }

    #region AbstractEntityProperties
    /// <summary>
    /// Same rules as crystal drop-off, except that no milestone is updated for food.
    /// </summary>
    public override bool Interact(BaseEntity interactor)
    {
        EntityFoodStorageComponent oInteractorStorage = interactor.GetComponent<EntityFoodStorageComponent>();
        if (!Utility.IsNullOrDestroyed(oInteractorStorage))
        {
            // Example: Power 3.9 with no additional rate delivers 3 per interaction, because the
            // cast to int truncates.
            int iAmount =
                bDrainEntireContainerInOneInteract
                    ? oInteractorStorage.MaxResources
                    : (int)(oInteractorStorage.Power + oInteractorStorage.AdditionalPowerRate);
            
            //Make sure that the target can hold it
            if (iAmount > oInteractorStorage.iCurrentResource)
            {
                iAmount = oInteractorStorage.iCurrentResource;
            }

            if (iAmount <= 0)
            {
                return false;
            }
            
            oInteractorStorage.ChangeResourceAmount(-iAmount);

            if (_foodStorageComponent != null)
            {
                _foodStorageComponent.ChangeResourceAmount(iAmount);
            }
            else if (GetOwner() != null)
            {
                GetOwner().oPlayerResources.ChangeFoodAmount(iAmount);
            }

            return true;
        }
        
        return false;
    }

    public override int iCurrentResource
    {
        get { 
            // if we have a depot then we use that as our storage
            if (GetComponent<EntityFoodStorageComponent>() != null)
            {
                
                return GetComponent<EntityFoodStorageComponent>().iCurrentResource;
            }
            else // no depot, we use the player's resources
            {
                if (GetOwner() != null)
                {
                    return GetOwner().oPlayerResources.iCurrentFood;
                }
            }
            // default if we do not have a storage and no owner
            return 0; 
        }
    }

    public override int iMaxResource
    {
        get { 
            // depend on if we have depot or not for our max storage
            if (GetComponent<EntityFoodStorageComponent>() != null)
            {
                return GetComponent<EntityFoodStorageComponent>().MaxResources;
            }
            else // no depot we use our player's storage
            {
                if (GetOwner() != null)
                {
                    return GetOwner().oPlayerResources.iMaxFood;
                }
            }
            // default in case no depot or player
            return 0;
        }
    }

    #endregion
    
    
}
