/*
 * Serializable UnityEvent that passes a BaseEntity and an EntityEffect to its listeners.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EventRemoveEffectContainer : UnityEvent<BaseEntity, EntityEffect>
{
}
