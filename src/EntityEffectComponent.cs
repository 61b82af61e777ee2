using UnityEngine;

/// <summary>
/// Must sit beside an EntityEffect. Its target entity is read through that effect.
/// </summary>
[RequireComponent(typeof(EntityEffect))]
public class EntityEffectComponent : WarpartyNetworkBehaviour
{
    /// <summary>
    /// Stays null until the effect's server-side Init has set the target.
    /// </summary>
    public BaseEntity oEntity { get { return oEffect.oEntity; } }

    private EntityEffect m_oEffect;
    public EntityEffect oEffect
    {
        get
        {
            if (m_oEffect == null)
            {
                m_oEffect = GetComponent<EntityEffect>();
            }
            return m_oEffect;
        }
    }

    #region Lifecycle
    /// <summary>
    /// Initialize this component when the server instantiates the effect
    /// This allows the effect to modify the entity on server side ONLY
    /// </summary>
    public virtual void ServerSideInit()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerSideInit on a non-master client");
            return;
        }
    }

    /// <summary>
    /// allow this component to modify its entity on client side
    /// </summary>
    public virtual void ClientSideInit()
    {
        if(!isClient)
        {
            Debug.LogWarning("Attempted to call ClientSideInit on a non-client");
            return;
        }
    }

    /// <summary>
    /// Does nothing until Init sets bHasFullyInit. A host that is both server and client runs both
    /// updates, then SharedUpdate.
    /// </summary>
    protected virtual void Update()
    {
        if(!oEffect.bHasFullyInit)
        {
            return;
        }

        if (isServer)
        {
            ServerSideUpdate();
        }
        if (isClient)
        {
            ClientSideUpdate();
        }
        SharedUpdate();
    }

    /// <summary>
    /// The server-side-only update. Don't call base
    /// Client is out of sync
    /// </summary>
    protected virtual void ServerSideUpdate()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerSideUpdate on a non-master client");
            return;
        }
    }
    /// <summary>
    /// The client-side-only update. Don't call base
    /// Effect is not replicated, only the initializing process
    /// </summary>
    protected virtual void ClientSideUpdate()
    {
        if(!isClient)
        {
            Debug.LogWarning("Attempted to call ClientSideUpdate on a non-client");
            return;
        }
    }
    /// <summary>
    /// The update that occurs on server and client
    /// </summary>
    protected virtual void SharedUpdate()
    {
    }

    /// <summary>
    /// called by the effect when it is destroyed
    /// </summary>
    public virtual void ServerCleanupEffect()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerCleanupEffect on a non-master client");
            return;
        }
    }
    #endregion

    #region Effect event handling functions
    /// <summary>
    /// called when the effect has to be reset (for example when the effect timer stacks get added)
    /// </summary>
    public virtual void ResetEffect()
    {
    }
    #endregion
}
