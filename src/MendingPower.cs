/*
 * A one-shot heal. On activation the server raises the health of the caster's own entities in an
 * area by HealingPercentage of their maximum. Clients spawn a visual that lasts EffectDuration,
 * separate from ActiveTime.
 */
using UnityEngine;

public class MendingPower : Power
{
    [NotNull]
    public GameObject EffectToSpawn;
    public float EffectDuration = 5f;
    public float HealingPercentage = 0.25f;

    protected override void ActivateOnServer(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        foreach (RaycastHit hit in hits)
        {
            EntityHealthComponent healthComponent = hit.collider.GetComponent<EntityHealthComponent>();
            if (healthComponent && healthComponent.oEntity.GetOwner() == _owner)
            {
                // The heal is a share of maximum health, not of current health. For example, with
                // MaxHealth 400 and 0.25 the change is +100.
                healthComponent.ChangeHealth(healthComponent.MaxHealth * HealingPercentage, null, EDamageType.DT_None, false);
            }
        }
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        Destroy(Instantiate(EffectToSpawn, position, EffectToSpawn.transform.rotation), EffectDuration);
    }
}
