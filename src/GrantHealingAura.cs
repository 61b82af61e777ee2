/*
 * Gives each matching owned unit that carries a MedicHutHealingEffect a one-time boost to its
 * healing range and amount. A loop started in Start on every peer waits for the owner, who is set
 * by SetOwner on the server and mirrored by RPC. It then scans the owner's health components every
 * RefreshRate seconds, and _checkedEntities remembers which ones were already handled.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class GrantHealingAura : WarpartyNetworkBehaviour
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;
    public float HealingRange = 10.0f;
    public float HealingAmount = 3.0f;

    private WarpartyPlayer _owner;
    private List<EntityHealthComponent> _checkedEntities = new List<EntityHealthComponent>();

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
                // The Contains check stops the additions from stacking again on every cycle.
                if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes) && !_checkedEntities.Contains(Component))
                {
                    // A component is recorded even when it has no healing effect, so it is not
                    // examined again.
                    _checkedEntities.Add(Component);
                    MedicHutHealingEffect effect = Component.GetComponent<MedicHutHealingEffect>();
                    if(effect)
                    {
                        // Example: an effect with fRange 5 and fAmountOfHealing 2 ends at 15 and 5
                        // with the default values.
                        effect.fRange += HealingRange;
                        effect.fAmountOfHealing += HealingAmount;
                    }
                }
            }

            yield return new WaitForSeconds(RefreshRate);
        }
    }
}
