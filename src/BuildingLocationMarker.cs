/*
 * Marks a planned building site in the level. Init records the range, owner, building, queue id
 * and villager, adds a capsule collider sized from the building entity's radius, and subscribes so
 * the marker destroys itself when its owner dies. Start adds the marker to LevelGameState's
 * aLocalBuildLocations and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingLocationMarker : MonoBehaviour {

	float m_fRange;
	public float fRange { get { return m_fRange; } set { m_fRange = value; } }


	public int RandomQueueItemId;
	public ConstructionAbility_Building LinkedBuilding;
	public EntityAIBehaviourVillager LinkedVillager;
	public void Init(float range, BaseEntity owner, ConstructionAbility_Building building,int posInQueue, EntityAIBehaviourVillager villager)
	{
		fRange = range;
		if(owner)
		{
			owner.EventOnDeath.AddListener(OnOwnerDeath);
			Owner = owner;
		}
		LinkedBuilding = building;
        CapsuleCollider csBox = gameObject.AddComponent<CapsuleCollider>();
		csBox.radius = building.BuildingToConstruct.oEntity.CalculateRadius();
		RandomQueueItemId = posInQueue;
        LinkedVillager = villager;

    }
    void OnOwnerDeath(BaseEntity source, BaseEntity killer)
    {
        Destroy(gameObject);

    }

    public BaseEntity Owner;

    void Start () {
		LevelGameState.Instance.aLocalBuildLocations.Add (this);
	}
	void OnDestroy()
	{
		LevelGameState.Instance.aLocalBuildLocations.Remove (this);
		// Owner is only set when Init received one, so unsubscribing is guarded.
		if(Owner)
			Owner.EventOnDeath.RemoveListener(OnOwnerDeath);
	}

}
