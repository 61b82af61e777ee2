/*
 * Strikes the owner's enemies in the power's radius with flat damage on the server. On clients it
 * plays a lightning bolt and, after a short delay, a ground crash. Damage is either the full
 * DamageAmountFlat to every enemy or that amount split evenly among them, depending on
 * SpreadOverUnitsWithinRange. The client coroutine ends by requesting deactivation, so the active
 * period closes after the crash delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThunderPower : Power
{
    [SerializeField]
    public GameObject ThunderObject;
    [SerializeField]
    public GameObject GroundCrashObject;
    [SerializeField]
    public bool UsePercentageDamage;
    [SerializeField]
    public float ThunderLifeTime = 1f;
    [SerializeField]
    public float DelayUntilThunderCrash = 0.1f;
    public float DamageAmountFlat = 350;

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        base.ActivateOnServer(position);

        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        if (SpreadOverUnitsWithinRange)
        {
            List<BaseEntity> enemiesInRange = new List<BaseEntity>();

            foreach (var hit in hits)
            {
                var unit = hit.collider.GetComponent<BaseEntity>();

                // Entities without health or allied with the owner are left out, so the split
                // counts only enemies that can be damaged.
                if (unit && unit.HasHealthComponent && !unit.IsAllied(_owner))
                {
                    enemiesInRange.Add(unit);
                }
            }

            foreach (var enemy in enemiesInRange)
            {
                // With 350 damage and 4 enemies, each one loses 87.5. An empty list skips this
                // loop, so the divisor is never 0 here.
                enemy.HealthComponent.ChangeHealth(-(DamageAmountFlat / (enemiesInRange.Count)), null, EDamageType.DT_Skill, true);
            }
        }
        else
        {
            foreach (var hit in hits)
            {
                var unit = hit.collider.GetComponent<BaseEntity>();

                if (unit != null)
                {
                    if (unit.HasHealthComponent && !unit.IsAllied(_owner))
                    {
                        // Without spreading, every enemy in range takes the full amount, so more
                        // targets means more total damage.
                        unit.HealthComponent.ChangeHealth(-DamageAmountFlat, null, EDamageType.DT_Skill, true);
                    }
                }
            }
        }
       
    }

    //Activate on all clients
    protected override void ActivateOnClients(Vector3 position)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }

        base.ActivateOnClients(position);

        // The bolt is also shown whenever the local player's fog-of-war projector is disabled,
        // regardless of visibility.
        if (Utility.IsPointVisibleForLocalPlayer(position,PowerRange) || !WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector.enabled)
        {
            Destroy(Instantiate(ThunderObject.gameObject, position, ThunderObject.transform.rotation), ThunderLifeTime);
        }

        StartCoroutine(CreateCrash(position));
       
    }

    private IEnumerator CreateCrash(Vector3 pos)
    {
        yield return new WaitForSeconds(DelayUntilThunderCrash);

        if (Utility.IsPointVisibleForLocalPlayer(pos, PowerRange))
        {
            // The crash effect is destroyed after 10 seconds, independent of ThunderLifeTime.
            Destroy(Instantiate(GroundCrashObject.gameObject, pos, GroundCrashObject.transform.rotation), 10);
        }

        CmdDeactivate();
    }
}
