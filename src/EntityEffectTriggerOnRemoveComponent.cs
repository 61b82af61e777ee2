/// <summary>
/// Runs every linked action once when Unity destroys this component; the network-destroy override
/// only calls the base.
/// </summary>
public class EntityEffectTriggerOnRemoveComponent : EntityEffectTriggerComponent
{

	public override void OnNetworkDestroy()
	{
		base.OnNetworkDestroy();
	}

	private void OnDestroy()
	{
		foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
		{
			oAction.DoAction(this);
		}
	}
}
