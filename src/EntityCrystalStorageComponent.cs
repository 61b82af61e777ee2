/*
 * Crystal storage whose current and maximum amounts come from the owner's player-wide crystal pool
 * when bSendResourcesToGlobalPool is set and an owner exists. Otherwise they come from its own
 * count and MaxResources.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 8)]
public class EntityCrystalStorageComponent : EntityStorageComponent
{
    
    #region ResourceStorageComponent
    public override int GetCurrentResource()
    {
        if (bSendResourcesToGlobalPool && GetOwner() != null)
        {
            return GetOwner().oPlayerResources.iCurrentCrystal;
        }

        return m_iCurrentResource;
    }

    public override int GetMaxResource()
    {
        if (bSendResourcesToGlobalPool && GetOwner() != null)
        {
            return GetOwner().oPlayerResources.iMaxCrystal;
        }

        return MaxResources;
    }

    #endregion

}
