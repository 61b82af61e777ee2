/*
 * Unity event carrying a construction queue item, its change type and a flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnConstructionQueueChanged : UnityEvent<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem, QueueChangeType, bool>
{
}
