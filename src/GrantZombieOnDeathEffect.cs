/*
 * Arms the SpawnZombiesOnDeath component on each matching unit of the owner, so that the unit
 * spawns AmountToSpawn units when it dies. The loop starts from OnStartServer and waits for
 * SetOwner, which is mirrored to clients by RPC. It then repeats every RefreshRate seconds, so
 * units created later are armed as well.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class GrantZombieOnDeathEffect : WarpartyNetworkBehaviour
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;

    public int AmountToSpawn = 3;

 private WarpartyPlayer _owner;

    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;

        if (isServer)
            RpcSetOwner(_owner.gameObject);
    }

    private void RpcSetOwner(GameObject owner)
    {
        RPC("PUNRpcSetOwner", owner);
    }

    [PunRPC]
    protected void PUNRpcSetOwner(GameObject owner)
    {
        _owner = owner.GetComponent<WarpartyPlayer>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        StartCoroutine(UpdateAllUnits());
    }

    private IEnumerator UpdateAllUnits()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call UpdateAllUnits on a non-master client");
            yield break;
        }

        while (!_owner)
            yield return new WaitForSeconds(RefreshRate);

        while (true)
        {
            foreach (EntityHealthComponent Component in
                LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(_owner))
            {
                if (Component == null)
                    continue;

                // Each pass re-applies all three settings, so a runtime change to AmountToSpawn
                // reaches every matching unit on the next pass.
                if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes))
                {
                    Component.GetComponent<SpawnZombiesOnDeath>().IsActive = true;
                    // SpawnZombiesOnDeath.SetOwner does not sync, so the owner is set here on the
                    // server, where its spawning runs.
                    Component.GetComponent<SpawnZombiesOnDeath>().SetOwner(_owner);
                    Component.GetComponent<SpawnZombiesOnDeath>().AmountOfUnitsToSpawn = AmountToSpawn;
                }
            }


            yield return new WaitForSeconds(RefreshRate);
        }
    }
}
