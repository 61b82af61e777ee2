/*
 * Spawns oObjectToSpawnOnDeath at the effect's entity, or at the trigger's source when
 * bUseKillerPositionAndRotation is set, shifted by a position offset and a rotation offset.
 * Prefabs with a BaseEntity are created as entities owned by the effect entity's owner, and
 * anything else goes through PUN instantiation.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EntityEffectCreateObjectActionComponent : EntityEffectActionComponent
{
    [Header("Object spawn settings")]
    public GameObject oObjectToSpawnOnDeath;
    public bool bUseKillerPositionAndRotation;
    public Vector3 vPositionOffset = Vector3.zero;
    public Quaternion rotationOffset = Quaternion.identity;

    #region EntityEffectActionComponent Implementation
    public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        Vector3 vPosition = bUseKillerPositionAndRotation ? trigger.oSource.transform.position : oEntity.transform.position;
        // The offset is added on world axes, so an entity at (10, 0, 4) with offset (0, 2, 0)
        // spawns at (10, 2, 4).
        vPosition += vPositionOffset;

        Quaternion qRotation = bUseKillerPositionAndRotation ? trigger.oSource.transform.rotation : oEntity.transform.rotation;
        // Multiplying on the right applies rotationOffset in the chosen transform's local frame.
        qRotation *= rotationOffset;

        if(oObjectToSpawnOnDeath.GetComponent<BaseEntity>() != null)
        {
            Utility.CreateEntity<BaseEntity>(vPosition, qRotation, oObjectToSpawnOnDeath.GetComponent<BaseEntity>(), oEntity.GetOwner());
        } 
        else
        {
            WarpartyPUNUtility.PUNInstantiate(oObjectToSpawnOnDeath, vPosition, qRotation);
        }
    }
    #endregion
}
