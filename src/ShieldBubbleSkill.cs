/*
 * Keeps a refilling shield on allied units while they stay inside the bubble's trigger; all of
 * this work happens on the server. Living units of the owner's team are listed once when they
 * enter and dropped when they leave. Each frame, any listed living unit whose shield is exactly 0
 * gets AbsorbPerUnit again, and destroying the bubble sets the shields of units still listed to 0.
 * SetOwner must be called before any unit enters, because the team check reads _owner.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class ShieldBubbleSkill : WarpartyNetworkBehaviour
{
    private WarpartyPlayer _owner;
    List<EntityHealthComponent> AllAffectedUnits = new List<EntityHealthComponent>();
    public int AbsorbPerUnit = 50;

    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;
    }

    private void Update()
    {
        if (!isServer)
            return;

        foreach (var i in AllAffectedUnits)
        {
            if(i.GetShieldValue() == 0 && !i.oEntity.AnimatorHandler.IsDead)
            {
                // With the default of 50, a hit that empties the shield is refilled on the next
                // frame.
                i.SetTotalShieldValue(AbsorbPerUnit);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isServer || other == null)
            return;

        EntityHealthComponent healthComp = other.GetComponent<EntityHealthComponent>();

        if(healthComp == null || healthComp.GetOwner() == null)
            return;

        // The Contains check stops a unit with several trigger contacts from being listed twice.
        if(_owner.iTeamID == healthComp.GetOwner().iTeamID && !AllAffectedUnits.Contains(healthComp) && !healthComp.oEntity.AnimatorHandler.IsDead)
        {
            AllAffectedUnits.Add(healthComp);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isServer)
            return;

        EntityHealthComponent healthComp = other.GetComponent<EntityHealthComponent>();

        if(AllAffectedUnits.Contains(healthComp))
        {
            AllAffectedUnits.Remove(healthComp);
        }
    }

    private void OnDestroy()
    {
        foreach (var i in AllAffectedUnits)
        {
            i.SetTotalShieldValue(0);
        }
    }    
}
