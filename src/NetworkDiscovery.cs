using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

/// <summary>
/// Listeners receive the sender address first, then the broadcast data.
/// </summary>
[Serializable]
public class EventOnMessageFromDiscovery : UnityEvent<string, string> { }

/// <summary>
/// Broadcasts the current machine's ip address in order to for other clients and servers to find them.
/// </summary>
public class WarpartyNetDiscovery : NetworkDiscovery
{
	private WarpartyNetworkManager m_oNetManager;

	/// <summary>
	/// The event which is triggered when a server is sending broadcast messages
	/// </summary>
	public EventOnMessageFromDiscovery OnFoundServer = new EventOnMessageFromDiscovery();

	/// <summary>
	/// The ip address of the last received server broadcast
	/// </summary>
	public string sLastReceivedAdress = string.Empty;

	/// <summary>
	/// Reference to the network manager
	/// </summary>
	public WarpartyNetworkManager oNetManager
	{
		get
		{
			// Looked up lazily on first access and cached; stays null if no WarpartyNetworkManager
			// is on this GameObject.
			if( m_oNetManager == null )
			{
				m_oNetManager = GetComponent<WarpartyNetworkManager>();
			}
			return m_oNetManager;
		}
	}

	/// <summary>
	/// Starts this instance as a server.
	/// </summary>
	public new void StartAsServer()
	{
		sLastReceivedAdress = string.Empty;
		// Skips starting when discovery is already running, so a second call leaves the current
		// mode unchanged.
		if( !running )
		{
			base.StartAsServer();
		}
	}

	/// <summary>
	/// Starts this instance as a client.
	/// </summary>
	public new void StartAsClient()
	{
		sLastReceivedAdress = string.Empty;
		if( !running )
		{
			base.StartAsClient();
		}
	}

	/// <summary>
	/// Stops the broadcast.
	/// </summary>
	public new void StopBroadcast()
	{
		sLastReceivedAdress = string.Empty;
		// Only stops when running, so calling this while idle just clears the stored address.
		if( running )
		{
			base.StopBroadcast();
		}
	}

	/// <summary>
	/// Receives a NetworkDiscovery broadcast, and invokes the event. Typically called by a client.
	/// </summary>
	/// <param name="fromAddress"></param>
	/// <param name="data"></param>
	public override void OnReceivedBroadcast(string fromAddress, string data)
	{
		base.OnReceivedBroadcast(fromAddress, data);
		// Recorded before listeners run, so handlers can read sLastReceivedAdress.
		sLastReceivedAdress = fromAddress;
		OnFoundServer.Invoke(fromAddress, data);
	}
}
