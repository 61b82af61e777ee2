/*
 * Holds, as static state, the player whose vision a spectator currently sees. Setting a different
 * player redraws every entity, turns fog of war on for a non-null holder and off for null,
 * rebuilds the minimap and refreshes the build queue render; setting the same player again does
 * nothing.
 */
using UnityEngine;

public static class SpectatorDetails
{
    static WarpartyPlayer _currentVisionHolder;
    public static WarpartyPlayer CurrentVisionHolder
    {
        get
        {
            return _currentVisionHolder;
        }
        set
        {
            if(value != _currentVisionHolder)
            {
                _currentVisionHolder = value;

                foreach(var item in LevelCollectionManager.Instance.aAllEntities) {
                    item.RefreshVisuals();
                }

                WarpartyPlayer.Local.oRenderingManager.ToggleFogOfWar(CurrentVisionHolder != null);

                WarpartyPlayer.Local.oRenderingManager.CreateMinimap(CurrentVisionHolder != null);

                WarpartyPlayer.Local.RefreshBuildQueueRender();
            }
        }
    }
}
