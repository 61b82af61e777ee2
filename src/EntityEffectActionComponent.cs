/// <summary>
/// Base for actions a trigger can run; each subclass implements DoAction, which receives the
/// trigger component.
/// </summary>
public abstract class EntityEffectActionComponent : EntityEffectComponent
{
    public abstract void DoAction(EntityEffectTriggerComponent trigger);
}
