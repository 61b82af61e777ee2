using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for every construction option asset: decides whether a player may start it, what it costs
/// after reductions, how long it takes, and whether completion stands on server and client.
/// </summary>
public abstract class BaseConstructionAbility : ScriptableObject
{
    [Header("Base settings")]
    public bool ReselectAfterCompletion = false;
    public bool bAllowMultipleInstancesInQueue = true;
    public float fConstructionTime;
    public bool IsCampaignForceEnabled = false;

    public UnitEntityType UnitEntityType;
    public BuildingEntityType BuildingEntityType;

    public ActionTypeBuilding ActionTypeBuilding;
    public ActionTypeUnit ActionTypeUnit;
    public ActionTypeResearch ActionTypeResearch;
    public ActionTypeResearchGroup ActionTypeResearchGroup;

    [Header("Requirements")]
    [BitMask(typeof(UnitEntityType))] public UnitEntityType eMustHaveEntities = 0;
    [BitMask(typeof(UnitEntityType))] public UnitEntityType eCantHaveEntities = 0;
    public bool IsCampaignEnabled = true; // If this is set to false, this component will not be used in a campaign.
    public bool IsCampaignListed = true;
    public List<ResearchContainer> aMustHaveResearchIdentifiers = new List<ResearchContainer>();
    public List<ResearchContainer> aCantHaveResearchIdentifiers = new List<ResearchContainer>();
    
    [Header("Required Resources")]
    [SerializeField] protected int iFoodRequirement = 0;
    [SerializeField] protected int iCrystalRequirement = 0;
    [SerializeField] protected int iPopulationRequirement = 0;
    [SerializeField] protected int iPowerCost = 0;

    [Header("UI elements")]
    public Sprite texIcon; //The appearance on the component button
    public string sName; //The name of the component
    public string sDescription; //The description of the component
    public string fixedKeybindingActionName = string.Empty;
    [SerializeField] protected Vector2 _gridPosition;
    public Vector2 GridPosition => _gridPosition;

    [Header("Delist options")]
    public bool bDelistOnCantHaveResearchIdentifiers = false;
    public bool bDelistOnMustHaveResearchIdentifiers = false;
    public bool bDelistOnCantHaveEntities = false;
    public bool bDelistOnMustHaveEntities = false;

    public abstract PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType();

    /// <summary>
    /// Every check runs even after one fails, so outShouldBeListed can still be cleared by a later
    /// delist flag. Only the campaign-disabled, godmode and single-instance-in-queue paths return
    /// early.
    /// </summary>
    public virtual bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        outShouldBeListed = true;
        bool canStartConstruction = true;

        // A missing player or a campaign-disabled option stops here, and listing then follows
        // IsCampaignListed instead of the delist flags.
        if (!source || (GameState.campaignMode && !IsCampaignEnabled))
        {
            outShouldBeListed = IsCampaignListed;
            return false; //do not proceed if this component is not enabled in the campaign mode
        }

        // Godmode or a campaign force-enable skips every requirement, resources included, and the
        // option stays listed.
        if (source.bGodmode || (GameState.campaignMode && IsCampaignForceEnabled)) //if player has no limitations
        {
            return true;
        }

        if (source.PowerHandler.GetPowerAmount() < iPowerCost)
        {
            canStartConstruction = false; //if player has no sufficient amount of power
        }

        var researchComponent = source.oResearchComponent; // player research component

        // A single completed forbidden research is enough to block; the loop keeps going but the
        // result does not change.
        if (aCantHaveResearchIdentifiers.Count > 0) //if the component requires a research that player SHOULD NOT have
        {
            foreach (var researchContainer in aCantHaveResearchIdentifiers)
            {
                if (researchComponent.HasCompletedResearch(researchContainer.sResearchID))
                {
                    if (bDelistOnCantHaveResearchIdentifiers)
                        outShouldBeListed = false;
                    canStartConstruction = false;
                }
            }
        }

        var mustBeFoundOnce = false;

        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source); // list of entities owned by the player

        foreach (var entity in entityList)
        {
            // A forbidden entity type counts only while it is alive; one with no health component
            // or zero health is ignored. The must-have check below has no such health test.
            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, eCantHaveEntities) && entity.HealthComponent && entity.HealthComponent.GetHealth() > 0) // check if a living entity of a forbidden type is owned
            {
                if (bDelistOnCantHaveEntities)
                    outShouldBeListed = false;
                canStartConstruction = false;
            }

            // One owned entity matching any bit of eMustHaveEntities satisfies the requirement.
            if (!mustBeFoundOnce && Utility.CompareSourceToBitmask(entity.UnitEntityType, eMustHaveEntities)) // check if entity type is an entity the component requires to be owned
                mustBeFoundOnce = true;
        }

        // An empty mask (0) means no entity is required, so a player with no entities still
        // passes.
        if (eMustHaveEntities != 0 && !mustBeFoundOnce) //if it hadn't encountered the entity type defined above in the list
        {
            if (bDelistOnMustHaveEntities)
                outShouldBeListed = false;
            canStartConstruction = false;
        }

        // Any shortfall of completed research against the list size blocks.
        var completedResearchCount = 0; //count of required research the player has completed

        if (aMustHaveResearchIdentifiers.Count > 0) //check whether player has all the required research
        {
            foreach (var researchContainer in aMustHaveResearchIdentifiers)
                if (researchComponent.HasCompletedResearch(researchContainer.sResearchID))
                    completedResearchCount++;
            if (aMustHaveResearchIdentifiers.Count > completedResearchCount)
            {
                if (bDelistOnMustHaveResearchIdentifiers)
                    outShouldBeListed = false;

                canStartConstruction = false; //if it hadn't encountered all the required research
            }
        }

        // A copy of this asset already in any owned construction queue blocks at once and always
        // delists, whatever the delist flags say.
        if (!bAllowMultipleInstancesInQueue) //if only one instance per player is allowed
        {
            var entityConstructionAbilityCollectionComponents = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(source);

            foreach (var entityConstructionAbilityCollectionComponent in entityConstructionAbilityCollectionComponents) //iterate through all construction collections owned by the player
                foreach (var constructionAbilityComponent in entityConstructionAbilityCollectionComponent.aConstructionqueue) //check construction queues
                    if (constructionAbilityComponent.oConstrucionAbilityTarget == this)
                    {
                        outShouldBeListed = false;
                        return false;
                    }
        }

        // Compares against the reduced (actual) costs, not the base values. Power was checked
        // against the base iPowerCost earlier.
        if (source.oPlayerResources.iCurrentFood < ActualFoodCost(source, attachedEntity) || source.oPlayerResources.iCurrentCrystal < ActualCrystalCost(source, attachedEntity))
        {
            canStartConstruction = false; // if player doesn't have enough food or crystal
        }

        return canStartConstruction;
    }

    // Called when the process was sucessfully started
    public virtual bool ConsumeResources(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        if (source.bGodmode)
            return true;
        
        if (CanStartConstruction(source, attachedEntity, out _))
        {
            // Each cost is taken only when its base value is positive; a reduction that brings the
            // actual cost to 0 just subtracts 0.
            if (iFoodRequirement > 0)
                source.oPlayerResources.ChangeFoodAmount(-ActualFoodCost(source, attachedEntity)); //food expense

            if (iCrystalRequirement > 0)
                source.oPlayerResources.ChangeCrystalAmount(-ActualCrystalCost(source, attachedEntity)); //crystal expense

            if (iPowerCost > 0)
                source.PowerHandler.CmdSetPowerAmount(source.PowerHandler.GetPowerAmount() - ActualPowerCost(source), false); //power expense

            return true;
        }

        return false;
    }

    /// <summary>
    /// Refunds with the costs as they are now. If reductions or building counts changed after
    /// payment, the refund can differ from what was paid. Food and crystal are also taken back out
    /// of the gathered score totals.
    /// </summary>
    public virtual void RefundResources(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        if (iFoodRequirement > 0)
        {
            source.oPlayerResources.ChangeFoodAmount(ActualFoodCost(source, attachedEntity));
            source.ScoreManager.PlayerData.FoodGathered -= ActualFoodCost(source, attachedEntity);
        }

        if (iCrystalRequirement > 0)
        {
            source.oPlayerResources.ChangeCrystalAmount(ActualCrystalCost(source, attachedEntity));
            source.ScoreManager.PlayerData.CrystalGathered -= ActualCrystalCost(source, attachedEntity);
        }

        if (iPowerCost > 0)
            source.PowerHandler.CmdSetPowerAmount(source.PowerHandler.GetPowerAmount() + ActualPowerCost(source), false);
    }

    //Returns how many seconds it will take to construct the component
    public virtual float ServerStartConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        return GetActualConstructionTime(source);
    }

    //Called on the client when the construction has been started
    public virtual float ClientStartConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        return GetActualConstructionTime(source);
    }

    public virtual float GetActualConstructionTime(WarpartyPlayer source)
    {
        return fConstructionTime;
    }

    // Called when the construction has finished (on the server)
    // This function should return if the construction is valid or if it was aborted
    public virtual bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        // Only research options add their costs to the upgrade score. This happens before the end
        // check, so it is recorded even when that check fails.
        if (this.ActionTypeResearch != ActionTypeResearch.AT_None)
            source.ScoreManager.AddUpgrade(this.ActualFoodCost(source, attachedEntity), this.ActualCrystalCost(source, attachedEntity)); // adding the upgrade
            
        return CanEndConstruction(source, attachedEntity);
    }

    // This function should return if the construction is valid or if it was aborted
    public virtual bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        return CanEndConstruction(source, attachedEntity);
    }

    // shared by both server and client
    private bool CanEndConstruction(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        if (!source || !attachedEntity)
            return false;

        if (source.bGodmode)
            return true;

        var canEndConstruction = false;
        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source);

        foreach (var entity in entityList) // check the entity requirements against the player's current entities
        {
            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, eCantHaveEntities))
                return false;
            
            if (!canEndConstruction && Utility.CompareSourceToBitmask(entity.UnitEntityType, eMustHaveEntities))
                canEndConstruction = true;
        }

        // the required entity type was not found
        if (eMustHaveEntities != 0 && !canEndConstruction)
            return false;

        return true;
    }

    public virtual string GetDescription()
    {
        return Language.Get(sDescription);
    }

    public virtual float ActualHealth()
    {
        return 0;
    }

    public virtual float ActualArmor()
    {
        return 0;
    }

    public virtual float ActualDamage()
    {
        return 0;
    }

    public virtual float ActualArmorPen()
    {
        return 0;
    }

    public virtual float ActualAttackSpeed()
    {
        return 0;
    }

    public virtual float ActualRegenerationPerSecond()
    {
        return 0;
    }

    /// <summary>
    /// Each matching reduction multiplies the cost again, and the int cast truncates after every
    /// step. Example: 100 × 0.9 = 90, then × 0.9 = 81. A reduction matches an option when its masks
    /// overlap the option's types, or when both sides are 0.
    /// </summary>
    public virtual int ActualFoodCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        int cost = iFoodRequirement;

        foreach (var costReduction in source.CostReductionList)
        {
            if (Utility.CompareSourceToBitmask(costReduction.BuildingType, this.BuildingEntityType) || (costReduction.BuildingType == 0 && this.BuildingEntityType == 0))
                if (Utility.CompareSourceToBitmask(costReduction.UnitType, this.UnitEntityType) || (costReduction.UnitType == 0 && this.UnitEntityType == 0))
                    cost = (int)(cost * costReduction.FoodCostReduction);
        }

        return cost;
    }

    public virtual int ActualCrystalCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {       
        int cost = iCrystalRequirement;

        foreach (var costReduction in source.CostReductionList)
        {
            if (Utility.CompareSourceToBitmask(costReduction.BuildingType, this.BuildingEntityType) || (costReduction.BuildingType == 0 && this.BuildingEntityType == 0))
                if (Utility.CompareSourceToBitmask(costReduction.UnitType, this.UnitEntityType) || (costReduction.UnitType == 0 && this.UnitEntityType == 0))
                    cost = (int)(cost * costReduction.CrystalCostReduction);
        }

        return cost;
    }

    public virtual int ActualPopulationCost()
    {
        return iPopulationRequirement;
    }

    public virtual int ActualPowerCost(WarpartyPlayer source)
    {
        return iPowerCost;
    }

    public virtual int GetPowerCost()
    {
        return iPowerCost;
    }

    public virtual int GetFoodCost()
    {
        return iFoodRequirement;
    }

    public virtual int GetCrystalCost()
    {
        return iCrystalRequirement;
    }

    /// <summary>
    /// Returns only the required research not yet completed; an empty list means nothing is
    /// missing.
    /// </summary>
    public virtual List<ResearchContainer> GetMustHaveResearch(WarpartyPlayer source)
    {
        var localList = new List<ResearchContainer>();

        foreach (ResearchContainer researchContainer in aMustHaveResearchIdentifiers) // check which required research the player has not completed yet
            if (!source.oResearchComponent.HasCompletedResearch(researchContainer.sResearchID))
                localList.Add(researchContainer); // if so add that to a local list

        return localList;
    }

}
