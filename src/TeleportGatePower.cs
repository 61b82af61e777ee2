/*
 * Shared gate data: a twin gate transform, an entrance or exit type, and an owner read from this
 * object's BaseEntity at Start.
 */
using UnityEngine;

public class TeleportGatePower : MonoBehaviour
{
    protected WarpartyPlayer _owner;

    public Transform TwinGateLocation;
    
    public enum TeleportationGateType
    {
        TGT_Entrance,
        TGT_Exit,
    }

    public TeleportationGateType GateType;

    void Start()
    {
        GateType = TeleportationGateType.TGT_Entrance;
        _owner = GetComponent<BaseEntity>().GetOwner();
    }
    
}
