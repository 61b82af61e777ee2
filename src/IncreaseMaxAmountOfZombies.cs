/*
 * On the server, raises MaxAmount by IncreaseAmount on every Necromancy upgrade the owner holds,
 * once, when Start runs.
 */
using UnityEngine;

public class IncreaseMaxAmountOfZombies : BaseUpgrade
{
    public int IncreaseAmount = 5;

    protected override void Start()
    {
        base.Start();

        if (isServer)
        {
            // There is no wait loop here, so _owner must already be set.
            foreach (GameObject upgrade in _owner.GetComponent<PlayerUpgradeManagerComponent>().oPlayerUpgrades)
            {
                if (upgrade.GetComponent<Necromancy>())
                {
                    upgrade.GetComponent<Necromancy>().MaxAmount += (byte)IncreaseAmount;
                }
            }
        }
    }
}
