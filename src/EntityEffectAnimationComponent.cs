/*
 * Keeps an animation layer name on an effect component; server-side init defers to the base class
 * and OnDestroy does no work.
 */
using UnityEngine;

public class EntityEffectAnimationComponent : EntityEffectComponent
{
    #region Properties

    public string sAnimationLayerToAssume = string.Empty;
    #endregion


    public override void ServerSideInit() 
    {
        base.ServerSideInit();
    }

	private void OnDestroy()
	{
        if (!WarpartyNetworkBehaviour.isServer)
            return;
	}
}
