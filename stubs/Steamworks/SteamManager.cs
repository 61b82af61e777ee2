// Stand-in for Steamworks.NET (Steam platform API): SteamManager, the MonoBehaviour singleton that initialises Steam and runs its callbacks each frame.
using UnityEngine;

/// <summary>
/// Creates itself (a "SteamManager" GameObject kept across scenes) on first access of
/// <see cref="Initialized"/>, initialises the Steam API once and calls SteamAPI.RunCallbacks in
/// every Update.
/// </summary>
public class SteamManager : MonoBehaviour
{
	protected static SteamManager s_instance;
	protected static bool s_EverInitialized;
	private static bool s_RestorePending;

	protected bool m_bInitialized;
	private bool m_bAwoken;

	protected static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				SteamManager created = new GameObject("SteamManager").AddComponent<SteamManager>();
				// AddComponent runs Awake at once; make sure of it.
				if (!created.m_bAwoken)
					created.Awake();
				return s_instance != null ? s_instance : created;
			}
			return s_instance;
		}
	}

	public static bool Initialized
	{
		get { return Instance.m_bInitialized; }
	}

	protected virtual void Awake()
	{
		if (m_bAwoken)
			return;
		m_bAwoken = true;

		if (s_instance != null && s_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		// The manager lives for the whole run.
		DontDestroyOnLoad(gameObject);

		if (Steamworks.SteamAPI.RestartAppIfNecessary(Steamworks.AppId_t.Invalid))
		{
			Application.Quit();
			return;
		}

		m_bInitialized = Steamworks.SteamAPI.Init();
		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Steam is not running (stand-in: SteamSim.ClientRunning is off).");
			return;
		}
		s_EverInitialized = true;
	}

	protected virtual void OnEnable()
	{
		if (s_instance == null)
			s_instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (s_instance != this)
			return;
		s_instance = null;
		if (!m_bInitialized)
			return;
		Steamworks.SteamAPI.Shutdown();
	}

	/// <summary>
	/// After UnityStandIn.Engine.Reset (which destroys every object) a manager that had started
	/// Steam comes back at the next frame, as the DontDestroyOnLoad manager of a real run would
	/// still be there for the static SteamConnect that keeps relying on it.
	/// </summary>
	internal static void OnEngineReset()
	{
		s_RestorePending = s_EverInitialized;
	}

	internal static void RestoreAfterReset()
	{
		if (!s_RestorePending)
			return;
		s_RestorePending = false;
		if (s_instance == null && UnityStandIn.SteamSim.ClientRunning)
			_ = Initialized;
	}

	protected virtual void Update()
	{
		if (!m_bInitialized)
			return;
		Steamworks.SteamAPI.RunCallbacks();
	}
}
