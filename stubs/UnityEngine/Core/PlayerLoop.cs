// Stand-in for UnityEngine (Unity engine): UnityEngine.PlayerLoop phase marker types.
namespace UnityEngine.PlayerLoop
{
	public struct Initialization { }
	public struct EarlyUpdate { }
	public struct PreLateUpdate { }
	public struct PostLateUpdate { }
}
