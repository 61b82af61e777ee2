/*
 * Applies an upgrade's stat boosts to its owner player and to the owner's entities. On the server,
 * Start launches a coroutine that polls every RefreshRate real-time seconds until _owner is set.
 * In one pass it then applies research modifiers, the healer bonus, cost-reduction and
 * production-efficiency boosts, power timing values, and a sweep over every living health
 * component the owner has. Each entity is matched against the four boosts in StatCollection, by
 * unit and building type or, with ApplyByDamageCategory, by damage category, and passed to the
 * attack, defense, interaction and entity updaters. ApplyUpgradeToEntity runs the same matching
 * for one entity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatModificationUpgrade : BaseUpgrade
{
    /// <summary>
    /// When false, entities are matched by unit and building type, and when true, only by the
    /// health component's damage category.
    /// </summary>
    public bool ApplyByDamageCategory;
    public StatboostCollectionBase StatCollection;
    public List<WarpartyPlayer.ResearchModifier> ResearchToModify;
    public int HealerHealingIncrease = 0;
    /// <summary>
    /// Zero leaves the owner's value alone, and any other value overwrites it rather than adding to
    /// it. PowerCostReductionValue follows the same rule.
    /// </summary>
    public float PowerIncreaseTime = 0;
    public float PowerCostReductionValue = 0;
    public bool IsSageUpgrade = false;
    /// <summary>
    /// Seconds between checks for an owner, and realtime waits are unaffected by Time.timeScale.
    /// </summary>
    public float RefreshRate = 2f;

    protected override void Start()
    {
        base.Start();

        // The coroutine runs only on the server, so clients never apply these boosts through this
        // path.
        if (WarpartyNetworkBehaviour.isServer)
        {
            StartCoroutine(UpdateAllUnits());
        }
    }

    private IEnumerator UpdateAllUnits()
    {
        // Nothing below can run until _owner is assigned, since every step reads or writes the
        // owner.
        while (!_owner)
        {
            yield return new WaitForSecondsRealtime(RefreshRate);
        }

        // Entries that are null or have an empty research name are skipped.
        foreach (var researchMod in ResearchToModify)
        {
            if (researchMod != null && researchMod.ResearchName != string.Empty)
            {
                _owner.AddResearchModifier(researchMod.ResearchName, researchMod.CostReductionValue);
            }
        }

        // HealerHealingIncrease is added once per upgrade, whatever ResearchToModify holds.
        if (HealerHealingIncrease > 0)
        {
            // The bonus is added, not overwritten, so several upgrades with a healer bonus stack.
            _owner.HealerHealingIncrease += HealerHealingIncrease;
        }

        //Apply to harvest speed and cost
        if (StatCollection.EfficiencyStatboost.Statlist.CostReduction > 0)
        {
            // When the two unit types differ they cannot both be zero, so this test reduces to
            // skipping any entry whose unit type is not exactly equal to the boost's. The building
            // test below works the same way.
            var efficiencyList = _owner.CostReductionList;
            for (int c = 0; c < efficiencyList.Count; c++)
            {
                if (efficiencyList[c].UnitType != StatCollection.EfficiencyStatboost.UnitType &&
                   (efficiencyList[c].UnitType != 0 || StatCollection.EfficiencyStatboost.UnitType != 0))
                {
                    continue;
                }

                if (efficiencyList[c].BuildingType != StatCollection.EfficiencyStatboost.buildingType &&
                   (efficiencyList[c].BuildingType != 0 || StatCollection.EfficiencyStatboost.buildingType != 0))
                {
                    continue;
                }

                // An additive boost adds the value to both food and crystal reductions, so 1.0
                // with CostReduction 0.2 becomes 1.2. A multiplicative boost scales them, so 1.0
                // with 0.9 becomes 0.9.
                if (StatCollection.EfficiencyStatboost.StatboostType == EStatboostType.type_Additive)
                {
                    efficiencyList[c].FoodCostReduction += StatCollection.EfficiencyStatboost.Statlist.CostReduction;
                    efficiencyList[c].CrystalCostReduction += StatCollection.EfficiencyStatboost.Statlist.CostReduction;
                }
                else
                {
                    efficiencyList[c].FoodCostReduction *= StatCollection.EfficiencyStatboost.Statlist.CostReduction;
                    efficiencyList[c].CrystalCostReduction *= StatCollection.EfficiencyStatboost.Statlist.CostReduction;
                }
            }

            // A new entry for the boost's unit and building types is also passed on, at 1 times
            // the value for multiplicative boosts or 1 plus it for additive ones, so 0.2 additive
            // gives 1.2.
            if(StatCollection.EfficiencyStatboost.StatboostType == EStatboostType.type_Multiplicative)
            {
                _owner.AddCostReductionToList(StatCollection.EfficiencyStatboost.UnitType, StatCollection.EfficiencyStatboost.buildingType, 1f * StatCollection.EfficiencyStatboost.Statlist.CostReduction, 1f * StatCollection.EfficiencyStatboost.Statlist.CostReduction);
            }
            else
            {
                _owner.AddCostReductionToList(StatCollection.EfficiencyStatboost.UnitType, StatCollection.EfficiencyStatboost.buildingType, 1f + StatCollection.EfficiencyStatboost.Statlist.CostReduction, 1f + StatCollection.EfficiencyStatboost.Statlist.CostReduction);
            }
        }

        // Recharge speed works the other way round. An additive boost subtracts from Efficiency,
        // so 1.0 with RechargeSpeed 0.25 becomes 0.75, and the new entry below is 1 minus the
        // value.
        if (StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed > 0)
        {
            var production = _owner.ProductionEfficiencyBoostList;
            for (int c = 0; c < production.Count; c++)
            {
                if (production[c].UnitType != StatCollection.EfficiencyStatboost.UnitType &&
                  (production[c].UnitType != 0 || StatCollection.EfficiencyStatboost.UnitType != 0))
                {
                    continue;
                }

                if (production[c].BuildingType != StatCollection.EfficiencyStatboost.buildingType &&
                   (production[c].BuildingType != 0 || StatCollection.EfficiencyStatboost.buildingType != 0))
                {
                    continue;
                }

                if (StatCollection.EfficiencyStatboost.StatboostType == EStatboostType.type_Additive)
                {
                    production[c].Efficiency -= StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed;
                }
                else
                {
                    production[c].Efficiency *= StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed;
                }
            }

            if (StatCollection.EfficiencyStatboost.StatboostType == EStatboostType.type_Multiplicative)
            {
                _owner.AddProductionEfficiencyToList(StatCollection.EfficiencyStatboost.UnitType, StatCollection.EfficiencyStatboost.buildingType, 1f * StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed);
            }
            else
            {
                _owner.AddProductionEfficiencyToList(StatCollection.EfficiencyStatboost.UnitType, StatCollection.EfficiencyStatboost.buildingType, 1f - StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed);
            }

            // When the boost's building type passes the comparison against ET_AllBuildings, the
            // player-wide BuildingEfficiency gets the same subtract or multiply.
            if (Utility.CompareSourceToBitmask(StatCollection.EfficiencyStatboost.buildingType, BuildingEntityType.ET_AllBuildings))
            {
                if (StatCollection.EfficiencyStatboost.StatboostType == EStatboostType.type_Additive)
                {
                    _owner.BuildingEfficiency -= StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed;
                }
                else
                {
                    _owner.BuildingEfficiency *= StatCollection.EfficiencyStatboost.Statlist.RechargeSpeed;
                }
            }
        }

        // Because these values overwrite, the last upgrade to set them wins.
        if (PowerIncreaseTime != 0)
        {
            _owner.PowerHandler.PowerIncreaseTime = PowerIncreaseTime;
        }

        if(PowerCostReductionValue != 0)
        {
            _owner.PowerHandler.PowerReductionValue = PowerCostReductionValue;
        }

        // The per-entity sweep runs once, after all player-level values are set.
        if (!ApplyByDamageCategory)
        {
            foreach (var entity in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(_owner))
            {
                // Skips null components, entities under 1 health and those whose animator reports
                // them dead. && binds tighter than ||, so the dead test runs only when the
                // animator is not null.
                if (entity == null ||
                entity.GetHealth() < 1f ||
                entity.oEntity.AnimatorHandler != null && entity.oEntity.AnimatorHandler.IsDead == true)
                {
                    continue;
                }

                // Each of the four boosts is tested on its own, so one entity can receive several.
                // A boost matches when both the unit type and the building type pass the bitmask
                // comparison, or when the entity's and the boost's values for that type are both
                // zero.
                if (Utility.CompareSourceToBitmask(entity.oEntity.UnitEntityType, StatCollection.AttackStatboost.UnitType) ||
                   entity.oEntity.UnitEntityType == 0 && StatCollection.AttackStatboost.UnitType == 0)
                {
                    if (Utility.CompareSourceToBitmask(entity.oEntity.BuildingEntityType, StatCollection.AttackStatboost.buildingType) ||
                       entity.oEntity.BuildingEntityType == 0 && StatCollection.AttackStatboost.buildingType == 0)
                    {
                        UpdateAttackStats(entity, StatCollection.AttackStatboost);
                    }
                }

                if (Utility.CompareSourceToBitmask(entity.oEntity.UnitEntityType, StatCollection.DefenseStatboost.UnitType) ||
                  entity.oEntity.UnitEntityType == 0 && StatCollection.DefenseStatboost.UnitType == 0)
                {
                    if (Utility.CompareSourceToBitmask(entity.oEntity.BuildingEntityType, StatCollection.DefenseStatboost.buildingType) ||
                       entity.oEntity.BuildingEntityType == 0 && StatCollection.DefenseStatboost.buildingType == 0)
                    {
                        UpdateDefenseStats(entity, StatCollection.DefenseStatboost);
                    }
                }

                if (Utility.CompareSourceToBitmask(entity.oEntity.UnitEntityType, StatCollection.InteractionStatboost.UnitType) ||
                 entity.oEntity.UnitEntityType == 0 && StatCollection.InteractionStatboost.UnitType == 0)
                {
                    if (Utility.CompareSourceToBitmask(entity.oEntity.BuildingEntityType, StatCollection.InteractionStatboost.buildingType) ||
                       entity.oEntity.BuildingEntityType == 0 && StatCollection.InteractionStatboost.buildingType == 0)
                    {
                        UpdateInteractionStats(entity, StatCollection.InteractionStatboost);
                    }
                }

                if (Utility.CompareSourceToBitmask(entity.oEntity.UnitEntityType, StatCollection.EntityStatboost.UnitType) ||
                  entity.oEntity.UnitEntityType == 0 && StatCollection.EntityStatboost.UnitType == 0)
                {
                    if (Utility.CompareSourceToBitmask(entity.oEntity.BuildingEntityType, StatCollection.EntityStatboost.buildingType) ||
                       entity.oEntity.BuildingEntityType == 0 && StatCollection.EntityStatboost.buildingType == 0)
                    {
                        UpdateEntityStats(entity, StatCollection.EntityStatboost);
                    }
                }
            }
        }
        else
        {
            // This loop uses the same filter for dead or low-health entities as the type-matched
            // loop above.
            foreach (var entity in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(_owner))
            {
                if (entity == null ||
                entity.GetHealth() < 1f ||
                entity.oEntity.AnimatorHandler != null && entity.oEntity.AnimatorHandler.IsDead == true)
                {
                    continue;
                }

                // Unit and building types are ignored here, and only the damage category is
                // compared, once per boost.
                if (Utility.CompareSourceToBitmask(entity.eDamageableCategory, StatCollection.AttackStatboost.DamageCategory))
                {
                    UpdateAttackStats(entity, StatCollection.AttackStatboost);
                }

                if (Utility.CompareSourceToBitmask(entity.eDamageableCategory, StatCollection.DefenseStatboost.DamageCategory))
                {
                    UpdateDefenseStats(entity, StatCollection.DefenseStatboost);
                }

                if (Utility.CompareSourceToBitmask(entity.eDamageableCategory, StatCollection.InteractionStatboost.DamageCategory))
                {
                    UpdateInteractionStats(entity, StatCollection.InteractionStatboost);
                }

                if (Utility.CompareSourceToBitmask(entity.eDamageableCategory, StatCollection.EntityStatboost.DamageCategory))
                {
                    UpdateEntityStats(entity, StatCollection.EntityStatboost);
                }
            }
        }
    }

    /// <summary>
    /// Entities without a weapon are left unchanged. A range boost moves the minimum and maximum
    /// range by the same amount, and AddStats is called once after every setter.
    /// </summary>
    private void UpdateAttackStats(EntityHealthComponent entity, SGenericStatboostBaseAttack attackBoost)
    {
        if (!entity.oEntity.HasWeaponComponent)
        {
            return;
        }

        var weapon = entity.oEntity.WeaponComponent;

        // In the additive path each stat grows by its listed amount, so damage 20 with Damage 5
        // becomes 25, and lifesteal rises by Lifesteal.
        if (attackBoost.StatboostType == EStatboostType.type_Additive)
        {
            weapon.SetArmorPen(weapon.fArmorPen + attackBoost.Statlist.ArmorPen);
            weapon.SetDamage(weapon.fDamage + attackBoost.Statlist.Damage);
            weapon.SetMinimumRange(weapon.MinimumRange + attackBoost.Statlist.Range);
            weapon.SetMaximumRange(weapon.MaximumRange + attackBoost.Statlist.Range);
            weapon.SetSpeed(weapon.fSpeed + attackBoost.Statlist.Speed);
            weapon.LifestealAmount += attackBoost.Statlist.Lifesteal;
        }
        else
        {
            // In the multiplicative path a factor of 0 or less counts as 1, so an unset stat keeps
            // its value: damage 20 with Damage 1.5 becomes 30, and with Damage 0 it stays 20.
            weapon.SetArmorPen(weapon.fArmorPen * (attackBoost.Statlist.ArmorPen > 0 ? attackBoost.Statlist.ArmorPen : 1));
            weapon.SetDamage(weapon.fDamage * (attackBoost.Statlist.Damage > 0 ? attackBoost.Statlist.Damage : 1));
            weapon.SetMinimumRange(weapon.MinimumRange * (attackBoost.Statlist.Range > 0 ? attackBoost.Statlist.Range : 1));
            weapon.SetMaximumRange(weapon.MaximumRange * (attackBoost.Statlist.Range > 0 ? attackBoost.Statlist.Range : 1));
            weapon.SetSpeed(weapon.fSpeed * (attackBoost.Statlist.Speed > 0 ? attackBoost.Statlist.Speed : 1));
            weapon.LifestealAmount *= attackBoost.Statlist.Lifesteal > 0 ? attackBoost.Statlist.Lifesteal : 1;
        }

        weapon.AddStats();
    }

    private void UpdateDefenseStats(EntityHealthComponent entity, SGenericStatboostBaseDefense defenseBoost)
    {
        if (defenseBoost.StatboostType == EStatboostType.type_Additive)
        {
            entity.SetArmor((byte)(entity.Armor + defenseBoost.Statlist.Armor));
            entity.SetHealthRegen((byte)(entity.HealthRegen + defenseBoost.Statlist.HealthRegen));
            // A negative MaxHealth boost is not applied to maximum health, yet the next line still
            // adds it to current health. For example, +50 takes max 200 to 250 and current 120 to
            // 170.
            entity.SetMaxHealth((ushort)(entity.MaxHealth + (defenseBoost.Statlist.MaxHealth > 0 ? defenseBoost.Statlist.MaxHealth : 0)));
            entity.SetHealth(entity.GetHealth() + defenseBoost.Statlist.MaxHealth);
            // The absorb amount is cast to byte before being added.
            entity.AbsorbHealingAmount += (byte)defenseBoost.Statlist.AbsorbHealingAmount;
        }
        else
        {
            // Results are narrowed to byte, or to ushort for maximum health, and factors of 0 or
            // less count as 1.
            entity.SetArmor((byte)(entity.Armor * (defenseBoost.Statlist.Armor > 0 ? defenseBoost.Statlist.Armor : 1)));
            entity.SetHealthRegen((byte)(entity.HealthRegen * (defenseBoost.Statlist.HealthRegen > 0 ? defenseBoost.Statlist.HealthRegen : 1)));
            entity.SetMaxHealth((ushort)(entity.MaxHealth * (defenseBoost.Statlist.MaxHealth > 0 ? defenseBoost.Statlist.MaxHealth : 1)));
            // Current health is scaled by the same factor as its maximum, so 120 of 200 with
            // factor 1.5 becomes 180 of 300.
            entity.SetHealth(entity.GetHealth() * (defenseBoost.Statlist.MaxHealth > 0 ? defenseBoost.Statlist.MaxHealth : 1));
            entity.AbsorbHealingAmount = (byte)(entity.AbsorbHealingAmount * (defenseBoost.Statlist.AbsorbHealingAmount > 0 ? defenseBoost.Statlist.AbsorbHealingAmount : 1));
        }

        entity.AddStats();
    }

    /// <summary>
    /// The Sage variant reads gather stats from the wisp behaviour, and the other variant reads
    /// them from the villager behaviour. Both expect food and crystal storage components on the
    /// entity. An entity missing either store or that behaviour is logged and left unchanged.
    /// </summary>
    private void UpdateInteractionStats(EntityHealthComponent entity, SGenericStatboostBaseInteraction interactionBoost)
    {
        // Both branches change the storage values the same way. They differ in which behaviour
        // component they read and in the catalyst stat, which only the wisp branch has.
        if (!IsSageUpgrade)
        {
            var food = entity.GetComponent<EntityFoodStorageComponent>();
            var crystal = entity.GetComponent<EntityCrystalStorageComponent>();
            var worker = entity.GetComponent<EntityAIBehaviourVillager>();

            // If any of the three components is missing, the call ends before any stat changes, so
            // no entity is ever partly updated.
            if (food == null || crystal == null || worker == null)
            {
                Debug.Log(gameObject.name + " : " + entity.FullNetworkedName);
                return;
            }

            if (interactionBoost.StatboostType == EStatboostType.type_Additive)
            {
                food.SetPower((byte)(food.Power + interactionBoost.Statlist.Power));
                food.SetMaxResources((byte)(food.MaxResources + interactionBoost.Statlist.MaxResources));

                crystal.SetPower((byte)(crystal.Power + interactionBoost.Statlist.Power));
                crystal.SetMaxResources((byte)(crystal.MaxResources + interactionBoost.Statlist.MaxResources));

                // Gather speed is a delay, so an additive boost subtracts from it.
                worker.FoodGatherSpeed -= interactionBoost.Statlist.FoodGatherSpeed;
                worker.CrystalGatherSpeed -= interactionBoost.Statlist.CrystalGatherSpeed;
            }
            else
            {
                // In the multiplicative path, a factor of 0 or less leaves the value unchanged. The
                // products are truncated to byte.
                food.SetPower(interactionBoost.Statlist.Power > 0 ? (byte)(food.Power * interactionBoost.Statlist.Power) : food.Power);
                food.SetMaxResources(interactionBoost.Statlist.MaxResources > 0 ? (byte)(food.MaxResources * interactionBoost.Statlist.MaxResources) : food.MaxResources);

                crystal.SetPower(interactionBoost.Statlist.Power > 0 ? (byte)(crystal.Power * interactionBoost.Statlist.Power) : crystal.Power);
                crystal.SetMaxResources(interactionBoost.Statlist.MaxResources > 0 ? (byte)(crystal.MaxResources * interactionBoost.Statlist.MaxResources) : crystal.MaxResources);

                worker.FoodGatherSpeed = interactionBoost.Statlist.FoodGatherSpeed > 0 ? worker.FoodGatherSpeed * interactionBoost.Statlist.FoodGatherSpeed : worker.FoodGatherSpeed;
                worker.CrystalGatherSpeed = interactionBoost.Statlist.CrystalGatherSpeed > 0 ? worker.CrystalGatherSpeed * interactionBoost.Statlist.CrystalGatherSpeed : worker.CrystalGatherSpeed;
            }
        }//sage
        else
        {
            var food = entity.GetComponent<EntityFoodStorageComponent>();
            var crystal = entity.GetComponent<EntityCrystalStorageComponent>();
            var worker = entity.GetComponent<EntityAiBehaviourWisp>();

            if (food == null || crystal == null || worker == null)
            {
                Debug.Log(gameObject.name + " : " + entity.FullNetworkedName);
                return;
            }

            if (interactionBoost.StatboostType == EStatboostType.type_Additive)
            {
                food.SetPower((byte)(food.Power + interactionBoost.Statlist.Power));
                food.SetMaxResources((byte)(food.MaxResources + interactionBoost.Statlist.MaxResources));

                crystal.SetPower((byte)(crystal.Power + interactionBoost.Statlist.Power));
                crystal.SetMaxResources((byte)(crystal.MaxResources + interactionBoost.Statlist.MaxResources));

                worker.FoodGatherSpeed -= interactionBoost.Statlist.FoodGatherSpeed;
                worker.CrystalGatherSpeed -= interactionBoost.Statlist.CrystalGatherSpeed;

                // Unlike the gather speeds, this catalyst value is increased by an additive boost.
                worker.GonCatalystRangeSpeedIncrease += interactionBoost.Statlist.GonCatalystEffect;
            }
            else
            {
                food.SetPower(interactionBoost.Statlist.Power > 0 ? (byte)(food.Power * interactionBoost.Statlist.Power) : food.Power);
                food.SetMaxResources(interactionBoost.Statlist.MaxResources > 0 ? (byte)(food.MaxResources * interactionBoost.Statlist.MaxResources) : food.MaxResources);

                crystal.SetPower(interactionBoost.Statlist.Power > 0 ? (byte)(crystal.Power * interactionBoost.Statlist.Power) : crystal.Power);
                crystal.SetMaxResources(interactionBoost.Statlist.MaxResources > 0 ? (byte)(crystal.MaxResources * interactionBoost.Statlist.MaxResources) : crystal.MaxResources);

                worker.FoodGatherSpeed = interactionBoost.Statlist.FoodGatherSpeed > 0 ? worker.FoodGatherSpeed * interactionBoost.Statlist.FoodGatherSpeed : worker.FoodGatherSpeed;
                worker.CrystalGatherSpeed = interactionBoost.Statlist.CrystalGatherSpeed > 0 ? worker.CrystalGatherSpeed * interactionBoost.Statlist.CrystalGatherSpeed : worker.CrystalGatherSpeed;

                // The same rule holds as for the other factors: a catalyst factor of 0 or less
                // keeps the current value.
                worker.GonCatalystRangeSpeedIncrease = interactionBoost.Statlist.GonCatalystEffect > 0 ? worker.GonCatalystRangeSpeedIncrease * interactionBoost.Statlist.GonCatalystEffect : worker.GonCatalystRangeSpeedIncrease;
            }
        }
    }

    /// <summary>
    /// In the multiplicative path, a factor of 0 or less leaves movement speed, vision or power
    /// delay unchanged.
    /// </summary>
    private void UpdateEntityStats(EntityHealthComponent entity, SGenericStatboostBaseEntity statBoost)
    {
        var baseEntity = entity.oEntity;

        if (statBoost.StatboostType == EStatboostType.type_Additive)
        {
            // Additive values simply add, so movement speed 3 with MovementSpeed 0.5 becomes 3.5,
            // and a negative value would lower it.
            baseEntity.MovementSpeed += statBoost.Statlist.MovementSpeed;
            baseEntity.ActualVisionRange += statBoost.Statlist.VisionRange;

            // Power delay follows the gather-speed rule, so an additive boost subtracts from it.
            // Entities without IncreasePlayerPower skip this stat only.
            var increasePP = baseEntity.GetComponent<IncreasePlayerPower>();
            if (increasePP != null)
            {
                increasePP.IncreasePlayerPowerDelay -= statBoost.Statlist.PowerGenerationSpeed;
            }
        }
        else
        {
            // For example, vision 10 with VisionRange 1.2 becomes 12.
            baseEntity.MovementSpeed *= statBoost.Statlist.MovementSpeed > 0 ? statBoost.Statlist.MovementSpeed : 1;
            baseEntity.ActualVisionRange *= statBoost.Statlist.VisionRange > 0 ? statBoost.Statlist.VisionRange : 1;

            var increasePP = baseEntity.GetComponent<IncreasePlayerPower>();
            if (increasePP != null)
            {
                increasePP.IncreasePlayerPowerDelay *= statBoost.Statlist.PowerGenerationSpeed > 0 ? statBoost.Statlist.PowerGenerationSpeed : 1;
            }
        }

        // The new MovementSpeed is pushed to the A* mover only when the entity has an AI behaviour
        // with a mover and an AiPath. Otherwise only the stored value changes.
        if (baseEntity.HasAIBehaviour)
        {
            var moveBehaviour = baseEntity.AIBehaviour.MoveBehaviourAstar;

            if (moveBehaviour && moveBehaviour.AiPath)
            {
                moveBehaviour.SetSpeed(moveBehaviour.RecalculateSpeed());
            }
        }
    }

    /// <summary>
    /// Runs the sweep's matching for a single entity. It ignores entities owned by another player
    /// or lacking a health component. Unlike the sweep, it does not skip dead or low-health
    /// entities, and it changes no player-level values.
    /// </summary>
    public override void ApplyUpgradeToEntity(BaseEntity entity)
    {
        // Before the coroutine has found an owner, _owner is unset, so any entity that has an
        // owner is ignored.
        if (entity.GetOwner() != _owner ||
           !entity.HasHealthComponent)
        {
            return;
        }

        if (!ApplyByDamageCategory)
        {
            // The pairing is the same as in the sweep: for each boost, the unit and building types
            // must both pass.
            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, StatCollection.AttackStatboost.UnitType) ||
           entity.UnitEntityType == 0 && StatCollection.AttackStatboost.UnitType == 0)
            {
                if (Utility.CompareSourceToBitmask(entity.BuildingEntityType, StatCollection.AttackStatboost.buildingType) ||
                   entity.BuildingEntityType == 0 && StatCollection.AttackStatboost.buildingType == 0)
                {
                    UpdateAttackStats(entity.HealthComponent, StatCollection.AttackStatboost);
                }
            }

            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, StatCollection.DefenseStatboost.UnitType) ||
              entity.UnitEntityType == 0 && StatCollection.DefenseStatboost.UnitType == 0)
            {
                if (Utility.CompareSourceToBitmask(entity.BuildingEntityType, StatCollection.DefenseStatboost.buildingType) ||
                   entity.BuildingEntityType == 0 && StatCollection.DefenseStatboost.buildingType == 0)
                {
                    UpdateDefenseStats(entity.HealthComponent, StatCollection.DefenseStatboost);
                }
            }

            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, StatCollection.InteractionStatboost.UnitType) ||
             entity.UnitEntityType == 0 && StatCollection.InteractionStatboost.UnitType == 0)
            {
                if (Utility.CompareSourceToBitmask(entity.BuildingEntityType, StatCollection.InteractionStatboost.buildingType) ||
                   entity.BuildingEntityType == 0 && StatCollection.InteractionStatboost.buildingType == 0)
                {
                    UpdateInteractionStats(entity.HealthComponent, StatCollection.InteractionStatboost);
                }
            }

            if (Utility.CompareSourceToBitmask(entity.UnitEntityType, StatCollection.EntityStatboost.UnitType) ||
              entity.UnitEntityType == 0 && StatCollection.EntityStatboost.UnitType == 0)
            {
                if (Utility.CompareSourceToBitmask(entity.BuildingEntityType, StatCollection.EntityStatboost.buildingType) ||
                   entity.BuildingEntityType == 0 && StatCollection.EntityStatboost.buildingType == 0)
                {
                    UpdateEntityStats(entity.HealthComponent, StatCollection.EntityStatboost);
                }
            }
        }
        else
        {
            // With ApplyByDamageCategory set, only the health component's damage category decides
            // which boosts apply.
            if (Utility.CompareSourceToBitmask(entity.HealthComponent.eDamageableCategory, StatCollection.AttackStatboost.DamageCategory))
            {
                UpdateAttackStats(entity.HealthComponent, StatCollection.AttackStatboost);
            }

            if (Utility.CompareSourceToBitmask(entity.HealthComponent.eDamageableCategory, StatCollection.DefenseStatboost.DamageCategory))
            {
                UpdateDefenseStats(entity.HealthComponent, StatCollection.DefenseStatboost);
            }

            if (Utility.CompareSourceToBitmask(entity.HealthComponent.eDamageableCategory, StatCollection.InteractionStatboost.DamageCategory))
            {
                UpdateInteractionStats(entity.HealthComponent, StatCollection.InteractionStatboost);
            }

            if (Utility.CompareSourceToBitmask(entity.HealthComponent.eDamageableCategory, StatCollection.EntityStatboost.DamageCategory))
            {
                UpdateEntityStats(entity.HealthComponent, StatCollection.EntityStatboost);
            }
        }
    }

}
