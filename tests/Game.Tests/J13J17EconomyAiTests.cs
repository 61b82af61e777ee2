using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J13 economy and J17 AI opponent: a unit spawner at full population, and a medium AI that goes on
/// past its first berry bush, each in an AI skirmish started from the main menu (SkirmishSession).
/// </summary>
public class J13J17EconomyAiTests
{
	static bool IsMilitary(BaseEntity e) => e.UnitEntityType != UnitEntityType.ET_Chieftain && e.UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllSpawnableMilitaryUnits);

	[Fact]
	public void OwnedSpawnerKeepsItsResourceWhileThePopulationIsFull()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity caravan = s.Spawn(s.Human, "Caravan", home + new Vector3(8, 0, 0));
			EntityStorageComponent store = caravan.GetComponent<EntityStorageComponent>();
			store.ChangeResourceAmount(5);
			PlayerPopulationManagerComponent pop = s.Human.oPopManager;
			for (int i = 0; i < 200 && pop.HasRoomInPopulation(1); i++)
			{
				s.Spawn(s.Human, "Warrior", home + new Vector3(10 + i % 10, 0, i / 10));
				Engine.Step(30);
			}
			Assert.False(pop.HasRoomInPopulation(1));

			// A spawner on the caravan paying one of its resource per warrior: with no room nothing comes out and nothing is paid.
			EntitySpawnerComponent spawner = caravan.gameObject.AddComponent<EntitySpawnerComponent>();
			spawner.unitsToSpawn.Add(Resources.Load<GameObject>("Prefabs/Entities/" + SkirmishSession.FactionFolder(s.Human) + "/" + SkirmishSession.FactionFolder(s.Human) + " Warrior").GetComponent<Entity_Unit>());
			spawner.unitRespawnTime = 0.5f;
			spawner.iResourceCostPerSpawn = 1;
			Engine.Step((int)(2f / Engine.FrameTime));
			Assert.Empty(spawner.aSpawnedUnits);
			Assert.Equal(5, store.GetCurrentResource());
		}
	}

	[Fact]
	public void MediumAiGathersTrainsAndAttacksAfterItsFirstBerryBushIsEmpty()
	{
		// The match's rolls (the AI's faction and base, its choices) start from one seed, so every run plays the same game:
		// a Mika AI at the north-east base.
		using (var s = new SkirmishSession(lobby => { UnityEngine.Random.InitState(9); typeof(Master).GetField("_rnd", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameState.master, new System.Random(9)); }))
		{
			AIPlayer ai = s.Enemy.GetComponent<AIPlayer>();
			Assert.Equal(AI_PlayerManager.DifficultyLevel.MEDIUM_AI, ai.GetDifficultyLevel());
			Vector3 aiHome = s.Enemy.oSpawnpoint.transform.position;
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			Assert.True(aiHome.x > home.x && aiHome.z > home.z, "the AI is not at the north-east base: " + aiHome);
			List<BaseEntity> start = s.Entities(s.Enemy);
			int villagers = start.Count(e => e.UnitEntityType == UnitEntityType.ET_Villager);
			int buildings = start.Count(e => e.HasBuildingComponent);
			EntityFoodGatherComponent bush = Object.FindObjectsOfType<EntityFoodGatherComponent>().Where(f => f.oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
				.OrderBy(f => Vector3.Distance(f.transform.position, aiHome)).First();
			EntityCrystalGatherComponent[] crystal = Object.FindObjectsOfType<EntityCrystalGatherComponent>().OrderBy(c => Vector3.Distance(c.transform.position, aiHome)).ToArray();
			// The player holds out (its buildings take no damage), so the match goes on while the
			// AI plays.
			foreach (BaseEntity building in s.Entities(s.Human).Where(e => e.HasBuildingComponent))
				building.HealthComponent.DamageImmune = true;

			// Some game minutes, four times faster than real time: the AI's villagers empty the bush
			// next to its settlement.
			Time.timeScale = 4f;
			try
			{
				Assert.True(Engine.StepUntil(() => bush == null, 3000), "the AI's berry bush was not emptied: " + (bush == null ? 0 : bush.iCurrentResource));
				int military = s.Entities(s.Enemy).Count(IsMilitary);

				// Afterwards its villagers work a farm, it puts up a barracks, trains more fighters and
				// sends them at the player's base.
				bool farming = false, barracks = false, trained = false, attacked = false, gon = false;
				TalentManager talents = s.Enemy.PlayerTalentManager;
				for (int i = 0; i < 60 && !(farming && barracks && trained && attacked && gon && talents.completedTalents.Any(t => t.phase == 2)); i++)
				{
					Engine.Step(150);
					List<BaseEntity> now = s.Entities(s.Enemy);
					farming = farming || now.Any(e => e.UnitEntityType == UnitEntityType.ET_Villager && e.VillagerAiBehavior.ResourceGatherNode != null
						&& e.VillagerAiBehavior.ResourceGatherNode.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm);
					barracks = barracks || now.Any(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks && !e.HasRebuildableComponent);
					gon = gon || now.Any(e => e.BuildingEntityType == BuildingEntityType.ET_GonSmithery && !e.HasRebuildableComponent);
					trained = trained || now.Count(IsMilitary) > military;
					attacked = attacked || now.Any(e => IsMilitary(e) && Vector3.Distance(e.transform.position, home) < 20f);
				}
				List<BaseEntity> end = s.Entities(s.Enemy);
				string state = string.Join(", ", end.GroupBy(e => e.UnitEntityType != UnitEntityType.ET_None ? e.UnitEntityType.ToString() : e.BuildingEntityType.ToString()).Select(g => g.Key + " x" + g.Count()));
				Assert.True(farming, "no AI villager works a farm: " + state);
				Assert.True(barracks, "the AI put up no barracks: " + state);
				Assert.True(trained, "the AI trained nothing after its bush (" + military + " fighters): " + state);
				Assert.True(attacked, "the AI's fighters were not sent at the player: " + state);
				// Its economy grew along its build order, and it researched settlement upgrade I and took
				// a talent of the second phase that this opens, and put up the Go'n extractor that tier allows.
				Assert.True(end.Count(e => e.UnitEntityType == UnitEntityType.ET_Villager) > villagers && end.Count(e => e.HasBuildingComponent) > buildings, "the AI's villagers and buildings did not grow: " + state);
				Assert.True(ai.PlayerManager.GetSettings().EconomySettings.PositionInList > 0, "the build order did not advance");
				Assert.True(talents.CompletedSettlementOneResearch && talents.completedTalents.Any(t => t.phase == 2) && gon, "the AI did not reach or build in its next tier: " + state);
				// Once its base's crystal node is spent, it puts up a gather hut by its other node and gathers there.
				if (crystal[0] != null)
					typeof(EntityGatherComponent).GetField("m_iCurrentResource", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(crystal[0], (short)1);
				Assert.True(Engine.StepUntil(() => s.Entities(s.Enemy).Any(e => e.BuildingEntityType == BuildingEntityType.ET_GatherHut && !e.HasRebuildableComponent && e.DistanceToEntity(crystal[1].oEntity) < 10)
					&& s.Entities(s.Enemy).Any(e => e.UnitEntityType == UnitEntityType.ET_Villager && e.VillagerAiBehavior.ResourceGatherNode == crystal[1]), 3000), "no gather hut by the AI's other crystal node, or no gathering there: " + state);
				// It built in its own part of the map: no AI building stands nearer the player's base than its own.
				Assert.DoesNotContain(s.Entities(s.Enemy), e => e.HasBuildingComponent && Vector3.Distance(e.transform.position, home) < Vector3.Distance(e.transform.position, aiHome));
			}
			finally
			{
				Time.timeScale = 1f;
			}
		}
	}
}
