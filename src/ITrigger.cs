/// <summary>
/// Anything that can set off a level action: tripwires, entities, level actions themselves. It is
/// what LevelAction.DoAction receives as the reason it runs; actions that need more ask for the
/// narrower IUnitTrigger or IComponentTrigger.
/// </summary>
public interface ITrigger
{
}
