/*
 * Exit gate that sets its type and, when destroyed, unlinks one entrance found in the scene so
 * that entrance searches again.
 */
using UnityEngine;


public class TeleportationGatePowerExit : TeleportGatePower
{
    void Start()
    {
        GateType = TeleportationGateType.TGT_Exit;
    }

    private void OnDestroy()
    {
        var entrance = FindObjectOfType<TeleportationGatePowerEntrance>();
        
        if (entrance != null)
        {
            entrance.TwinGateLocation = null;
        }
    }
}
