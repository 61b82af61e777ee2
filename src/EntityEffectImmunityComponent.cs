public class EntityEffectImmunityComponent : EntityEffectComponent
{
	
}
