using Photon.Pun;
using UnityEngine;

/// <summary>
/// Base of the objects a research spawns to carry out its effect (stat boosts, zombie upgrades,
/// return damage...). The research gives it its owner with SetOwner; the upgrade then applies
/// itself to the owner's existing entities, and BaseEntity's ownership init calls
/// ApplyUpgradeToEntity for each entity the owner gets afterwards.
/// </summary>
public class BaseUpgrade : WarpartyNetworkBehaviour
{
    #region PROTECTED

    protected WarpartyPlayer _owner;

    #endregion

    #region PUBLIC METHODS

    public WarpartyPlayer GetOwner()
    {
        return _owner;
    }

    /// <summary>
    /// On the server this also sends the owner to clients, so every peer ends up with the same
    /// _owner.
    /// </summary>
    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;

        if (isServer && owner != null)
            RpcSetOwner(owner.gameObject);
    }

    /// <summary>
    /// Applies the upgrade to an entity made after the research finished. The base upgrade has
    /// nothing to apply; upgrades that change entities override it.
    /// </summary>
    public virtual void ApplyUpgradeToEntity(BaseEntity entity)
    {
    }

    #endregion

    #region RPC

    private void RpcSetOwner(GameObject owner)
    {
        RPC("PUNRpcSetOwner", owner);
    }

    [PunRPC]
    protected void PUNRpcSetOwner(GameObject owner)
    {
        if (owner == null)
            return;

        ClientSetOwner(owner);
    }

    /// <summary>
    /// Receives the owner on every peer.
    /// </summary>
    protected virtual void ClientSetOwner(GameObject owner)
    {
        _owner = owner.GetComponent<WarpartyPlayer>();
    }

    #endregion
}
