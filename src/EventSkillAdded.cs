/*
 * Raised with the added skill and its collection when a skill registers.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EventSkillAdded : UnityEvent<BaseSkill, EntitySkillCollectionComponent>
{
}
