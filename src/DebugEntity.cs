/*
 * On the server at start, clears the sibling BaseEntity's owner and original spawner, then runs
 * its server post-ownership setup.
 */
using UnityEngine;

public class DebugEntity : WarpartyNetworkBehaviour {

    protected override void Start()
    {
        if (isServer)
        {
            BaseEntity baseentity = GetComponent<BaseEntity>();

            baseentity.SetOwner(null);
            baseentity.SetOriginalSpawner(null);
            baseentity.ServerPostOwnershipInit(false);
        }
    }

}
