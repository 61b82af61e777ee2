using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Base class that maps a client/server lifecycle onto PUN: the master client acts as server and
/// every peer counts as a client.
/// </summary>
public class WarpartyNetworkBehaviour : MonoBehaviourPun, IPunObservable
{
    #region Variables

    public static bool s_levelHasLoaded = false;

    #endregion

    #region Properties

    /// <summary>
    /// Whether our local player here is a client. Always true.
    /// </summary>
    public static bool isClient { get { return true; } }
    /// <summary>
    /// Whether our local player here is the server. Quicker access to PhotonNetwork.IsMasterClient
    /// </summary>
    public static bool isServer { get { return PhotonNetwork.IsMasterClient; } }

    /// <summary>
    /// Our NetworkId. Basically a quick access to photonView.ViewId
    /// </summary>
    public int netId { get { return this.photonView.ViewID; } }

    /// <summary>
    /// Output the full information about this object's identity.
    /// </summary>
    public string FullNetworkedName
    {
        get
        {
            string strFullName = "(" + this.GetType().ToString() + ") " + gameObject.name + " with netid " + photonView.InstantiationId;
            BaseEntity oEntity = this as BaseEntity;
            // The entity checks run in order, so a null or destroyed entity short-circuits before
            // GetOwner is called.
            if( !oEntity.IsNullOrDestroyed() && oEntity.HasOwner && oEntity.GetOwner() && oEntity.GetOwner().photonView != null )
            {
                strFullName += " and owner " + (this as BaseEntity).GetOwner().name + " with netid " + (this as BaseEntity).GetOwner().photonView.InstantiationId;
            }
            // For an entity this cast is null, so this branch only adds owner data for components.
            if( !(this as BaseEntityComponent).IsNullOrDestroyed() && (this as BaseEntityComponent).oEntity.HasOwner && (this as BaseEntityComponent).oEntity.GetOwner() )
            {
                strFullName += " and owner " + (this as BaseEntityComponent).GetOwner().name + " with netid " + (this as BaseEntityComponent).oEntity.GetOwner().photonView.InstantiationId;
            }
            return strFullName;
        }
    }
    #endregion

    #region Server RPC messaging functions

    /// <summary>
    /// Sends an RPC to all clients to execute the method specified
    /// </summary>
    /// <param name="methodName">Name of the method to execute, specified by $PunRPC in the method to execute's attributes.</param>
    /// <param name="parameters">Optional parameters for the method to execute.</param>
    public void RPC(string methodName, params object[] parameters)
    {
        // Headless rooms send to Others only; the other room types include the sender, so it runs
        // the method locally too. Other room types send nothing.
        switch(WarpartyPUNRoomManager.CurrentRoomType)
        {
            case WarpartyPUNRoomManager.PUNRoomType.RT_Online:
            case WarpartyPUNRoomManager.PUNRoomType.RT_Offline:
            case WarpartyPUNRoomManager.PUNRoomType.RT_Campaign:
            {
                if( photonView )
                {
                    photonView.RPC( methodName, RpcTarget.All, parameters );
                }
                else
                {
                    Debug.LogError( "Photonview was null when trying to send RPC: " + methodName );
                }
            }
            break;

            case WarpartyPUNRoomManager.PUNRoomType.RT_Headless:
            {
                if(photonView)
                {
                    photonView.RPC( methodName, RpcTarget.Others, parameters );
                }
                else
                {
                    Debug.LogError( "Photonview was null when trying to send RPC: " + methodName );
                }
            }
            break;
        }
    }

    /// <summary>
    /// Runs the method only on the master client, which acts as the server.
    /// </summary>
    public void Command( string methodName, params object[] parameters )
    {
        photonView.RPC( methodName, PhotonNetwork.MasterClient, parameters );
    }

    /// <summary>
    /// Sends an RPC to a specific WarpartyPlayer to execute the method specified.
    /// </summary>
    public void TargetRPC( string methodName, WarpartyPlayer targetPlayer, params object[] parameters )
    {
        TargetRPC( methodName, targetPlayer.AssignedConnection, parameters );
    }

    /// <summary>
    /// Send an RPC to a specific WarpartyLobbyPlayer to execute the method specified.
    /// </summary>
    public void TargetRPC(string methodName, WarpartyLobbyPlayer targetPlayer, params object[] parameters)
    {
        TargetRPC(methodName, targetPlayer.AssignedConnection, parameters);
    }

    /// <summary>
    /// Sends an RPC to a specific PUN Player, aka on a specific client. Use WarpartyPlayer.AssignedConnection to get this value if necessary
    /// </summary>
    public void TargetRPC( string methodName, Player targetPlayer, params object[] parameters )
    {
        photonView.RPC( methodName, targetPlayer, parameters );
    }


    /// <summary>
    /// Sends an RPC method to the targetted player and all other observers. Reduces traffic from multiple TargetRPCs.
    /// </summary>
    public void TargetObserverRPC( string methodName, WarpartyPlayer targetPlayer, params object[] parameters )
    {
        // With no spectators, a single targeted RPC is enough.
        if( WarpartyPlayer.AllHumanSpectators.Count > 0 )
        {
            List<WarpartyPlayer> targetPlayers = new List<WarpartyPlayer>();
            targetPlayers.Add( targetPlayer );

            foreach(var spec in WarpartyPlayer.AllHumanSpectators)
            {
                targetPlayers.Add( spec );
            }

            MultitargetRPC( methodName, targetPlayers, parameters );
        }
        else
        {
            TargetRPC( methodName, targetPlayer, parameters );
        }
    }

    /// <summary>
    /// Sends an RPC method to the targeted player and all other observers
    /// </summary>
    public void TargetObserverRPC(string methodName, WarpartyLobbyPlayer targetPlayer, params object[] parameters)
    {
        // The count and the list are both taken from WarpartyLobbyPlayer.AllSpectators.
        if (WarpartyLobbyPlayer.AllSpectators.Count > 0)
        {
            List<WarpartyLobbyPlayer> targetPlayers = new List<WarpartyLobbyPlayer>();
            targetPlayers.Add(targetPlayer);

            foreach (var spec in WarpartyLobbyPlayer.AllSpectators)
            {
                targetPlayers.Add(spec);
            }

            MultitargetRPC(methodName, targetPlayers, parameters);
        }
        else
        {
            TargetRPC(methodName, targetPlayer, parameters);
        }
    }

    /// <summary>
    /// Sends an RPC to many players to execute a a method, but is optimized to be much more efficient.
    /// </summary>
    public void MultitargetRPC( string methodName, List<WarpartyPlayer> targetPlayers, params object[] parameters )
    {
        // A single target goes through the normal photonView RPC path instead of a raised event.
        if( targetPlayers.Count == 1 )
        {
            TargetRPC( methodName, targetPlayers[0], parameters );
            return;
        }

        int[] targetActors = new int[targetPlayers.Count];
        for( int i = 0; i < targetPlayers.Count; i++ )
        {
            targetActors[i] = targetPlayers[i].AssignedConnection.ActorNumber;
        }

        MultitargetRPC( methodName, targetActors, parameters );
    }

    /// <summary>
    /// Sends an RPC to many players to execute a a method, but is optimized to be much more efficient.
    /// </summary>
    public void MultitargetRPC(string methodName, List<WarpartyLobbyPlayer> targetPlayers, params object[] parameters)
    {
        if (targetPlayers.Count == 1)
        {
            TargetRPC(methodName, targetPlayers[0], parameters);
            return;
        }

        int[] targetActors = new int[targetPlayers.Count];
        for (int i = 0; i < targetPlayers.Count; i++)
        {
            targetActors[i] = targetPlayers[i].AssignedConnection.ActorNumber;
        }

        MultitargetRPC(methodName, targetActors, parameters);
    }

    /// <summary>
    /// Sends an RPC to many players to execute a a method, but is optimized to be much more efficient.
    /// </summary>
    public void MultitargetRPC( string methodName, List<Player> targetPlayers, params object[] parameters )
    {
        if( targetPlayers.Count == 1 )
        {
            TargetRPC( methodName, targetPlayers[0], parameters );
            return;
        }

        int[] targetActors = new int[targetPlayers.Count];
        for( int i = 0; i < targetPlayers.Count; i++ )
        {
            targetActors[i] = targetPlayers[i].ActorNumber;
        }

        MultitargetRPC( methodName, targetActors, parameters );
    }

    /// <summary>
    /// Builds the same hashtable PUN uses for its own RPC event and raises it only to the listed
    /// actor numbers, so one event reaches many chosen players.
    /// </summary>
    private void MultitargetRPC( string methodName, int[] targetActors, params object[] parameters )
    {

        Hashtable rpcHashTable = new ExitGames.Client.Photon.Hashtable();
        rpcHashTable[(byte)0] = this.photonView.ViewID; ;
        // The prefix key is written only when a prefix is set.
        if( photonView.Prefix > 0 )
        {
            rpcHashTable[(byte)1] = (short)photonView.Prefix;
        }

        rpcHashTable[(byte)2] = PhotonNetwork.ServerTimestamp;
        int calls = 0;
        // A known shortcut sends a one-byte index instead of the method name string.
        if( PhotonNetwork.rpcShortcuts.TryGetValue( methodName, out calls ) )
        {
            rpcHashTable[(byte)5] = (byte)calls;
        }
        else
        {
            rpcHashTable[(byte)3] = methodName;
        }

        // Empty or null parameters leave the key out entirely.
        if( parameters != null && parameters.Length > 0 )
        {
            rpcHashTable[(byte)4] = parameters;
        }

        ExitGames.Client.Photon.SendOptions sendOptions = new ExitGames.Client.Photon.SendOptions();
        sendOptions.Reliability = true;
        sendOptions.Encrypt = false;
        // Event code 200 is the code PUN reads as an RPC, so receivers dispatch it like a normal
        // PunRPC.
        PhotonNetwork.RaiseEvent( (byte)200, rpcHashTable, new RaiseEventOptions() { TargetActors = targetActors }, sendOptions );
    }

    #endregion

    #region Overrides

    #region Override Syncvar Methods

    public virtual void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
    }

    #endregion

    #region Unity messages

    protected virtual void Awake()
    {
        // Server hooks run before client hooks; on the master client both run, because isClient is
        // always true.
        if (isServer)
        {
            PreStartServer();
        }
        if (isClient)
        {
            PreStartClient();
        }
    }

    protected virtual void Start()
    {
        if (isServer)
        {
            OnStartServer();
        }
        if (isClient)
        {
            OnStartClient();
        }
        // Authority is given only when this peer owns the view; scene objects with no owner skip
        // it.
        if (photonView != null && photonView.Owner != null && photonView.Owner.IsLocal)
        {
            OnStartAuthority();
        }
    }

    #endregion

    #region Virtual PUN functionality

    public virtual void PreStartServer() { }

    public virtual void PreStartClient() { }

    public virtual void OnStartServer() { }

    public virtual void OnStartClient() { }

    public virtual void OnStartAuthority() { }

    /// <summary>
    /// Every Unity destroy, local or networked, goes through OnNetworkDestroy.
    /// </summary>
    private void OnDestroy()
    {
        OnNetworkDestroy();
    }

    public virtual void OnNetworkDestroy() { }

    #endregion

    public void SetClientServerValues()
    {
    }

    #endregion

    #region Commands

    public void RemoteDestroy()
    {
        if( photonView )
        {
            // Only the owner, or anyone when the view has no owner, may destroy it over the
            // network; other peers only log a warning.
            if( photonView.Owner == null || photonView.Owner.IsLocal )
            {
                PhotonNetwork.Destroy( gameObject );
            }
            else
            {
                Debug.LogWarning( "We tried to destroy on not the server" );
            }
        }
        else
        {
            Debug.LogWarning( "Photonview was null in remotedestroy" );
        }
    }

    #endregion

    #region RPCs

    [PunRPC]
    protected void PUNTargetDestroyRemote()
    {
        PhotonNetwork.Destroy( gameObject );
    }

    #endregion
    #region Utility

    public LocalGameSettings WarpartySettings { get => Data.LocalGameSettings; }

    /// <summary>
    /// Similar to OnStartClient, but an overridable function for the OnLevelLoaded event.
    /// </summary>
    protected virtual void OnLevelLoaded()
    {

    }
    #endregion
    #region Misc

    /// <summary>
    /// Destroys an object after skipping the given number of frames.
    /// </summary>
    /// <param name="iNumberOfFramesToWait">Number of frames to wait before destroying.</param>
    public void DelayedDestroy( int iNumberOfFramesToWait = 1 )
    {
        StartCoroutine( DestroyFrameSkip( iNumberOfFramesToWait ) );
    }

    /// <summary>
    /// Each yield skips one frame; zero or negative counts destroy at once on the first step.
    /// </summary>
    IEnumerator DestroyFrameSkip(int iFramesToSkip)
    {
        for( int i = 0; i < iFramesToSkip; i++ )
        {
            yield return null;
        }

        RemoteDestroy();
    }

    #endregion
}
