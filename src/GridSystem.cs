/*
 * Buckets entities into a two-dimensional grid of hash sets laid over the terrain and answers
 * proximity queries by walking square rings of cells outward from a start cell.
 * InitializeGridSystem sizes the grid from the terrain, AddToGrid and RemoveFromGrid build it on
 * first use, and CleanUpGridSystem empties it. Range queries return nothing until the settings
 * manager reports FinishedLoading and the grid is built. Most searches filter by ownership, team,
 * components or a predicate and append to one static list that list-returning queries hand back,
 * so queries must not overlap and each clears the previous result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GridSystem
{
	/// <summary>
	/// True once InitializeGridSystem has found a terrain and allocated every cell, and false again
	/// after CleanUpGridSystem.
	/// </summary>
	public static bool isInit
	{
		get
		{
			return _isInitialized;
		}
	}

	/// <summary>
	/// Takes the terrain from the level's map manager, falling back to a scene object named
	/// Terrain, then allocates one empty hash set per cell. Calling it again replaces the whole
	/// array, which drops every entity already registered.
	/// </summary>
	public static void InitializeGridSystem()
	{
		Terrain terrain = null;
		// The map manager's terrain is used only when the level state, its map manager and its
		// terrain all exist; the Unity boolean test on Terrain also treats a destroyed terrain as
		// missing.
		if (LevelGameState.Instance == null || LevelGameState.Instance.MapManager == null || !LevelGameState.Instance.MapManager.Terrain)
		{
			terrain = GameObject.Find("Terrain").GetComponent<Terrain>();
		}
		else
		{
			terrain = LevelGameState.Instance.MapManager.Terrain;
		}
		// With no terrain the grid stays uninitialized and the range queries keep returning empty
		// results; the next AddToGrid or RemoveFromGrid call tries initialization again.
		if (terrain == null)
		{
			return;
		}
		Vector3 size = terrain.terrainData.size;
		// Cell counts truncate: a terrain 1002 units wide gives MaxXValue = (int)(1002 / 5) = 200.
		GridSystem.MaxXValue = (int)(size.x / GridSize);
		GridSystem.MaxZValue = (int)(terrain.terrainData.size.z / GridSize);
		// Each axis gets MaxValue + 1 cells, so indices 0 through MaxXValue and 0 through
		// MaxZValue exist; a 200 by 100 result allocates 201 by 101 hash sets, indexed [x][z].
		GridSystem.GridSystemList = new HashSet<BaseEntity>[GridSystem.MaxXValue + 1][];
		for (int i = 0; i <= GridSystem.MaxXValue; i++)
		{
			HashSet<BaseEntity>[] array = new HashSet<BaseEntity>[GridSystem.MaxZValue + 1];
			for (int j = 0; j <= GridSystem.MaxZValue; j++)
			{
				array[j] = new HashSet<BaseEntity>();
			}
			GridSystem.GridSystemList[i] = array;
		}
		// Set only after the loop, so the flag turns true only once all cells are allocated.
		GridSystem._isInitialized = true;
	}

	/// <summary>
	/// Registers an entity in cell (x, z). Indices outside the array are ignored without error, and
	/// adding an entity already in the cell has no effect because the cell is a hash set. Nothing
	/// here removes the entity from any other cell, so a moving entity must be removed from its old
	/// cell by the caller.
	/// </summary>
	public static void AddToGrid(int x, int z, BaseEntity entity)
	{
		if (!GridSystem._isInitialized)
		{
			GridSystem.InitializeGridSystem();
		}
		// Bounds use the array lengths, so edge cells 0 and MaxXValue are accepted here even
		// though several searches below do not read them.
		if (x >= 0 && z >= 0 && GridSystem.GridSystemList.Length > x && GridSystem.GridSystemList[x].Length > z)
		{
			GridSystem.GridSystemList[x][z].Add(entity);
		}
	}

	/// <summary>
	/// Must be given the same indices used when the entity was added; removing from any other cell
	/// leaves the entity in its old cell. Out-of-range indices and entities not present in the cell
	/// are ignored.
	/// </summary>
	public static void RemoveFromGrid(int x, int z, BaseEntity entity)
	{
		if (!GridSystem._isInitialized)
		{
			GridSystem.InitializeGridSystem();
		}
		if (x >= 0 && z >= 0 && GridSystem.GridSystemList.Length > x && GridSystem.GridSystemList[x].Length > z)
		{
			GridSystem.GridSystemList[x][z].Remove(entity);
		}
	}

	/// <summary>
	/// Collects owned entities of team teamId that pass the visibility and vision checks in
	/// SearchEveryNodeWithinRangeOfTeam, scanning every ring out to the range without stopping
	/// early.
	/// </summary>
	public static List<BaseEntity> FindAllTeamUnitsWithinRange(int startX, int startZ, int teamId, float range)
	{
		// Cleared before the early return so an unready grid yields an empty list rather than the
		// previous query's results.
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		// Ring count is the centre cell plus enough rings to cover the range: range 12 gives 1 +
		// ceil(12 / 5) = 4, so rings 0 to 3, a 7 by 7 block of cells. Range 0 still searches the
		// centre cell.
		int num = 1 + Mathf.CeilToInt(range / GridSize);
		for (int i = 0; i < num; i++)
		{
			GridSystem.SearchEveryNodeWithinRangeOfTeam(startX, startZ, i, teamId);
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Returns true as soon as any entity in the searched rings satisfies pred, scanning nearer
	/// rings first; it does not touch the shared result list.
	/// </summary>
	public static bool HasAnyWithinRange(int startX, int startZ, float range, Predicate<BaseEntity> pred)
	{
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return false;
		}
		int num = 1 + Mathf.CeilToInt(range / GridSize);
		for (int i = 0; i < num; i++)
		{
			// Each ring call returns true on its first match, which ends the whole search without
			// visiting farther rings.
			if (GridSystem.SearchAnyWithinRange(startX, startZ, i, ref pred))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Collects every entity satisfying pred, but only from rings that fit wholly inside the grid.
	/// </summary>
	public static List<BaseEntity> FindAllWithinRange(int startX, int startZ, float range, Predicate<BaseEntity> pred)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		int num = 1 + Mathf.CeilToInt(range / GridSize);
		for (int i = 0; i < num; i++)
		{
			// A ring is searched only if it stays strictly inside the array on both axes. The test
			// only gets harder as i grows, so once one ring fails every later ring fails too: with
			// startX = 2 and range 12, rings 0 and 1 pass, ring 2 fails on 2 - 2 > 0, and rings 2
			// and 3 are skipped. A start index of 0 yields nothing. Short-circuit order reads
			// GridSystemList[startX] only after startX is known to be in range.
			if (GridSystem.GridSystemList.Length > startX + i && startX - i > 0 && GridSystem.GridSystemList[startX].Length > startZ + i && startZ - i > 0)
			{
				GridSystem.SearchAllWithinRange(startX, startZ, i, ref pred);
			}
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Splits nearby entities into those entity can attack and those it can heal, appending to the
	/// two caller lists, which this method never clears; the caller must empty them before each
	/// call or old entries remain.
	/// </summary>
	public static void FindAllUnitsWithinRange(int startX, int startZ, BaseEntity entity, float range, ref List<BaseEntity> attackEntities, ref List<BaseEntity> healEntities)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return;
		}
		int num = 1 + Mathf.CeilToInt(range / GridSize);
		for (int i = 0; i < num; i++)
		{
			if (GridSystem.GridSystemList.Length > startX + i && startX - i > 0 && GridSystem.GridSystemList[startX].Length > startZ + i && startZ - i > 0)
			{
				GridSystem.SearchEveryNodeWithinRange(startX, startZ, i, entity, ref attackEntities, ref healEntities);
				// Stops after any ring beyond the centre once both lists hold something, so
				// results cover the nearest rings that supplied both kinds; if only one kind is
				// ever found the search runs to the last ring.
				if (i > 0 && attackEntities.Count > 0 && healEntities.Count > 0)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Collects entities that entity can attack, searching one ring more than the other range
	/// queries and stopping early once something has been found.
	/// </summary>
	public static List<BaseEntity> FindAllEnemyUnitsWithinRange(int startX, int startZ, BaseEntity entity, float range)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		int num = 1 + Mathf.CeilToInt(range / GridSize);
		// The <= adds one ring: range 12 gives num 4 and rings 0 to 4, a 9 by 9 block.
		for (int i = 0; i <= num; i++)
		{
			if (GridSystem.GridSystemList.Length > startX + i && startX - i > 0 && GridSystem.GridSystemList[startX].Length > startZ + i && startZ - i > 0)
			{
				GridSystem.SearchEveryNodeWithinRange(startX, startZ, i, entity);
				// Hits in ring 0 alone do not end the search; the result is everything in rings 0
				// to k, where k is the first ring from 1 up after which the list is non-empty.
				if (i > 0 && GridSystem._entityList.Count > 0)
				{
					break;
				}
			}
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Collects entities that are unowned or belong to a team other than owner's, scanning all
	/// rings with per-cell bounds checks rather than the whole-ring test used by the entity-based
	/// query.
	/// </summary>
	public static List<BaseEntity> FindAllEnemyUnitsWithinRangeOfPosition(int startX, int startZ, WarpartyPlayer owner, float radius)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		// This ring count doubles the rounded-up cell range with no extra centre ring: radius 12
		// gives ceil(12 / 5) * 2 = 6 rings, 0 to 5, an 11 by 11 block, while radius 0 runs no ring
		// and returns an empty list. The NPC, predicate-free FindAllWithinRange, building and
		// three-argument unit queries below use the same formula.
		for (int i = 0; i < Mathf.CeilToInt(radius / GridSize) * 2; i++)
		{
			GridSystem.SearchEveryNodeWithinRange(startX, startZ, i, owner);
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Collects entities with no owner from every ring in range.
	/// </summary>
	public static List<BaseEntity> FindAllNPCUnitsWithinRangeOfPosition(int startX, int startZ, float range)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		for (int i = 0; i < Mathf.CeilToInt(range / GridSize) * 2; i++)
		{
			GridSystem.SearchEveryNodeWithinRangeForNPC(startX, startZ, i);
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Collects every entity in range with no filter, within the searcher's cell bounds.
	/// </summary>
	public static List<BaseEntity> FindAllWithinRange(int startX, int startZ, float range)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		for (int i = 0; i < Mathf.CeilToInt(range / GridSize) * 2; i++)
		{
			GridSystem.SearchAllWithinRange(startX, startZ, i);
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Collects entities with a building component from every ring in range.
	/// </summary>
	public static List<BaseEntity> FindAllBuildingsWithinRange(int startX, int startZ, float range)
	{
		GridSystem._entityList.Clear();
		if (WarpartyPUNGameSettingsManager.Instance == null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		for (int i = 0; i < Mathf.CeilToInt(range / GridSize) * 2; i++)
		{
			GridSystem.SearchEveryBuildingWithinRange(startX, startZ, i);
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Collects entities with AI behaviour, stopping after the first ring beyond the centre at
	/// which the list is non-empty, so it returns the nearest such units rather than all of them
	/// within range.
	/// </summary>
	public static List<BaseEntity> FindAllUnitsWithinRange(int startX, int startZ, float range)
	{
		GridSystem._entityList.Clear();
		if (!WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !GridSystem._isInitialized)
		{
			return GridSystem._entityList;
		}
		for (int i = 0; i < Mathf.CeilToInt(range / GridSize) * 2; i++)
		{
			GridSystem.SearchEveryUnitWithinRange(startX, startZ, i);
			if (i > 0 && GridSystem._entityList.Count > 0)
			{
				break;
			}
		}
		return GridSystem._entityList;
	}

	/// <summary>
	/// Appends every entity in ring value around (x, z) to the shared list. Ring 0 is the centre
	/// cell; ring r is the border of the square from x - r to x + r and z - r to z + r, 8r cells,
	/// so calling it for rings 0 to n - 1 covers a (2n - 1) by (2n - 1) block once per cell. The
	/// other ring searchers share this traversal and differ in their filters and bounds.
	/// </summary>
	private static void SearchAllWithinRange(int x, int z, int value)
	{
		if (value == 0)
		{
			// Only cells with 1 ≤ x < MaxXValue and 1 ≤ z < MaxZValue are read, so index 0 and the
			// last index on each axis are not searched by this and the other MaxValue-bounded
			// searchers.
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					GridSystem._entityList.Add(GridSystem._gridItem.Current);
				}
			}
		}
		else
		{
			// Top and bottom rows of the ring, corners included: for ring 1 around (5, 5) this
			// reads x 4 to 6 at z 4 and at z 6, six cells.
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
			// Left and right columns without their corners, which the row loop already read: for
			// ring 1 that is z 5 only, at x 4 and x 6, bringing the ring to eight cells.
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal and bounds as SearchAllWithinRange, keeping only entities with AI
	/// behaviour.
	/// </summary>
	private static void SearchEveryUnitWithinRange(int x, int z, int value)
	{
		if (value == 0)
		{
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (GridSystem._gridItem.Current.HasAIBehaviour)
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasAIBehaviour)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasAIBehaviour)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasAIBehaviour)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasAIBehaviour)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal, with each cell's bounds check and filtering delegated to
	/// CheckNodeForBuilding.
	/// </summary>
	private static void SearchEveryBuildingWithinRange(int x, int z, int range)
	{
		if (range == 0)
		{
			GridSystem.CheckNodeForBuilding(ref x, ref z);
			return;
		}
		for (int i = x - range; i <= x + range; i++)
		{
			int num = z - range;
			// The loop variable is passed by reference, but CheckNodeForBuilding only reads it, so
			// the loop counts normally.
			GridSystem.CheckNodeForBuilding(ref i, ref num);
			num = z + range;
			GridSystem.CheckNodeForBuilding(ref i, ref num);
		}
		for (int j = z - range + 1; j <= z + range - 1; j++)
		{
			int num2 = x - range;
			GridSystem.CheckNodeForBuilding(ref num2, ref j);
			num2 = x + range;
			GridSystem.CheckNodeForBuilding(ref num2, ref j);
		}
	}

	/// <summary>
	/// Appends the building entities of one cell to the shared list; coordinates outside 1 to
	/// MaxValue - 1 are skipped.
	/// </summary>
	private static void CheckNodeForBuilding(ref int x, ref int z)
	{
		if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
		{
			GridSystem._gridList = GridSystem.GridSystemList[x][z];
			// A null cell is skipped rather than enumerated.
			if (GridSystem._gridList == null)
			{
				return;
			}
			GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
			while (GridSystem._gridItem.MoveNext())
			{
				if (GridSystem._gridItem.Current.HasBuildingComponent)
				{
					GridSystem._entityList.Add(GridSystem._gridItem.Current);
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal, keeping entities with no owner.
	/// </summary>
	private static void SearchEveryNodeWithinRangeForNPC(int x, int z, int value)
	{
		if (value == 0)
		{
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (!GridSystem._gridItem.Current.HasOwner)
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal, keeping entities with no owner and those whose owner's team differs
	/// from owner's team. GetOwner is called only after HasOwner is true, through the short-circuit
	/// ||.
	/// </summary>
	private static void SearchEveryNodeWithinRange(int x, int z, int value, WarpartyPlayer owner)
	{
		if (value == 0)
		{
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (!GridSystem._gridItem.Current.HasOwner || GridSystem._gridItem.Current.GetOwner().iTeamID != owner.iTeamID)
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner || GridSystem._gridItem.Current.GetOwner().iTeamID != owner.iTeamID)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner || GridSystem._gridItem.Current.GetOwner().iTeamID != owner.iTeamID)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner || GridSystem._gridItem.Current.GetOwner().iTeamID != owner.iTeamID)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (!GridSystem._gridItem.Current.HasOwner || GridSystem._gridItem.Current.GetOwner().iTeamID != owner.iTeamID)
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal, keeping targets for which CanAttackTarget(entity, target) holds; the
	/// searching entity fails that test against itself, so it is not returned even when it sits in
	/// the centre cell.
	/// </summary>
	private static void SearchEveryNodeWithinRange(int x, int z, int value, BaseEntity entity)
	{
		if (value == 0)
		{
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
					{
						GridSystem._entityList.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							GridSystem._entityList.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same ring traversal, testing every entity against both CanAttackTarget and CanHealTarget and
	/// appending to the caller's lists instead of the shared one.
	/// </summary>
	private static void SearchEveryNodeWithinRange(int x, int z, int value, BaseEntity entity, ref List<BaseEntity> attackEntities, ref List<BaseEntity> healEntities)
	{
		if (value == 0)
		{
			if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
					{
						attackEntities.Add(GridSystem._gridItem.Current);
					}
					if (GridSystem.CanHealTarget(entity, GridSystem._gridItem.Current))
					{
						healEntities.Add(GridSystem._gridItem.Current);
					}
				}
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							attackEntities.Add(GridSystem._gridItem.Current);
						}
						if (GridSystem.CanHealTarget(entity, GridSystem._gridItem.Current))
						{
							healEntities.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num = z + value;
				if (i < GridSystem.MaxXValue && num < GridSystem.MaxZValue && i > 0 && num > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							attackEntities.Add(GridSystem._gridItem.Current);
						}
						if (GridSystem.CanHealTarget(entity, GridSystem._gridItem.Current))
						{
							healEntities.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							attackEntities.Add(GridSystem._gridItem.Current);
						}
						if (GridSystem.CanHealTarget(entity, GridSystem._gridItem.Current))
						{
							healEntities.Add(GridSystem._gridItem.Current);
						}
					}
				}
				num2 = x + value;
				if (num2 < GridSystem.MaxXValue && j < GridSystem.MaxZValue && num2 > 0 && j > 0)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem.CanAttackTarget(entity, GridSystem._gridItem.Current))
						{
							attackEntities.Add(GridSystem._gridItem.Current);
						}
						if (GridSystem.CanHealTarget(entity, GridSystem._gridItem.Current))
						{
							healEntities.Add(GridSystem._gridItem.Current);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Appends owned entities of the given team, restricted in campaign mode to owners visible to
	/// or equal to the local player, and only when their ActualVisionRange exceeds their Radius.
	/// </summary>
	private static void SearchEveryNodeWithinRangeOfTeam(int x, int z, int value, int team)
	{
		// A start cell outside the array ends this ring's search at once, even if parts of the
		// ring would fall inside the grid.
		if (x < 0 || z < 0 || GridSystem.GridSystemList.Length <= x || GridSystem.GridSystemList[x].Length <= z)
		{
			return;
		}
		// Bounds come from the array itself, which is one longer than MaxXValue and MaxZValue, so
		// the last index on each axis is searched here. All rows have the same length, so the
		// start row's length serves for every column.
		int maxXValue = GridSystem.GridSystemList.Length;
		int maxZValue = GridSystem.GridSystemList[x].Length;
		if (value == 0)
		{
			if (x < maxXValue && z < maxZValue && x >= 0 && z >= 0 && GridSystem.GridSystemList.Length > x && GridSystem.GridSystemList[x].Length > z)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (GridSystem._gridItem.Current.HasOwner)
					{
						// Outside campaign mode every owned entity passes this visibility test.
						if (!GameState.campaignMode || GridSystem._gridItem.Current.GetOwner().IsVisibleForLocalPlayer || GridSystem._gridItem.Current.GetOwner().isLocalPlayer)
						{
							if (GridSystem._gridItem.Current.GetOwner().iTeamID == team && GridSystem._gridItem.Current.ActualVisionRange > GridSystem._gridItem.Current.Radius)
							{
								GridSystem._entityList.Add(GridSystem._gridItem.Current);
							}
						}
					}
				}
				// Ring 0 ends here; the else branch handles every ring from 1 out.
				return;
			}
		}
		else
		{
			for (int i = x - value; i <= x + value; i++)
			{
				int num = z - value;
				// Ring cells require i > 0 and num > 0, so index 0 is not read in rings from 1
				// out, while ring 0 accepts a centre at 0.
				if (i < maxXValue && num < maxZValue && i > 0 && num > 0 && GridSystem.GridSystemList.Length > i && GridSystem.GridSystemList[i].Length > num)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasOwner)
						{
							if (!GameState.campaignMode || GridSystem._gridItem.Current.GetOwner().IsVisibleForLocalPlayer || GridSystem._gridItem.Current.GetOwner().isLocalPlayer)
							{
								if (GridSystem._gridItem.Current.GetOwner().iTeamID == team && GridSystem._gridItem.Current.ActualVisionRange > GridSystem._gridItem.Current.Radius)
								{
									GridSystem._entityList.Add(GridSystem._gridItem.Current);
								}
							}
						}
					}
				}
				num = z + value;
				if (i < maxXValue && num < maxZValue && i > 0 && num > 0 && GridSystem.GridSystemList.Length > i && GridSystem.GridSystemList[i].Length > num)
				{
					GridSystem._gridList = GridSystem.GridSystemList[i][num];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasOwner)
						{
							if (!GameState.campaignMode || GridSystem._gridItem.Current.GetOwner().IsVisibleForLocalPlayer || GridSystem._gridItem.Current.GetOwner().isLocalPlayer)
							{
								if (GridSystem._gridItem.Current.GetOwner().iTeamID == team && GridSystem._gridItem.Current.ActualVisionRange > GridSystem._gridItem.Current.Radius)
								{
									GridSystem._entityList.Add(GridSystem._gridItem.Current);
								}
							}
						}
					}
				}
			}
			for (int j = z - value + 1; j <= z + value - 1; j++)
			{
				int num2 = x - value;
				if (num2 < maxXValue && j < maxZValue && num2 > 0 && j > 0 && GridSystem.GridSystemList.Length > num2 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasOwner)
						{
							if (!GameState.campaignMode || GridSystem._gridItem.Current.GetOwner().IsVisibleForLocalPlayer || GridSystem._gridItem.Current.GetOwner().isLocalPlayer)
							{
								if (GridSystem._gridItem.Current.GetOwner().iTeamID == team && GridSystem._gridItem.Current.ActualVisionRange > GridSystem._gridItem.Current.Radius)
								{
									GridSystem._entityList.Add(GridSystem._gridItem.Current);
								}
							}
						}
					}
				}
				num2 = x + value;
				if (num2 < maxXValue && j < maxZValue && num2 > 0 && j > 0 && GridSystem.GridSystemList.Length > num2 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (GridSystem._gridItem.Current.HasOwner)
						{
							if (!GameState.campaignMode || GridSystem._gridItem.Current.GetOwner().IsVisibleForLocalPlayer || GridSystem._gridItem.Current.GetOwner().isLocalPlayer)
							{
								if (GridSystem._gridItem.Current.GetOwner().iTeamID == team && GridSystem._gridItem.Current.ActualVisionRange > GridSystem._gridItem.Current.Radius)
								{
									GridSystem._entityList.Add(GridSystem._gridItem.Current);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true at the first entity in ring range around (x, z) that satisfies pred, reading
	/// cells from 0 to the last array index on each axis; a start cell outside the array returns
	/// false for the whole ring.
	/// </summary>
	private static bool SearchAnyWithinRange(int x, int z, int range, ref Predicate<BaseEntity> pred)
	{
		if (x < 0 || z < 0 || x >= GridSystem.GridSystemList.Length || z >= GridSystem.GridSystemList[x].Length)
		{
			return false;
		}
		int maxXValue = GridSystem.GridSystemList.Length;
		int maxZValue = GridSystem.GridSystemList[x].Length;
		if (range == 0)
		{
			if (x < maxXValue && z < maxZValue && x >= 0 && z >= 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
				while (GridSystem._gridItem.MoveNext())
				{
					if (pred(GridSystem._gridItem.Current))
					{
						return true;
					}
				}
			}
		}
		else
		{
			for (int i = x - range; i <= x + range; i++)
			{
				// A column outside the grid skips both of its row cells at once.
				if (i < maxXValue && i >= 0)
				{
					int num = z - range;
					if (num < maxZValue && num >= 0 && GridSystem.GridSystemList[i].Length > num)
					{
						GridSystem._gridList = GridSystem.GridSystemList[i][num];
						GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
						while (GridSystem._gridItem.MoveNext())
						{
							if (pred(GridSystem._gridItem.Current))
							{
								return true;
							}
						}
					}
					num = z + range;
					if (num < maxZValue && num >= 0 && GridSystem.GridSystemList[i].Length > num)
					{
						GridSystem._gridList = GridSystem.GridSystemList[i][num];
						GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
						while (GridSystem._gridItem.MoveNext())
						{
							if (pred(GridSystem._gridItem.Current))
							{
								return true;
							}
						}
					}
				}
			}
			for (int j = z - range + 1; j <= z + range - 1; j++)
			{
				int num2 = x - range;
				if (num2 < maxXValue && j < maxZValue && num2 >= 0 && j >= 0 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (pred(GridSystem._gridItem.Current))
						{
							return true;
						}
					}
				}
				num2 = x + range;
				if (num2 < maxXValue && j < maxZValue && num2 >= 0 && j >= 0 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
					while (GridSystem._gridItem.MoveNext())
					{
						if (pred(GridSystem._gridItem.Current))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Applies pred to every entity in ring range around (x, z) through CheckGridList, which
	/// appends matches to the shared list; bounds match SearchAnyWithinRange.
	/// </summary>
	private static bool SearchAllWithinRange(int x, int z, int range, ref Predicate<BaseEntity> pred)
	{
		if (x < 0 || z < 0 || x >= GridSystem.GridSystemList.Length || z >= GridSystem.GridSystemList[x].Length)
		{
			return false;
		}
		int maxXValue = GridSystem.GridSystemList.Length;
		int maxZValue = GridSystem.GridSystemList[x].Length;
		if (range == 0)
		{
			if (x < maxXValue && z < maxZValue && x >= 0 && z >= 0)
			{
				GridSystem._gridList = GridSystem.GridSystemList[x][z];
				GridSystem.CheckGridList(ref pred);
			}
		}
		else
		{
			for (int i = x - range; i <= x + range; i++)
			{
				if (i < maxXValue && i >= 0)
				{
					int num = z - range;
					if (num < maxZValue && num >= 0 && GridSystem.GridSystemList[i].Length > num)
					{
						GridSystem._gridList = GridSystem.GridSystemList[i][num];
						GridSystem.CheckGridList(ref pred);
					}
					num = z + range;
					if (num < maxZValue && num >= 0 && GridSystem.GridSystemList[i].Length > num)
					{
						GridSystem._gridList = GridSystem.GridSystemList[i][num];
						GridSystem.CheckGridList(ref pred);
					}
				}
			}
			for (int j = z - range + 1; j <= z + range - 1; j++)
			{
				int num2 = x - range;
				if (num2 < maxXValue && j < maxZValue && num2 >= 0 && j >= 0 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem.CheckGridList(ref pred);
				}
				num2 = x + range;
				if (num2 < maxXValue && j < maxZValue && num2 >= 0 && j >= 0 && GridSystem.GridSystemList[num2].Length > j)
				{
					GridSystem._gridList = GridSystem.GridSystemList[num2][j];
					GridSystem.CheckGridList(ref pred);
				}
			}
		}
		// Results travel only through the shared list; every path returns false and the caller
		// ignores it.
		return false;
	}

	/// <summary>
	/// Reads the cell from the static _gridList, so callers must set it first. The predicate runs
	/// while the cell's enumerator is open: it must not add to or remove from that cell, since a
	/// HashSet enumerator throws once its set changes, and it must not start another grid query,
	/// which would replace _gridList, _gridItem and the shared list's contents.
	/// </summary>
	private static void CheckGridList(ref Predicate<BaseEntity> pred)
	{
		GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
		while (GridSystem._gridItem.MoveNext())
		{
			if (pred(GridSystem._gridItem.Current))
			{
				GridSystem._entityList.Add(GridSystem._gridItem.Current);
			}
		}
	}

	/// <summary>
	/// Healable targets are non-building entities other than entity itself, with the same owner as
	/// entity (not merely the same team), that have a health component and are below maximum
	/// health.
	/// </summary>
	private static bool CanHealTarget(BaseEntity entity, BaseEntity target)
	{
		return !target.HasBuildingComponent && !(target == entity) && !(target.GetOwner() != entity.GetOwner()) && target.HasHealthComponent && target.HealthComponent.GetHealth() < target.HealthComponent.GetMaxHealth();
	}

	/// <summary>
	/// Attackable targets need a health component and either exactly one of the pair owned, or both
	/// owned by different teams. Two unowned entities, or two on one team, never qualify: an
	/// unowned entity and a team-2 unit pass, two team-2 units do not.
	/// </summary>
	private static bool CanAttackTarget(BaseEntity entity, BaseEntity target)
	{
		if (!target.HasHealthComponent)
		{
			return false;
		}
		if (!entity.HasOwner && target.HasOwner)
		{
			return true;
		}
		if (entity.HasOwner && !target.HasOwner)
		{
			return true;
		}
		if (entity.HasOwner && target.HasOwner && entity.GetOwner().iTeamID != target.GetOwner().iTeamID)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Draws the two red edges along the low-x and low-z sides of cell (x, z) at the given height,
	/// using world positions of index times GridSize: cell (2, 3) gets lines from (10, h, 15) to
	/// (10, h, 20) and to (15, h, 15).
	/// </summary>
	private static void CreateGrid(int x, int z, int height, Terrain t)
	{
		GridSystem.DrawLine(new Vector3(GridSize * x, height, GridSize * z), new Vector3(GridSize * x, height, GridSize * (z + 1)), Color.red);
		GridSystem.DrawLine(new Vector3(GridSize * x, height, GridSize * z), new Vector3(GridSize * (x + 1), height, GridSize * z), Color.red);
	}

	/// <summary>
	/// Each call creates a new scene object with its own LineRenderer and material; nothing here
	/// destroys them, so every line stays in the scene.
	/// </summary>
	private static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		global::UnityEngine.GameObject gameObject = new global::UnityEngine.GameObject();
		gameObject.transform.position = start;
		gameObject.AddComponent<global::UnityEngine.LineRenderer>();
		global::UnityEngine.LineRenderer lineRenderer = gameObject.GetComponent<global::UnityEngine.LineRenderer>();
		lineRenderer.material = new global::UnityEngine.Material(global::UnityEngine.Shader.Find("Sprites/Default"));
		lineRenderer.startColor = color;
		lineRenderer.endColor = color;
		lineRenderer.startWidth = 0.1f;
		lineRenderer.endWidth = 0.1f;
		lineRenderer.SetPosition(0, start);
		lineRenderer.SetPosition(1, end);
	}

	/// <summary>
	/// Marks the grid uninitialized and replaces it with an empty array, so range queries return
	/// empty results and the next AddToGrid or RemoveFromGrid builds a fresh grid with all earlier
	/// registrations gone.
	/// </summary>
	public static void CleanUpGridSystem()
	{
		UnityEngine.Debug.Log("[GridSystem] Cleaning up grid system");
		GridSystem._isInitialized = false;
		// MaxXValue and MaxZValue keep their old values until the next initialization.
		GridSystem.GridSystemList = new HashSet<BaseEntity>[0][];
	}

	/// <summary>
	/// Returns the gather component of the first entity found that has one, checking the start cell
	/// and then ever larger square borders around it; null when the start cell lies outside 1 to
	/// MaxValue - 1 on either axis or no in-grid border cell has one. Within a border cells are
	/// read x ascending, then z ascending, so closest means smallest square border, not shortest
	/// straight-line distance.
	/// </summary>
	public static EntityGatherComponent FindClosestGatherNode(int x, int z)
	{
		EntityGatherComponent entityGatherComponent = null;
		if (x < GridSystem.MaxXValue && z < GridSystem.MaxZValue && x > 0 && z > 0)
		{
			entityGatherComponent = GridSystem.CheckComponent(x, z);
			if (entityGatherComponent != null)
			{
				return entityGatherComponent;
			}
			bool flag = true;
			// num is the side length of the current square and num / 2 its half-width: num 3, 4,
			// 5, 6, 7 give half-widths 1, 2, 2, 3, 3, so each border from half-width 2 outward is
			// scanned on two passes.
			int num = 3;
			do
			{
				flag = true;
				int num2 = num / 2;
				for (int i = x - num2; i - x < num2 + 1; i++)
				{
					for (int j = z - num2; j - z < num2 + 1; j++)
					{
						// Selects the border cells of the square: the left column only when in
						// bounds, the other three sides regardless, with the next test discarding
						// cells outside the grid.
						if ((i < GridSystem.MaxXValue && j < GridSystem.MaxZValue && i > 0 && j > 0 && i == x - num2) || (j == z - num2 || i == x + num2 || j == z + num2))
						{
							if (i < GridSystem.MaxXValue && j < GridSystem.MaxZValue && i > 0 && j > 0)
							{
								entityGatherComponent = GridSystem.CheckComponent(i, j);
								if (entityGatherComponent != null)
								{
									return entityGatherComponent;
								}
								// Any in-grid border cell read without a match keeps the loop
								// going; a pass with no in-grid border cell ends it, since every
								// larger square lies outside the grid too.
								flag = false;
							}
						}
					}
				}
				num++;
			}
			while (!flag);
		}
		return null;
	}

	/// <summary>
	/// Indexes the grid without bounds checks, so callers must pass valid cell indices. Returns the
	/// gather component of the first entity in the cell's enumeration order that has one, or null.
	/// </summary>
	private static EntityGatherComponent CheckComponent(int gridX, int gridZ)
	{
		GridSystem._gridList = GridSystem.GridSystemList[gridX][gridZ];
		GridSystem._gridItem = GridSystem._gridList.GetEnumerator();
		if (GridSystem._gridItem.Current != null && GridSystem._gridItem.Current.HasGatherComponent)
		{
			return GridSystem._gridItem.Current.GatherComponent;
		}
		while (GridSystem._gridItem.MoveNext())
		{
			if (GridSystem._gridItem.Current != null && GridSystem._gridItem.Current.HasGatherComponent)
			{
				return GridSystem._gridItem.Current.GatherComponent;
			}
		}
		return null;
	}

	/// <summary>
	/// Cells indexed [x][z], each holding the entities registered there; after initialization every
	/// row has MaxZValue + 1 cells, and after cleanup the outer array is empty.
	/// </summary>
	public static HashSet<BaseEntity>[][] GridSystemList;

	private static bool _isInitialized = false;

	/// <summary>
	/// Terrain width divided by GridSize, truncated; the array's x length is one more. MaxZValue is
	/// the same for depth.
	/// </summary>
	public static int MaxXValue = 0;

	public static int MaxZValue = 0;

	/// <summary>
	/// Single result buffer shared by the searches and returned by the list-returning queries;
	/// callers that keep results across queries must copy it.
	/// </summary>
	private static List<BaseEntity> _entityList = new List<BaseEntity>();

	/// <summary>
	/// The cell currently being enumerated, set before each cell scan.
	/// </summary>
	private static HashSet<BaseEntity> _gridList = null;

	/// <summary>
	/// Enumerator over _gridList, reassigned at the start of every cell scan.
	/// </summary>
	private static HashSet<BaseEntity>.Enumerator _gridItem;

	/// <summary>
	/// The cell size used in every cell and ring calculation. Some callers outside this file still
	/// divide by the literal 5, so changing one without the others would misplace entities.
	/// </summary>
	public const int GridSize = 5;
}
