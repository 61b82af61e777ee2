using UnityEngine;

/// <summary>
/// A skill component that spawns a gameobject
/// </summary>
public class SkillCreateObjectComponent : BaseSkillComponent {

	/// <summary>
	/// Whether to directly spawn the object at the target or at the skill user
	/// </summary>
	[Header("Object spawn settings")]
	public bool bSpawnAtTarget;
	/// <summary>
	/// whether to use the object spawned's rotation or the skill user's rotation
	/// </summary>
	public bool bUseObjectRotation;
	/// <summary>
	/// the object that should be displayed. if this is an entity, we use that entity's utility create method to spawn it.
	/// </summary>
	public GameObject oObjectToSpawn;
	public Vector3 vPositionOffset = Vector3.zero;
	public Quaternion rotationOffset = Quaternion.identity;

	/// <summary>
	/// Event that is triggered at the end of CreateObjectAtTarget
	/// </summary>
	public EventSkillEvent EventOnCreatedObject = new EventSkillEvent();

	/// <summary>
	/// Creates the object at the target with or without an offset
	/// </summary>
	public void SkillEventListener_CreateObjectAtTarget()
	{
		if (oSkill.bVerboseSkillDebugging) { Debug.Log("Creating object for skill"); }

		// Spawns at the target plus offset when bSpawnAtTarget is set and at the caster otherwise;
		// the offset only applies to the target case.
		Vector3 position = bSpawnAtTarget ? oSkill.vTargetLocation + vPositionOffset : oSkill.oSkillUser.transform.position;

		// rotationOffset applies only when the caster's rotation is used.
		Quaternion rotation = bUseObjectRotation ?
			oObjectToSpawn.transform.rotation :
			oSkill.oSkillUser.transform.rotation * rotationOffset;
		// Entity prefabs go through CreateEntity so they get the caster's owner and creator; other
		// prefabs are instantiated over the network.
		if (oObjectToSpawn.GetComponent<BaseEntity>() != null)
		{
			Utility.CreateEntity(position, rotation, oObjectToSpawn.GetComponent<BaseEntity>(),oSkill.oSkillUser.GetOwner() ,oSkill.oSkillUser);
		}else
		{
			WarpartyPUNUtility.PUNInstantiate(oObjectToSpawn, position, rotation,0);
		}
		

		EventOnCreatedObject.Invoke();
	}

}
