/*
 * Tames an unowned, visible wild dino by spending the owner's power, priced at the target's
 * current health times AbilityCostReduction. HandleTargetableAbility drives targeting from the
 * mouse. Over a qualifying, affordable target it shows the cursor and sends UseAbility on click,
 * and over an unaffordable one a click raises a not-enough-power alert. ServerUseAbility checks
 * the target again, spawns an owned prefab for the target's dino type at its position and
 * rotation, charges the power, hands over the current health and cleans up the wild entity.
 * Crystals and berry bushes are never valid targets.
 */
using UnityEngine;

public class AbilityBeastMasterSage : UnitActiveAbility
{
    public BaseEntity WildTrex;
    public BaseEntity WildTriceratops;
    public BaseEntity WildVelociraptor;
    public BaseEntity WildPsitacosaurus;
    public float TimeUntilPrefabDestroy = 5f;
    public float AbilityCostReduction = 1f;

    public override void HandleTargetableAbility()
    {
        RaycastHit raycastHitEntity;
        var mouseRay = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);

        // Casts up to 1000 units against the Entity layer alone, and a miss hides the cursor.
        if (Physics.Raycast(mouseRay, out raycastHitEntity, 1000, 1 << LayerMask.NameToLayer("Entity")))
        {
            var hitEntity = raycastHitEntity.collider.GetComponent<BaseEntity>();
            // For example, a target at 120 health with AbilityCostReduction 1 needs at least 120
            // power, and at 0.5 it needs 60.
            if (hitEntity && !hitEntity.HasOwner &&
                hitEntity.bIsVisible &&
                hitEntity.BuildingEntityType != BuildingEntityType.ET_Crystal &&
                hitEntity.BuildingEntityType != BuildingEntityType.ET_BerryBush &&
                _entity.GetOwner().PowerHandler.PowerAmount >= (hitEntity.HealthComponent.GetHealth() * AbilityCostReduction))
            {
                HumanPlayer.ShouldShowCursor = true;

                if (InputController.Instance.GetButtonDown("SelectBuildSkill", false))
                {
                    _entity.ActiveAbility.UseAbility(hitEntity);
                }
            }
            else
            {
                bool inputDown = InputController.Instance.GetButtonDown("SelectBuildSkill", false);
                // Repeats every target test except the power check, so the alert appears only when
                // a click lands on a target that failed for lack of power.
                if (inputDown  &&
                    hitEntity && !hitEntity.HasOwner &&
                    hitEntity.bIsVisible &&
                    hitEntity.BuildingEntityType != BuildingEntityType.ET_Crystal &&
                    hitEntity.BuildingEntityType != BuildingEntityType.ET_BerryBush &&
                    AlertManager.Instance != null)
                {
                    AlertManager.Instance.ShowAlert(AlertManager.AlertType.NotEnoughPower, new Vector3(-10000, -10000, -10000));
                }
                HumanPlayer.ShouldShowCursor = false;
            }
        }
        else
        {
            HumanPlayer.ShouldShowCursor = false;
        }
    }

    protected override void ServerUseAbility(BaseEntity target)
    {
        // The server repeats the client tests and also requires a health component, since both the
        // cost and the copied health are read from it.
        if (target == null || !target.HasHealthComponent || target.HasOwner ||
            target.BuildingEntityType == BuildingEntityType.ET_Crystal ||
            target.BuildingEntityType == BuildingEntityType.ET_BerryBush)
        {
            return;
        }

        if (_entity == null || !_entity.HasOwner || _entity.GetOwner().PowerHandler == null)
        {
            return;
        }

        if (_entity.GetOwner().PowerHandler.PowerAmount < (target.HealthComponent.GetHealth() * AbilityCostReduction))
        {
            return;
        }

        base.ServerUseAbility(target);
        BaseEntity newTamedDino = null;

        // Stegosaurus and any unlisted type create nothing, so the method returns below with no
        // power spent and the wild target left in place.
        switch (target.DinoType)
        {
            case DinoType.DT_Psittacosaurus:
                newTamedDino = Utility.CreateEntity<BaseEntity>(target.transform.position, target.transform.rotation, WildPsitacosaurus, _entity.GetOwner(), null, false, true);
                break;
            case DinoType.DT_Stegosaurus:
                break;
            case DinoType.DT_Trex:
                newTamedDino = Utility.CreateEntity<BaseEntity>(target.transform.position, target.transform.rotation, WildTrex, _entity.GetOwner(), null, false, true);
                break;
            case DinoType.DT_Triceratops:
                newTamedDino = Utility.CreateEntity<BaseEntity>(target.transform.position, target.transform.rotation, WildTriceratops, _entity.GetOwner(), null, false, true);
                break;
            case DinoType.DT_Velociraptor:
                newTamedDino = Utility.CreateEntity<BaseEntity>(target.transform.position, target.transform.rotation, WildVelociraptor, _entity.GetOwner(), null, false, true);
                break;
            default:
                break;
        }

        if (newTamedDino == null)
        {
            return;
        }

        // The cost is read before CleanupEntity and truncated to int, so 75.6 health at factor 1
        // charges 75 power, even though the check above compared against 75.6.
        _entity.GetOwner().PowerHandler.SetPowerAmount(_entity.GetOwner().PowerHandler.PowerAmount - (int)(target.HealthComponent.GetHealth() * AbilityCostReduction));
        newTamedDino.HealthComponent.SetHealth(target.HealthComponent.GetHealth());

        // Requires an EntityStorageComponent on the target, and the flag is set before cleanup so
        // it is in place when CleanupEntity runs.
        target.GetComponent<EntityStorageComponent>().KilledByAbility = true;
        target.CleanupEntity();

        if (newTamedDino != null)
        {
            newTamedDino.AIBehaviour.HandleClickCommand(newTamedDino.transform.position, null, false, false, false);
        }

        if (WarpartyNetworkBehaviour.isClient)
        {
            // Only when this instance is also a client does it spawn the effect at the new dino,
            // which is removed after TimeUntilPrefabDestroy seconds.
            Destroy(Instantiate(EffectToPlayOnActivate, newTamedDino.transform.position, EffectToPlayOnActivate.transform.rotation), TimeUntilPrefabDestroy);
        }
    }

    protected override void ClientUseAbility(BaseEntity target)
    {
        if (target.DinoType == DinoType.DT_None)
        {
            return;
        }

        base.ClientUseAbility(target);

        _spawnedObject = Instantiate(EffectToPlayOnActivate, target.transform);
    }

    protected override void ClientStopAbility()
    {
        base.ClientStopAbility();

        Destroy(_spawnedObject);
        // The cooldown starts here, when the client stops the ability, not at use time.
        StartCooldown();
    }

    protected override void ServerStopAbility()
    {
        base.ServerStopAbility();
    }
}
