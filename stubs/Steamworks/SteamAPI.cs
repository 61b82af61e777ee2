// Stand-in for Steamworks.NET (Steam platform API): SteamAPI (Init, RunCallbacks, Shutdown, RestartAppIfNecessary).
namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>
		/// Succeeds when the stand-in's Steam client "runs" (SteamSim.ClientRunning, default on;
		/// STEAM_STANDIN_OFFLINE=1 turns it off). Loads the stored stats file and registers the
		/// Steam web API host.
		/// </summary>
		public static bool Init()
		{
			lock (SteamState.Sync)
			{
				if (!UnityStandIn.SteamSim.ClientRunning)
				{
					SteamState.ApiInitialized = false;
					return false;
				}
				SteamState.EnsureLoaded();
				SteamState.ApiInitialized = true;
			}
			SteamWebApiStandIn.Register();
			return true;
		}

		public static void Shutdown()
		{
			lock (SteamState.Sync)
				SteamState.ApiInitialized = false;
		}

		/// <summary>No relaunch through a Steam client: the game keeps running.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		/// <summary>Delivers the callbacks and call results queued since the previous run.</summary>
		public static void RunCallbacks()
		{
			SteamCallbackQueue.Run();
		}

		/// <summary>True when the interfaces may be used (Init succeeded and no Shutdown since).</summary>
		internal static bool Ready
		{
			get
			{
				if (!SteamState.ApiInitialized)
					return false;
				SteamState.EnsureLoaded();
				return true;
			}
		}
	}
}
