/*
 * Serializable UnityEvent with two BaseEntity arguments, which listeners can be assigned to in the
 * Unity inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class EventDeathContainer : UnityEvent<BaseEntity, BaseEntity>
{
}
