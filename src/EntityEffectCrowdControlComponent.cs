/// <summary>
/// Adds one inspector setting that chooses the crowd-control type, under its own header.
/// </summary>
public class EntityEffectCrowdControlComponent : EntityEffectComponent
{
	[UnityEngine.Header("Crowd control effects")]
	public ECrowdControl eCrowdControlType;
}
