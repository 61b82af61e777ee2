/*
 * Maintains a grid of candidate building sites for AI players over the terrain, one
 * AISpawnLocation child object per cell, stored as SpawnLocationLists[x][z]. GenerateGrid creates
 * the cells in the editor by projecting sample points onto the navmesh, and GetGrid rebuilds the
 * nested lists from the existing children at runtime. After Initialize sets PointsGenerated,
 * Update re-checks one cell per frame against nearby buildings, crystals, food sites and shrines.
 * GetNearestValidPoint then searches outward in square rings from a requested position and returns
 * the first cell that still has room, marking it invalid so it is not handed out again before the
 * next recheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class AIGeneralBuildLocations : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Validity of a grid cell. PV_Invalid is temporary: ValidateGridPointsForBuilding recomputes
    /// it and GetGrid resets it to PV_Valid. PV_PermanentInvalid is never recomputed or reset, so
    /// it marks cells off the navmesh or beside a designated building site.
    /// </summary>
    public enum PointValidity
    {
        PV_Invalid,
        PV_Valid,
        PV_PermanentInvalid
    }

    /// <summary>
    /// Spacing in world units between grid cells; it also sets the cell index of a position
    /// (round(position / spacing)) and the clearance radius used by the background validation pass.
    /// </summary>
    public int _spaceBetweenBuildings = 4;
    /// <summary>
    /// Start height for the navmesh projection in GenerateGrid; any negative value means the top of
    /// the terrain is used instead.
    /// </summary>
    public float OverrideHeight = -1;
    /// <summary>
    /// Outer index is the x cell, inner index the z cell; a cell at world (8, y, 12) with spacing 4
    /// sits at [2][3].
    /// </summary>
    [SerializeField] public List<List<AISpawnLocation>> SpawnLocationLists = new List<List<AISpawnLocation>>();

    /// <summary>
    /// Number of rings GetNearestValidPoint searches, so it looks at most 11 cells away along each
    /// axis before giving up.
    /// </summary>
    private int _maxRangeTillQuit = 12;
    /// <summary>
    /// Gates both the per-frame validation and, through HasGeneratedPoints, the AI player's own
    /// update.
    /// </summary>
    private bool PointsGenerated = false;

    /// <summary>
    /// Row and column cursor of the validation pass; they persist between frames so each Update
    /// resumes where the last one stopped.
    /// </summary>
    private int _locationInSpawnList = 0;
    private int _locationInSpawnLocationList = 0;
    /// <summary>
    /// Alternates between odd and even to limit how many cells one call validates.
    /// </summary>
    private int _validationResetCounter = 0;

    const int NODES_PER_UPDATE = 100;
    
    /// <summary>
    /// Loop counters for GenerateGrid kept as fields; GenerateGrid resets both to 0 when it
    /// finishes.
    /// </summary>
    int x;
    int z;


    #endregion

    #region Singleton

    private static bool _initialized = false;
    private static AIGeneralBuildLocations _instance;
    /// <summary>
    /// Lazily finds the scene instance and caches it; until one is found, every access searches
    /// again and logs a warning.
    /// </summary>
    public static AIGeneralBuildLocations Instance
    {
        get
        {
            if (!_initialized)
            {
                _instance = FindObjectOfType<AIGeneralBuildLocations>();
                if (_instance)
                {
                    _initialized = true;
                }
                else
                {
                    Debug.LogWarning("Did not find instance of AIGeneralBuildLocations");
                }
            }

            return _instance;
        }
    }
    #endregion
    /// <summary>
    /// Clears the cached flag so the next Instance access searches the scene again instead of
    /// returning the destroyed object.
    /// </summary>
    void OnDestroy()
    {
        _initialized = false;
    }
    /// <summary>
    /// Only clears the flag; Update stops validating until the next Initialize call sets it again.
    /// </summary>
    public void Restart()
    {
        PointsGenerated = false;
    }

    #region Editor Functions
    /// <summary>
    /// Destroys every child carrying an AISpawnLocation, walking backwards; DestroyImmediate is
    /// used so it also works outside play mode.
    /// </summary>
    public void ClearGrid()
    {
        AISpawnLocation[] locationArr = GetComponentsInChildren<AISpawnLocation>();
        for (int i = locationArr.Length - 1; i >= 0; i--)
        {
            DestroyImmediate(locationArr[i].gameObject);
        }
    }

    /// <summary>
    /// Builds one cell per spacing step over the terrain. With a 200-unit terrain and spacing 4 the
    /// bound is 50, so x runs 0 to 49 and gives 50 rows; since the bound is float division, a
    /// 202-unit terrain gives 50.5 and 51 rows.
    /// </summary>
    public void GenerateGrid()
    {
        ClearGrid();

        // Looks up the terrain by the object name "Terrain"; the start height comes from
        // Terrain.activeTerrain below.
        Terrain terrain = GameObject.Find("Terrain").GetComponent<Terrain>();

        SpawnLocationLists = new List<List<AISpawnLocation>>();

        for (;
            x < terrain.terrainData.size.x / _spaceBetweenBuildings; 
            x++)
        {
            // z is 0 only at the start of a row, so exactly one list is added per x and
            // SpawnLocationLists[x] exists for the Add calls below.
            if( z == 0)
            {
                SpawnLocationLists.Add(new List<AISpawnLocation>());
            }

            for (;
                z < terrain.terrainData.size.z / _spaceBetweenBuildings; 
                z++)
            {
                float x_1 = x * _spaceBetweenBuildings;
                float y;
                if(OverrideHeight >= 0)
                {
                    y = OverrideHeight;
                }
                else
                {
                    y = Terrain.activeTerrain.terrainData.size.y;
                }
                Vector3 point = new Vector3(x_1, y, z * _spaceBetweenBuildings);

                Vector3 navMeshPoint;
                // Projects the sample point onto the navmesh; the returned flag is ignored and
                // navMeshPoint is compared against the sample point instead.
                Utility.IsPointOnNavmesh(point, 0, out navMeshPoint);

                // Set point to be exactly on navmesh
                point.y = navMeshPoint.y;

                // Every cell gets a child object, valid or not, so GetGrid can fill every index
                // later.
                GameObject location = new GameObject();
                location.transform.position = navMeshPoint;

                location.transform.parent = transform;

                // Create a spawn point, valid
                AISpawnLocation point1 = location.AddComponent<AISpawnLocation>();

                // Is this spawn point on the navmesh?
                // Check if point is close the the original point
                if (Vector3.Distance(point, navMeshPoint) < 1.0f)
                {
                    // Because point.y was replaced by the navmesh height, the distance checked
                    // above is purely horizontal: a sample that snapped less than 1 unit sideways
                    // counts as on the navmesh.
                    point1.Location = navMeshPoint;
                    point1.PointValidity = PointValidity.PV_Valid;

                    SpawnLocationLists[x].Add(point1);
                }
                else
                {
                    //Points that are not on the navmesh are not valid sites to place buildings
                    point1.Location = point;
                    // Cells whose sample snapped 1 unit or more away keep the unsnapped x and z
                    // and are never offered for building.
                    point1.PointValidity = PointValidity.PV_PermanentInvalid;

                    SpawnLocationLists[x].Add(point1);
                }

                location.name = "SpawnLocation:" + point1.Location;
            }

            // Reset z so the next row starts at column 0 and triggers its list creation.
            z = 0;
        }

        x = 0;
    }
    /// <summary>
    /// For every cell that has a designated BuildingType, marks its up to eight neighbours in the
    /// 3x3 block permanently invalid, skipping those outside the grid and those with a BuildingType
    /// of their own, so designated sites keep clear surroundings.
    /// </summary>
    public void SetNodesInvalid()
    {
        GetGrid();

        for(int i = 0; i < SpawnLocationLists.Count; i++)
        {
            for(int j = 0; j < SpawnLocationLists[i].Count; j++)
            {
                //Find Building point
                if(SpawnLocationLists[i][j].BuildingType != ActionTypeBuilding.AT_None)
                {
                    // These locals shadow the x and z fields, leaving GenerateGrid's counters
                    // untouched.
                    for (int x = i - 1; x <= i + 1; x++)
                    {
                        for(int z = j - 1; z <= j + 1; z++)
                        {
                            if(x < 0 || x >= SpawnLocationLists.Count || z < 0 || z >= SpawnLocationLists[x].Count)
                            {
                                continue;
                            }

                            if(SpawnLocationLists[x][z].BuildingType != ActionTypeBuilding.AT_None)
                            {
                                continue;
                            }

                            SpawnLocationLists[x][z].PointValidity = PointValidity.PV_PermanentInvalid;
                        }
                    }
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Rebuilds SpawnLocationLists from the existing child objects. It first fills a grid sized
    /// from the terrain with the first child found as a placeholder, then writes each child into
    /// the cell given by rounding its stored Location divided by the spacing.
    /// </summary>
    public void GetGrid()
    {
        List<AISpawnLocation> locations = GetComponentsInChildren<AISpawnLocation>().ToList();
        // An empty result only logs a warning here.
        if(locations.Count == 0)
        {
            Debug.LogWarning("THERE IS NO GRID GENERATED FOR THE AI BUILDING LOCATIONS!");
        }

        SpawnLocationLists = new List<List<AISpawnLocation>>();

        Terrain terrain = GameObject.Find("Terrain").GetComponent<Terrain>();
        for (int i = 0; i < terrain.terrainData.size.x / _spaceBetweenBuildings; i++)
        {
            SpawnLocationLists.Add(new List<AISpawnLocation>());

            for (int z = 0; z < terrain.terrainData.size.z / _spaceBetweenBuildings; z++)
            {
                SpawnLocationLists[i].Add(locations[0]);
            }
        }

        for (int i = locations.Count - 1; i >= 0; i--)
        {
            // Temporary invalid states are cleared back to valid; permanent ones survive.
            if(locations[i].PointValidity == PointValidity.PV_Invalid)
            {
                locations[i].PointValidity = PointValidity.PV_Valid;
            }

            // Example: spacing 4 and Location (22.3, y, 9.8) give indices round(5.575) = 6 and
            // round(2.45) = 2.
            SpawnLocationLists[Mathf.RoundToInt(locations[i].Location.x / _spaceBetweenBuildings)][Mathf.RoundToInt(locations[i].Location.z / _spaceBetweenBuildings)] =  locations[i];

            // Walking backwards lets each entry be removed without shifting the ones still to be
            // visited.
            locations.RemoveAt(i);
        }
    }

    /// <summary>
    /// Always rebuilds the grid; on the first call after creation or Restart it also ensures
    /// GridSystem is initialized and sets PointsGenerated, while later calls return true straight
    /// after the rebuild.
    /// </summary>
    public bool Initialize()
    {
        GetGrid();
        
        if (PointsGenerated)
        {
            return true;
        }

        if(!GridSystem.isInit)
        {
            GridSystem.InitializeGridSystem();
        }
        
        PointsGenerated = true;

        return PointsGenerated;
    }

    public bool HasGeneratedPoints()
    {
        return PointsGenerated;
    }

    void Update()
    {
        if(PointsGenerated)
        {
            ValidateGridPointsForBuilding();
        }
    }
    
    /// <summary>
    /// Walks the grid row by row with the persistent cursors and recomputes the validity of each
    /// cell that is not permanently invalid. The counter makes a call validate one cell and return
    /// at the next: starting from 0 it becomes 1 and cell (0,0) is checked, then it becomes 2,
    /// resets to 0 and the call returns with the cursor at (0,1), which the next frame handles.
    /// </summary>
    public void ValidateGridPointsForBuilding()
    {
        while(_locationInSpawnList < SpawnLocationLists.Count)
        {
            while(_locationInSpawnLocationList < SpawnLocationLists[_locationInSpawnList].Count)
            {
                _validationResetCounter++;
                if(_validationResetCounter % 2 == 0)
                {
                    _validationResetCounter = 0;
                    return;
                }

                AISpawnLocation location = SpawnLocationLists[_locationInSpawnList][_locationInSpawnLocationList];
                if (location.PointValidity != PointValidity.PV_PermanentInvalid)
                {
                    location.PointValidity = HasSpaceBetweenBuildingsAndItself(location.Location, _spaceBetweenBuildings);
                    
                }
                _locationInSpawnLocationList++;
            }
            // At the end of a row, move to the start of the next one.
            _locationInSpawnLocationList = 0;
            _locationInSpawnList++;
        }

        // Once every row has been visited, the next call starts a fresh pass at row 0.
        _locationInSpawnList = 0;
    }

    /// <summary>
    /// Returns PV_Invalid if any building, crystal gatherer, food gatherer or shrine entity lies
    /// within radius of the position, otherwise PV_Valid; the checks run in that order and stop at
    /// the first hit.
    /// </summary>
    private PointValidity HasSpaceBetweenBuildingsAndItself(Vector3 position, float radius)
    {
        // Converts to a GridSystem row and column by rounding, then integer division by 5; for
        // example x = 23.6 rounds to 24 and gives row 4.
        int row = Mathf.RoundToInt(position.x) / 5;
        int column = Mathf.RoundToInt(position.z) / 5;
        
        // Only buildings returned for the nearby cells are tested, each against the exact distance
        // to the position.
        List<BaseEntity> nearbyBuildings = GridSystem.FindAllBuildingsWithinRange(row, column, radius);
        
        foreach (BaseEntity building in nearbyBuildings)
        {
            if(building && building.IsWithinDistanceOfPoint(position, radius))
            {
                return PointValidity.PV_Invalid;
            }
        }

        
        // Gatherers come from the level-wide collection; destroyed or missing entries are skipped.
        List<EntityCrystalGatherComponent> crystals = LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>();

        foreach(EntityCrystalGatherComponent crystal in crystals)
        {
            if(!crystal)
            {
                continue;
            }

            if(crystal.IsWithinDistanceOfPoint(position, radius))
            {
                return PointValidity.PV_Invalid;
            }
        }

        List<EntityFoodGatherComponent> foodSites = LevelCollectionManager.Instance.GetAllComponents<EntityFoodGatherComponent>();
        foreach (EntityFoodGatherComponent food in foodSites)
        {
            if(!food)
            {
                continue;
            }

            if (food.IsWithinDistanceOfPoint(position, radius))
            {
                return PointValidity.PV_Invalid;
            }
        }

        List<ShrineCaptureLogic> shrines = LevelCollectionManager.Instance.GetAllComponents<ShrineCaptureLogic>();
        foreach (ShrineCaptureLogic shrine in shrines)
        {
            if (shrine == null)
            {
                continue;
            }

            // Shrines are tested through their entity, and ones without an entity are skipped.
            BaseEntity shrine_component = shrine.Entity;

            if (shrine_component == null)
            {
                continue;
            }

            if (shrine_component.IsWithinDistanceOfPoint(position, radius))
            {
                return PointValidity.PV_Invalid;
            }
        }
        
        return PointValidity.PV_Valid;
    }

    /// <summary>
    /// Converts the position to a grid index and searches rings of growing distance, 0 to
    /// _maxRangeTillQuit - 1, returning the first usable cell's location. Only settlement and
    /// gather hut requests are matched against each cell's BuildingType; every other type searches
    /// as AT_None and accepts any cell. Vector3.zero means nothing was found.
    /// </summary>
    public Vector3 GetNearestValidPoint(Vector3 location, float buildingRadius, ActionTypeBuilding type, WarpartyPlayer player)
    {
        int row = Mathf.RoundToInt(location.x / _spaceBetweenBuildings);
        int column = Mathf.RoundToInt(location.z / _spaceBetweenBuildings);

        for (int i = 0; i < _maxRangeTillQuit; i++)
        {
            Vector3 foundPoint = SearchEveryNodeWithinRange(row, column, i, buildingRadius, type == ActionTypeBuilding.AT_Settlement || type == ActionTypeBuilding.AT_GatherHut ? type : ActionTypeBuilding.AT_None);
            if (foundPoint != Vector3.zero)
            {
                return foundPoint;
            }
        }
        
        return Vector3.zero;
    }
    
    /// <summary>
    /// Checks the square ring at Chebyshev distance value around (x, z), clipped to the grid: first
    /// rows x - value and x + value across the columns, then columns z - value and z + value across
    /// the rows. Example: (10, 10) with value 2 covers rows 8 and 12 at columns 8 to 12, then
    /// columns 8 and 12 at rows 8 to 12, so corners are visited twice; value 0 checks only the
    /// centre.
    /// </summary>
    private Vector3 SearchEveryNodeWithinRange(int x, int z, int value, float buildingRadius, ActionTypeBuilding type)
    {
        //Retrieve The front side
        int x1 = x - value;
        if (SpawnLocationLists.Count > x1 && x1 >= 0)
        {
            for (int z1 = Mathf.Max(0, z - value); z1 < Mathf.Min(z + value + 1, SpawnLocationLists[x].Count); z1++)
            {
                if (SpawnLocationLists[x1][z1].PointValidity == PointValidity.PV_Valid)
                {
                    // A cell qualifies if its BuildingType bitmask matches the requested type, or
                    // any cell qualifies when the type is AT_None.
                    if (Utility.CompareSourceToBitmask(type, SpawnLocationLists[x1][z1].BuildingType) || type == ActionTypeBuilding.AT_None)
                    {
                        if (HasSpace(Mathf.RoundToInt(SpawnLocationLists[x1][z1].Location.x / 5f), Mathf.RoundToInt(SpawnLocationLists[x1][z1].Location.z / 5f), x1, z1, buildingRadius) != Vector3.zero)
                        {
                            // Settlement and gather hut sites are left alone here; for any other
                            // type the chosen cell is set to PV_Invalid so a later request skips
                            // it until the validation pass recomputes it.
                            switch(type)
                            {
                                case ActionTypeBuilding.AT_Settlement:
                                case ActionTypeBuilding.AT_GatherHut:
                                    break;
                                default:
                                    SpawnLocationLists[x1][z1].PointValidity = PointValidity.PV_Invalid;
                                    break;
                            }
                            return SpawnLocationLists[x1][z1].Location;
                        }
                    }
                }
            }
        }

        x1 = x + value;
        if (SpawnLocationLists.Count > x1 && x1 >= 0)
        {
            for (int z1 = Mathf.Max(0, z - value); z1 < Mathf.Min(z + value + 1, SpawnLocationLists[x].Count); z1++)
            {
                if (SpawnLocationLists[x1][z1].PointValidity == PointValidity.PV_Valid)
                {
                    if (Utility.CompareSourceToBitmask(type, SpawnLocationLists[x1][z1].BuildingType) || type == ActionTypeBuilding.AT_None)
                    {
                        if (HasSpace(Mathf.RoundToInt(SpawnLocationLists[x1][z1].Location.x / 5f), Mathf.RoundToInt(SpawnLocationLists[x1][z1].Location.z / 5f), x1, z1, buildingRadius) != Vector3.zero)
                        {
                            switch (type)
                            {
                                case ActionTypeBuilding.AT_Settlement:
                                case ActionTypeBuilding.AT_GatherHut:
                                    break;
                                default:
                                    SpawnLocationLists[x1][z1].PointValidity = PointValidity.PV_Invalid;
                                    break;
                            }
                            return SpawnLocationLists[x1][z1].Location;
                        }
                    }
                }
            }
        }

        // Same tests along the two columns of the ring.
        int z2 = z - value;

        for (int x2 = Mathf.Max(0, x - value); x2 < Mathf.Min(x + value + 1, SpawnLocationLists[x].Count); x2++)
        {
            if (SpawnLocationLists[x2].Count > z2 && z2 >= 0)
            {
                if (SpawnLocationLists[x2][z2].PointValidity == PointValidity.PV_Valid)
                {
                    if (Utility.CompareSourceToBitmask(type, SpawnLocationLists[x2][z2].BuildingType) || type == ActionTypeBuilding.AT_None)
                    {
                        if (HasSpace(Mathf.RoundToInt(SpawnLocationLists[x2][z2].Location.x / 5f), Mathf.RoundToInt(SpawnLocationLists[x2][z2].Location.z / 5f), x2, z2, buildingRadius) != Vector3.zero)
                        {
                            switch (type)
                            {
                                case ActionTypeBuilding.AT_Settlement:
                                case ActionTypeBuilding.AT_GatherHut:
                                break;
                                default:
                                    SpawnLocationLists[x2][z2].PointValidity = PointValidity.PV_Invalid;
                                break;
                            }
                            return SpawnLocationLists[x2][z2].Location;
                        }
                    }
                }
            }
        }

        //Retrieve the rest of the points
        z2 = z + value;
        for (int x2 = Mathf.Max(0, x - value); x2 < Mathf.Min(x + value + 1, SpawnLocationLists[x].Count); x2++)
        {
            if (SpawnLocationLists[x2].Count > z2 && z2 >= 0)
            {
                if (SpawnLocationLists[x2][z2].PointValidity == PointValidity.PV_Valid)
                {
                    if (Utility.CompareSourceToBitmask(type, SpawnLocationLists[x2][z2].BuildingType) || type == ActionTypeBuilding.AT_None)
                    {
                        if (HasSpace(Mathf.RoundToInt(SpawnLocationLists[x2][z2].Location.x / 5f), Mathf.RoundToInt(SpawnLocationLists[x2][z2].Location.z / 5f), x2, z2, buildingRadius) != Vector3.zero)
                        {
                            switch (type)
                            {
                                case ActionTypeBuilding.AT_Settlement:
                                case ActionTypeBuilding.AT_GatherHut:
                                    break;
                                default:
                                    SpawnLocationLists[x2][z2].PointValidity = PointValidity.PV_Invalid;
                                    break;
                            }
                            return SpawnLocationLists[x2][z2].Location;
                        }
                    }
                }
            }
        }
        return Vector3.zero;
    }
    
    /// <summary>
    /// Tests the cell SpawnLocationLists[i][j] against visible entities with no unit type or
    /// villagers, and any berry bush, crystal or capture point. The threshold is buildingRadius,
    /// plus the minimum building distance from the game settings when the entity has a building
    /// component. Example: radius 3 and minimum distance 2 reject a building 4.5 away (4.5 &lt; 5)
    /// but not a villager at 4.5 (4.5 &gt;= 3).
    /// </summary>
    private Vector3 HasSpace(int x, int z, int i, int j, float buildingRadius)
    {
        float radiusCounter = float.MaxValue;
        
        float distance = float.MaxValue;
        
        
        
        foreach (BaseEntity e in LevelCollectionManager.Instance.aAllEntities)
        {
            if (e != null && e.bIsVisible && (e.UnitEntityType == UnitEntityType.ET_None || e.UnitEntityType == UnitEntityType.ET_Villager) ||
               (e.BuildingEntityType == BuildingEntityType.ET_BerryBush || e.BuildingEntityType == BuildingEntityType.ET_Crystal || e.BuildingEntityType == BuildingEntityType.ET_CapturePoint))
            {
                
                radiusCounter = buildingRadius;

                distance = e.DistanceToPoint(SpawnLocationLists[i][j].Location);
                
                //Don't add minimum distance between buildings to the radiusCounter if object passed in is not a building
                if(e.BuildingComponent != null)
                {
                    radiusCounter += Data.LocalGameSettings.fMinimumDistanceBetweenBuildings;
                }

                if (distance < radiusCounter)
                {
                    // A blocked cell is marked invalid and zero is returned so the caller moves
                    // on.
                    SpawnLocationLists[i][j].PointValidity = PointValidity.PV_Invalid;
                    return Vector3.zero;
                }
            }
        }
        
        // The cell is marked invalid even when it passes, so it is not handed out again until
        // revalidated.
        SpawnLocationLists[i][j].PointValidity = PointValidity.PV_Invalid;
        Vector3 point;
        // The cell's location is returned only if the navmesh check within buildingRadius
        // succeeds; otherwise zero.
        if (Utility.IsPointOnNavmesh(SpawnLocationLists[i][j].Location, buildingRadius, out point))
        {
            return SpawnLocationLists[i][j].Location;
        }

        return Vector3.zero;
    }
}
