using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J13 economy, J14 construction, J17 AI opponent: a production building a villager puts up and
/// then trains from, and a medium AI that goes on past its first berry bush; each in an AI
/// skirmish started from the main menu (SkirmishSession).
/// </summary>
public class J13J14J17EconomyConstructionAiTests
{
	static bool IsMilitary(BaseEntity e) => e.UnitEntityType != UnitEntityType.ET_Chieftain && e.UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllSpawnableMilitaryUnits);

	[Fact]
	public void VillagerPutsUpABarracksThatTrainsAWarrior()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			s.Human.oPlayerResources.SetFoodAmount(500);
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);

			// The villager's build menu lists the barracks; its button opens the placement marker
			// and a left click on free ground places the order.
			s.Human.SelectGroup(new List<BaseEntity> { villager });
			Engine.Step(2);
			GameObject.Find("Canvas/PlayerUI").GetComponentsInChildren<Button>(true).First(b => b.name == "BuildBtn").onClick.Invoke();
			ActionButton build = s.ActionButtonFor("ET_Barracks", villager);
			build.GetComponent<Button>().onClick.Invoke();
			Vector3 site = home + (home.x < 50 ? new Vector3(-12, 0, 10) : new Vector3(12, 0, -10));
			GameCamera.Instance.InstantFocusOnTargetLocation(site);
			Engine.Step(1);
			InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(site));
			Engine.Step(2);
			InputSim.ClickMouse(0, GameCamera.MainCamera.WorldToScreenPoint(site));
			Engine.Step(1);
			Assert.Single(villager.AbilityCollection.aConstructionqueue);
			Assert.True(s.Human.oPlayerResources.iCurrentFood < 500, "the barracks cost nothing");

			// The villager walks there and builds the yard, which becomes the barracks.
			BaseEntity barracks = null;
			Assert.True(Engine.StepUntil(() => (barracks = s.Entities(s.Human).FirstOrDefault(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks && !e.HasRebuildableComponent)) != null, 1500),
				"no barracks was built: " + string.Join(", ", s.Entities(s.Human).Where(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks).Select(e => e.name)));
			Assert.True(Vector3.Distance(barracks.transform.position, site) < 3f, "the barracks stands at " + barracks.transform.position + ", not at " + site);

			// Selected, it offers its warrior; the button queues one, which comes out beside it.
			int food = s.Human.oPlayerResources.iCurrentFood;
			List<BaseEntity> before = s.Entities(s.Human).Where(e => e.UnitEntityType == UnitEntityType.ET_Warrior).ToList();
			ActionButton train = s.ActionButtonFor("ET_Warrior", barracks);
			train.GetComponent<Button>().onClick.Invoke();
			Assert.Single(barracks.AbilityCollection.aConstructionqueue);
			Assert.Equal(food - train.ConstructionAbility.ActualFoodCost(s.Human, barracks), s.Human.oPlayerResources.iCurrentFood);
			BaseEntity warrior = null;
			Assert.True(Engine.StepUntil(() => (warrior = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Warrior && !before.Contains(e))) != null, 600), "the barracks trained no warrior");
			Assert.Empty(barracks.AbilityCollection.aConstructionqueue);
			Assert.True(warrior.DistanceToEntity(barracks) < 6f, "the warrior came out at " + warrior.transform.position + ", far from the barracks at " + barracks.transform.position);
		}
	}

	[Fact]
	public void MediumAiGathersTrainsAndAttacksAfterItsFirstBerryBushIsEmpty()
	{
		using (var s = new SkirmishSession())
		{
			AIPlayer ai = s.Enemy.GetComponent<AIPlayer>();
			Assert.Equal(AI_PlayerManager.DifficultyLevel.MEDIUM_AI, ai.GetDifficultyLevel());
			Vector3 aiHome = s.Enemy.oSpawnpoint.transform.position;
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			EntityFoodGatherComponent bush = Object.FindObjectsOfType<EntityFoodGatherComponent>().Where(f => f.oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
				.OrderBy(f => Vector3.Distance(f.transform.position, aiHome)).First();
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
				bool farming = false, barracks = false, trained = false, attacked = false;
				for (int i = 0; i < 60 && !(farming && barracks && trained && attacked); i++)
				{
					Engine.Step(150);
					List<BaseEntity> now = s.Entities(s.Enemy);
					farming = farming || now.Any(e => e.UnitEntityType == UnitEntityType.ET_Villager && e.VillagerAiBehavior.ResourceGatherNode != null
						&& e.VillagerAiBehavior.ResourceGatherNode.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm);
					barracks = barracks || now.Any(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks && !e.HasRebuildableComponent);
					trained = trained || now.Count(IsMilitary) > military;
					attacked = attacked || now.Any(e => IsMilitary(e) && Vector3.Distance(e.transform.position, home) < 20f);
				}
				List<BaseEntity> end = s.Entities(s.Enemy);
				string state = string.Join(", ", end.GroupBy(e => e.UnitEntityType != UnitEntityType.ET_None ? e.UnitEntityType.ToString() : e.BuildingEntityType.ToString()).Select(g => g.Key + " x" + g.Count()));
				Assert.True(farming, "no AI villager works a farm: " + state);
				Assert.True(barracks, "the AI put up no barracks: " + state);
				Assert.True(trained, "the AI trained nothing after its bush (" + military + " fighters): " + state);
				Assert.True(attacked, "the AI's fighters were not sent at the player: " + state);
			}
			finally
			{
				Time.timeScale = 1f;
			}
		}
	}
}
