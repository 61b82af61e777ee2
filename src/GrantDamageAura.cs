/*
 * Every RefreshRate seconds, walks the health components owned by the assigned player and tests
 * each unit type against AffectedUnitTypes. The owner is assigned through SetOwner on the server
 * and mirrored to other clients by PUNRpcSetOwner. The loop starts in Start on every peer and
 * idles until an owner arrives.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class GrantDamageAura : WarpartyNetworkBehaviour
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;

    public float Range = 5.0f;

    private WarpartyPlayer _owner;

    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;

        if (isServer)
            RpcSetOwner(_owner.gameObject);
    }

    private void RpcSetOwner(GameObject owner)
    {
        // The method name is passed as a string, so renaming PUNRpcSetOwner breaks this call.
        RPC("PUNRpcSetOwner", owner);
    }

    [PunRPC]
    protected void PUNRpcSetOwner(GameObject owner)
    {
        _owner = owner.GetComponent<WarpartyPlayer>();
    }

    protected override void Start()
    {
        base.Start();

        StartCoroutine(UpdateAllUnits());
    }

    private IEnumerator UpdateAllUnits()
    {
        while (!_owner)
            yield return new WaitForSeconds(RefreshRate);

        while (true)
        {
            foreach (EntityHealthComponent Component in
                LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(_owner))
            {
                if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes))
                {
                }
            }


            yield return new WaitForSeconds(RefreshRate);
        }
    }
}
