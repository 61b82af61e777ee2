/*
 * Creates a vision-granting entity, loaded from a Resources prefab, at this trigger's position and
 * rotation, with an owner picked by GetOwner.
 */
using UnityEngine;

public class GiveVisionTrigger : CampaignActionTrigger
{
    // Spawning variables
    [Header("Spawn settings")]
    public MapEntitySpawner.EOwnerAssignType eOwnerAssignMethod = MapEntitySpawner.EOwnerAssignType.OAT_NoOwner;
    public int OwnerControllerId = -1;

    protected Vector3 vActualSpawnpoint = new Vector3();

    public GiveVisionTrigger() { }

    // Function to spawn a unit
    public override void ExecuteAction()
    {
        GameObject visionObject = Resources.Load("Prefabs/misc/CapturePoint/GrantVisionToShrine") as GameObject;
        Utility.CreateEntity(gameObject.transform.position, gameObject.transform.rotation, visionObject.GetComponent<BaseEntity>(), GetOwner(), null, true, true);
    }

    /// <summary>
    /// Returns the first game player whose playerControllerId equals OwnerControllerId, but only
    /// when OAT_PlayerOwner is selected; otherwise, or with no match, the entity is created
    /// ownerless.
    /// </summary>
    private WarpartyPlayer GetOwner()
    {
        if (eOwnerAssignMethod == MapEntitySpawner.EOwnerAssignType.OAT_PlayerOwner)
        {
            foreach (WarpartyPlayer warParty in WarpartyPlayer.AllGamePlayers)
            {
                if (warParty.playerControllerId == OwnerControllerId)
                {
                    return warParty;
                }
            }
        }

        return null;
    }
}
