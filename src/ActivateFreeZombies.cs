/*
 * On the server, waits until the upgrade has an owner, then finds the Necromancy upgrade among
 * that owner's upgrades and starts its timed free-zombie spawning.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class ActivateFreeZombies : BaseUpgrade
{
    public float RefreshRate = 2.0f;

    protected override void Start()
    {
        base.Start();

        if (isServer)
            StartCoroutine(UpdateAllUnits());
    }

    private IEnumerator UpdateAllUnits()
    {
        // _owner is polled every RefreshRate seconds because it may not be set yet when Start
        // runs.
        while (!_owner)
            yield return new WaitForSeconds(RefreshRate);

        // This pass runs once.
        foreach (GameObject upgrade in _owner.GetComponent<PlayerUpgradeManagerComponent>().oPlayerUpgrades)
        {
            if (upgrade.GetComponent<Necromancy>())
            {
                upgrade.GetComponent<Necromancy>().EnableFreeZombies();
            }
        }
    }
}
