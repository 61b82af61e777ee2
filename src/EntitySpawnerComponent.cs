/*
 * Spawns units around an entity on the server in one of two modes. By default it trickles one unit
 * per respawn period while fewer than maxAmountOfUnitsToSpawn are alive. With
 * bOnlyRespawnIfNoMoreUnits, it instead refills the whole group once every spawned unit is gone.
 * Each spawn must pass resource, population and player-visibility checks, and
 * iMaxTotalNumberOfUnits caps lifetime spawns unless it is zero or less. Settings round-trip
 * through a dictionary entry keyed SPAWNER and are also written out as CSV lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class EntitySpawnerComponent : BaseEntityComponent
{
	public override void OnStartServer()
	{
		base.OnStartServer();
		if (this.bFullRespawnAtStart)
		{
			// An optional full refill runs one second after server start.
			base.StartCoroutine(this.DelayedFullRespawn(1f));
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
	}

	protected override void ServerSideUpdate()
	{
		base.ServerSideUpdate();
		// While the building-disable crowd control is active, nothing spawns and the timer does
		// not advance.
		if (this.oEntity.IsCrowdControlActive(ECrowdControl.CC_BuildingDisable))
		{
			return;
		}
		// List.Remove drops at most one null entry per call.
		this.aSpawnedUnits.Remove(null);
		if (this.bOnlyRespawnIfNoMoreUnits)
		{
			// In this mode the timer holds while any unit is alive, then runs and refills the
			// whole group.
			if (this.aSpawnedUnits.Count > 0)
			{
				return;
			}
			if (this.iMaxTotalNumberOfUnits <= 0 || this.iMaxTotalNumberOfUnits > this.iUnitsSpawned)
			{
				this.respawnTimer += Time.deltaTime;
				if (this.respawnTimer >= this.unitRespawnTime)
				{
					if (!this.IsWithinRangeOfPlayers())
					{
						this.FullRespawn();
					}
					// Subtracting the period keeps any overshoot: with a 10 second period and the
					// timer at 10.3, the next period starts at 0.3. A period that ends with
					// players in range is used up without a spawn.
					this.respawnTimer -= this.unitRespawnTime;
				}
			}
		}
		else if (this.aSpawnedUnits.Count < this.maxAmountOfUnitsToSpawn && (this.iMaxTotalNumberOfUnits <= 0 || this.iMaxTotalNumberOfUnits > this.iUnitsSpawned))
		{
			this.respawnTimer += Time.deltaTime;
			if (this.respawnTimer >= this.unitRespawnTime)
			{
				if (!this.IsWithinRangeOfPlayers())
				{
					// Random.Range with ints excludes its maximum, and an empty unitsToSpawn list
					// makes the index throw.
					this.SpawnUnit(this.unitsToSpawn[UnityEngine.Random.Range(0, this.unitsToSpawn.Count)]);
				}
				this.respawnTimer -= this.unitRespawnTime;
			}
		}
	}

	private IEnumerator DelayedFullRespawn(float delay)
	{
		yield return new WaitForSeconds(delay);
		this.FullRespawn();
		yield break;
	}

	public void FullRespawn()
	{
		// Example: max 5 alive, 2 alive, lifetime cap 5 with 4 already spawned. One spawn runs,
		// then the cap ends the loop.
		while (this.aSpawnedUnits.Count < this.maxAmountOfUnitsToSpawn && (this.iMaxTotalNumberOfUnits <= 0 || this.iMaxTotalNumberOfUnits > this.iUnitsSpawned))
		{
			int previousUnitsSpawned = this.iUnitsSpawned;
			this.SpawnUnit(this.unitsToSpawn[UnityEngine.Random.Range(0, this.unitsToSpawn.Count)]);
			// A refused or failed spawn leaves the counter unchanged, and breaking here stops the
			// loop from retrying forever.
			if (this.iUnitsSpawned == previousUnitsSpawned)
			{
				break;
			}
		}
	}

	private void SpawnUnit(Entity_Unit unitPrefab)
	{
		if (!WarpartyNetworkBehaviour.isServer)
		{
			Debug.LogWarning("Attempted to call SpawnUnit on a non-master client");
			return;
		}
		EntityStorageComponent component = this.oEntity.GetComponent<EntityStorageComponent>();
		// A positive cost needs an EntityStorageComponent holding at least that much resource;
		// with zero cost, missing storage is allowed.
		if (this.iResourceCostPerSpawn > 0 && (component == null || component.GetCurrentResource() < this.iResourceCostPerSpawn))
		{
			return;
		}
		// Unowned spawners skip the population check.
		if (this.GetOwner() != null && !this.GetOwner().oPopManager.HasRoomInPopulation(unitPrefab.iUnitcost))
		{
			return;
		}
		if (component != null)
		{
			// The cost is taken after the population check, so a spawn refused for population
			// keeps the resource.
			component.ChangeResourceAmount(-this.iResourceCostPerSpawn);
		}
		Entity_Unit entity_Unit = Utility.CreateEntity<Entity_Unit>(this.GetRandomSpawnLocation(), new Quaternion(0f, UnityEngine.Random.Range(0f, 1f), 0f, 0f), unitPrefab, this.oEntity.GetOwner(), this.oEntity, false, true);
		if (entity_Unit != null)
		{
			// Only units actually created count toward the lifetime cap and the live list.
			this.iUnitsSpawned++;
			this.aSpawnedUnits.Add(entity_Unit);
		}
	}

	private Vector3 GetRandomSpawnLocation()
	{
		// Samples a navmesh point in a ring outside the spawner's radius: radius 1, min 0.2 and
		// max 1 give distances from 1.2 to 2.0.
		return Utility.GenerateRandomPointOnNavmesh(base.transform.position, this.oEntity.Radius + this.minSpawnRange, this.oEntity.Radius + this.maxSpawnRange, 200, 2f);
	}

	private bool IsWithinRangeOfPlayers()
	{
		// Only unowned spawners are held back. This is true when any player-team entity is closer
		// than its vision range plus the spawner radius plus maxSpawnRange; for example, vision 8,
		// radius 1 and max 1 give 10.
		return this.oEntity.GetOwner() == null && (from o in LevelCollectionManager.Instance.GetTeamEntities(BaseEntity.EentityTeams.TEAM_Player)
		where o.DistanceToEntity(this.oEntity) < o.ActualVisionRange + this.oEntity.Radius + this.maxSpawnRange
		select o).Any<BaseEntity>();
	}

	public override Dictionary<string, EntitySettingsDataObject> SerializeSettings(Dictionary<string, EntitySettingsDataObject> oPrevSettings)
	{
		EntitySettingsDataObject entitySettingsDataObject = new EntitySettingsDataObject();
		// Keys must match those read in DeserializeSettings, and Dictionary.Add throws if
		// oPrevSettings already holds a SPAWNER entry.
		entitySettingsDataObject.sUniqueComponentID = "SPAWNER";
		entitySettingsDataObject.oSettingsCollection.Add("maxAmountOfUnitsToSpawn", this.maxAmountOfUnitsToSpawn.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("maxSpawnRange", this.maxSpawnRange.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("minSpawnRange", this.minSpawnRange.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("unitRespawnTime", this.unitRespawnTime.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("bFullRespawnAtStart", this.bFullRespawnAtStart.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("bOnlyRespawnIfNoMoreUnits", this.bOnlyRespawnIfNoMoreUnits.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("iMaxTotalNumberOfUnits", this.iMaxTotalNumberOfUnits.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("fDefendingDistance", this.fDefendingDistance.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("iResourceCostPerSpawn", this.iResourceCostPerSpawn.ToString());
		entitySettingsDataObject.oSettingsCollection.Add("fLeashingRange", this.fLeashingRange.ToString());
		oPrevSettings.Add(entitySettingsDataObject.sUniqueComponentID, entitySettingsDataObject);
		return oPrevSettings;
	}

	public override void SerializeComponent(int indent, StringBuilder csv, int colums)
	{
		// Writes a marker line, then one name,value line per setting, indented one level deeper.
		csv.AppendLine(Utility.CreateCSVLine(indent, "ADDTOWARPARTYCOMPONENT", colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "maxAmountOfUnitsToSpawn," + this.maxAmountOfUnitsToSpawn.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "maxSpawnRange," + this.maxSpawnRange.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "minSpawnRange," + this.minSpawnRange.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "unitRespawnTime," + this.unitRespawnTime.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "bFullRespawnAtStart," + this.bFullRespawnAtStart.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "bOnlyRespawnIfNoMoreUnits," + this.bOnlyRespawnIfNoMoreUnits.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "iMaxTotalNumberOfUnits," + this.iMaxTotalNumberOfUnits.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fDefendingDistance," + this.fDefendingDistance.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "iResourceCostPerSpawn," + this.iResourceCostPerSpawn.ToString(), colums));
		csv.AppendLine(Utility.CreateCSVLine(indent + 1, "fLeashingRange," + this.fLeashingRange.ToString(), colums));
	}

	public override void DeserializeSettings()
	{
		// Every key must be present and parse, or this throws. ToString and Parse both use the
		// current culture, so floats round-trip only under matching culture settings.
		Dictionary<string, string> oSettingsCollection = this.oEntity.entitySettingsOverride.oComponentSettings["SPAWNER"].oSettingsCollection;
		this.maxAmountOfUnitsToSpawn = int.Parse(oSettingsCollection["maxAmountOfUnitsToSpawn"]);
		this.maxSpawnRange = float.Parse(oSettingsCollection["maxSpawnRange"]);
		this.minSpawnRange = float.Parse(oSettingsCollection["minSpawnRange"]);
		this.unitRespawnTime = float.Parse(oSettingsCollection["unitRespawnTime"]);
		this.bFullRespawnAtStart = bool.Parse(oSettingsCollection["bFullRespawnAtStart"]);
		this.bOnlyRespawnIfNoMoreUnits = bool.Parse(oSettingsCollection["bOnlyRespawnIfNoMoreUnits"]);
		this.iMaxTotalNumberOfUnits = int.Parse(oSettingsCollection["iMaxTotalNumberOfUnits"]);
		this.fDefendingDistance = float.Parse(oSettingsCollection["fDefendingDistance"]);
		this.iResourceCostPerSpawn = int.Parse(oSettingsCollection["iResourceCostPerSpawn"]);
		this.fLeashingRange = float.Parse(oSettingsCollection["fLeashingRange"]);
	}

	[Header("Unit spawn settings")]
	public List<Entity_Unit> unitsToSpawn = new List<Entity_Unit>();

	[SerializationTag("EntitySpawnerComponent")]
	public int maxAmountOfUnitsToSpawn = 5;

	[SerializationTag("EntitySpawnerComponent")]
	public float maxSpawnRange = 1f;

	[SerializationTag("EntitySpawnerComponent")]
	public float minSpawnRange = 0.2f;

	[SerializationTag("EntitySpawnerComponent")]
	public float unitRespawnTime = 10f;

	[SerializationTag("EntitySpawnerComponent")]
	public bool bFullRespawnAtStart;

	[SerializationTag("EntitySpawnerComponent")]
	public bool bOnlyRespawnIfNoMoreUnits;

	/// <summary>
	/// Lifetime spawn cap; zero or less means no cap.
	/// </summary>
	[SerializationTag("EntitySpawnerComponent")]
	public int iMaxTotalNumberOfUnits = 5;

	[SerializationTag("EntitySpawnerComponent")]
	public float fDefendingDistance = 5f;

	[Header("Navmesh settings")]
	public float navmeshSampleRadius = 3f;

	public int maxAmountOfSamples = 5;

	/// <summary>
	/// Seconds accumulated toward the next spawn, carrying any remainder across periods.
	/// </summary>
	protected float respawnTimer;

	[SerializationTag("EntitySpawnerComponent")]
	public int iResourceCostPerSpawn;

	/// <summary>
	/// Successful spawns, checked against iMaxTotalNumberOfUnits.
	/// </summary>
	protected int iUnitsSpawned;

	[Header("Spawned unit behaviour settings")]
	[SerializationTag("EntitySpawnerComponent")]
	public float fLeashingRange = 25f;

	/// <summary>
	/// Units created by this spawner and still tracked; null entries are pruned in
	/// ServerSideUpdate.
	/// </summary>
	[HideInInspector]
	public List<Entity_Unit> aSpawnedUnits = new List<Entity_Unit>();
}
