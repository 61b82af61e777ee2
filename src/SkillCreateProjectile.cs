using UnityEngine;

/// <summary>
/// A skill component that spawns a projectile
/// </summary>
public class SkillCreateProjectile : BaseSkillComponent {

	/// <summary>
	/// Which bone to use as an origin. If this string is empty, the default origin point is used, for humanoid units resolves to the right hand bone.
	/// </summary>
	[Header("Projectile Settings")]
	public string sBoneOrigin = string.Empty;
	/// <summary>
	/// What projectile to spawn
	/// </summary>
	public EntityProjectileComponent oProjectile;

	/// <summary>
	/// Event that is triggered at the end of CreateProjectile
	/// </summary>
	public EventSkillEvent EventOnCreateProjectile = new EventSkillEvent();

}
