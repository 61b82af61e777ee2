// Stand-in for Rewired (input system): InputManager, the scene component that holds the configuration asset and starts ReInput.
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Starts ReInput from its configuration when it wakes. Only one is active: a second one destroys
	/// itself. Destroying the active one stops ReInput.
	/// </summary>
	public class InputManager : MonoBehaviour
	{
		public UserData userData;
		public bool dontDestroyOnLoad = true;

		private void Awake()
		{
			if (ReInput.isReady && ReInput.ActiveManager != null && ReInput.ActiveManager != this)
			{
				Destroy(gameObject);
				return;
			}
			ReInput.Initialize(this, userData);
			if (dontDestroyOnLoad && ReInput.isReady)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		private void OnDestroy()
		{
			if (ReInput.ActiveManager == this)
			{
				ReInput.Shutdown();
			}
		}
	}
}
