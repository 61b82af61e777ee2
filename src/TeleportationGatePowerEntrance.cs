/*
 * Entrance gate that searches the scene for an exit gate every frame while unlinked and uses its
 * transform as TwinGateLocation. Trigger contacts are ignored until it is linked, then checked for
 * the same owner.
 */
using UnityEngine;


public class TeleportationGatePowerEntrance : TeleportGatePower
{
    

    // Update is called once per frame
    void Update()
    {
        
        if (TwinGateLocation == null)
        {
            var findexit = FindObjectOfType<TeleportationGatePowerExit>();
            if (findexit != null)
            {
                TwinGateLocation = findexit.transform;
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (TwinGateLocation == null)
        {
            return;
        }

        BaseEntity otherBaseEntity = other.GetComponent<BaseEntity>();
        if (otherBaseEntity != null && _owner == otherBaseEntity.GetOwner())
        {
        }
    }
}
