/*
 * A gate-building ability that allows at most one entrance and one exit at a time. It hides and
 * refuses the matching gate type while any gate of that type exists in the scene. Otherwise it
 * defers to the normal building checks.
 */
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_Teleport_", menuName = "Construction abilities/Teleportation Gate", order = 1)]
public class ConstructionAbility_TeleportGate : ConstructionAbility_Building
{
    public TeleportGatePower.TeleportationGateType GateType;

    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        outShouldBeListed = true;

        // FindObjectsOfType scans the whole scene without regard to owner, so a gate built by any
        // player blocks everyone. Its default call also returns only active objects.
        if (GateType == TeleportGatePower.TeleportationGateType.TGT_Entrance && GameObject.FindObjectsOfType<TeleportationGatePowerEntrance>().Length >= 1)
        {
            outShouldBeListed = false;
            return false;
        }

        // The exit check works the same way as the entrance check, and a gate of another type
        // passes both checks and goes to the base class.
        if (GateType == TeleportGatePower.TeleportationGateType.TGT_Exit && GameObject.FindObjectsOfType<TeleportationGatePowerExit>().Length >= 1)
        {
            outShouldBeListed = false;
            return false;
        }

        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }
}
