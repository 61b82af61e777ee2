// Stand-in for UnityEngine (Unity engine): Light and Projector components (settings kept, nothing lit or projected).
namespace UnityEngine
{
	public enum LightType { Point = 2 }
	public enum LightShadows { None = 0, Soft = 2 }

	/// <summary>
	/// Settings are only stored; unlike Unity, nothing lights the scene.
	/// </summary>
	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float aspectRatio { get; set; } = 1f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public int ignoreLayers { get; set; }
	}
}
