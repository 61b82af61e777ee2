/*
 * Keeps CanStun switched on for the owner's weapon components whose unit type matches
 * AffectedUnitTypes. It re-checks every RefreshRate seconds, so units created later are covered
 * too. The owner is set on the server and copied to clients over an RPC, and the loop waits until
 * the owner is known.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class ActivateStun : WarpartyNetworkBehaviour
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;

    private WarpartyPlayer _owner;

    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;

        // Only the server forwards the owner; clients receive it in PUNRpcSetOwner.
        if (isServer)
            RpcSetOwner(_owner.gameObject);
    }

    private void RpcSetOwner(GameObject owner)
    {
        // The string must match the PunRPC method name below.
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
            foreach (EntityWeaponComponent Component in
                LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityWeaponComponent>(_owner))
            {
                if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes))
                {
                    Component.CanStun = true;
                }
            }


            yield return new WaitForSeconds(RefreshRate);
        }
    }
}
