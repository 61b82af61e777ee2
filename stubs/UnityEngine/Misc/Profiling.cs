// Stand-in for UnityEngine.Profiling (Unity profiler): samples are no-ops; memory figures come from the .NET runtime.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static string logFile { get; set; } = "";

		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
		public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
		public static long GetMonoHeapSizeLong() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
		public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalAllocatedBytes(false); }
		public static long GetTotalReservedMemoryLong() { return System.GC.GetGCMemoryInfo().TotalCommittedBytes; }
	}

	public sealed class CustomSampler
	{
		public string name { get; private set; }
		public static CustomSampler Create(string name, bool collectGpuData = false) { return new CustomSampler { name = name }; }
		public void Begin() { }
		public void Begin(Object targetObject) { }
		public void End() { }
	}
}
