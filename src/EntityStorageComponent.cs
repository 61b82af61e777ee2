/*
 * The carrying side of gathering: a byte-sized load plus the Power, AdditionalPowerRate and
 * MaxResources stats that Gather reads to decide how much moves per call. These three stats change
 * through setters that broadcast an RPC when run on the server; the RPC handler applies the value
 * on clients. The load itself is streamed through OnPhotonSerializeView. With
 * bSendResourcesToGlobalPool set and an owner present, the current and maximum values report the
 * owner's food pool instead of the local load.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 8)]
public class EntityStorageComponent : BaseEntityComponent
{
    [Header("Storage settings")]
    public  bool    bSendResourcesToGlobalPool;
    [HideInInspector]
    public  byte    AdditionalPowerRate;
    [HideInInspector]
    public  bool    KilledByAbility;

    [Header("Interaction Stats")]
    public byte Power               = 1;
    public byte MaxResources        = 10;
    public float Range              = 1.0f;

	protected       byte        m_iCurrentResource    = 0;

	[Header("Visuals")]
    public string sResourceVisualAttachmentBone = string.Empty;

    [System.Serializable]
    public struct ResourceVisuals
    {
        public Vector3     offSet;
        public Vector3     Scale;

        public int         iThreshHold;
        public GameObject  oObjectToAttach;
    }

    public List<ResourceVisuals> aResourceVisuals = new List<ResourceVisuals>();
    protected GameObject oCurrentResourceVisual;
    protected int iCurrentResourceVisualIndex;
    protected Transform m_oResourceVisualBone;

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		if( stream.IsWriting )
		{
			stream.SendNext(m_iCurrentResource);
		}
		if( stream.IsReading )
		{
			m_iCurrentResource = (byte)stream.ReceiveNext();
		}
	}

	public int iCurrentResource
    {
        get { return m_iCurrentResource; }
    }

    /// <summary>
    /// Resolved once and cached: the named deep child if it exists, otherwise this entity's own
    /// transform.
    /// </summary>
    protected Transform oResourceVisualBone
    {
        get
        {
            if (m_oResourceVisualBone == null)
            {
                m_oResourceVisualBone = transform;
                if (sResourceVisualAttachmentBone != string.Empty)
                {
                    Transform bone = transform.FindDeepChild(sResourceVisualAttachmentBone);
                    if (bone != null)
                    {
                        m_oResourceVisualBone = bone;
                    }
                }
            }
            return m_oResourceVisualBone;
        }
    }
    [PunRPC]
    protected void PUNRpcSetPower(byte newPower)
    {
        if (!isServer)
        {
            SetPower(newPower);
        }
    }

    /// <summary>
    /// Only a change is applied. The server broadcasts it, and clients store it when the RPC
    /// arrives.
    /// </summary>
    public void SetPower(byte newPower)
    {
        if (Power != newPower)
        {
            Power = newPower;

            if (isServer)
            {
                RPC("PUNRpcSetPower", newPower);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetAdditionalPower(byte newPower)
    {
        if (!isServer)
        {
            SetAdditionalPower(newPower);
        }
    }

    public void SetAdditionalPower(byte newPower)
    {
        if (AdditionalPowerRate != newPower)
        {
            AdditionalPowerRate = newPower;

            if (isServer)
            {
                RPC("PUNRpcSetAdditionalPower", newPower);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetMaxResources(byte newMaxResources)
    {
        if (!isServer)
        {
            SetMaxResources(newMaxResources);
        }
    }

    public void SetMaxResources(byte newMaxResources)
    {
        if (MaxResources != newMaxResources)
        {
            MaxResources = newMaxResources;

            if (isServer)
            {
                RPC("PUNRpcSetMaxResources", newMaxResources);
            }
        }
    }
    public virtual int GetCurrentResource()
    {
        if (bSendResourcesToGlobalPool && GetOwner() != null)
            return GetOwner().oPlayerResources.iCurrentFood;
        else
            return m_iCurrentResource;
    }

    public virtual int GetMaxResource()
    {
        if(bSendResourcesToGlobalPool && GetOwner() != null)
            return GetOwner().oPlayerResources.iMaxFood;
        else
            return MaxResources;
    }

    /// <summary>
    /// Uses the pool-aware getters, so a global-pool storage counts as full when its owner's food
    /// is at its maximum.
    /// </summary>
    public virtual bool IsFull()
    {
        return GetCurrentResource() >= GetMaxResource();
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
    }

    /// <summary>
    /// The load stays frozen unless the owner is still playing. The clamp uses MaxResources rather
    /// than the pool-aware maximum: at 8 of 10, +5 gives 10.
    /// </summary>
    public int ChangeResourceAmount(int delta)
    {
        if (GetOwner().eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return m_iCurrentResource;
        }
        int newValue = Mathf.Clamp(iCurrentResource + delta, 0, MaxResources);
        // An unchanged value returns early without calling SetResourceAmount.
        if (newValue == m_iCurrentResource)
        {
            return m_iCurrentResource;
        }
        SetResourceAmount((byte)newValue);
        return iCurrentResource;
    }


    public int ResetResourceAmount()
    {
        // The field is zeroed directly, so the load clears even when the owner is no longer
        // playing and SetResourceAmount would ignore the write.
        m_iCurrentResource = 0;
        SetResourceAmount(m_iCurrentResource);
        return iCurrentResource;
    }

    public virtual void SetResourceAmount(byte amount)
    {
        // Writes are dropped when there is no owner, or once the owner's victory state is no
        // longer VS_Playing.
        if (GetOwner() == null)
        {
            return;
        }

        if (GetOwner().eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing)
        {
            m_iCurrentResource = amount;
        }
    }
}
