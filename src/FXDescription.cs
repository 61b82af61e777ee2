/*
 * Serializable description of a visual effect: a prefab, offsets, a uniform size and an optional
 * lifetime. Two methods spawn the effect on a client, either free in the world or parented to a
 * transform. Both methods log a warning and return null when not running as a client. They also
 * return null when the prefab is missing or has no ParticleSystem anywhere in its hierarchy. The
 * spawned object is scaled by size, and the same size becomes the orthographic size of every
 * Projector under it.
 */
using UnityEngine;

[System.Serializable]
public struct FXDescription
{
	[Header("Settings")]
	public GameObject particleVisuals;

	public bool oneshot;

	public float maxLifetime;

	[Header("Positioning Setting")]
	public bool rotateWithSource;

	public Vector3 rotOffset;

	public Vector3 posOffset;

	public float size;

	[Header("Sound Settings")]
	public bool playSound;

	public string audioID;

	public GameObject PlayParticleClientOnly(Vector3 position, Quaternion rotation)
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			Debug.LogWarning("Attempting to play particle " + particleVisuals + " on a non-client instance! ");
			return null;
		}
		GameObject gameObject = null;
		if (particleVisuals != null && particleVisuals.GetComponentInChildren<ParticleSystem>() != null)
		{
			Quaternion quaternion = particleVisuals.transform.rotation;
			Vector3 eulerAngles = quaternion.eulerAngles;
			// The rotation starts from the prefab's own Euler angles plus rotOffset. The caller's
			// rotation adds only its yaw, and only when rotateWithSource is set. For example,
			// prefab yaw 0, source yaw 90 and offset yaw 10 give 100.
			quaternion = Quaternion.Euler(eulerAngles.x + rotOffset.x, rotateWithSource ? (quaternion.eulerAngles.y + rotation.eulerAngles.y + rotOffset.y) : (quaternion.eulerAngles.y + rotOffset.y), quaternion.eulerAngles.z + rotOffset.z);
			gameObject = Object.Instantiate(particleVisuals, position + posOffset, quaternion);
			gameObject.transform.localScale = Vector3.one * size;
			// A ParticleAutoDestroy is added at the root only when none exists anywhere in the
			// spawned hierarchy, so prefabs that already carry one are not given a second.
			if (oneshot && gameObject.GetComponentInChildren<ParticleAutoDestroy>() == null)
			{
				gameObject.AddComponent<ParticleAutoDestroy>();
			}
			// A positive maxLifetime sets a destroy timer whether or not oneshot is set; zero or a
			// negative value sets no timer.
			if (maxLifetime > 0f)
			{
				Object.Destroy(gameObject.gameObject, maxLifetime);
			}
			Projector[] componentsInChildren = gameObject.GetComponentsInChildren<Projector>();
			foreach (Projector projector in componentsInChildren)
			{
				projector.orthographicSize = size;
			}
		}
		return gameObject;
	}

	public GameObject AttachParticleClientOnly(Transform parent, Vector3 RelativePosition, Quaternion RelativeRotation)
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			Debug.LogWarning("Attempting to play particle " + particleVisuals + " on a non-client instance! ");
			return null;
		}
		GameObject gameObject = null;
		if (particleVisuals != null && particleVisuals.GetComponentInChildren<ParticleSystem>() != null)
		{
			Quaternion quaternion = particleVisuals.transform.rotation;
			Vector3 eulerAngles = quaternion.eulerAngles;
			quaternion = Quaternion.Euler(eulerAngles.x + rotOffset.x, rotateWithSource ? (quaternion.eulerAngles.y + RelativeRotation.eulerAngles.y + rotOffset.y) : (quaternion.eulerAngles.y + rotOffset.y), quaternion.eulerAngles.z + rotOffset.z);
			// The offset is added to the parent's position in world space without being rotated by
			// the parent, while the rotation is composed with the parent's rotation.
			gameObject = Object.Instantiate(particleVisuals, parent.position + RelativePosition, parent.rotation * quaternion);
			// SetParent keeps the world pose just computed, and from then on the effect follows
			// the parent.
			gameObject.transform.SetParent(parent);
			// Scale is set after parenting, so it is local and multiplies with the parent's own
			// scale.
			gameObject.transform.localScale = Vector3.one * size;
			if (oneshot && gameObject.GetComponentInChildren<ParticleAutoDestroy>() == null)
			{
				gameObject.AddComponent<ParticleAutoDestroy>();
			}
			if (maxLifetime > 0f)
			{
				Object.Destroy(gameObject.gameObject, maxLifetime);
			}
			Projector[] componentsInChildren = gameObject.GetComponentsInChildren<Projector>();
			foreach (Projector projector in componentsInChildren)
			{
				projector.orthographicSize = size;
			}
		}
		return gameObject;
	}
}
