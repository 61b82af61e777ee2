/// <summary>
/// Holds a damage multiplier and the category it targets, defaulting to all categories with a
/// factor of 1.
/// </summary>
public class EntityEffectDamageMultiplierComponent : EntityEffectComponent
{
	[UnityEngine.Header("Damage multiplication settings")]
	public EDamageableCategory eDamageCategory = EDamageableCategory.Cat_All;
	public float fDamageMultiplier = 1;
}
