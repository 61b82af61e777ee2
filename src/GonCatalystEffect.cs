/*
 * Registers this object with each food gather component owned by the same player that lies within
 * catalyst range when it starts. It unregisters from those that pass the same test when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;


public class GonCatalystEffect : MonoBehaviour
{
    public const int GON_CATALYST_RANGE = 15;

    private void Start()
    {
        List<EntityFoodGatherComponent> foodBuilderList = LevelCollectionManager.Instance.
            GetAllComponentsOwnedBy<EntityFoodGatherComponent>(GetComponent<BaseEntity>().GetOwner());
        foreach (var foodbuilder in foodBuilderList)
        {
            // A gatherer counts when its distance plus twice its radius is under 15: distance 10
            // with radius 2 gives 14 and registers, while radius 3 gives 16 and does not.
            if (Vector3.Distance(foodbuilder.transform.position, transform.position) + foodbuilder.oEntity.Radius*2 < GON_CATALYST_RANGE)
            {
                foodbuilder.CatalystsWithinRange.Add(this);
            }
        }
    }

    public void OnDestroy()
    {
        List<EntityFoodGatherComponent> foodBuilderList = LevelCollectionManager.Instance.
            GetAllComponentsOwnedBy<EntityFoodGatherComponent>(GetComponent<BaseEntity>().GetOwner());
        foreach (var foodbuilder in foodBuilderList)
        {
            // Removal repeats the distance test instead of tracking registrations, so it matches
            // Start only if neither object has moved. Null gatherers are skipped.
            if (foodbuilder && Vector3.Distance(foodbuilder.transform.position, transform.position) + foodbuilder.oEntity.Radius*2 < GON_CATALYST_RANGE)
            {
                foodbuilder.CatalystsWithinRange.Remove(this);
            }
        }
    }
}
