// Stand-in for UnityEngine.Profiling (Unity profiler): samples are no-ops.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }

		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
	}
}
