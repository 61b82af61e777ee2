// Stand-in for UnityEngine.Rendering (Unity rendering settings): the enums that renderers and cameras are set with.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		Simple = 3
	}
}
