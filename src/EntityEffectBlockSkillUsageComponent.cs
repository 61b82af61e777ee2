/// <summary>
/// Adds no members, so it behaves exactly as EntityEffectComponent does.
/// </summary>
public class EntityEffectBlockSkillUsageComponent : EntityEffectComponent
{
}
