/*
 * On the server, destroys and removes each upgrade object in the list, then sends an RPC so
 * receivers empty their own lists the same way.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class PlayerUpgradeManagerComponent : WarpartyNetworkBehaviour
{
    public List<GameObject> oPlayerUpgrades;

    public void ClearAllUpgrades()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ClearAllUpgrades on a non-master client");
            return;
        }

        // Walking from the end means RemoveAt never shifts an entry that has not been visited yet.
        for (int i = oPlayerUpgrades.Count - 1; i >= 0; i--)
        {
            Destroy(oPlayerUpgrades[i]);
            oPlayerUpgrades.RemoveAt(i);
        }

        RpcClearAllUpgrades();
    }

    public void RpcClearAllUpgrades()
    {
        RPC("PUNRpcClearAllUpgrades");
    }

    [PunRPC]
    public void PUNRpcClearAllUpgrades()
    {
        for (int i = oPlayerUpgrades.Count - 1; i >= 0; i--)
        {
            Destroy(oPlayerUpgrades[i]);
            oPlayerUpgrades.RemoveAt(i);
        }
    }
}
