/*
 * A flame area spawned by SpecialChallenge_FireDuel. Entities with health that enter its trigger
 * are registered with the owner for damage and unregistered when they leave. On expiry, the flame
 * unregisters every entity it still tracks and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialChallenge_Flame : MonoBehaviour
{
    /// <summary>
    /// Holds the absolute Time.time of expiry, not a duration.
    /// </summary>
    private float LifeTime;
    private SpecialChallenge_FireDuel _owner;
    private List<BaseEntity> _entitiesTriggered = new List<BaseEntity>();

    public void SetOwner(SpecialChallenge_FireDuel owner)
    {
        _owner = owner;
    }

    public void SetLifeTime(float lifeTIme)
    {
        LifeTime = Time.time + lifeTIme;
    }

    private void Update()
    {
        if(LifeTime < Time.time)
        {
            // Removes one registration per tracked entry, so overlapping flames keep their own
            // registrations.
            foreach(BaseEntity entity in _entitiesTriggered)
            {
                _owner.RemoveEntityToEntitiesToDamage(entity);                
            }

            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        BaseEntity triggerEntity = other.GetComponent<BaseEntity>();

        if(triggerEntity && triggerEntity.HasHealthComponent)
        {
            // Each entry here is paired with exactly one registration in the owner.
            _entitiesTriggered.Add(triggerEntity);
            _owner.AddEntityToEntitiesToDamage(triggerEntity);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        BaseEntity triggerEntity = other.GetComponent<BaseEntity>();

        if (triggerEntity && triggerEntity.HasHealthComponent)
        {
            _entitiesTriggered.Remove(triggerEntity);
            _owner.RemoveEntityToEntitiesToDamage(triggerEntity);
        }
    }
}
