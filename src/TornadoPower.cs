/*
 * Runs a tornado that damages enemy units in its area at fixed intervals while the power is
 * active. ActivateOnServer spawns the server tornado object, hands it this power and records the
 * cast point, and that object reports units through AddUnitToEffect and RemoveUnitFromEffect.
 * UpdatePowerWhileActive waits InitialDelay; then, on each TimePerTick, it damages every listed
 * living unit by an amount that depends on its distance from the cast point. Clients only spawn a
 * visual object, and both spawned objects are destroyed after ActiveTime.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class TornadoPower : Power
{
    private bool _initialDelayDone = false;

    [NotNull]
    public GameObject TornadoSkillServer;

    [NotNull]
    public GameObject TornadoSkillClient;

    private float _timer;

    protected Vector3 TornadoLocation;
    
    public float MaxDamagePerTick = 20f;
    public float MinDamagePerTick = 5f;
    public float TimePerTick = 1f;
    public float InitialDelay = 2f;

    private List<AffectedUnit> ServerAffectedEntities = new List<AffectedUnit>();

    private List<AffectedUnit> ClientAffectedEntities = new List<AffectedUnit>();

    /// <summary>
    /// Each add call creates one entry. An entity added twice has two entries and is damaged twice
    /// per tick until both are removed.
    /// </summary>
    private struct AffectedUnit
    {
        public BaseEntity entity;
        public GameObject SpawnedEffect;

        public AffectedUnit(GameObject spawnedEffect) : this()
        {
            SpawnedEffect = spawnedEffect;
        }
    }

    public void AddUnitToEffect(BaseEntity entityToAdd)
    {
        // Only entities that have an owner and are not allied with the caster are tracked. The
        // server keeps them in both lists, other instances only in the client list.
        if (entityToAdd != null && !entityToAdd.IsAllied(_owner) && entityToAdd.HasOwner)
        {
            AffectedUnit unit = new AffectedUnit();
            unit.entity = entityToAdd;
            

            if (isServer)
            {
                ServerAffectedEntities.Add(unit);
            }

            ClientAffectedEntities.Add(unit);
        }
    }

    public void RemoveUnitFromEffect(BaseEntity entityToRemove)
    {
        if (isServer)
        {
            // Removes only the first matching entry, and on the server it returns before the
            // client list is touched.
            for (int i = 0; i < ServerAffectedEntities.Count; i++)
            {
                AffectedUnit unit = ServerAffectedEntities[i];
                if (unit.entity == entityToRemove)
                {
                    ServerAffectedEntities.RemoveAt(i);
                    return;
                }
            }
        }

        for (int i = 0; i < ClientAffectedEntities.Count; i++)
        {
            if (ClientAffectedEntities[i].entity == entityToRemove)
            {
                ClientAffectedEntities.RemoveAt(i);
                return;
            }
        }
    }

    protected override void UpdatePowerWhileActive()
    {
        base.UpdatePowerWhileActive();

        if (isServer)
        {
            _timer += Time.deltaTime;

            // The flag is set the first time the timer reaches InitialDelay. At the defaults that
            // value also meets TimePerTick, so the first tick fires in the same frame. With delay
            // 2 and tick 1, ticks land at about 2, 3 and 4 seconds.
            if (_timer >= InitialDelay && !_initialDelayDone)
                _initialDelayDone = true;
            if (_timer >= TimePerTick && _initialDelayDone)
            {
                // Resetting to 0 throws away the leftover fraction of a frame, so ticks fall
                // slightly later than an exact TimePerTick spacing.
                _timer = 0;                                          

                foreach (var unit in ServerAffectedEntities)
                {
                    if (unit.entity != null && unit.entity.HealthComponent.GetHealth() > 0)
                    {
                        if (unit.entity.UnitEntityType == UnitEntityType.ET_Villager) //Halve tornado damage against villagers.
                        {
                            // Damage grows with distance from the cast point. With PowerRange 10
                            // and distance 5, Lerp(5, 20, 0.5) is 12.5, halved to 6.25 for
                            // villagers and truncated to 6. Lerp clamps, so units beyond
                            // PowerRange take the maximum.
                            int dmg = (int)(Mathf.Lerp(MinDamagePerTick, MaxDamagePerTick, Vector3.Distance(unit.entity.transform.position, TornadoLocation) / PowerRange) / 2);
                            unit.entity.HealthComponent.ChangeHealth(-dmg, null, EDamageType.DT_Skill);
                        }
                        else
                        {
                            // The same example without halving gives 12 after the int cast.
                            int dmg = (int)Mathf.Lerp(MinDamagePerTick, MaxDamagePerTick, Vector3.Distance(unit.entity.transform.position, TornadoLocation) / PowerRange);
                            unit.entity.HealthComponent.ChangeHealth(-dmg, null, EDamageType.DT_Skill);
                        }
                    }
                }
            }
        }
    }

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        var tornadoSkill = Instantiate(TornadoSkillServer, position, TornadoSkillServer.transform.rotation);
        // TornadoLocation is set only on the server, which is also the only side that uses it for
        // damage.
        TornadoLocation = position;
        var tornado = tornadoSkill.GetComponent<TornadoSkill>();
        tornado.SetPower(this);
        // Destroying the spawned object after ActiveTime ends its unit reports along with the
        // power's duration.
        Destroy(tornadoSkill, ActiveTime);
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        var tornadoSkill = Instantiate(TornadoSkillClient, position, TornadoSkillClient.transform.rotation);
        Destroy(tornadoSkill, ActiveTime);
    }

    protected override void DeactivateOnServer()
    {
        if(!isServer)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }

        base.DeactivateOnServer();
        ServerAffectedEntities.Clear();
        // The next cast waits its InitialDelay again.
        _initialDelayDone = false;
        _timer = 0;
    }

    protected override void DeactivateOnClient()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }

        base.DeactivateOnClient();
        ClientAffectedEntities.Clear();
    }
}
