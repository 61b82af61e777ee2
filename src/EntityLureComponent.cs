using UnityEngine;

/// <summary>
/// Holds settings for an entity to acquire targets, and a timer for how long it should wait between new targets.
/// </summary>
public class EntityLureComponent : BaseEntityComponent
{
    protected float fLureTimer;

    [Header("Lure component settings")]
    public float fLureInterval = 1f;
    public float fLureDistance = 15f;
    public float fLureLeashingRange = 10f;   // defines how far the unit must travel from its target location before it gives up

    /// <summary>
    /// These overrides only call the base; the lure settings are read elsewhere.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
    }

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();
    }
}
