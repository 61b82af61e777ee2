/// <summary>
/// Turns its configured stat modification into a full collection on first access and caches it, so
/// every GetStatBoost lookup reads that one collection.
/// </summary>
public class EntityEffectStatModifyComponent : EntityEffectComponent
{
	[UnityEngine.Header("Statboost settings")]
	public StatboostCollectionBase oStatModification;

	private StatboostCollection m_SBColl;
	
	public StatboostCollection SBColl
	{
		get
		{
			if (m_SBColl == null)
			{
				m_SBColl = oStatModification.GetFullCollection();
			}
			return m_SBColl;
		}
	}

	public GenericStatboost<T> GetStatBoost<T>() where T : IStatboost<T>, new()
	{
		return SBColl.GetStatboost<T>();
	}
}
