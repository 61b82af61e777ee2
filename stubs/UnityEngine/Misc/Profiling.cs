// Stand-in for UnityEngine.Profiling (Unity profiler): the namespace, which src imports without using any of its members.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}
