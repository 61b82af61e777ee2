/*
 * Two asset types describe effects that animations spawn. AnimationObject gives the prefab, the
 * bone to attach it to, a lifetime, and a rotation, position and scale to apply. AnimatorSupport
 * reads these when attaching and removing spawned objects.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnimationEventEffectDescription", menuName = "AnimationEvent Effect/AnimationEvent Effect Description", order = 1)]
public class AnimationEventEffectDescription : ScriptableObject {
	public string sUniqueID;
	public GameObject oTrailObject;
	public string sBoneName;
	public Vector3 vSpawnOffset = Vector3.zero;
	public Quaternion qSpawnRotationOffset = Quaternion.identity;
}

[CreateAssetMenu(fileName = "Animation Data Container", menuName = "Data/Animation Data Container", order = 1)]
public class AnimationObject : ScriptableObject {
	/// <summary>
	/// AnimatorSupport.Attach names the spawned instance after this ID, and EndAnimationObject
	/// later finds the instance to remove by that same name.
	/// </summary>
	public string sID = string.Empty;
	public GameObject oObjectToAttach;
	public string sBoneToAttachTo = string.Empty;
	/// <summary>
	/// A value of zero or below means Attach sets no timed destroy, so the instance lives until
	/// EndAnimationObject removes it or its bone is destroyed.
	/// </summary>
	public float fMaxLifeTime;
	public Quaternion qRotationOffset = Quaternion.identity;
	public Vector3 vTranslationOffset = Vector3.zero;
	public Vector3 vScale = new Vector3(1, 1, 1);
}
