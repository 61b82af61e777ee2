/*
 * Handles the client side of construction: it starts a construction ability on one or several
 * selected entities, lets the player place a building with a construction marker, and sends the
 * placement as a network command. Each request goes from a public Send or Attempt method, through
 * a Cmd wrapper that passes a method name and arguments to Command, into a PunRPC handler. The
 * handler resolves the ability and queues it on the target's construction queue. oLastAbilityUsed
 * and oLastCollectionUsed are shared between these steps, so a building placement depends on an
 * earlier construction command having set them. vBuildingObjectPosition is streamed through Photon
 * serialization and polled by MoveToLocation.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Handles innitiation of construction abilities on the client.
/// </summary>
[RequireComponent(typeof(WarpartyPlayer))]
public class PlayerConstructionAbilityManagerComponent : WarpartyNetworkBehaviour
{
    /// <summary>
    /// Kinds of ability. Only AT_BuildingConstruction is checked in this class: it opens marker
    /// placement instead of being queued straight away.
    /// </summary>
    public enum AbilityType
    {
        AT_UnitConstruction,
        AT_BuildingConstruction,
        AT_SkillActivation,
        AT_Research,
        AT_Other,
        AT_Upgrade
    }

    WarpartyPlayer m_oPlayer;
    /// <summary>
    /// Building found by MoveToLocation whose position matches vBuildingObjectPosition; it is the
    /// target villagers are sent to.
    /// </summary>
    GameObject oTargetBuildingObject;
    [HideInInspector]
    public GameObject oConstructionMarker { get; protected set; }
    [HideInInspector]
    public BaseConstructionAbility oLastAbilityUsed { get; protected set; }
    /// <summary>
    /// Collection whose queue receives the building. PUNCmdfinishBuilding can switch it to a Sage
    /// villager's own collection.
    /// </summary>
    public EntityConstructionAbilityCollectionComponent oLastCollectionUsed { get; protected set; }
    /// <summary>
    /// Loads WarpartyPlayer on first access and caches it; RequireComponent makes sure the
    /// component is present.
    /// </summary>
    public WarpartyPlayer oPlayer
    {
        get
        {
            if (m_oPlayer == null)
            {
                m_oPlayer = GetComponent<WarpartyPlayer>();
            }
            return m_oPlayer;
        }
    }

    /// <summary>
    /// Position synchronized by OnPhotonSerializeView. MoveToLocation waits until it is non-zero,
    /// so Vector3.zero means "not set yet".
    /// </summary>
    public Vector3 vBuildingObjectPosition = Vector3.zero;
    Vector3 vMoveToLocation = Vector3.zero;

    public void SetLastColUse(EntityConstructionAbilityCollectionComponent last)
    {
        oLastCollectionUsed = last;
    }

    /// <summary>
    /// The base data is written and read first, then this vector. The writer's SendNext order and
    /// the reader's ReceiveNext order must match, or the stream values end up in the wrong fields.
    /// </summary>
    public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if(stream.IsWriting)
        {
            stream.SendNext(vBuildingObjectPosition);
        }
        if(stream.IsReading)
        {
            vBuildingObjectPosition = (Vector3)stream.ReceiveNext();
        }

    }

    #region standard

    /// <summary>
    /// Single-target path. It resets the placement state, records the ability and the target's
    /// collection, and sends the command when there is a target. A building ability also opens the
    /// marker so the player can place it; that building is queued later by AttemptToFinishBuilding,
    /// not by PUNCmdConstruction.
    /// </summary>
    public void SendConstructionCommand(BaseConstructionAbility ability, BaseEntity targetEntity, string sIdentifier)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call SendConstructionCommand on a non-client");
            return;
        }

        oTargetBuildingObject = null;
        vBuildingObjectPosition = Vector3.zero;
        vMoveToLocation = Vector3.zero;
        oLastAbilityUsed = ability;
        oLastCollectionUsed = targetEntity != null ? targetEntity.AbilityCollection : null;
        if (targetEntity != null)
        {
            // Position and rotation are zero or identity here. Non-building abilities do not need
            // a world location at this step.
            CmdConstruction(targetEntity.gameObject, Vector3.zero, Quaternion.identity, sIdentifier);
        }
        if (ability.GetAbilityType() == AbilityType.AT_BuildingConstruction)
        {
            ToggleConstruction(ability as ConstructionAbility_Building, targetEntity);
        }

    }

    /// <summary>
    /// The method name string must match the PunRPC method below, so renaming one means renaming
    /// the other.
    /// </summary>
    void CmdConstruction(GameObject obj, Vector3 vWorldspacePosition, Quaternion rWorldRotation, string sIdentifier)
    {
        Command("PUNCmdConstruction", new object[] { obj, vWorldspacePosition, rWorldRotation, sIdentifier });
    }

    [PunRPC]
    protected void PUNCmdConstruction(GameObject obj, Vector3 vWorldspacePosition, Quaternion rWorldRotation, string sIdentifier)
    {
        // Invalid targets are dropped silently: a destroyed object, or one without a construction
        // collection.
        if (obj == null) return;
        EntityConstructionAbilityCollectionComponent constructionCollection = obj.GetComponent<EntityConstructionAbilityCollectionComponent>();
        if (constructionCollection == null) return;

        // Any marker left from an earlier placement is removed before the new ability takes over.
        if (oConstructionMarker != null)
        {
            ClearConstruction();
        }
        oLastCollectionUsed = constructionCollection;
        // The ability is looked up on the receiving side from the identifier string, rather than
        // sent as an object.
        oLastAbilityUsed = constructionCollection.ReceiveConstructionCommand(sIdentifier);

        bool bVillagerBegun;
        // Add the skill to the server constructionqueue
        if (oLastAbilityUsed != null && oLastAbilityUsed.CanStartConstruction(oPlayer, constructionCollection.oEntity, out bVillagerBegun)
            && oLastAbilityUsed.GetAbilityType() != AbilityType.AT_BuildingConstruction && isServer)
        {
            constructionCollection.AddToConstructionQueue(oLastAbilityUsed, vWorldspacePosition, rWorldRotation, true, UnityEngine.Random.Range(0, int.MaxValue));
        }
    }
    #endregion

    #region multiselected
    /// <summary>
    /// Multi-select version. The first array element stands for the selection locally, both for
    /// oLastCollectionUsed and as the marker's build source. The receiving side picks its own
    /// target with LowestQueuedBuildingInSelected.
    /// </summary>
    public void SendConstructionCommand(BaseConstructionAbility ability, GameObject[] targetEntities, string sIdentifier)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call SendConstructionCommand on a non-client");
            return;
        }
        oTargetBuildingObject = null;
        vBuildingObjectPosition = Vector3.zero;
        vMoveToLocation = Vector3.zero;
        oLastAbilityUsed = ability;
        
        oLastCollectionUsed = targetEntities[0].GetComponent<EntityConstructionAbilityCollectionComponent>();
        CmdMultipleConstruction(targetEntities, Vector3.zero, Quaternion.identity, sIdentifier);
        if (ability.GetAbilityType() == AbilityType.AT_BuildingConstruction)
        {
            ToggleConstruction(ability as ConstructionAbility_Building, targetEntities[0].GetComponent<BaseEntity>());
        }
    }

    void CmdMultipleConstruction(GameObject[] objects, Vector3 vWorldspacePosition, Quaternion rWorldRotation, string sIdentifier)
    {
        Command("PUNCmdMultipleConstruction", new object[] { objects, vWorldspacePosition, rWorldRotation, sIdentifier });
    }

    [PunRPC]
    protected void PUNCmdMultipleConstruction(GameObject[] objects, Vector3 vWorldspacePosition, Quaternion rWorldRotation, string sIdentifier)
    {
        // A null or empty array ends the call. Null entries are skipped when the BaseEntity list
        // is built.
        if (objects == null || objects.Length < 1) return;
        List<BaseEntity> baseEntityList = new List<BaseEntity>();
        foreach (GameObject obj in objects)
        {
            if (obj != null)
            {
                baseEntityList.Add(obj.GetComponent<BaseEntity>());
            }
        }

        // The order goes to the selected entity with the shortest queue, which spreads repeated
        // orders across the selection.
        BaseEntity entity = LowestQueuedBuildingInSelected(baseEntityList);
        if(entity != null)
        {
            EntityConstructionAbilityCollectionComponent constructionCollection = entity.AbilityCollection;
            if (constructionCollection == null) return;
            if (oConstructionMarker != null)
            {
                ClearConstruction();
            }
            oLastCollectionUsed = constructionCollection;
            // From this point the steps match PUNCmdConstruction for the chosen entity.
            oLastAbilityUsed = constructionCollection.ReceiveConstructionCommand(sIdentifier);

            bool bVillagerBegun;
            // Add the skill to the server constructionqueue
            if (oLastAbilityUsed != null && oLastAbilityUsed.CanStartConstruction(oPlayer, constructionCollection.oEntity, out bVillagerBegun)
                && oLastAbilityUsed.GetAbilityType() != AbilityType.AT_BuildingConstruction && isServer)
            {
                constructionCollection.AddToConstructionQueue(oLastAbilityUsed, vWorldspacePosition, rWorldRotation, true, UnityEngine.Random.Range(0, int.MaxValue));
            }
        }
    }

    /// <summary>
    /// Strict greater-than keeps the first entity on ties. For example, queue lengths [2, 0, 0]
    /// give index 1. A null or empty list returns null.
    /// </summary>
    BaseEntity LowestQueuedBuildingInSelected(List<BaseEntity> baseEntityList)
    {
        BaseEntity lowest = null;
        int lowestCount = int.MaxValue;
        if (baseEntityList != null)
        {
            for (int i = 0; i < baseEntityList.Count; i++)
            {
                BaseEntity entity = baseEntityList[i];
                if (lowestCount > entity.AbilityCollection.aConstructionqueue.Count)
                {
                    lowest = entity;
                    lowestCount = entity.AbilityCollection.aConstructionqueue.Count;
                }
            }
        }

        if (lowest != null)
        {
            return lowest;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Re-invokes itself every 0.01 seconds until vBuildingObjectPosition is non-zero. It then
    /// looks for the building at exactly that position, using Vector3 equality, and takes only its
    /// x and z; y stays as reset by SendConstructionCommand.
    /// </summary>
    public void MoveToLocation()
    {
        if (vBuildingObjectPosition == Vector3.zero)
        {
            Invoke("MoveToLocation", 0.01f);
            return;
        }
        foreach(EntityBuildingComponent building in GameObject.FindObjectsOfType<EntityBuildingComponent>())
        {
            if(building.transform.position == vBuildingObjectPosition)
            {
                oTargetBuildingObject = building.gameObject;
                vMoveToLocation.x = oTargetBuildingObject.transform.position.x;
                vMoveToLocation.z = oTargetBuildingObject.transform.position.z;
                break;
            }
        }

        // Collects selected villagers owned by this HumanPlayer. distSpeed ends up holding the
        // slowest speed among them.
        List<GameObject> vSelectedUnits = new List<GameObject>();
        HumanPlayer tOwner = GetComponent<HumanPlayer>();
        {
            float distSpeed = Mathf.Infinity;
            foreach (BaseEntity entity in GetComponent<WarpartyPlayer>().oSelected)
            {
                EntityAIBehaviourVillager unit = entity.GetComponent<EntityAIBehaviourVillager>();
                if (unit && tOwner && unit.GetOwner() && unit.GetOwner() == tOwner)
                {
                    vSelectedUnits.Add(unit.gameObject);
                    if (unit.oEntity.MovementSpeed < distSpeed)
                    {
                        distSpeed = unit.oEntity.MovementSpeed;
                    }
                }
            }

            // An order is sent only when villagers were found and a building matched. The
            // villagers are given the building as the target object.
            if (vSelectedUnits.Count > 0 && oTargetBuildingObject != null)
            {
                tOwner.CmdSendMouseInputToSelected(vMoveToLocation, false, false, false, false, vSelectedUnits.ToArray(), oTargetBuildingObject.gameObject);
            }
        }
    }

    /// <summary>
    /// Requires oConstructionMarker to exist, so it is meant to run while ToggleConstruction has a
    /// marker open. A valid position sends the placement; an invalid one only gives feedback.
    /// </summary>
    public void AttemptToFinishBuilding(GameObject[] entities)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call AttemptToFinishBuilding on a non-client");
            return; 
        }

        if (oConstructionMarker.GetComponent<ConstructionMarker>().bHasValidPosition)
        {
            // Check conditions if we can make a house.
            ConstructionAbility_Building oAbility = oConstructionMarker.GetComponent<ConstructionMarker>().oAbility;
            // Houses have a fixed limit of 12 instead of the ability's MaxAmountOfBuildings.
            if(oAbility.BuildingToConstruct.oEntity.BuildingEntityType == BuildingEntityType.ET_House)
            {
                // Find how many houses the player has and how many the player is building and check against max amount.
                // (Also, we're checking how much is already queued so you cannot queue up infinite amounts)
                int amount = 0;
                // Several villagers can share one queue item, so constructionsCounted makes sure
                // each queued house is counted once. For example, 10 built houses plus 2 distinct
                // queued houses give amount 12, which triggers the alert.
                List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> constructionsCounted = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
                foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(oPlayer))
                {
                    if(entity.BuildingEntityType == BuildingEntityType.ET_House)
                    {
                        amount++;
                    }
                    if (entity.UnitEntityType == UnitEntityType.ET_Villager)
                    {
                        if (entity.AbilityCollection.aConstructionqueue.Count > 0)
                        {
                            foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem item in entity.AbilityCollection.aConstructionqueue)
                            {
                                if (!constructionsCounted.Contains(item))
                                {
                                    if (item.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_House)
                                    {
                                        amount++;
                                        constructionsCounted.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
                if (amount >= 12)
                {
                    AlertManager.Instance.ShowAlert(AlertManager.AlertType.MaxAmountOfHousesReached);
                    EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_MaxAmountBuild, DinoType.DT_None, PowerType.PT_None, oPlayer.GetFactionType());
                }
            }

            // Holding SequenceCommand sends bAddToQueue true and keeps the marker open, so more
            // copies can be placed. Without it, the marker is cleared after one placement.
            CmdfinishBuilding(entities, oConstructionMarker.transform.position, oConstructionMarker.transform.rotation, InputController.Instance.GetButton("SequenceCommand", false));
            if (!InputController.Instance.GetButton("SequenceCommand", false))
            {
                ClearConstruction();
            }
        }
        else
        {
            // Check conditions if we can make a building.
            ConstructionMarker marker = oConstructionMarker.GetComponent<ConstructionMarker>();
            ConstructionAbility_Building oAbility = marker.oAbility;
            // A value of zero or below means no limit, and the count is skipped.
            int maxAmount = oAbility.MaxAmountOfBuildings;
            if (maxAmount > 0)
            {
                // Find how many buildings the player has and how many the player is building and check against max amount.
                // (Also, we're checking how much is already queued so you cannot queue up infinite amounts)
                int amount = 0;
                List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> constructionsCounted = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
                foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(oPlayer))
                {
                    if (entity.BuildingEntityType == oAbility.BuildingToConstruct.oEntity.BuildingEntityType)
                    {
                        amount++;
                    }
                    if (entity.UnitEntityType == UnitEntityType.ET_Villager)
                    {
                        if (entity.AbilityCollection.aConstructionqueue.Count > 0)
                        {
                            foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem item in entity.AbilityCollection.aConstructionqueue)
                            {
                                if (!constructionsCounted.Contains(item))
                                {
                                    if (item.oConstrucionAbilityTarget.BuildingEntityType == oAbility.BuildingToConstruct.oEntity.BuildingEntityType)
                                    {
                                        constructionsCounted.Add(item);
                                        amount++;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reaching the limit shows an alert, plays a sound and ends the method before the
                // placement feedback below.
                if (maxAmount <= amount)
                {
                    AlertManager.Instance.ShowAlert(AlertManager.AlertType.MaxAmountConstructed);
                    EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_MaxAmountBuild, DinoType.DT_None, PowerType.PT_None, oPlayer.GetFactionType());
                    return;
                }
            }
            
            // The result of the marker's CanStartConstruction picks the feedback: true gives the
            // location alert, false the resources alert. The far-off vector is passed as the alert
            // position.
            if(marker.CanStartConstruction())
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertType.CannotBuildOnLocation, new Vector3(-10000, -10000, -10000));
                EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_CannotBuild, DinoType.DT_None, PowerType.PT_None, oPlayer.GetFactionType());
            }
            else
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertType.NeedMoreResources, new Vector3(-10000, -10000, -10000));
                EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_NotEnoughResources, DinoType.DT_None, PowerType.PT_None, oPlayer.GetFactionType());
            }
        }

        
    }

    /// <summary>
    /// The name string must match PUNCmdfinishBuilding.
    /// </summary>
    void CmdfinishBuilding(GameObject[] entities, Vector3 position, Quaternion rotation, bool bAddToQueue)
    {
        Command("PUNCmdfinishBuilding", new object[] { entities, position, rotation, bAddToQueue });
    }

    [PunRPC]
    protected void PUNCmdfinishBuilding(GameObject[] entities, Vector3 position, Quaternion rotation, bool bAddToQueue)
    {
        // Relies on oLastAbilityUsed having been set on this side by an earlier construction
        // command; if it is not a building ability, the call does nothing.
        ConstructionAbility_Building constructionBuildingAbility = oLastAbilityUsed as ConstructionAbility_Building;
        if (constructionBuildingAbility == null) return;
        
        // A plain click replaces queued items of the same ability type, while a sequenced click
        // appends. Sage players never clear here.
        if(!bAddToQueue && oPlayer.GetFactionType() != FactionType.FT_Sage)
        {
            oLastCollectionUsed.ClearConstructionQueue(constructionBuildingAbility.GetAbilityType());
        }

        List<EntityAIBehaviourVillager> constructors = new List<EntityAIBehaviourVillager>();
        foreach (GameObject entity in entities)
        {
            if (!entity)
                continue;

            EntityAIBehaviourVillager villager = entity.GetComponent<EntityAIBehaviourVillager>();
            if (villager)
            {
                // A Sage building is given to one villager only: the first Sage villager with an
                // empty queue. Its own collection then becomes the queue target. Busy Sage
                // villagers are passed over.
                if (villager.oEntity.FactionType == FactionType.FT_Sage)
                {
                    if (villager.oEntity.AbilityCollection.aConstructionqueue.Count == 0)
                    {
                        oLastCollectionUsed = villager.oEntity.AbilityCollection;
                        constructors.Add(villager);
                        break;
                    }
                }
                else
                {
                    constructors.Add(villager);
                }
            }
        }

        // adds unit construction ability to unit
        if (constructors.Count > 0)
        {
            // All gathered villagers are passed as constructors of the single queue entry. If none
            // were gathered, nothing is queued.
            oLastCollectionUsed.AddToConstructionQueue(oLastAbilityUsed, position, rotation, bAddToQueue, UnityEngine.Random.Range(0, int.MaxValue), constructors.ToArray());
        }
    }

    /// <summary>
    /// Toggles ability constructions.
    /// </summary>
    protected void ToggleConstruction(ConstructionAbility_Building constructionAbilityBuilding, BaseEntity buildSource)
    {
        // A non-null ability replaces any existing marker. The marker is configured with its
        // references, ability and build source before Init is called. A null ability tears the
        // marker down and returns input to the none state.
        if (constructionAbilityBuilding != null)
        {
            if (oConstructionMarker != null)
            {
                Destroy(oConstructionMarker);
            }

            // The flag is set on WarpartyPlayer.Local, while the input state is set on this
            // component's own player.
            WarpartyPlayer.Local.IsConstructing = true;
            
            // Start construction
            oPlayer.eCurrentInputState = WarpartyPlayer.EInputState.inputState_Constructing;
            // Start visualising construction
            oConstructionMarker = new GameObject("construction marker");

            ConstructionMarker marker = oConstructionMarker.AddComponent<ConstructionMarker>();
            marker.SetConstructionReferences(constructionAbilityBuilding.BuildingToConstruct);
            marker.oAbility = constructionAbilityBuilding;
            marker.entityBuildCommandSource = buildSource == null ? null : buildSource.AbilityCollection;
            marker.Init();
        }
        else
        {
            if (oConstructionMarker != null)
            {
                Destroy(oConstructionMarker);
            }

            WarpartyPlayer.Local.IsConstructing = false;
            oPlayer.eCurrentInputState = WarpartyPlayer.EInputState.inputState_None;
        }
    }

    /// <summary>
    /// Stops the active construction.
    /// </summary>
    public void ClearConstruction()
    {
        ToggleConstruction(null, null);
    }

    /// <summary>
    /// Sends the queue entry index and refund flag by name to the PunRPC below.
    /// </summary>
    public void CmdRequestConstructionRemoval(GameObject go, int index, bool bRefund)
    {
        Command("PUNCmdRequestConstructionRemoval", new object[] { go, index, bRefund });
    }
    [PunRPC]
    public void PUNCmdRequestConstructionRemoval(GameObject go, int index, bool bRefund)
    {
        // A missing object or collection is logged and ignored. Otherwise the index and refund
        // flag go to RemoveFromConstructionQueue unchanged.
        if (go == null)
        {
            Debug.LogWarning("go == null");
            return;
        }
        EntityConstructionAbilityCollectionComponent constructionCollection = go.GetComponent<EntityConstructionAbilityCollectionComponent>();
        if (constructionCollection == null)
        {
            Debug.LogWarning("constructionCollection == null");
            return;
        }
        constructionCollection.RemoveFromConstructionQueue(index, bRefund);
    }
}
