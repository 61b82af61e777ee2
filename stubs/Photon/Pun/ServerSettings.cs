// Stand-in for Photon PUN 2 (Photon Unity Networking): ServerSettings (the PhotonServerSettings asset).
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{

	/// <summary>Connection settings; PhotonNetwork loads it from Resources "PhotonServerSettings" or makes a default one.</summary>
	public class ServerSettings : ScriptableObject
	{
		public AppSettings AppSettings = new AppSettings();
		public bool StartInOfflineMode;
		public List<string> RpcList = new List<string>();

		public override string ToString()
		{
			return "ServerSettings: " + AppSettings;
		}
	}
}
