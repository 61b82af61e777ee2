/*
 * Scene-wide entry point for networked effects. Code on the server calls the OnAllClients methods,
 * which send a Photon RPC by method name, and each receiving instance spawns the effect locally
 * through FXDescription. The client-side methods can also be called directly for an effect seen
 * only on that machine. A call made on the wrong side only logs a warning and does nothing.
 */
using Photon.Pun;
using UnityEngine;

public class FXManager : WarpartyNetworkBehaviour
{
    private static FXManager m_oinstance;
    public static FXManager Instance
    {
        get
        {
            // The instance is looked up with FindObjectOfType on first access and then cached. If
            // the scene has none, the lookup logs a message, returns null, and is tried again on
            // the next access.
            if (m_oinstance == null)
            {
                m_oinstance = FindObjectOfType<FXManager>();
                if (m_oinstance == null)
                {
                    Debug.Log("We had to try nd spawn an fx manager?");
                }
            }
            return m_oinstance;
        }
    }

    public void PlayParticleOnAllClients(FXDescription fxDesc, Vector3 position, Quaternion rotation)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call PlayParticleOnAllClients on a non-master client");
        }
        else
        {
            RpcPlayParticle(fxDesc, position, rotation);
        }
    }

    private void RpcPlayParticle(FXDescription fxDesc, Vector3 position, Quaternion rotation)
    {
        // The string must match the name of the PunRPC method below exactly, or the call reaches
        // no handler.
        RPC("PUNRpcPlayParticle", fxDesc, position, rotation);
    }

    [PunRPC]
    protected void PUNRpcPlayParticle(FXDescription fxDesc, Vector3 position, Quaternion rotation)
    {
        PlayParticleOnClient(fxDesc, position, rotation);
    }

    public void PlayParticleOnClient(FXDescription fxDesc, Vector3 position, Quaternion rotation)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call PlayParticleOnClient on a non-client");
        }
        else
        {
            fxDesc.PlayParticleClientOnly(position, rotation);
        }
    }

    public void AttachParticleSystemOnAllClients(FXDescription fxDesc, Transform parent, Vector3 relativePosition, Quaternion relativeRotation)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AttachParticleSystemOnAllClients on a non-master client");
        }
        else
        {
            // The Transform is sent as its GameObject and turned back into a Transform on the
            // receiving side.
            RpcAttachParticleSystem(fxDesc, parent.gameObject, relativePosition, relativeRotation);
        }
    }

    private void RpcAttachParticleSystem(FXDescription fxDesc, GameObject parent, Vector3 relativePosition, Quaternion relativeRotation)
    {
        RPC("PUNRpcAttachParticleSystem", fxDesc, parent, relativePosition, relativeRotation);
    }

    [PunRPC]
    protected void PUNRpcAttachParticleSystem(FXDescription fxDesc, GameObject parent, Vector3 relativePosition, Quaternion relativeRotation)
    {
        // The parent GameObject has to resolve on the receiver, because parent.transform is read
        // without a check.
        ClientSideAttachParticleSystem(fxDesc, parent.transform, relativePosition, relativeRotation);
    }

    public void ClientSideAttachParticleSystem(FXDescription fxDesc, Transform parent, Vector3 relativePosition, Quaternion relativeRotation)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ClientSideAttachParticleSystem on a non-client");
        }
        else
        {
            fxDesc.AttachParticleClientOnly(parent, relativePosition, relativeRotation);
        }
    }
}
