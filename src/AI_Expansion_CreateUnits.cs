/*
 * Keeps an AI player's units sorted by type, together with a combined combat-unit list and three
 * sets of party groups, and turns those counts into production scores. AddEntity and RemoveEntity
 * keep every list in step: villagers and caravans only touch their own list, while all other types
 * also enter the combined lists and one attack, shrine and hunting group each.
 * GetHighestUtilityValue scores every unit type by feeding count / maximum through a designer
 * curve and adding a one-shot bonus. Reading a bonus usually resets it to zero, so scoring has
 * side effects. Initialize must set the player before any scoring or party splitting runs.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[System.Serializable]
public class AI_Expansion_CreateUnits
{
    /// <summary>
    /// Owning AI player, read for faction, research progress, idle villagers and settings.
    /// </summary>
    private AIPlayer _player;

    /// <summary>
    /// Per-type lists; fire warriors share the warrior list and poison archers share the archer
    /// list, so each count covers both variants.
    /// </summary>
    private List<BaseEntity>
        AllCombatUnits = new List<BaseEntity>(),
        AllCombatUnitsWithAbilities = new List<BaseEntity>(),
        _villagersList = new List<BaseEntity>(),
        _caravanList = new List<BaseEntity>(),
        _archersList = new List<BaseEntity>(),
        _warriorsList = new List<BaseEntity>(),
        _triceratopsRidersList = new List<BaseEntity>(),
        _sabertoothRidersList = new List<BaseEntity>(),
        _medicsList = new List<BaseEntity>(),
        _berserkerMeleesList = new List<BaseEntity>(),
        _berserkerRangedsList = new List<BaseEntity>(),
        _golemsList = new List<BaseEntity>();

    /// <summary>
    /// Each inner list is one party capped at a size from MilitarySettings. Groups emptied by
    /// removals stay in place and are refilled first, since splitting fills the lowest-index group
    /// with room.
    /// </summary>
    public List<List<BaseEntity>>
        ShrineCapturePartyGroups = new List<List<BaseEntity>>(),
        HunterPartyGroups = new List<List<BaseEntity>>(),
        AttackPartyGroups = new List<List<BaseEntity>>();

    /// <summary>
    /// Flat chieftain score used instead of a curve.
    /// </summary>
    [Header("Chieftain")]
    [SerializeField]
    public int chieftainValue;

    /// <summary>
    /// One-shot bonus added on the next successful chieftain score and then reset to zero. The
    /// other AddAdditional fields work the same way for their unit type.
    /// </summary>
    [HideInInspector]
    public int AddAdditionalChieftainUtilityValue = 0;

    private BaseEntity _chieftain;


    /// <summary>
    /// Sampled at villager count divided by MaxAmountOfVillager; the sample is scaled by 100 to
    /// give the score.
    /// </summary>
    [Header("Villager")]
    [SerializeField]
    public AnimationCurve VillagerCurve;

    /// <summary>
    /// Divisor for the villager count in GetUtilityValue; it is not read when no villagers exist.
    /// </summary>
    [SerializeField]
    public int MaxAmountOfVillager;

    [HideInInspector]
    public int AddAdditionalVillagerUtilityValue = 0;

    [Header("Caravan")]
    [SerializeField]
    public AnimationCurve CaravanCurve;

    [SerializeField]
    public int MaxAmountOfCaravan;

    [HideInInspector]
    public int AddAdditionalCaravanUtilityValue = 0;

    [Header("Archer")]
    [SerializeField]
    public AnimationCurve ArcherCurve;

    [SerializeField]
    public int MaxAmountOfArcher;

    [HideInInspector]
    public int AddAdditionalArcherUtilityValue = 0;

    [Header("Warrior")]
    [SerializeField]
    public AnimationCurve WarriorCurve;

    [SerializeField]
    public int MaxAmountOfWarrior;

    [HideInInspector]
    public int AddAdditionalWarriorUtilityValue = 0;

    [Header("Triceratops Rider")]
    [SerializeField]
    public AnimationCurve TriceratopsRiderCurve;

    [SerializeField]
    public int MaxAmountOfTriceratopsRider;

    [HideInInspector]
    public int AddAdditionalTriceratopsRiderUtilityValue = 0;

    [Header("Sabertooth Rider")]
    [SerializeField]
    public AnimationCurve SabertoothRiderCurve;

    [SerializeField]
    public int MaxAmountOfSabertoothRider;

    [HideInInspector]
    public int AddAdditionalSabertoothRiderUtilityValue = 0;

    [Header("Medic")]
    [SerializeField]
    public AnimationCurve MedicCurve;

    [SerializeField]
    public int MaxAmountOfMedic;

    [HideInInspector]
    public int AddAdditionalMedicUtilityValue = 0;

    [Header("Berserker Melee")]
    [SerializeField]
    public AnimationCurve BerserkerMeleeCurve;

    [SerializeField]
    public int MaxAmountOfBerserkerMelee;

    [HideInInspector]
    public int AddAdditionalBerserkerMeleeUtilityValue = 0;

    [Header("Berserker Ranged")]
    [SerializeField]
    public AnimationCurve BerserkerRangedCurve;

    [SerializeField]
    public int MaxAmountOfBerserkerRanged;

    [HideInInspector]
    public int AddAdditionalBerserkerRangedUtilityValue = 0;

    [Header("Golem")]
    [SerializeField]
    public AnimationCurve GolemCurve;

    [SerializeField]
    public int MaxAmountOfGolem;

    [HideInInspector]
    public int AddAdditionalGolemUtilityValue = 0;

    public void Initialize(AIPlayer player)
    {
        _player = player;
    }

    /// <summary>
    /// Clears unit lists and the chieftain but not the party groups, which keep their member
    /// references.
    /// </summary>
    public void ClearAllLists()
    {
        _chieftain = null;
        _villagersList.Clear();
        _caravanList.Clear();
        _warriorsList.Clear();
        _archersList.Clear();
        _medicsList.Clear();
        _triceratopsRidersList.Clear();
        _sabertoothRidersList.Clear();
        _berserkerMeleesList.Clear();
        _berserkerRangedsList.Clear();
        _golemsList.Clear();
        AllCombatUnits.Clear();
        AllCombatUnitsWithAbilities.Clear();
    }

    /// <summary>
    /// Hands out the live list, so a caller that edits it changes this tracker's state.
    /// </summary>
    public List<BaseEntity> GetAllCombatUnits()
    {
        return AllCombatUnits;
    }

    public List<BaseEntity> GetAllCombatUnitsWithAbilities()
    {
        return AllCombatUnitsWithAbilities;
    }

    /// <summary>
    /// True if the chieftain, any combat unit or any villager still has health above zero. Caravans
    /// are in neither list and so do not count.
    /// </summary>
    public bool HasUnitsLeft()
    {
        int aliveVillagers = 0;
        foreach (var item in GetVillagers())
        {
            if (item.HealthComponent.GetHealth() > 0)
                aliveVillagers++;
        }

        int CombatUnits = 0;
        foreach (var item in GetAllCombatUnits())
        {
            if (item.HealthComponent.GetHealth() > 0)
                CombatUnits++;
        }

        if (GetChieftain() != null && GetChieftain().HealthComponent.GetHealth() > 0 || CombatUnits > 0 ||
            aliveVillagers > 0)
            return true;
        return false;
    }

    #region CHIEFTAIN

    public BaseEntity GetChieftain()
    {
        return _chieftain;
    }

    /// <summary>
    /// Scores 0 when a chieftain already exists or the player may not produce one, and the bonus is
    /// kept in that case. Otherwise, for example, chieftainValue 50 plus bonus 20 gives 70, and the
    /// bonus drops to 0.
    /// </summary>
    private int GetCurrentChieftainUtilityValue()
    {
        if (_chieftain)
            return 0;
        if(!_player.IsAllowedToProduceChieftain)
            return 0;
        int value = chieftainValue + AddAdditionalChieftainUtilityValue;
        AddAdditionalChieftainUtilityValue = 0;
        return value;
    }

    #endregion

    #region VILLAGER

    public List<BaseEntity> GetVillagers()
    {
        return _villagersList;
    }

    private int GetCurrentVillagerUtilityValue()
    {
        // More than two idle villagers suppresses villager production and also discards any
        // pending bonus.
        if (_player.GetIdlingVillagers().Count > 2)
        {
            AddAdditionalVillagerUtilityValue = 0;
            return 0;
        }
        int value = GetUtilityValue(VillagerCurve, MaxAmountOfVillager, AddAdditionalVillagerUtilityValue,
            _villagersList);
        AddAdditionalVillagerUtilityValue = 0;
        return value;
    }

    #endregion

    #region CARAVAN
    public List<BaseEntity> GetCaravan()
    {
        return _caravanList;
    }

    private int GetCurrentCaravanUtilityValue()
    {
        // Without a trade post the caravan score is 0 and the bonus is kept for later.
        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetTradePost().Count <= 0)
            return 0;
        int value = GetUtilityValue(CaravanCurve, MaxAmountOfCaravan, AddAdditionalCaravanUtilityValue, _caravanList);
        AddAdditionalCaravanUtilityValue = 0;
        return value;
    }
    #endregion

    #region ARCHER

    public List<BaseEntity> GetArchers()
    {
        return _archersList;
    }

    /// <summary>
    /// Each completed settlement research lowers the archer bonus by
    /// ReductionOfWeakerEntitiesWhenInNextTier before the barracks check. Example: reduction 15,
    /// both researches done, bonus 0 becomes -30; with a curve score of 50 the result is 20. With
    /// no barracks it returns 0 without resetting, so the lowered bonus carries into the next call.
    /// </summary>
    private int GetCurrentArcherUtilityValue()
    {
        if (_player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            AddAdditionalArcherUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;
        }

        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            AddAdditionalArcherUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;
        }

        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetBarracks().Count <= 0)
            return 0;
        int value = GetUtilityValue(ArcherCurve, MaxAmountOfArcher, AddAdditionalArcherUtilityValue, _archersList);
        AddAdditionalArcherUtilityValue = 0;
        return value;
    }

    #endregion

    #region WARRIOR

    public List<BaseEntity> GetWarriors()
    {
        return _warriorsList;
    }

    /// <summary>
    /// Same rule as archers: one reduction per completed settlement research, and the barracks
    /// check runs afterwards, so the lowered bonus persists when no barracks exist.
    /// </summary>
    private int GetCurrentWarriorUtilityValue()
    {
        if (_player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            AddAdditionalWarriorUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;
        }

        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            AddAdditionalWarriorUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;
        }

        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetBarracks().Count <= 0)
            return 0;
        int value = GetUtilityValue(WarriorCurve, MaxAmountOfWarrior, AddAdditionalWarriorUtilityValue, _warriorsList);
        AddAdditionalWarriorUtilityValue = 0;
        return value;
    }

    #endregion

    #region TRICERATOPS RIDER

    public List<BaseEntity> GetTriceratopsRiders()
    {
        return _triceratopsRidersList;
    }

    /// <summary>
    /// Char and Suzn factions need the first settlement research before riders score at all. The
    /// second research applies one reduction, and a stable is required.
    /// </summary>
    private int GetCurrentTriceratopsRiderUtilityValue()
    {
        if (_player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar ||
            _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
        {
            if (!_player.PlayerTalentManager.CompletedSettlementOneResearch)
                return 0;
        }

        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            AddAdditionalTriceratopsRiderUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;
        }

        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetStables().Count <= 0)
            return 0;
        int value = GetUtilityValue(TriceratopsRiderCurve, MaxAmountOfTriceratopsRider,
            AddAdditionalTriceratopsRiderUtilityValue, _triceratopsRidersList);
        AddAdditionalTriceratopsRiderUtilityValue = 0;
        return value;
    }

    #endregion

    #region SABERTOOTH RIDER

    public List<BaseEntity> GetSabertoothRiders()
    {
        return _sabertoothRidersList;
    }

    /// <summary>
    /// Mirrors the triceratops rule with Mika and Suzn as the factions that need the first
    /// settlement research.
    /// </summary>
    private int GetCurrentSabertoothRiderUtilityValue()
    {
        if (_player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionMika ||
            _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
        {
            if (!_player.PlayerTalentManager.CompletedSettlementOneResearch)
                return 0;
        }

        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
            AddAdditionalSabertoothRiderUtilityValue -=
                _player.PlayerManager.GetSettings().EconomySettings.ReductionOfWeakerEntitiesWhenInNextTier;

        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetStables().Count <= 0)
            return 0;
        int value = GetUtilityValue(SabertoothRiderCurve, MaxAmountOfSabertoothRider,
            AddAdditionalSabertoothRiderUtilityValue, _sabertoothRidersList);
        AddAdditionalSabertoothRiderUtilityValue = 0;
        return value;
    }

    #endregion

    #region MEDIC

    public List<BaseEntity> GetMedics()
    {
        return _medicsList;
    }

    private int GetCurrentMedicUtilityValue()
    {
        // No medic hut means 0 and the bonus is kept.
        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetMedicHuts().Count <= 0)
            return 0;
        

        int value = GetUtilityValue(MedicCurve, MaxAmountOfMedic, AddAdditionalMedicUtilityValue, _medicsList);
        AddAdditionalMedicUtilityValue = 0;
        return value;
    }

    #endregion

    #region BERSERKER MELEE

    public List<BaseEntity> GetBerserkerMelees()
    {
        return _berserkerMeleesList;
    }

    private int GetCurrentBerserkerMeleeUtilityValue()
    {
        // The Char faction never scores this unit.
        if (_player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar)
            return 0;

        if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetBerserkerHuts().Count <= 0)
            return 0;
      
        int value = GetUtilityValue(BerserkerMeleeCurve, MaxAmountOfBerserkerMelee,
            AddAdditionalBerserkerMeleeUtilityValue, _berserkerMeleesList);
        AddAdditionalBerserkerMeleeUtilityValue = 0;
        return value;
    }

    #endregion

    #region BERSERKER RANGED

    public List<BaseEntity> GetBerserkerRangeds()
    {
        return _berserkerRangedsList;
    }

    /// <summary>
    /// Scores only after the second settlement research. &amp;&amp; binds tighter than ||, so Mika
    /// needs a berserker hut and Char needs a stable, while any other faction skips both checks.
    /// </summary>
    private int GetCurrentBerserkerRangedUtilityValue()
    {
        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetBerserkerHuts().Count <= 0 && _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionMika ||
                _player.PlayerManager.GetSettings().BuildExpansionSettings.GetStables().Count <= 0 && _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar)
                return 0;
            int value = GetUtilityValue(BerserkerRangedCurve, MaxAmountOfBerserkerRanged,
                AddAdditionalBerserkerRangedUtilityValue, _berserkerRangedsList);
            AddAdditionalBerserkerRangedUtilityValue = 0;
            return value;
        }

        return 0;
    }

    #endregion

    #region GOLEM

    public List<BaseEntity> GetGolems()
    {
        return _golemsList;
    }

    /// <summary>
    /// Golems use the reverse pairing of the berserker ranged rule: Char needs a berserker hut and
    /// Mika needs a stable, both only after the second settlement research.
    /// </summary>
    private int GetCurrentGolemUtilityValue()
    {
        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            if (_player.PlayerManager.GetSettings().BuildExpansionSettings.GetBerserkerHuts().Count <= 0 && _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionChar ||
                _player.PlayerManager.GetSettings().BuildExpansionSettings.GetStables().Count <= 0 && _player.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionMika)
                return 0;
            int value = GetUtilityValue(GolemCurve, MaxAmountOfGolem, AddAdditionalGolemUtilityValue, _golemsList);
            AddAdditionalGolemUtilityValue = 0;
            return value;
        }

        return 0;
    }

    #endregion

    /// <summary>
    /// With no villagers it raises the villager bonus by 10 and returns false; otherwise it returns
    /// true and changes nothing.
    /// </summary>
    private bool CheckForVillagers()
    {
        if (_villagersList.Count == 0)
        {
            AddAdditionalVillagerUtilityValue += 10;
            return false;
        }

        return true;
    }

    /// <summary>
    /// count / MaxAmount goes through the curve, is scaled by 100, then the bonus is added and the
    /// sum truncated. Example: 3 archers with max 10 give 0.3; a curve value of 0.6 gives 60, and a
    /// bonus of 5 makes 65. An empty list samples the curve at 0 and skips the division.
    /// </summary>
    private int GetUtilityValue(AnimationCurve curve, int MaxAmount, int additionalValue, List<BaseEntity> currentList)
    {
        if (currentList.Count > 0)
            return (int) ((curve.Evaluate((float) currentList.Count / (float) MaxAmount) * 100) + additionalValue);
        return (int) ((curve.Evaluate(0) * 100) + additionalValue);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that are still to be checked.
    /// </summary>
    public void RemoveAllNullValuesFromList(List<BaseEntity> list)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i] == null)
                list.RemoveAt(i);
        }
    }

    /// <summary>
    /// Returns eleven entries in a fixed order, one per unit type, including zeros; choosing among
    /// them is left to the caller. Each call consumes most pending bonuses, so two calls in a row
    /// can differ.
    /// </summary>
    public List<AI_PlayerManager.ActionValues> GetHighestUtilityValue()
    {
        List<AI_PlayerManager.ActionValues> list = new List<AI_PlayerManager.ActionValues>();


        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Chieftain,
            value = GetCurrentChieftainUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Villager,
            value = GetCurrentVillagerUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Caravan,
            value = GetCurrentCaravanUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Medic,
            value = GetCurrentMedicUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Archer,
            value = GetCurrentArcherUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Warrior,
            value = GetCurrentWarriorUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Triceratops,
            value = GetCurrentTriceratopsRiderUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Sabertooth,
            value = GetCurrentSabertoothRiderUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_BerserkerMelee,
            value = GetCurrentBerserkerMeleeUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_BerserkerRanged,
            value = GetCurrentBerserkerRangedUtilityValue()
        });
        list.Add(new AI_PlayerManager.ActionValues()
        {
            Unit = ActionTypeUnit.AT_Golem,
            value = GetCurrentGolemUtilityValue()
        });


        return list;
    }

    #region EntityHandling

    /// <summary>
    /// Chieftain and combat types break out to the shared lists and party splitting. Villagers and
    /// caravans return early and stay out of them. A type with no case still reaches the shared
    /// lists and parties. Adding the same entity twice adds it twice.
    /// </summary>
    public void AddEntity(BaseEntity entity)
    {
        switch (entity.UnitEntityType)
        {
            case UnitEntityType.ET_Chieftain:
                _chieftain = entity;
                break;
            case UnitEntityType.ET_Villager:
                _villagersList.Add(entity);
                return;
            case UnitEntityType.ET_Caravan:
                _caravanList.Add(entity);
                return;
            case UnitEntityType.ET_Warrior:
                _warriorsList.Add(entity);
                break;
            case UnitEntityType.ET_FireWarrior:
                _warriorsList.Add(entity);
                break;
            case UnitEntityType.ET_Archer:
                _archersList.Add(entity);
                break;
            case UnitEntityType.ET_PoisonArcher:
                _archersList.Add(entity);
                break;
            case UnitEntityType.ET_Medic:
                _medicsList.Add(entity);
                break;
            case UnitEntityType.ET_TriceratopsRider:
                _triceratopsRidersList.Add(entity);
                break;
            case UnitEntityType.ET_SaberToothRider:
                _sabertoothRidersList.Add(entity);
                break;
            case UnitEntityType.ET_BerserkerMelee:
                _berserkerMeleesList.Add(entity);
                break;
            case UnitEntityType.ET_BerserkerRange:
                _berserkerRangedsList.Add(entity);
                break;
            case UnitEntityType.ET_Golem:
                _golemsList.Add(entity);
                break;
        }

        // Units with an active ability are kept in a second list alongside the full combat list.
        if (entity.HasActiveAbility)
            AllCombatUnitsWithAbilities.Add(entity);
        AllCombatUnits.Add(entity);

        SplitIntoAttackParties(entity);
        SplitIntoShrineParties(entity);
        SplitIntoHuntingParties(entity);
    }

    /// <summary>
    /// Mirrors AddEntity. List.Remove removes the first match and ignores entities that are absent,
    /// so removing an unknown entity is harmless.
    /// </summary>
    public void RemoveEntity(BaseEntity entity)
    {
        switch (entity.UnitEntityType)
        {
            case UnitEntityType.ET_Chieftain:
                _chieftain = null;
                break;
            case UnitEntityType.ET_Villager:
                _villagersList.Remove(entity);
                return;
            case UnitEntityType.ET_Caravan:
                _caravanList.Remove(entity);
                return;
            case UnitEntityType.ET_Warrior:
                _warriorsList.Remove(entity);
                break;
            case UnitEntityType.ET_FireWarrior:
                _warriorsList.Remove(entity);
                break;
            case UnitEntityType.ET_Archer:
                _archersList.Remove(entity);
                break;
            case UnitEntityType.ET_PoisonArcher:
                _archersList.Remove(entity);
                break;
            case UnitEntityType.ET_Medic:
                _medicsList.Remove(entity);
                break;
            case UnitEntityType.ET_TriceratopsRider:
                _triceratopsRidersList.Remove(entity);
                break;
            case UnitEntityType.ET_SaberToothRider:
                _sabertoothRidersList.Remove(entity);
                break;
            case UnitEntityType.ET_BerserkerMelee:
                _berserkerMeleesList.Remove(entity);
                break;
            case UnitEntityType.ET_BerserkerRange:
                _berserkerRangedsList.Remove(entity);
                break;
            case UnitEntityType.ET_Golem:
                _golemsList.Remove(entity);
                break;
        }

        if (entity.HasActiveAbility)
            AllCombatUnitsWithAbilities.Remove(entity);
        AllCombatUnits.Remove(entity);

        // The entity is removed from every group of each kind; groups left empty stay in their
        // lists.
        RemoveFromShrineParty(entity);
        RemoveFromAttackParty(entity);
        RemoveFromHuntingParty(entity);
    }

    #region PartySplitter

    private void RemoveFromShrineParty(BaseEntity entity)
    {
        for (int x = 0; x < ShrineCapturePartyGroups.Count; x ++)
        {
            ShrineCapturePartyGroups[x].Remove(entity);
        }
    }
    private void RemoveFromAttackParty(BaseEntity entity)
    {
        for (int x = 0; x < AttackPartyGroups.Count; x ++)
        {
            AttackPartyGroups[x].Remove(entity);
        }
    }

    private void RemoveFromHuntingParty(BaseEntity entity)
    {
        for (int x = 0; x < HunterPartyGroups.Count; x ++)
        {
            HunterPartyGroups[x].Remove(entity);
        }
    }

    /// <summary>
    /// Loops until a slot is found and appends a new group when all groups are full. A party size
    /// of zero or less counts as one, so the loop always ends.
    /// </summary>
    private void SplitIntoAttackParties(BaseEntity entity)
    {
        for (int x = 0; ; x++)
        {
            if (x >= AttackPartyGroups.Count)
            {
                AttackPartyGroups.Add(new List<BaseEntity>());
            }

            // A party size of 0 or less is treated as 1. Example: size 3 with groups of 3 and 3
            // members skips both, adds a third group and places the entity there.
            if (AttackPartyGroups[x].Count >= Mathf.Max(1, _player.PlayerManager.GetSettings().MilitarySettings.AttackPartySize))
                continue;
            AttackPartyGroups[x].Add(entity);
            break;
        }
    }

    /// <summary>
    /// Same first-fit placement as attack parties, capped by ShrineAttackPartySize.
    /// </summary>
    private void SplitIntoShrineParties(BaseEntity entity)
    {
        for (int x = 0; ; x++)
        {
            if (x >= ShrineCapturePartyGroups.Count)
            {
                ShrineCapturePartyGroups.Add(new List<BaseEntity>());
            }

            if (ShrineCapturePartyGroups[x].Count >= Mathf.Max(1, _player.PlayerManager.GetSettings().MilitarySettings.ShrineAttackPartySize))
                continue;
            ShrineCapturePartyGroups[x].Add(entity);
            break;
        }
    }

    /// <summary>
    /// Same first-fit placement, capped by HuntingPartySize.
    /// </summary>
    private void SplitIntoHuntingParties(BaseEntity entity)
    {
        for (int x = 0; ; x++)
        {
            if (x >= HunterPartyGroups.Count)
            {
                HunterPartyGroups.Add(new List<BaseEntity>());
            }

            if (HunterPartyGroups[x].Count >= Mathf.Max(1, _player.PlayerManager.GetSettings().MilitarySettings.HuntingPartySize))
                continue;
            HunterPartyGroups[x].Add(entity);
            break;
        }
    }

    #endregion
    #endregion
}
