using System.Collections.Generic;
using UnityEngine;
public class StatBoostTrigger : CampaignActionTrigger
{
    public StatModificationUpgrade UpgradeToExecute;

    //Lists of the possible things we might want to boost, misc GameObjects will not be included
    public List<SpawnUnitsTrigger> TriggerSpawnedToBoost= new List<SpawnUnitsTrigger>();
    public List<MapEntitySpawner> MapSpawnedToBoost = new List<MapEntitySpawner>();

    public StatBoostTrigger() { }

    /// <summary>
    /// Both loops have empty bodies, so execution changes no units.
    /// </summary>
    public override void ExecuteAction()
    {
        for (int i = TriggerSpawnedToBoost.Count - 1; i >= 0; i--)
        {
        }

        for (int i = MapSpawnedToBoost.Count - 1; i >= 0; i--)
        {
        }
    }
}
