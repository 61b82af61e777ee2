using UnityEngine;

public static partial class TransformFunctions
{
	/// <summary>
	/// The world scale and world rotation of a transform, so a copy placed without a parent (or
	/// under an unscaled one) looks the same as the source.
	/// </summary>
	public static void GetScaleAndRotation(Transform source, out Vector3 scale, out Quaternion rotation)
	{
		scale = source.lossyScale;
		rotation = source.rotation;
	}
}
