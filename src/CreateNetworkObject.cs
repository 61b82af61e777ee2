using System.Collections;
using UnityEngine;

/// <summary>
/// A placeholder that spawns oEntityToSpawn on the server, then destroys itself.
/// </summary>
public class CreateNetworkObject : WarpartyNetworkBehaviour
{
    public BaseEntity oEntityToSpawn;

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (!s_levelHasLoaded)
        {
            StartCoroutine(Init());
        }
        else
        {
            SpawnNetworkedObject();
        }
    }

    IEnumerator Init()
    {
        // Also waits one extra frame after the level loads before spawning.
        while (!s_levelHasLoaded) // wait til level is loaded, the reason for this is to have all shared WarpartyPlayer variables setup, when this entity is created, for proper init
        {
            yield return null;
        }
        yield return null;
        SpawnNetworkedObject();
    }

    void SpawnNetworkedObject()
    {
        // Runs the level-loaded hook before spawning, because this object is destroyed straight
        // afterwards.
        OnLevelLoaded();

        Utility.CreateEntity<BaseEntity>(transform.position, transform.rotation, oEntityToSpawn);
        Destroy(gameObject);
    }
}
