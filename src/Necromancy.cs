/*
 * Raises zombies for one player on the server. When an affected unit dies to one of this owner's
 * units, a new unit spawns beside the owner's chieftain while Zombies is below MaxAmount.
 * UpdateUnits and ApplyUpgradeToEntity locate the chieftain and hook death events, and owned
 * special units count as zombies. Both counters change on the server and are pushed to clients
 * through RPCs. EnableFreeZombies adds a timed spawner.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class Necromancy : BaseUpgrade
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;
    public BaseEntity UnitToSpawn;
    public GameObject SpawnFX;

    public int MaxAmount
    {
        get { return _maxAmount; }
        // Setting an equal value does nothing. A change made on the server is sent to all clients,
        // whose RPC handlers write the field directly so they do not send it again.
        set
        {
            if (_maxAmount != value)
            {
                _maxAmount = value;
                if (isServer)
                    RPC("PUNRpcSetMaxAmount", value);
            }
        }
    }

    public int Zombies
    {
        get { return _zombies; }
        set
        {
            if (_zombies != value)
            {
                _zombies = value;
                if (isServer)
                    RPC("PUNRpcSetZombies", value);
            }
        }
    }

    public float RefreshRate = 2.0f;
    public float TimePerFreeZombie = 30.0f;
    public float AncestorZombiesAdded;
    private int _zombies = 0;
    private BaseEntity _chieftain = null;

    private int _maxAmount = 3;

    [PunRPC]
    protected void PUNRpcSetMaxAmount(int value)
    {
        _maxAmount = value;
    }

    [PunRPC]
    protected void PUNRpcSetZombies(int value)
    {
        _zombies = value;
    }

    protected override void ClientSetOwner(GameObject owner)
    {
        _owner = owner.GetComponent<WarpartyPlayer>();
        _owner.Necromancy = this;
    }

    protected override void Start()
    {
        base.Start();

        if (isServer)
            StartCoroutine(UpdateUnits());
    }

    public void AddAncestorZombies(int amountSpawned)
    {
        AncestorZombiesAdded += amountSpawned;
        // For example, 4 raises MaxAmount from 3 to 7 and AncestorZombiesAdded by 4; ZombieDied
        // takes this extra capacity back one death at a time.
        MaxAmount += (byte)amountSpawned;
    }

    private IEnumerator FreeZombieSpawner()
    {
        while (true)
        {
            // Spawns immediately, then once every TimePerFreeZombie seconds. SpawnFreeZombie's
            // guards skip a turn when the cap is reached or no living chieftain exists.
            SpawnFreeZombie();

            yield return new WaitForSeconds(TimePerFreeZombie);
        }
    }

    private IEnumerator UpdateUnits()
    {
        while (!_owner)
            yield return new WaitForSeconds(RefreshRate);
        _owner.Necromancy = this;

        // Scans every health component in the level, not just the owner's, so death listeners
        // cover enemy units too. This scan runs once.
        foreach (EntityHealthComponent component in
            LevelCollectionManager.Instance.GetAllComponents<EntityHealthComponent>())
        {
            if (Utility.CompareSourceToBitmask(component.oEntity.UnitEntityType,
                UnitEntityType.ET_Chieftain) && component.oEntity.GetOwner() == _owner)
                _chieftain = component.oEntity;
            if (Utility.CompareSourceToBitmask(component.oEntity.UnitEntityType, AffectedUnitTypes))
                component.oEntity.EventOnDeath.AddListener(SpawnZombie);
        }
    }

    public void SpawnFreeZombie()
    {
        if (UnitToSpawn == null || Zombies >= MaxAmount || !isServer || !_chieftain)
            return;

        if (_chieftain.HealthComponent.GetHealth() <= 0)
            return;

        // An integer angle from 0 to 359 on a 2-unit circle in the XZ plane; for example, 90
        // degrees puts the unit 2 units along +X from the chieftain.
        float Angle = Random.Range(0, 360);
        Vector3 Pos = _chieftain.transform.position;
        int Dist = 2;
        Pos.x += Dist * Mathf.Sin(Angle * Mathf.Deg2Rad);
        Pos.z += Dist * Mathf.Cos(Angle * Mathf.Deg2Rad);
        BaseEntity NewEntity =
            Utility.CreateEntity<BaseEntity>(Pos, UnitToSpawn.transform.rotation, UnitToSpawn, _owner, null, true);
        if (NewEntity)
        {
            NewEntity.WarpartyBehaviour.HandleClickCommand(Pos, null, true, false);
        }
    }

    public void SpawnZombie(BaseEntity entity, BaseEntity killer)
    {
        if (UnitToSpawn == null || Zombies >= MaxAmount || !isServer || entity == null || killer == null ||
            !_chieftain)
            return;

        if (_chieftain.HealthComponent.GetHealth() <= 0)
            return;

        // Only kills made by this owner's units raise a zombie. The zombie appears beside the
        // chieftain, not the victim, and Zombies rises only when an owned special unit reaches
        // ApplyUpgradeToEntity.
        if (killer.GetOwner() == _owner)
        {
            float Angle = Random.Range(0, 360);
            Vector3 Pos = _chieftain.transform.position;
            int Dist = 2;
            Pos.x += Dist * Mathf.Sin(Angle * Mathf.Deg2Rad);
            Pos.z += Dist * Mathf.Cos(Angle * Mathf.Deg2Rad);
            BaseEntity NewEntity =
                Utility.CreateEntity<BaseEntity>(Pos, UnitToSpawn.transform.rotation, UnitToSpawn, _owner, null, true);
            if (NewEntity)
            {
                NewEntity.WarpartyBehaviour.HandleClickCommand(Pos, null, true, false);
            }
        }
    }

    public void ZombieDied(BaseEntity entity, BaseEntity killer)
    {
        Zombies -= 1;
        // Example: MaxAmount 5 with 2 ancestor slots. One zombie dies, so Zombies drops by one,
        // MaxAmount becomes 4 and 1 slot remains.
        if (AncestorZombiesAdded > 0)
        {
            MaxAmount -= 1;
            AncestorZombiesAdded -= 1;
        }
    }

    public override void ApplyUpgradeToEntity(BaseEntity entity)
    {
        if (Utility.CompareSourceToBitmask(entity.UnitEntityType, AffectedUnitTypes))
            entity.EventOnDeath.AddListener(SpawnZombie);

        // The three checks are independent. An owned special unit counts against MaxAmount until
        // its death calls ZombieDied.
        if (Utility.CompareSourceToBitmask(entity.UnitEntityType,
                UnitEntityType.ET_SpecialUnit) && entity.GetOwner() == _owner)
        {
            Zombies += 1;
            entity.EventOnDeath.AddListener(ZombieDied);
        }

        if (Utility.CompareSourceToBitmask(entity.UnitEntityType,
                UnitEntityType.ET_Chieftain) && entity.GetOwner() == _owner)
            _chieftain = entity;
    }

    public void EnableFreeZombies()
    {
        if (isServer)
            StartCoroutine(FreeZombieSpawner());
    }
}
