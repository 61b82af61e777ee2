/*
 * While active, it spawns flame objects at random points within FlameRadius, moved onto the
 * navmesh, each lasting DurationOfFlames. Flames report the entities that enter and leave them.
 * Once per second, every registered entity loses DamagePerSecond health.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpecialChallenge_FireDuel : CampaignActionTrigger
{
    public bool IsActive = false;
    public float FlameRadius;
    public float TimeBetweenFlameSpawns;
    public float DurationOfFlames;
    public int DamagePerSecond;
    public SpecialChallenge_Flame FlameObject;
    public Vector3 ActualSpawnpoint;

    /// <summary>
    /// Both fields hold the Time.time at which the next flame spawn or damage tick becomes due.
    /// </summary>
    private float LastFlameSpawnedTime;
    private float LastDamageTick;

    private List<BaseEntity> _entitiesToDealDamageTo = new List<BaseEntity>();

    public override void ExecuteAction()
    {
        ToggleFire();
    }

    public void ToggleFire()
    {
        IsActive = !IsActive;
    }

    public void AddEntityToEntitiesToDamage(BaseEntity entity)
    {
        // An entity inside two overlapping flames is added twice and takes double damage. Remove
        // takes out one occurrence, so leaving one flame keeps the other's entry.
        _entitiesToDealDamageTo.Add(entity);
    }

    public void RemoveEntityToEntitiesToDamage(BaseEntity entity)
    {
        _entitiesToDealDamageTo.Remove(entity);
    }

    private void Update()
    {
        if (IsActive)
        {
            if (LastDamageTick < Time.time)
            {
                LastDamageTick = Time.time + 1f;

                // Destroyed entities compare equal to null and are pruned before damage is
                // applied.
                _entitiesToDealDamageTo.RemoveAll(e => e == null);

                foreach (BaseEntity entity in _entitiesToDealDamageTo)
                {
                    entity.HealthComponent.ChangeHealth(-DamagePerSecond, null, EDamageType.DT_Passive);
                }
            }

            if (LastFlameSpawnedTime < Time.time)
            {
                LastFlameSpawnedTime = Time.time + TimeBetweenFlameSpawns;

                // Uses polar sampling. For example, 90° at distance 4 moves the point 4 along x
                // and 0 along z.
                float randomDegrees = UnityEngine.Random.Range(0f, 360f);
                float randomDistance = UnityEngine.Random.Range(0f, FlameRadius);

                Vector3 pos = transform.position;

                pos.x += randomDistance * Mathf.Sin(randomDegrees * Mathf.Deg2Rad);
                pos.z += randomDistance * Mathf.Cos(randomDegrees * Mathf.Deg2Rad);

                Vector3 actualNearestPoint;

                // The return value is ignored, and the flame goes to whatever point is written to
                // actualNearestPoint.
                Utility.IsPointOnNavmesh(pos, out actualNearestPoint);

                SpecialChallenge_Flame flameObj = Instantiate(FlameObject, actualNearestPoint, FlameObject.transform.rotation);

                // The owner is set right after Instantiate, before the flame's trigger callbacks
                // can run in the physics step.
                flameObj.SetOwner(this);
                flameObj.SetLifeTime(DurationOfFlames);
            }
        }
    }
}
