/*
 * Destroys its GameObject once the main duration of the sibling ParticleSystem has passed after
 * Start.
 */
using UnityEngine;

public class ParticleAutoDestroy : WarpartyNetworkBehaviour
{
    protected override void Start()
    {
        Destroy(base.gameObject, base.GetComponent<ParticleSystem>().main.duration);
    }
}
