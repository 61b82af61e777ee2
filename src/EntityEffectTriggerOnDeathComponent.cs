/// <summary>
/// On the server, listens for the owner's death and runs every linked action depending on the
/// killer. A null killer fires only when bTriggerOnKillerNull is set. Any other killer must match
/// eEntityTypesToListenTo and be allied or an enemy as the two flags allow. The killer, null or
/// not, becomes oSource.
/// </summary>
public class EntityEffectTriggerOnDeathComponent : EntityEffectTriggerComponent
{
	[UnityEngine.Header("Killer filters")]
	public bool bTriggerOnKillerAllied = false;
	public bool bTriggerOnKillerEnemy = true;
	public bool bTriggerOnKillerNull = false;
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType eEntityTypesToListenTo;
	
	
	public override void ServerSideInit()
	{
		base.ServerSideInit();
		oEntity.EventOnDeath.AddListener(OnDeath);
	}

	private void OnDeath(BaseEntity source, BaseEntity killer)
	{
		oSource = killer;
		if (bTriggerOnKillerNull && killer == null)
		{
			foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
			{
				oAction.DoAction(this);
			}
		}
		else if(killer != null)
		{
            if (!Utility.CompareSourceToBitmask(killer.UnitEntityType, eEntityTypesToListenTo))
            {
	            return;
            }
			
			if (bTriggerOnKillerAllied && killer.IsAllied(oEntity) || bTriggerOnKillerEnemy && !killer.IsAllied(oEntity))
			{
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
				{
					oAction.DoAction(this);
				}
			}
		}
	}

}
