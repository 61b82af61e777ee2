/// <summary>
/// On the server, listens to the owner weapon's kill event and runs every linked action when the
/// killed target matches eEntityTypesToListenTo and is allied or an enemy as the two flags allow. A
/// null target is ignored; any other target becomes oSource before filtering.
/// </summary>
public class EntityEffectTriggerOnKillComponent : EntityEffectTriggerComponent
{
	[UnityEngine.Header("Killer filters")]
	public bool bTriggerOnKilledIsAllied = false;
	public bool bTriggerOnKilledIsEnemy = true;
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType eEntityTypesToListenTo;
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType eEntityTypeKilledToTrigger;
	
	
	public override void ServerSideInit()
	{
		base.ServerSideInit();
		oEntity.WeaponComponent.EventOnKill.AddListener(OnKill);
	}

	private void OnKill(BaseEntity target)
	{
		if (target != null)
		{
			oSource = target;
            if (!Utility.CompareSourceToBitmask(target.UnitEntityType, eEntityTypesToListenTo))
            {
	            return;
            }
			
			if ((oSource.IsAllied(oEntity) && bTriggerOnKilledIsAllied) || (!oSource.IsAllied(oEntity) && bTriggerOnKilledIsEnemy))
			{
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
				{
					oAction.DoAction(this);
				}
			}
		}
	}
}
