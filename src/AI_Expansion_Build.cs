/*
 * Scores how much an AI player wants each building type by feeding the current count of that type,
 * divided by a configured maximum, into an inspector-set AnimationCurve and scaling the result by
 * 100. AddEntity and RemoveEntity keep per-type lists of the player's building components, and the
 * GetCurrent...UtilityValue methods read those list counts. GetHighestUtilityValue calls all
 * twelve scorers in a fixed order and returns their scores unsorted. Each scorer adds a one-shot
 * bonus field and clears it when it produces a score. The house and settlement scorers pass their
 * bonuses on to the settlement and storage hut bonuses, so the call order decides which round a
 * passed bonus is used in. Initialize must run before GetHighestUtilityValue, because most of its
 * scorers read the player's settings, population or research state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

/// <summary>
/// Serializable so Unity can show the curves and maximums in an inspector. The bonus fields are
/// hidden there because the scorers change them at run time.
/// </summary>
[Serializable]
public class AI_Expansion_Build
{
    /// <summary>
    /// Set only by Initialize. Every scorer except the farm and barracks ones dereferences it.
    /// </summary>
    AIPlayer _player;

    /// Values

    [HideInInspector]
    public bool SetAllValuesToZeroToRepair = false;
    
    //Settlement
    [Header("Settlement")]
    [SerializeField]
    public AnimationCurve SettlementCurve;
    /// <summary>
    /// Divisor for the settlement curve only. Whether a settlement may be scored at all is decided
    /// by MaxAmountOfSettlements in the economy settings, which is a separate value.
    /// </summary>
    [SerializeField]
    public int MaxAmountOfSettlement;

    /// <summary>
    /// Added once to the settlement score and then cleared. GetCurrentHouseUtilityValue feeds it
    /// when houses are at their limit, and GetCurrentSettlementUtilityValue moves it into the
    /// storage hut bonus when settlements are at theirs.
    /// </summary>
    [HideInInspector]
    public int AddAdditionalSettlementUtilityValue;

    //Farm
    [SerializeField]
    [Header("Farm")]
    public AnimationCurve FarmCurve;
    [SerializeField]
    public int MaxAmountOfFarm;
    
    [HideInInspector]
    public int AddAdditionalFarmUtilityValue;

    //Barracks
    [Header("Barracks")]
    [SerializeField]
    public AnimationCurve BarrackCurve;
    [SerializeField]
    public int MaxAmountOfBarrack;

    [HideInInspector]
    public int AddAdditionalBarracksUtilityValue;

    //House
    [SerializeField]
    [Header("House")]
    public AnimationCurve HouseCurve;
    [SerializeField]
    public int MaxAmountOfHouse;

    [HideInInspector]
    public int AddAdditionalHouseUtilityValue;

    //MedicHut
    [Header("MedicHut")]
    [SerializeField]
    public AnimationCurve MedicHutCurve;
    [SerializeField]
    public int MaxAmountOfMedicHut;

    [HideInInspector]
    public int AddAdditionalMedicHutUtilityValue;

    //Stable
    [Header("Stable")]
    [SerializeField]
    public AnimationCurve StableCurve;
    [SerializeField]
    public int MaxAmountOfStable;

    [HideInInspector]
    public int AddAdditionalStableUtilityValue;

    //WatchTower
    [SerializeField]
    [Header("Watch Tower")]
    public AnimationCurve WatchTowerCurve;
    [SerializeField]
    public int MaxAmountOfWatchTower;
    
    [HideInInspector]
    public int AddAdditionalWatchTowerUtilityValue;

    //StorageHuts
    [SerializeField]
    [Header("Storage Hut")]
    public AnimationCurve StorageHutCurve;
    [SerializeField]
    public int MaxAmountOfStorageHut;

    /// <summary>
    /// Filled from the settlement bonus when settlements reach the settings limit. It is cleared
    /// only when the storage hut score is actually computed.
    /// </summary>
    [HideInInspector]
    public int AddAdditionalStorageHutUtilityValue = 0;
    
    //BerserkerHuts
    [Header("Berserker Hut")]
    [SerializeField]
    public AnimationCurve BerserkerHutCurve;
    [SerializeField]
    public int MaxAmountOfBerserkerHut;
    
    [HideInInspector]
    public int AddAdditionalBerserkerHutUtilityValue;
    
    //GonSmithery
    [Header("Go'n Extractor")]
    [SerializeField]
    public AnimationCurve GonExtractorCurve;
    [SerializeField]
    public int MaxAmountOfGonExtractor;
    
    [HideInInspector]
    public int AddAdditionalGonExtractorUtilityValue;

    //FertilityTotem
    [Header("Fertility Totem")]
    [SerializeField]
    public AnimationCurve FertilityTotemCurve;
    [SerializeField]
    public int MaxAmountOfFertilityTotem;
    
    [HideInInspector]
    public int AddAdditionalFertilityTotemUtilityValue;
    public int FertilityTotemPowerCost = 200;
    
    //TradePost
    [Header("Trade Post")]
    [SerializeField]
    public AnimationCurve TradePostCurve;
    [SerializeField]
    public int MaxAmountOfTradePost;
    
    [HideInInspector]
    public int AddAdditionalTradePostUtilityValue;
    
    /// <summary>
    /// Rebuildable components of the player's buildings. AddEntity adds an entry only for entities
    /// that have one, and GetAllRebuildables hands out this same list.
    /// </summary>
    List<EntityRebuildableComponent> _allRebuildables = new List<EntityRebuildableComponent>();
    /// <summary>
    /// Holds every building component passed to AddEntity, whatever its type, including types that
    /// have no per-type list below.
    /// </summary>
    List<EntityBuildingComponent> _allBuildings = new List<EntityBuildingComponent>();
    
    /// <summary>
    /// The Count of each per-type list is the current amount that its scorer feeds to the curve. A
    /// component added twice counts twice.
    /// </summary>
    List<EntityBuildingComponent> _settlementsList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _farmsList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _barracksList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _housesList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _medicHutsList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _stablesList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _watchTowersList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _storageHutsList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _berserkerHutsList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _gonExtractorList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _fertilityTotemList = new List<EntityBuildingComponent>();
    List<EntityBuildingComponent> _tradePostList = new List<EntityBuildingComponent>();
    
    /// <summary>
    /// Stores the owning player. Call this before scoring, since the scorers reach settings,
    /// population and research through it.
    /// </summary>
    public void Initialize(AIPlayer player)
    {
        _player = player;
    }

    /// <summary>
    /// Empties every list but leaves the bonus fields and _player untouched. Until entities are
    /// added again, every count reads as zero and each curve is read at 0.
    /// </summary>
    public void ClearAllLists()
    {
        _allRebuildables.Clear();
        _allBuildings.Clear();
        
        _settlementsList.Clear();
        _farmsList.Clear();
        _barracksList.Clear();
        _housesList.Clear();
        _medicHutsList.Clear();
        _stablesList.Clear();
        _watchTowersList.Clear();
        _storageHutsList.Clear();
        _berserkerHutsList.Clear();
        _gonExtractorList.Clear();
        _fertilityTotemList.Clear();
        _tradePostList.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy, so any change a caller makes alters what this class holds
    /// and counts.
    /// </summary>
    public List<EntityRebuildableComponent> GetAllRebuildables()
    {
        return _allRebuildables;
    }

    public List<EntityBuildingComponent> GetAllBuildings()
    {
        return _allBuildings;
    }
    
    /// (((((((( Building START ))))))))

    /// data / getters settlement

    public List<EntityBuildingComponent> GetSettlements()
    {
        return _settlementsList;
    }

    /// <summary>
    /// Example with a settings limit of 3: two settlements score normally and clear the bonus,
    /// while three settlements move the bonus to storage huts and return 0.
    /// </summary>
    public int GetCurrentSettlementUtilityValue()
    {
        // When multiple settlements are off, 0 is returned before the bonus is touched. The bonus
        // is kept for a later call and nothing is passed to storage huts.
        if (!_player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements)
        {
            return 0;
        }
        
        // The score is computed before the limit test, but the else branch throws it away.
        int utilityValue = GetUtilityValue(SettlementCurve, MaxAmountOfSettlement, AddAdditionalSettlementUtilityValue, _settlementsList);

        // CanBuildMultipleSettlements is already known to be true here, so only the count test
        // decides the branch.
        if (_player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements && _player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements > GetSettlements().Count)
        {
            AddAdditionalSettlementUtilityValue = 0;
            return utilityValue;
        }
        else
        {
            // The storage hut bonus is set to the settlement bonus, replacing any earlier storage
            // hut bonus. Storage huts are scored later in the same GetHighestUtilityValue call, so
            // the moved bonus is used in the same round.
            AddAdditionalStorageHutUtilityValue = AddAdditionalSettlementUtilityValue;
            AddAdditionalSettlementUtilityValue = 0;
            return 0;
        }

    }
    
    /// data / getters farm

    public List<EntityBuildingComponent> GetFarms()
    {
        return _farmsList;
    }
    
    /// <summary>
    /// Farms have no gate: the score is the curve value plus the bonus, and the bonus is cleared on
    /// every call.
    /// </summary>
    public int GetCurrentFarmUtilityValue()
    {
        int utilityValue = GetUtilityValue(FarmCurve, MaxAmountOfFarm, AddAdditionalFarmUtilityValue, _farmsList);

        AddAdditionalFarmUtilityValue = 0;
        
        return utilityValue;
    }
    
    /// data / getters barracks

    public List<EntityBuildingComponent> GetBarracks()
    {
        return _barracksList;
    }
    
    /// <summary>
    /// Barracks have no gate either, and read neither the player nor the settings.
    /// </summary>
    public int GetCurrentBarracksUtilityValue()
    {
        int utilityValue = GetUtilityValue(BarrackCurve, MaxAmountOfBarrack, AddAdditionalBarracksUtilityValue, _barracksList);

        AddAdditionalBarracksUtilityValue = 0;

        return utilityValue;
    }
    
    /// data / getters house

    public List<EntityBuildingComponent> GetHouses()
    {
        return _housesList;
    }
    
    /// <summary>
    /// A house is boosted by 50 when population cost is within 5 of the current cap and the cap can
    /// still grow. Once the house limit is reached the bonus is passed on to the settlement score
    /// instead of being dropped, and this path returns 0 after clearing the house bonus.
    /// </summary>
    public int GetCurrentHouseUtilityValue()
    {
        // Example: with a cap of 20, a cost of 15 or more adds 50, but only if the max cap is not
        // also 20.
        if (_player.oPopManager.CurrentPopulationCost >= _player.oPopManager.currentPopulationCap - 5 && _player.oPopManager.currentPopulationCap != _player.oPopManager.MaxPopulationCap)
        {
            AddAdditionalHouseUtilityValue += 50;
        }

        // Once houses reach MaxAmountOfHouse, the curve is not read at all.
        if (MaxAmountOfHouse <= _housesList.Count)
        {
            // The settlement scorer runs before this one in GetHighestUtilityValue, so this passed
            // bonus is only read on the next round.
            AddAdditionalSettlementUtilityValue += AddAdditionalHouseUtilityValue;
            AddAdditionalHouseUtilityValue = 0;
            return 0;
        }

        int utilityValue = GetUtilityValue(HouseCurve, MaxAmountOfHouse, AddAdditionalHouseUtilityValue, _housesList);

        AddAdditionalHouseUtilityValue = 0;

        return utilityValue;
    }
    
    /// data / getters medicHut

    public List<EntityBuildingComponent> GetMedicHuts()
    {
        return _medicHutsList;
    }
    
    public int GetCurrentMedicHutUtilityValue()
    {
        // Sage players may score medic huts without research, while other factions need the first
        // settlement research. Without it, 0 is returned and the bonus is kept.
        if (_player.GetFactionType() == FactionType.FT_Sage || _player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            int utilityValue = GetUtilityValue(MedicHutCurve, MaxAmountOfMedicHut, AddAdditionalMedicHutUtilityValue, _medicHutsList);

            AddAdditionalMedicHutUtilityValue = 0;

            return utilityValue;    
        }
        
        return 0;
    }
    
    /// data / getters stable

    public List<EntityBuildingComponent> GetStables()
    {
        return _stablesList;
    }

    public int GetCurrentStableUtilityValue()
    {
        // The faction rule is the reverse of the medic hut's: non-Sage players score stables
        // freely, and Sage players need the first settlement research.
        if (_player.GetFactionType() != FactionType.FT_Sage || _player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            int utilityValue = GetUtilityValue(StableCurve, MaxAmountOfStable, AddAdditionalStableUtilityValue, _stablesList);

            AddAdditionalStableUtilityValue = 0;

            return utilityValue;    
        }
        
        return 0;
    }
    
    /// data / getters WatchTower

    public List<EntityBuildingComponent> GetWatchTowers()
    {
        return _watchTowersList;
    }

    public int GetCurrentWatchTowerUtilityValue()
    {
        // The curve divisor here is the military setting AmountOfTowersToBuild, not a field of
        // this class. The score is computed before the gate below.
        int utilityValue = GetUtilityValue(WatchTowerCurve, _player.PlayerManager.GetSettings().MilitarySettings.AmountOfTowersToBuild, AddAdditionalWatchTowerUtilityValue, _watchTowersList);

        // Needs both tower building enabled and the first settlement research. If this gate fails,
        // the computed score is discarded and the bonus is kept.
        if (_player.PlayerManager.GetSettings().MilitarySettings.CanBuildTowers && _player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            AddAdditionalWatchTowerUtilityValue = 0;
            return utilityValue;
        }

        return 0;
    }
    
    /// data / getters StorageHut

    public List<EntityBuildingComponent> GetStorageHuts()
    {
        return _storageHutsList;
    }

    /// <summary>
    /// Storage huts score 0 while multiple settlements are allowed and the settlement count is
    /// below the limit. The &gt; here matches the &gt; in the settlement check, so storage huts are
    /// scored once the count reaches the limit. When this returns early the storage
    /// hut bonus is kept for a later call.
    /// </summary>
    public int GetCurrentStorageHutUtilityValue()
    {

        if (_player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements && _player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements > GetSettlements().Count)
        {
            return 0;
        }

        // Reached when multiple settlements are off, or when the settlement count is at or above
        // the settings limit.
        int utilityValue = GetUtilityValue(StorageHutCurve, MaxAmountOfStorageHut, AddAdditionalStorageHutUtilityValue, _storageHutsList);

        AddAdditionalStorageHutUtilityValue = 0;
        
        return utilityValue;

    }
    
    /// data / getters BerserkerHut

    public List<EntityBuildingComponent> GetBerserkerHuts()
    {
        return _berserkerHutsList;
    }
    
    public int GetCurrentBerserkerHutUtilityValue()
    {
        // Berserker huts need the second settlement research. Until then the score is 0 and the
        // bonus is kept.
        if (_player.PlayerTalentManager.CompletedSettlementTwoResearch)
        {
            int utilityValue = GetUtilityValue(BerserkerHutCurve, MaxAmountOfBerserkerHut, AddAdditionalBerserkerHutUtilityValue, _berserkerHutsList);

            AddAdditionalBerserkerHutUtilityValue = 0;

            return utilityValue;   
        }
        
        return 0;
    }
    
    /// data / getters GonExtractor

    public List<EntityBuildingComponent> GetGonExtractor()
    {
        return _gonExtractorList;
    }
    
    public int GetCurrentGonExtractorUtilityValue()
    {
        // Gated on the first settlement research alone, with no faction exception.
        if (_player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            int utilityValue = GetUtilityValue(GonExtractorCurve, MaxAmountOfGonExtractor, AddAdditionalGonExtractorUtilityValue, _gonExtractorList);

            AddAdditionalGonExtractorUtilityValue = 0;

            return utilityValue;
        }

        return 0;
    }
    
    /// data / getters FertilityTotem

    public List<EntityBuildingComponent> GetFertilityTotem()
    {
        return _fertilityTotemList;
    }

    public int GetCurrentFertilityTotemUtilityValue()
    {
        // Same gate as the medic hut: a Sage player, or the first settlement research.
        if (_player.GetFactionType() == FactionType.FT_Sage || _player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            int utilityValue = GetUtilityValue(FertilityTotemCurve, MaxAmountOfFertilityTotem, AddAdditionalFertilityTotemUtilityValue, _fertilityTotemList);

            AddAdditionalFertilityTotemUtilityValue = 0;

            return utilityValue;
        }

        return 0;
    }
    
    /// data / getters TradePost

    public List<EntityBuildingComponent> GetTradePost()
    {
        return _tradePostList;
    }
    
    public int GetCurrentTradePostUtilityValue()
    {
        if (_player.PlayerTalentManager.CompletedSettlementOneResearch)
        {
            // Trade posts at their limit score 0 without reading the curve. The bonus is kept, not
            // passed on as the house bonus is.
            if (MaxAmountOfTradePost > _tradePostList.Count)
            {
                int utilityValue = GetUtilityValue(TradePostCurve, MaxAmountOfTradePost, AddAdditionalTradePostUtilityValue, _tradePostList);

                AddAdditionalTradePostUtilityValue = 0;

                return utilityValue;    
            }
        }
        
        return 0;
    }

    /// <summary>
    /// Returns curve(count / MaxAmount) * 100 plus the bonus, cast to int. Example: 2 of 4 built
    /// gives x = 0.5. If the curve reads 0.337 there and the bonus is 10, then 33.7 + 10 = 43.7,
    /// which becomes 43.
    /// </summary>
    public int GetUtilityValue(AnimationCurve curve, int MaxAmount, int additionalValue, List<EntityBuildingComponent> currentList)
    {
        // With no buildings the curve is read at 0 directly. This keeps a MaxAmount of 0 from
        // producing 0f/0f, which is NaN, before the first building exists.
        if (currentList.Count > 0)
        {
            // The bonus is added in float before the cast, so truncation applies to the sum. A
            // count above MaxAmount gives x above 1, which the curve answers according to its wrap
            // mode.
            return (int)((curve.Evaluate((float)currentList.Count / (float)MaxAmount) * 100) + additionalValue);
        }

        return (int)((curve.Evaluate(0) * 100) + additionalValue);
    }

    /// <summary>
    /// Returns twelve entries, one per building type, in call order. It does not sort them or pick
    /// one.
    /// </summary>
    public List<AI_PlayerManager.ActionValues> GetHighestUtilityValue()
    {
        // Because the scorers clear and pass bonuses, each call changes state, and two calls in a
        // row can give different scores.
        List<AI_PlayerManager.ActionValues> list = new List<AI_PlayerManager.ActionValues>();
        
        // Settlement must stay before the storage hut entry, so that a bonus moved at the
        // settlement limit is scored in the same round.
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_Settlement,
            value = GetCurrentSettlementUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_Farm,
            value = GetCurrentFarmUtilityValue()
        });
        
        // House runs after settlement, so the bonus it passes at the house limit waits for the
        // next call.
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_House,
            value = GetCurrentHouseUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_Barracks,
            value = GetCurrentBarracksUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_MedicHut,
            value = GetCurrentMedicHutUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_Stable,
            value = GetCurrentStableUtilityValue()
        });
        
        // The GatherHut action carries the storage hut score, matching ET_GatherHut in AddEntity.
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_GatherHut,
            value = GetCurrentStorageHutUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_TradePost,
            value = GetCurrentTradePostUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_WatchTower,
            value = GetCurrentWatchTowerUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_BerserkerHut,
            value = GetCurrentBerserkerHutUtilityValue()
        });
            
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_GonSmithery,
            value = GetCurrentGonExtractorUtilityValue()
        });
        
        list.Add(new AI_PlayerManager.ActionValues
        {
            Building = ActionTypeBuilding.AT_GonTotem,
            value = GetCurrentFertilityTotemUtilityValue()
        });

        // Scores are plain ints and may be negative or above 100, depending on the curve and the
        // bonuses.
        return list;
    }

    /// <summary>
    /// The building component goes into _allBuildings for every entity. It also goes into a
    /// per-type list only for the twelve types in the switch, and any other type is held in
    /// _allBuildings alone.
    /// </summary>
    public void AddEntity(BaseEntity entity)
    {
        // Only entities that report a rebuildable component add one, so this list can be shorter
        // than _allBuildings.
        if (entity.HasRebuildableComponent)
        {
            _allRebuildables.Add(entity.RebuildableComponent);
        }

        _allBuildings.Add(entity.BuildingComponent);
        
        // There is no duplicate check. Adding the same entity twice raises its type's count, and
        // so its curve input, by two.
        switch (entity.BuildingEntityType)
        {
            case BuildingEntityType.ET_Settlement:
                _settlementsList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Farm:
                _farmsList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_House:
                _housesList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Barracks:
                _barracksList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_MedicHut:
                _medicHutsList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GatherHut:
                _storageHutsList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Stables:
                _stablesList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_WatchTower:
                _watchTowersList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GonSmithery:
                _gonExtractorList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GonTotem:
                _fertilityTotemList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_BerserkerHut:
                _berserkerHutsList.Add(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_TradePost:
                _tradePostList.Add(entity.BuildingComponent);
                break;
        }
    }
    
    /// <summary>
    /// Mirrors AddEntity. List.Remove drops only the first matching entry and does nothing if there
    /// is none, so an entity added twice needs two removals.
    /// </summary>
    public void RemoveEntity(BaseEntity entity)
    {
        // Relies on HasRebuildableComponent reporting the same as when the entity was added.
        // Otherwise its rebuildable entry stays in the list.
        if (entity.HasRebuildableComponent)
        {
            _allRebuildables.Remove(entity.RebuildableComponent);
        }

        _allBuildings.Remove(entity.BuildingComponent);
        
        // The type is read again here, so an entity whose BuildingEntityType changed after
        // AddEntity is removed from the wrong per-type list and stays counted in the old one.
        switch (entity.BuildingEntityType)
        {
            case BuildingEntityType.ET_Settlement:
                _settlementsList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Farm:
                _farmsList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_House:
                _housesList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Barracks:
                _barracksList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_MedicHut:
                _medicHutsList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GatherHut:
                _storageHutsList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_Stables:
                _stablesList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_WatchTower:
                _watchTowersList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GonSmithery:
                _gonExtractorList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_GonTotem:
                _fertilityTotemList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_BerserkerHut:
                _berserkerHutsList.Remove(entity.BuildingComponent);
                break;
            case BuildingEntityType.ET_TradePost:
                _tradePostList.Remove(entity.BuildingComponent);
                break;
        }
    }
}
