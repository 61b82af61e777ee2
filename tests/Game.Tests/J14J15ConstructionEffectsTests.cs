using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J14 construction (train with cancel and refund and the rally point, research and upgrade, a
/// villager placing a barracks that then trains) and J15 (an effect with stacks, a unit
/// ability), each in an AI skirmish started from the main menu (SkirmishSession).
/// </summary>
public class J14J15ConstructionEffectsTests
{
	static BaseEntity Settlement(SkirmishSession s, WarpartyPlayer p) => s.Entities(p).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);

	/// <summary>Selects a villager, opens its build menu (the HUD's build button) and returns the button of the named building.</summary>
	static ActionButton BuildButtonFor(SkirmishSession s, string abilityName, BaseEntity villager)
	{
		s.Human.SelectGroup(new List<BaseEntity> { villager });
		Engine.Step(2);
		GameObject.Find("Canvas/PlayerUI").GetComponentsInChildren<Button>(true).First(b => b.name == "BuildBtn").onClick.Invoke();
		return s.ActionButtonFor(abilityName, villager);
	}

	static void Click(ActionButton b) => b.GetComponent<Button>().onClick.Invoke();

	static int Food(WarpartyPlayer p) => p.oPlayerResources.iCurrentFood;

	[Fact]
	public void SettlementTrainsTwoWarriorsToTheRallyPointAndACancelRefunds()
	{
		using (var s = new SkirmishSession())
		{
			BaseEntity settlement = Settlement(s, s.Human);
			EntityConstructionAbilityCollectionComponent queue = settlement.AbilityCollection;
			s.Human.oPlayerResources.SetFoodAmount(200);
			int warriorsBefore = s.Entities(s.Human).Count(e => e.UnitEntityType == UnitEntityType.ET_Warrior);

			ActionButton train = s.ActionButtonFor("ET_Warrior", settlement);
			int cost = train.ConstructionAbility.ActualFoodCost(s.Human, settlement);
			Assert.True(cost > 0);
			Click(train);
			Click(train);
			Assert.Equal(2, queue.aConstructionqueue.Count);
			Assert.Equal(200 - 2 * cost, Food(s.Human));

			// A third one is queued and cancelled again (the command the queue icon and the
			// button's right click send): its cost comes back.
			Click(train);
			Assert.Equal(3, queue.aConstructionqueue.Count);
			Assert.Equal(200 - 3 * cost, Food(s.Human));
			s.Human.oConstructionManager.CmdRequestConstructionRemoval(settlement.gameObject, 2, true);
			Engine.Step(1);
			Assert.Equal(2, queue.aConstructionqueue.Count);
			Assert.Equal(200 - 2 * cost, Food(s.Human));

			// Nothing is finished before the build time; after both build times two warriors
			// stand at the rally point.
			float buildTime = train.ConstructionAbility.GetActualConstructionTime(s.Human);
			Engine.Step((int)(buildTime / Engine.FrameTime * 0.8f));
			Assert.Equal(warriorsBefore, s.Entities(s.Human).Count(e => e.UnitEntityType == UnitEntityType.ET_Warrior));
			Assert.True(Engine.StepUntil(() => queue.aConstructionqueue.Count == 0, (int)(2.5f * buildTime / Engine.FrameTime)), "the queue did not finish");
			List<BaseEntity> warriors = s.Entities(s.Human).Where(e => e.UnitEntityType == UnitEntityType.ET_Warrior).ToList();
			Assert.Equal(warriorsBefore + 2, warriors.Count);
			Vector3 rally = queue.RallyPointPositionList[0].Position;
			Assert.True(Engine.StepUntil(() => warriors.All(w => Vector3.Distance(w.transform.position, rally) < 4f), 600),
				"the warriors did not reach the rally point " + rally + ": " + string.Join(", ", warriors.Select(w => w.transform.position)));
		}
	}

	[Fact]
	public void ResearchThenUpgradeRaisesTheStatOfExistingAndNewWarriors()
	{
		using (var s = new SkirmishSession())
		{
			BaseEntity settlement = Settlement(s, s.Human);
			s.Human.oPlayerResources.SetFoodAmount(300);
			BaseEntity before = s.Spawn(s.Human, "Warrior", s.Human.oSpawnpoint.transform.position + new Vector3(8, 0, 0));
			float baseHealth = before.HealthComponent.MaxHealth;
			byte baseArmor = before.HealthComponent.Armor;

			// The upgrade needs the research first: its button does nothing yet.
			ActionButton upgrade = s.ActionButtonFor("UPGRADE_HARDENED_HIDES", settlement);
			Click(upgrade);
			Assert.Empty(settlement.AbilityCollection.aConstructionqueue);
			Assert.Equal(300, Food(s.Human));

			ActionButton research = s.ActionButtonFor("RESEARCH_FORGING", settlement);
			Click(research);
			Assert.Single(settlement.AbilityCollection.aConstructionqueue);
			Assert.True(Food(s.Human) < 300);
			Assert.False(s.Human.oResearchComponent.HasCompletedResearch("Forging"));
			Assert.True(Engine.StepUntil(() => s.Human.oResearchComponent.HasCompletedResearch("Forging"), 300), "the research did not complete: "
				+ string.Join(", ", settlement.AbilityCollection.aConstructionqueue.Select(q => q.oConstrucionAbilityTarget.sName + " " + q.fTimeRemaining)));
			Assert.Empty(settlement.AbilityCollection.aConstructionqueue);

			int food = Food(s.Human);
			upgrade = s.ActionButtonFor("UPGRADE_HARDENED_HIDES", settlement);
			Click(upgrade);
			Assert.Single(settlement.AbilityCollection.aConstructionqueue);
			Assert.Equal(food - upgrade.ConstructionAbility.ActualFoodCost(s.Human, settlement), Food(s.Human));
			Assert.True(Engine.StepUntil(() => before.HealthComponent.MaxHealth > baseHealth, 300), "the upgrade did not reach the existing warrior");
			Assert.True(s.Human.oResearchComponent.HasCompletedResearch("HardenedHides"));
			Assert.Equal(baseHealth + 50, before.HealthComponent.MaxHealth);
			Assert.Equal(baseArmor + 2, before.HealthComponent.Armor);

			// A warrior made after the research gets it too; the enemy's do not.
			BaseEntity after = s.Spawn(s.Human, "Warrior", s.Human.oSpawnpoint.transform.position + new Vector3(8, 0, 2));
			Assert.Equal(baseHealth + 50, after.HealthComponent.MaxHealth);
			Assert.Equal(baseArmor + 2, after.HealthComponent.Armor);
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", s.Enemy.oSpawnpoint.transform.position + new Vector3(8, 0, 0));
			Assert.Equal(baseHealth, foe.HealthComponent.MaxHealth);
		}
	}

	/// <summary>A stat upgrade object as a research spawns it, with gather power and speed boosts for villagers and caravans.</summary>
	static void SpawnGatherUpgrade(WarpartyPlayer owner, bool sage)
	{
		StatModificationUpgrade up = WarpartyPUNUtility.PUNInstantiate(Resources.Load<GameObject>("Prefabs/Upgrades/Hardened Hides")).GetComponent<StatModificationUpgrade>();
		UnitEntityType both = UnitEntityType.ET_Villager | UnitEntityType.ET_Caravan;
		up.IsSageUpgrade = sage;
		up.StatCollection = new StatboostCollectionBase
		{
			InteractionStatboost = new SGenericStatboostBaseInteraction { UnitType = both, Statlist = new InteractionStatList { Power = 1 } },
			EntityStatboost = new SGenericStatboostBaseEntity { UnitType = both, Statlist = new EntityStatList { MovementSpeed = 1 } },
		};
		up.SetOwner(owner);
		Engine.Step(3);
	}

	[Fact]
	public void GatherUpgradeLeavesEntitiesWithoutStoresAndStillUpgradesTheRest()
	{
		using (var s = new SkirmishSession())
		{
			// The caravan has no food store; a Sage upgrade finds no wisp on a villager. Neither stops the upgrade.
			BaseEntity caravan = s.Spawn(s.Human, "Caravan", s.Human.oSpawnpoint.transform.position + new Vector3(8, 0, 0));
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);
			float caravanSpeed = caravan.MovementSpeed, villagerSpeed = villager.MovementSpeed;
			byte power = villager.GetComponent<EntityFoodStorageComponent>().Power;
			SpawnGatherUpgrade(s.Human, false);
			Assert.Equal(power + 1, villager.GetComponent<EntityFoodStorageComponent>().Power);
			Assert.Equal(caravanSpeed + 1, caravan.MovementSpeed);
			SpawnGatherUpgrade(s.Human, true);
			Assert.Equal(villagerSpeed + 2, villager.MovementSpeed);
		}
	}

	[Fact]
	public void MultiplicativeUpgradeKeepsTheStatsItLeavesUnsetAndAddsTheHealerBonusOnce()
	{
		using (var s = new SkirmishSession())
		{
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);
			EntityFoodStorageComponent food = villager.GetComponent<EntityFoodStorageComponent>();
			EntityAIBehaviourVillager worker = villager.GetComponent<EntityAIBehaviourVillager>();
			villager.HealthComponent.AbsorbHealingAmount = 3;
			float speed = villager.MovementSpeed, vision = villager.ActualVisionRange, gather = worker.FoodGatherSpeed;
			byte power = food.Power, capacity = food.MaxResources;
			StatModificationUpgrade up = WarpartyPUNUtility.PUNInstantiate(Resources.Load<GameObject>("Prefabs/Upgrades/Hardened Hides")).GetComponent<StatModificationUpgrade>();
			up.HealerHealingIncrease = 2;
			up.StatCollection = new StatboostCollectionBase
			{
				EntityStatboost = new SGenericStatboostBaseEntity { UnitType = UnitEntityType.ET_Villager, StatboostType = EStatboostType.type_Multiplicative, Statlist = new EntityStatList { MovementSpeed = 2 } },
				InteractionStatboost = new SGenericStatboostBaseInteraction { UnitType = UnitEntityType.ET_Villager, StatboostType = EStatboostType.type_Multiplicative, Statlist = new InteractionStatList { Power = 2 } },
				DefenseStatboost = new SGenericStatboostBaseDefense { UnitType = UnitEntityType.ET_Villager, StatboostType = EStatboostType.type_Multiplicative, Statlist = new DefenseStatList { Armor = 2 } },
			};
			up.SetOwner(s.Human);
			Engine.Step(3);
			Assert.Equal(speed * 2, villager.MovementSpeed);
			Assert.Equal((byte)(power * 2), food.Power);
			Assert.Equal(vision, villager.ActualVisionRange);
			Assert.Equal(capacity, food.MaxResources);
			Assert.Equal(gather, worker.FoodGatherSpeed);
			Assert.Equal(3, villager.HealthComponent.AbsorbHealingAmount);
			Assert.Equal(2, s.Human.HealerHealingIncrease);
		}
	}

	static int Stacks(EntityEffect e) => (byte)typeof(EntityEffect).GetField("m_iStacks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e);

	[Fact]
	public void StackingEffectStacksTicksAndExpires()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity source = s.Spawn(s.Human, "Warrior", home + new Vector3(8, 0, 0));
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", s.Enemy.oSpawnpoint.transform.position + new Vector3(8, 0, 0));
			foe.HealthComponent.SetMaxHealth(2000);
			foe.HealthComponent.SetHealth(2000);
			EntityEffect bleeding = Resources.Load<GameObject>("Prefabs/Effects/Bleeding").GetComponent<EntityEffect>();

			EntityEffect live = foe.ApplyEntityEffect(bleeding, source);
			Assert.NotNull(live);
			Assert.NotSame(bleeding, live);
			Assert.Same(live, foe.GetEffectByName("EFFECT_BLEEDING"));
			Assert.Equal(1, Stacks(live));
			Assert.Equal(1995f, foe.HealthComponent.GetHealth());   // a tick on application

			// Ticks each second; applying it again adds a stack (up to three) to the same effect
			// and starts its time again.
			Engine.Step((int)(1.5f / Engine.FrameTime));
			Assert.Equal(1990f, foe.HealthComponent.GetHealth());
			Assert.Same(live, foe.ApplyEntityEffect(bleeding, source));
			Assert.Equal(2, Stacks(live));
			foe.ApplyEntityEffect(bleeding, source);
			foe.ApplyEntityEffect(bleeding, source);
			Assert.Equal(3, Stacks(live));
			Assert.Single(foe.GetActiveEffects());

			// Not re-applied, it runs out after its lifetime (4 s) and the ticks stop.
			Engine.Step((int)(3f / Engine.FrameTime));
			Assert.NotNull(foe.GetEffectByName("EFFECT_BLEEDING"));
			Assert.True(Engine.StepUntil(() => foe.GetEffectByName("EFFECT_BLEEDING") == null, (int)(2f / Engine.FrameTime)), "the effect did not expire");
			float after = foe.HealthComponent.GetHealth();
			Assert.True(after < 1990f);
			Engine.Step((int)(2f / Engine.FrameTime));
			Assert.Equal(after, foe.HealthComponent.GetHealth());
			Assert.True(live == null, "the expired effect object was not destroyed");
		}
	}

	[Fact]
	public void SpiritHealsAWoundedAllyNearItOnItsHealAnimation()
	{
		using (var s = new SkirmishSession())
		{
			// No effect manager stands in this map; it is made as HumanPlayer.OnStartServer makes it.
			WarpartyPUNUtility.PUNInstantiate("Prefabs/Managers/FxManager", 0, null);
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity spirit = s.Spawn(s.Human, "Warrior", home + new Vector3(8, 0, 0));
			Object.DestroyImmediate(spirit.GetComponent<EntityAiBehaviourWarparty>());
			EntityAiBehaviourSpirit ai = spirit.gameObject.AddComponent<EntityAiBehaviourSpirit>();
			ai.fHealingRange = 10f;
			ai.fTimeBetweenHeals = 1f;
			ai.fHealingAmount = 20f;
			ai.ServerPostOwnershipInit();
			BaseEntity ally = s.Spawn(s.Human, "Warrior", home + new Vector3(10, 0, 0));
			float wounded = ally.HealthComponent.GetMaxHealth() - 50f;
			ally.HealthComponent.SetHealth(wounded);

			// When its timer runs out the spirit plays its heal; the heal lands on the animation's event.
			Assert.True(Engine.StepUntil(() => ally.HealthComponent.GetHealth() > wounded, (int)(4f / Engine.FrameTime)), "the spirit did not heal the wounded ally");
			Assert.Equal(wounded + 20f, ally.HealthComponent.GetHealth());
			Assert.Equal(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral, spirit.AnimatorHandler.eCurrentAnimatorState);
		}
	}

	[Fact]
	public void UnitAbilityAimedAtAnEnemyDamagesItAndCoolsDown()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity shamanPrefab = Resources.Load<GameObject>("Prefabs/Entities/Char/Char Dark Shaman").GetComponent<BaseEntity>();
			BaseEntity shaman = Utility.CreateEntity(home + new Vector3(8, 0, 0), Quaternion.identity, shamanPrefab, s.Human);
			Engine.Step(2);
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", home + new Vector3(20, 0, 0));
			float full = foe.HealthComponent.GetHealth();
			UnitActiveAbility ability = shaman.ActiveAbility;
			Assert.NotNull(ability);
			Assert.False(ability.IsOnCooldown);

			// The HUD's ability button, then a click on the enemy: the shaman walks into range and
			// curses it (three ticks).
			s.Human.SelectGroup(new List<BaseEntity> { shaman });
			Engine.Step(2);
			GameObject.Find("Canvas/PlayerUI").GetComponentsInChildren<Button>(true).First(b => b.name == "UnitAbilityBtn").onClick.Invoke();
			Assert.True(HumanPlayer.IsUsingAbility);
			s.ClickAt(0, foe.GetCenterPosition());
			Assert.True(ability.IsOnCooldown, "the click did not use the ability");
			Assert.True(Engine.StepUntil(() => foe.HealthComponent.GetHealth() < full, 300), "the ability did no damage");
			Assert.True(shaman.DistanceToEntity(foe) <= ability.AbilityRange + 1f);
			Assert.True(Engine.StepUntil(() => foe.HealthComponent.GetHealth() <= full - 60f, 120), "not all ticks landed: " + foe.HealthComponent.GetHealth());
			float timer = ability.GetCooldownTimer();
			Engine.Step(30);
			Assert.True(ability.GetCooldownTimer() < timer);
			Assert.True(Engine.StepUntil(() => !ability.IsOnCooldown, (int)(ability.Cooldown / Engine.FrameTime)), "the cooldown did not run out");
		}
	}

	[Fact]
	public void VillagerPlacesABarracksWhoseYardBecomesTheBuildingThatTrainsAWarrior()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			s.Human.oPlayerResources.SetFoodAmount(500);
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);

			// The build menu lists the barracks; its button opens the placement marker, and a left
			// click on free ground places the order and pays.
			ActionButton build = BuildButtonFor(s, "ET_Barracks", villager);
			Click(build);
			Assert.NotNull(s.Human.oConstructionManager.oConstructionMarker);
			// The marker follows the mouse over the ground and turns valid on free ground.
			Vector3 site = home + (home.x < 50 ? new Vector3(-12, 0, 10) : new Vector3(12, 0, -10));
			GameCamera.Instance.InstantFocusOnTargetLocation(site);
			Engine.Step(1);
			InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(site));
			Engine.Step(2);
			ConstructionMarker marker = s.Human.oConstructionManager.oConstructionMarker.GetComponent<ConstructionMarker>();
			Assert.True(Vector3.Distance(marker.transform.position, site) < 0.5f, "the marker is at " + marker.transform.position);
			Assert.True(Engine.StepUntil(() => marker.bHasValidPosition, 10), "the marker is not valid at " + marker.transform.position);
			InputSim.ClickMouse(0, GameCamera.MainCamera.WorldToScreenPoint(site));
			Engine.Step(1);
			Assert.Equal(500 - build.ConstructionAbility.ActualFoodCost(s.Human, villager), Food(s.Human));
			Assert.Single(villager.AbilityCollection.aConstructionqueue);
			Vector3 ordered = villager.AbilityCollection.aConstructionqueue[0].vTargetLocation;
			Assert.True(Vector3.Distance(ordered, site) < 1f, "the order is for " + ordered + ", not for " + site + "; marker at " + marker.transform.position);

			// The villager walks there and puts up a yard, which becomes the barracks.
			BaseEntity yard = null;
			Assert.True(Engine.StepUntil(() => (yard = s.Entities(s.Human).FirstOrDefault(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks && e.HasRebuildableComponent)) != null, 900), "no yard appeared");
			Assert.True(yard.RebuildableComponent.bConstructing, "the yard is not under construction");
			Assert.True(Vector3.Distance(yard.transform.position, site) < 3f, "the yard stands at " + yard.transform.position + ", not at " + site);
			BaseEntity barracks = null;
			Assert.True(Engine.StepUntil(() => (barracks = s.Entities(s.Human).FirstOrDefault(e => e.BuildingEntityType == BuildingEntityType.ET_Barracks && !e.HasRebuildableComponent)) != null, 1500), "the yard did not become the barracks: "
				+ (yard == null ? "gone" : yard.RebuildableComponent.fConstructionTimer + "/" + yard.RebuildableComponent.fTimeTillConstruct + " " + yard.RebuildableComponent.bConstructing
				+ " villager " + villager.transform.position + " yard " + yard.transform.position + " " + villager.GetComponent<EntityAIBehaviourVillager>().GetCurrentVillagerState()));
			Assert.True(Engine.StepUntil(() => yard == null, 90), "the yard was not removed");

			// Selected, the barracks offers its warrior; the button queues one, which comes out beside it.
			int food = Food(s.Human);
			List<BaseEntity> before = s.Entities(s.Human).Where(e => e.UnitEntityType == UnitEntityType.ET_Warrior).ToList();
			ActionButton train = s.ActionButtonFor("ET_Warrior", barracks);
			Click(train);
			Assert.Single(barracks.AbilityCollection.aConstructionqueue);
			Assert.Equal(food - train.ConstructionAbility.ActualFoodCost(s.Human, barracks), Food(s.Human));
			BaseEntity warrior = null;
			Assert.True(Engine.StepUntil(() => (warrior = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Warrior && !before.Contains(e))) != null, 600), "the barracks trained no warrior");
			Assert.Empty(barracks.AbilityCollection.aConstructionqueue);
			Assert.True(warrior.DistanceToEntity(barracks) < 6f, "the warrior came out at " + warrior.transform.position + ", far from the barracks at " + barracks.transform.position);
		}
	}
}
