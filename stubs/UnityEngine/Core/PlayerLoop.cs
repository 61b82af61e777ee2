// Stand-in for UnityEngine (Unity engine): the UnityEngine.PlayerLoop namespace, which src imports without using any of its members (Initialization is one of its phase marker types).
namespace UnityEngine.PlayerLoop
{
	public struct Initialization { }
}
