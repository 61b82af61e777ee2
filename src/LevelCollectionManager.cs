/*
 * Keeps per-level registries of live entities and their components, indexed several ways so game
 * code can look them up without scanning the scene. AddEntity and RemoveEntity keep a flat entity
 * list, a unit list, per-owner and per-team lists and per-type component lists in step. Components
 * go through a reflection dispatch that builds a generic method for each concrete component type
 * and caches it, so every component is filed under its exact runtime type. Most getters return the
 * stored lists themselves and create empty ones on first request, so a caller holding a list sees
 * later additions. Removing an entity on the server also runs a loss check that can make its owner
 * surrender.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Reflection;

public class LevelCollectionManager
{
    /// <summary>
    /// Holds each registered entity once; AddEntity checks this list with Contains to ignore
    /// duplicates, which is a linear scan.
    /// </summary>
    public List<BaseEntity> aAllEntities = new List<BaseEntity>();
    /// <summary>
    /// The Entity_Unit subset of aAllEntities, with its own duplicate check in AddEntity.
    /// </summary>
    public List<Entity_Unit> aAllEntityUnits = new List<Entity_Unit>();

    /// <summary>
    /// Only entities that have an owner when added are entered here; a key may hold a null list,
    /// which AddEntity replaces.
    /// </summary>
    protected Dictionary<WarpartyPlayer, List<BaseEntity>> dicPlayerSortedEntities = new Dictionary<WarpartyPlayer, List<BaseEntity>>();
    protected Dictionary<WarpartyPlayer, List<Entity_Unit>> dicPlayerSortedUnits = new Dictionary<WarpartyPlayer, List<Entity_Unit>>();

    /// <summary>
    /// Lists are created lazily on the first entity of each team value.
    /// </summary>
    protected Dictionary<BaseEntity.EentityTeams, List<BaseEntity>> dicTeamSortedEntities = new Dictionary<BaseEntity.EentityTeams, List<BaseEntity>>();

    /// <summary>
    /// Keyed by a component's concrete runtime type, each value being a List of that exact type
    /// stored as object, so a component is listed under its own class only; asking GetAllComponents
    /// for a base class does not return components of its subclasses.
    /// </summary>
    protected Dictionary<Type, System.Object> dicSortedComponents = new Dictionary<Type, System.Object>();
    /// <summary>
    /// Same layout as dicSortedComponents, but only for components whose owner was null when they
    /// were added.
    /// </summary>
    protected Dictionary<Type, System.Object> dicNonOwnedSortedComponents = new Dictionary<Type, System.Object>();
    /// <summary>
    /// Two levels, type then owner, each leaf a List of that type; a component lands here or in
    /// dicNonOwnedSortedComponents, never both.
    /// </summary>
    protected Dictionary<Type, Dictionary<WarpartyPlayer, System.Object>> dicPlayerSortedComponents = new Dictionary<Type, Dictionary<WarpartyPlayer, System.Object>>();

    /// <summary>
    /// Caches AddComponentToListsGeneric closed over each concrete component type, so the by-name
    /// lookup and MakeGenericMethod run once per type.
    /// </summary>
    protected Dictionary<Type, MethodInfo> dicGenericAddComponentFunctionReferences = new Dictionary<Type, MethodInfo>();
    protected Dictionary<Type, MethodInfo> dicGenericRemoveComponentFunctionReferences = new Dictionary<Type, MethodInfo>();

	public LevelCollectionManager()
	{
	}

    /// <summary>
    /// Resolves through the current LevelGameState, so there is one manager per level state and
    /// null when no level state exists.
    /// </summary>
    public static LevelCollectionManager Instance
    {
        get
        {
            if (LevelGameState.Instance != null)
                return LevelGameState.Instance.LevelCollection;
            return null;
        }
    }

    /// <summary>
    /// Empties every index and both reflection caches; does nothing when no level state exists.
    /// </summary>
    public static void ClearAll()
    {
        if (Instance == null)
            return;
        Instance.aAllEntities.Clear();
        Instance.aAllEntityUnits.Clear();
        Instance.dicPlayerSortedEntities.Clear();
        Instance.dicPlayerSortedUnits.Clear();
        Instance.dicTeamSortedEntities.Clear();
        Instance.dicSortedComponents.Clear();
        Instance.dicNonOwnedSortedComponents.Clear();
        Instance.dicPlayerSortedComponents.Clear();
        Instance.dicGenericAddComponentFunctionReferences.Clear();
        Instance.dicGenericRemoveComponentFunctionReferences.Clear();
    }

    //entities
    public void AddEntity(BaseEntity entity)
    {
        // Null or already registered entities skip all indexing, but the UI refresh flags at the
        // end are still raised.
        if ((entity != null) && (!aAllEntities.Contains(entity)))
        {
            // handle rebuildable settlement immediately, so it doesn't cause instant victory
            if (entity.BuildingEntityType == BuildingEntityType.ET_Settlement && entity.GetComponent<EntityRebuildableComponent>() == null)
            {
                entity.GetOwner().ResetEndGameRevealTimer();
            }

			aAllEntities.Add(entity);

            if (!dicTeamSortedEntities.Keys.Contains(entity.eTeamSetting))
            {
                dicTeamSortedEntities[entity.eTeamSetting] = new List<BaseEntity>();
            }
            dicTeamSortedEntities[entity.eTeamSetting].Add(entity);

			// Each component is indexed under the owner the component itself reports, which is
			// read separately from the entity's owner.
			BaseEntityComponent[] aEntityComponents = entity.GetComponents<BaseEntityComponent>();
			foreach (BaseEntityComponent entityComponent in aEntityComponents)
			{
				AddComponentToLists(entityComponent);
			}

            if (entity.GetOwner() != null)
            {
                // A present key whose list is null is treated as missing and gets a fresh list.
                if ((!dicPlayerSortedEntities.Keys.Contains(entity.GetOwner())) || (dicPlayerSortedEntities[entity.GetOwner()]== null))
                {
                    dicPlayerSortedEntities[entity.GetOwner()] = new List<BaseEntity>();
                }
            dicPlayerSortedEntities[entity.GetOwner()].Add(entity);
            }

            Entity_Unit entityUnit = entity as Entity_Unit;
            if (entityUnit != null)
            {
				if (!aAllEntityUnits.Contains(entityUnit))
				{
					aAllEntityUnits.Add(entityUnit);

                    // Relies on Unity's implicit bool conversion, so a missing or destroyed owner
                    // skips the per-owner unit list.
                    if (entityUnit.GetOwner())
                    {
                        if ((!dicPlayerSortedUnits.Keys.Contains(entityUnit.GetOwner())) || (dicPlayerSortedUnits[entityUnit.GetOwner()] == null))
                        {
                            dicPlayerSortedUnits[entityUnit.GetOwner()] = new List<Entity_Unit>();
                        }
                        dicPlayerSortedUnits[entityUnit.GetOwner()].Add(entityUnit);
                    }
				}
            }
        }
        // Raised on every call, including ignored duplicates, so selection panels redraw.
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
    }

    public void RemoveEntity(BaseEntity entity)
    {
        if (entity.WasDestroyed == false) //one issue previously was an entity (farm) was in the grid but also found via dicPlayerSortedEntities - so removed from grid, but then the dicPlayerSortedEntities search also found it and removed it. Now set the WasDestroyed property so it doesn't search for the entity a 2nd time causing an exception
        {
            // Grid cell indices are the last recorded position truncated to int, then divided by
            // 5; x = 23.7 gives 23 / 5 = cell 4, z = 9.2 gives cell 1.
            int halfSizeGridX = ((int)entity.PreviousLocation.x / 5);
            int halfSizeGridZ = ((int)entity.PreviousLocation.z / 5);
            GridSystem.RemoveFromGrid(halfSizeGridX, halfSizeGridZ, entity);

            // Marking the entity destroyed makes any later RemoveEntity call for it skip the grid
            // removal.
            entity.WasDestroyed = true;
        }
        if (entity)
        {
            // The owner is read once and reused for every per-owner list and the loss check.
            WarpartyPlayer oOWner = entity.GetOwner();

            aAllEntities.Remove(entity);

            if (entity.BuildingEntityType == BuildingEntityType.ET_Settlement)
            {
                // The timer starts only when no other settlement is left.
                bool bOtherSettlementExists = false;
                // For an owner seen before this is the stored list; for an unseen owner an empty
                // list is created and stored, so the scan never hits a missing key.
                List<BaseEntity> ownerEntities = GetPlayerEntities(oOWner);
                foreach (BaseEntity oBaseEntity in ownerEntities)
                {
                    // The entity being removed is still in its owner's list here, since that list
                    // is only trimmed further down, so it must be excluded explicitly.
                    if (oBaseEntity != entity && oBaseEntity.BuildingEntityType == BuildingEntityType.ET_Settlement)
                    {
                        bOtherSettlementExists = true;
                        break;
                    }
                }

                if (! bOtherSettlementExists)
                {
                    oOWner.StartEndGameRevealTimer();
                }
            }

            // Each index removal is wrapped so a missing key only logs, and the removals after it
            // still run.
            try
            {
                dicTeamSortedEntities[entity.eTeamSetting].Remove(entity);
            }
            catch
            {
                Debug.Log("REMOVE ENTITY FAILED :: SortedTeams : ");
            }

            // Components leave their indexes through the same reflection dispatch used when they
            // were added.
            BaseEntityComponent[] aEntityComponents = entity.GetComponents<BaseEntityComponent>();
            foreach (BaseEntityComponent entityComponent in aEntityComponents)
            {
                RemoveComponent(entityComponent);
            }

            try
            {
                if (oOWner)
                    dicPlayerSortedEntities[oOWner].Remove(entity);
            }
            catch
            {
                Debug.Log("REMOVE ENTITY FAILED :: SortedEntities : ");
            }


            Entity_Unit entityUnit = entity as Entity_Unit;
            if (entityUnit)
            {
                aAllEntityUnits.Remove(entityUnit);
                try
                {
                    if (oOWner)
                        dicPlayerSortedUnits[oOWner].Remove(entityUnit);
                }
                catch
                {
                    Debug.Log("REMOVE ENTITY FAILED :: SortedUnits : ");
                }
            }

            // Runs only on the server, after the components are unindexed, so this entity's health
            // component no longer counts as a survivor.
            if (WarpartyNetworkBehaviour.isServer)
            {
                CheckForALossCondition(oOWner);
            }

            SelectionInfoUI.ShouldRefreshSelection = true; //a little late, but put this in to clean up display of units that die with more than one unit selected
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }
    }

    /// <summary>
    /// Touches only the entity, unit, team and owner lists, with unguarded lookups, so it expects
    /// the entity to have been added earlier under the same team and owner.
    /// </summary>
    public void RemoveEntityOnDisconnect(BaseEntity entity)
    {
        if (entity)
        {
            WarpartyPlayer oOWner = entity.GetOwner();

            aAllEntities.Remove(entity);

            dicTeamSortedEntities[entity.eTeamSetting].Remove(entity);

            if (oOWner)
                dicPlayerSortedEntities[entity.GetOwner()].Remove(entity);

            Entity_Unit entityUnit = entity as Entity_Unit;
            if (entityUnit)
            {
                aAllEntityUnits.Remove(entityUnit);
                if (oOWner)
                    dicPlayerSortedUnits[oOWner].Remove(entityUnit);
            }
        }
    }

    //components
    protected void AddComponentToLists(BaseEntityComponent comp)
    {
        // Dispatches to AddComponentToListsGeneric with T set to the runtime type, because the
        // typed lists need a T that this non-generic entry point does not have.
        Type compType = comp.GetType();

        MethodInfo genericAddComponentRef;
        if (dicGenericAddComponentFunctionReferences.TryGetValue(compType, out genericAddComponentRef))
        {
            genericAddComponentRef.Invoke(this, new object[] { comp, comp.GetOwner() });
            return;
        }

        // Found by name with NonPublic and Instance flags; if the method name no longer matched,
        // genericMethod would be null and components would silently go unindexed.
        MethodInfo genericMethod = typeof(LevelCollectionManager).GetMethod("AddComponentToListsGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
        if (genericMethod != null)
        {
            MethodInfo constructedGeneric = genericMethod.MakeGenericMethod(comp.GetType());
            if (constructedGeneric != null)
            {
                dicGenericAddComponentFunctionReferences[compType] = constructedGeneric;
                constructedGeneric.Invoke(this, new object[] { comp, comp.GetOwner() });
            }
        }
    }

    /// <summary>
    /// Every component goes into the all-components list and also into either the per-owner or the
    /// unowned list; none of the lists reject duplicates.
    /// </summary>
    protected void AddComponentToListsGeneric<T>(T component, WarpartyPlayer owner) where T : BaseEntityComponent
    {
        AddToSorted<T>(component);
        AddToPlayerSorted<T>(component, owner);
    }

    protected void AddToSorted<T>(T component) where T : BaseEntityComponent
    {
        // Linear scan of the type keys; the cast succeeds because every list stored under
        // typeof(T) is created as a List of T, here or in GetAllComponents.
        foreach (KeyValuePair<Type, object> entry in dicSortedComponents)
        {
            if (entry.Key == typeof(T))
            {
                (entry.Value as List<T>).Add(component);
                return;
            }
        }
        List<T> newList = new List<T>();
        newList.Add(component);
        dicSortedComponents[typeof(T)] = newList;
    }

    /// <summary>
    /// The owner's truthiness picks between the two-level owner map and the unowned map.
    /// </summary>
    protected void AddToPlayerSorted<T>(T component, WarpartyPlayer owner) where T : BaseEntityComponent
    {
        if(owner)
        {
            foreach (KeyValuePair<Type, Dictionary<WarpartyPlayer, System.Object>> entry in dicPlayerSortedComponents)
            {
                if (entry.Key == typeof(T))
                {
                    foreach (KeyValuePair<WarpartyPlayer, System.Object> entry2 in dicPlayerSortedComponents[typeof(T)])
                    {
                        if (entry2.Key == owner)
                        {
                            (entry2.Value as List<T>).Add(component);
                            return;
                        }
                    }
                    // component type exists, but not for the owner
                    List<T> newList = new List<T>();
                    newList.Add(component);
                    dicPlayerSortedComponents[typeof(T)][owner] = newList;
                    return;
                }
            }
            // first time encounting the component type
            List<T> newList2 = new List<T>();
            Dictionary<WarpartyPlayer, System.Object> unitEntries = new Dictionary<WarpartyPlayer, object>();
            newList2.Add(component);
            dicPlayerSortedComponents[typeof(T)] = unitEntries;
            dicPlayerSortedComponents[typeof(T)][owner] = newList2;
        }
        else
        {
            foreach (KeyValuePair<Type, System.Object> entry in dicNonOwnedSortedComponents)
            {
                if (entry.Key == typeof(T))
                {
                    (entry.Value as List<T>).Add(component);
                    return;
                }
            }
            List<T> newList = new List<T>();
            newList.Add(component);
            dicNonOwnedSortedComponents[typeof(T)] = newList;
        }
    }

    /// <summary>
    /// Returns the stored list, creating and storing an empty one for an unseen type, so a caller
    /// keeping the reference sees components added later.
    /// </summary>
    public List<T> GetAllComponents<T>() where T : BaseEntityComponent
    {
        foreach (KeyValuePair<Type, System.Object> entry in dicSortedComponents)
        {
            if (entry.Key == typeof(T))
                return (entry.Value as List<T>);
        }
        dicSortedComponents[typeof(T)] = new List<T>();

        return (dicSortedComponents[typeof(T)] as List<T>);
    }


    /// <summary>
    /// Mirrors AddComponentToLists, with its own cache of RemoveComponentGeneric per concrete type.
    /// </summary>
    protected void RemoveComponent(BaseEntityComponent comp)
    {
        Type compType = comp.GetType();

        MethodInfo genericRemoveComponentRef;
        if (dicGenericRemoveComponentFunctionReferences.TryGetValue(compType, out genericRemoveComponentRef))
        {
            genericRemoveComponentRef.Invoke(this, new object[] { comp });
            return;
        }

        MethodInfo genericMethod = typeof(LevelCollectionManager).GetMethod("RemoveComponentGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
        if (genericMethod != null)
        {
            MethodInfo constructedGeneric = genericMethod.MakeGenericMethod(comp.GetType());
            if (constructedGeneric != null)
            {
                dicGenericRemoveComponentFunctionReferences[compType] = constructedGeneric;
                constructedGeneric.Invoke(this, new object[] { comp });
            }
        }
    }

    /// <summary>
    /// Returns early when the type was never indexed; the owner list is found from the component's
    /// current owner, so that owner must match the one it was added under.
    /// </summary>
    protected void RemoveComponentGeneric<T>(T comp) where T : BaseEntityComponent
    {
        if (dicSortedComponents == null || !dicSortedComponents.ContainsKey(typeof(T)))
        {
            return;
        }
        (dicSortedComponents[typeof(T)] as List<T>).Remove(comp);
        // An owned component whose type has no owner map falls through to the unowned list
        // instead.
        if (comp.GetOwner() && dicPlayerSortedComponents.ContainsKey(typeof(T)))
        {
            (dicPlayerSortedComponents[typeof(T)][comp.GetOwner()] as List<T>).Remove(comp);
        }
        else
        {
            if (dicNonOwnedSortedComponents != null &&
                dicNonOwnedSortedComponents.ContainsKey(typeof(T)))
            {
                (dicNonOwnedSortedComponents[typeof(T)] as List<T>).Remove(comp);
            }
        }
    }

    /// <summary>
    /// The owner survives while at least one of their EntityHealthComponents reports health above
    /// 0; otherwise an owner carrying a HumanPlayer is made to surrender. Null owners and restarts
    /// skip the check.
    /// </summary>
    public void CheckForALossCondition(WarpartyPlayer owner)
    {
		if (owner == null || WarpartyPUNGameSettingsManager.Instance.IsRestarting)
		{
			return;
		}
        bool bFoundAnEntity = false;
        List<EntityHealthComponent> aOwnerEntities = GetAllComponentsOwnedBy<EntityHealthComponent>(owner);
        foreach (EntityHealthComponent comp in aOwnerEntities)
        {
            if (comp.GetHealth() > 0f)
            {
                bFoundAnEntity = true;
                break;
            }
        }
        //plyers who left early have null HumanPlayer, wich is also used for starting loss checks; also...the player was destroyed if null
        HumanPlayer oHumanPlayer = owner.GetComponent<HumanPlayer>();
        if (!bFoundAnEntity && oHumanPlayer != null)
        {
            oHumanPlayer.CmdSurrender();
        }
    }

    // Get
    public List<BaseEntity> GetPlayerEntities(WarpartyPlayer owner)
    {
        // Without an owner a fresh unstored list comes back, so adding to it changes nothing;
        // otherwise the stored list itself is returned, created empty on first request.
        if (!owner)
        {
            return new List<BaseEntity>();
        }
        
        List<BaseEntity> outList;
        if (dicPlayerSortedEntities.TryGetValue(owner, out outList))
        {
            return outList;
        }
        
        dicPlayerSortedEntities[owner] = new List<BaseEntity>();
        return dicPlayerSortedEntities[owner];
    }

    public List<Entity_Unit> GetPlayerUnits(WarpartyPlayer owner)
    {
        if (!owner)
        {
            return new List<Entity_Unit>();
        }
        
        List<Entity_Unit> outList;
        if (dicPlayerSortedUnits.TryGetValue(owner, out outList))
        {
            return outList;
        }
        
        dicPlayerSortedUnits[owner] = new List<Entity_Unit>();
        return dicPlayerSortedUnits[owner];
    }

    /// <summary>
    /// Returns the stored team list, creating an empty one for an unseen team.
    /// </summary>
    public List<BaseEntity> GetTeamEntities(BaseEntity.EentityTeams team)
    {
        List<BaseEntity> outList;
        if (dicTeamSortedEntities.TryGetValue(team, out outList))
        {
            return outList;
        }
        
        dicTeamSortedEntities[team] = new List<BaseEntity>();
        return dicTeamSortedEntities[team];
    }

    /// <summary>
    /// With one owner the stored list itself comes back, so changing it changes the index; with
    /// several, a new combined list; an empty array yields a new empty list.
    /// </summary>
    public List<T> GetAllComponentsOwnedBy<T>(WarpartyPlayer[] owners) where T : BaseEntityComponent
    {
        if (owners.Length == 1)
        {
            return GetAllComponentsOwnedBy<T>(owners[0]);
        }

        List<T> combinedList = new List<T>();

        foreach(WarpartyPlayer owner in owners)
        {
            combinedList.AddRange(GetAllComponentsOwnedBy<T>(owner));
        }

        return combinedList;
    }     

    /// <summary>
    /// A null owner reads the unowned map instead. Missing type or owner entries are created empty
    /// and stored, so a lookup can grow the maps.
    /// </summary>
    public List<T> GetAllComponentsOwnedBy<T>(WarpartyPlayer owner) where T : BaseEntityComponent
    {
        Dictionary<WarpartyPlayer, System.Object> foundEntries;
        if (owner)
        {
            System.Object returnComps;
            if (dicPlayerSortedComponents.TryGetValue(typeof(T), out foundEntries))
            {
                if (foundEntries.TryGetValue(owner, out returnComps))
                {
                    return (returnComps as List<T>);
                }

                dicPlayerSortedComponents[typeof(T)][owner] = new List<T>();
                return (dicPlayerSortedComponents[typeof(T)][owner] as List<T>);
            }
            else
            {
                dicPlayerSortedComponents[typeof(T)] = new Dictionary<WarpartyPlayer, object>();
                dicPlayerSortedComponents[typeof(T)][owner] = new List<T>();
                return (dicPlayerSortedComponents[typeof(T)][owner] as List<T>);
            }
        }

        System.Object comps;
        if (dicNonOwnedSortedComponents.TryGetValue(typeof(T), out comps))
        {
            return (comps as List<T>);
        }

        dicNonOwnedSortedComponents[typeof(T)] = new List<T>();

        return (dicNonOwnedSortedComponents[typeof(T)] as List<T>);

    }

    /// <summary>
    /// Always builds a new list of exact-type T components owned by anyone other than owner;
    /// unowned ones are appended only for a non-null owner, so a null owner gets just the owned
    /// components.
    /// </summary>
    public List<T> GetAllComponentsNotOwnedBy<T>(WarpartyPlayer owner) where T : BaseEntityComponent
    {
        List<T> returnList = new List<T>();

        foreach (KeyValuePair<Type, Dictionary<WarpartyPlayer, System.Object>> entry in dicPlayerSortedComponents)
        {
            if (entry.Key == typeof(T))
            {
                foreach (KeyValuePair<WarpartyPlayer, System.Object> entry2 in entry.Value)
                {
                    if (entry2.Key != owner)
                    {
                        returnList.AddRange((entry2.Value as List<T>));
                    }
                }
                break;
            }
        }

        if (owner)
        {
            foreach (KeyValuePair<Type, System.Object> entry in dicNonOwnedSortedComponents)
            {
                if (entry.Key == typeof(T))
                {
                    returnList.AddRange((entry.Value as List<T>));
                    break;
                }
            }
        }

        return returnList;
    }

 }
