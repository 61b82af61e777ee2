/*
 * On the server only, waits for an owner and then, every RefreshRate seconds, scans that owner's
 * health components. It skips destroyed ones and tests each unit type against AffectedUnitTypes.
 * SetOwner stores the player and, on the server, mirrors it to clients through PUNRpcSetOwner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class GrantMoveAura : WarpartyNetworkBehaviour
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;
    public float MovementIncrease = 1.25f;
    public float Range = 10.0f;

    private WarpartyPlayer _owner;

    protected override void Start()
    {
        base.Start();


        if (isServer)
            StartCoroutine(UpdateAllUnits());
    }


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

    private IEnumerator UpdateAllUnits()
    {
        // A second guard, so the coroutine refuses to run off the server even if it is started
        // from elsewhere.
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
                // Unity's overloaded == treats destroyed components as null, so units removed
                // since the list was built are skipped.
                if (Component == null)
                    continue;

                if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes))
                {
                }
            }


            yield return new WaitForSeconds(RefreshRate);
        }
    }
}
