/*
 * Drops meteors in timed waves around a target point: the server applies the damage wave by wave
 * while each client spawns matching meteor visuals. ActivateOnServer clears the hit list and runs
 * MeteorHasLanded. That coroutine waits 0.2 seconds, then for each WaveData entry waits its
 * DelayTime, calls HitUnitsWithMeteor, and finally requests deactivation. ActivateOnClients runs
 * SpawnMeteor with the same delays, so visuals and damage follow one schedule, with the server 0.2
 * seconds behind. UnitsPreviouslyHitList carries across the waves of one cast, so repeat victims
 * take scaled damage.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using PUN_RPC = Photon.Pun.PunRPC;


public class MeteorPower : Power
{
    /// <summary>
    /// Factor applied to an entity's damage when an earlier wave of the same cast already hit it; a
    /// value of 1 leaves repeat hits unchanged.
    /// </summary>
    public float DamageMultiplierOnDoubleHit;
    /// <summary>
    /// One wave: its delay after the previous wave, the damage and radius the server uses, and the
    /// count, scale and speed range of its visual meteors.
    /// </summary>
    [Serializable]
    public class MeteorWaveData
    {
        [SerializeField] public float MeteorSpeedMin;
        [SerializeField] public float MeteorSpeedMax;
        [SerializeField] public float Damage;
        [SerializeField] public float DelayTime;
        [SerializeField] public float MeteorRange;
        [SerializeField] public float MeteorScale;
        [SerializeField] public int AmountOfMeteorsToSpawn;
    }
    [SerializeField] public GameObject MeteorObject;
    
    public List<MeteorWaveData> WaveData = new List<MeteorWaveData>(); 
    
    public List<BaseEntity> UnitsPreviouslyHitList = new List<BaseEntity>();
    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        UnitsPreviouslyHitList.Clear();
        
        StartCoroutine(MeteorHasLanded(position));
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        
        // Meteors are drawn when this client sees the point or fog of war is off; otherwise they
        // still spawn, but their projectile child is hidden.
        var hasVision =
            position.IsPointVisibleForLocalPlayer() || !WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector.enabled;
        

        StartCoroutine(SpawnMeteor(position, hasVision));
    }

    private IEnumerator SpawnMeteor(Vector3 destination, bool hasVision)
    {
        for (var k = 0; k < WaveData.Count; k++)
        {
            yield return new WaitForSeconds(WaveData[k].DelayTime);
            for (var i = 0; i < WaveData[k].AmountOfMeteorsToSpawn; i++)
            {
                {
                    var angle = UnityEngine.Random.Range(0f, 360f);
                    // Random offset of up to PowerRange minus 2 in a random direction on the
                    // ground plane; for example, angle 90 and distance 5 moves the point 5 units
                    // along x and none along z.
                    var distance = UnityEngine.Random.Range(0, PowerRange- 2);
                    var calculatedPositionVector = destination;

                    calculatedPositionVector.x += distance * Mathf.Sin(angle * Mathf.Deg2Rad);
                    calculatedPositionVector.z += distance * Mathf.Cos(angle * Mathf.Deg2Rad);

                    Vector3 calculatedGroudPosition;
                    // The navmesh lookup's output becomes the ground target that the meteor is
                    // told to land on.
                    calculatedPositionVector.IsPointOnNavmesh(out calculatedGroudPosition);

                    var position = calculatedGroudPosition;

                    // Spawns 60 units above the landing point with an integer drift of -20 to 19
                    // units on x and z, so meteors arrive at an angle.
                    position.y += 60;
                    position.z += UnityEngine.Random.Range(-20, 20);
                    position.x += UnityEngine.Random.Range(-20, 20);
                    
                    var meteor =
                        Instantiate(MeteorObject.gameObject, position, MeteorObject
                            .transform.rotation);
                    
                    meteor.transform.localScale = new Vector3(WaveData[k].MeteorScale, WaveData[k].MeteorScale, WaveData[k].MeteorScale);
                    
                    var skill = meteor.GetComponent<MeteorSkill>();
                    // Each meteor gets its own speed, drawn between the wave's minimum and
                    // maximum.
                    skill.Initialize(calculatedGroudPosition, UnityEngine.Random.Range(WaveData[k].MeteorSpeedMin,WaveData[k].MeteorSpeedMax));
                    meteor.transform.Find("MeteorProjectile").gameObject.SetActive(hasVision);
                }
            }

            if (hasVision)
            {
                // Later waves replay the power sound at the target when it is visible; the first
                // wave gets no sound here.
                if (k > 0)
                {
                    EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None,
                        SoundDataCollection.SoundType.ST_Power, DinoType.DT_None, PowerType,
                        WarpartyPlayer.Local.GetFactionType(), false, destination, false, false);
                }
            }
        }
    }

    public IEnumerator MeteorHasLanded(Vector3 position)
    {
        if (isServer)
        {
            //so the sound from the meteor flaring up in the air plays first
            yield return new WaitForSeconds(0.2f);
            
            for (var i = 0; i < WaveData.Count; i++)
            {
                yield return new WaitForSeconds(WaveData[i].DelayTime);
                // With two waves of DelayTime 1 and 0.5, damage lands 1.2 and 1.7 seconds after
                // activation.
                HitUnitsWithMeteor(position, WaveData[i].Damage, WaveData[i].MeteorRange);
            }
        }
        
        // Ends the cast after the last wave; the resulting deactivation on clients starts the
        // cooldown.
        CmdDeactivate();
    }

    public void HitUnitsWithMeteor(Vector3 position, float damageToDeal, float range)
    {
        // Sweeps a sphere of the wave's radius downward without limit, filtered to entity
        // colliders, so it collects entities around and below the point.
        var hits = Physics.SphereCastAll(position, range , Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        if (SpreadOverUnitsWithinRange)
        {
            var entityList = new List<BaseEntity>();
        
            foreach (var hit in hits)
            {
                var entity = hit.collider.GetComponent<BaseEntity>();
                // Allies of the caster and entities without health are skipped.
                if (entity != null && entity.HasHealthComponent && !entity.IsAllied(_owner)) entityList.Add(entity);
            }

            foreach (var entity in entityList)
            {
                var damageToDealTemp = damageToDeal;

                if (UnitsPreviouslyHitList.Contains(entity))
                {
                    damageToDealTemp *= DamageMultiplierOnDoubleHit;
                }
                else
                {
                    UnitsPreviouslyHitList.Add(entity);
                }
                
                // The share is taken after the repeat multiplier; for example, 100 damage on 4
                // targets gives 25 each, and 37.5 for a repeat victim with multiplier 1.5. The
                // loop runs only when the list is non-empty, so the count is never zero.
                entity.HealthComponent.ChangeHealth(- (damageToDealTemp/entityList.Count), null, EDamageType.DT_Skill);
            }
        }
        else
        {
            foreach (var hit in hits)
            {
                var attackingEntity = hit.collider.GetComponent<BaseEntity>();
                if (attackingEntity != null && attackingEntity.HasHealthComponent && !attackingEntity.IsAllied(_owner))
                {
                    var damageToDealTemp = damageToDeal;
                
                    if (UnitsPreviouslyHitList.Contains(attackingEntity))
                    {
                        damageToDealTemp *= DamageMultiplierOnDoubleHit;
                
                    }
                    else
                    {
                        UnitsPreviouslyHitList.Add(attackingEntity);
                    }

                    // Villagers take half damage; for example, 40 becomes 20, or 30 for a repeat
                    // hit with multiplier 1.5.
                    if (attackingEntity.UnitEntityType ==  UnitEntityType.ET_Villager)
                    {
                        attackingEntity.HealthComponent.ChangeHealth(  - (damageToDealTemp/2), null, EDamageType.DT_Skill);
                    }
                    else
                    {
                        attackingEntity.HealthComponent.ChangeHealth( - damageToDealTemp, null, EDamageType.DT_Skill);
                    }
                }
            }
        }
    }
}
