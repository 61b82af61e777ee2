using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J5 AI skirmish start, J11 selection and orders, J12 combat, J13 gathering, J31 camera focus:
/// each from the main menu through "versus AI" and Start (SkirmishSession).
/// </summary>
public class J5SkirmishTests
{
	[Fact]
	public void VersusAiStartLoadsTheMapWithBothBases()
	{
		using (var s = new SkirmishSession())
		{
			Assert.Equal(SkirmishSession.MapScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.NotNull(s.Enemy.GetComponent<AIPlayer>());
			Assert.NotEqual(s.Human.oSpawnpoint, s.Enemy.oSpawnpoint);
			foreach (WarpartyPlayer p in new[] { s.Human, s.Enemy })
			{
				List<BaseEntity> own = s.Entities(p);
				Assert.Single(own, e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
				Assert.True(own.Count(e => e.UnitEntityType == UnitEntityType.ET_Villager) >= 2, "a base without villagers");
				// Every starting entity must be within 10 units of its own spawnpoint.
				Assert.All(own, e => Assert.True(Vector3.Distance(e.transform.position, p.oSpawnpoint.transform.position) < 10f));
			}
			Assert.False(WindowManager.Instance.IsLoadingWindowVisible);
			Assert.True(GameObject.Find("Canvas/PlayerUI").activeInHierarchy);
		}
	}

	[Fact]
	public void SelectedWarriorsMoveToTheRightClickedGround()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity w1 = s.Spawn(s.Human, "Warrior", home + new Vector3(12, 0, 0));
			BaseEntity w2 = s.Spawn(s.Human, "Warrior", home + new Vector3(12, 0, 2));

			// A left click on a warrior selects it; a box dragged with the left button around both
			// selects the two; they go to control group 1, and the HUD's control group button
			// selects the group again.
			s.ClickAt(0, w1.GetCenterPosition());
			Assert.Equal(new[] { w1 }, s.Human.oSelected.ToArray());
			s.DragSelect(w1.transform.position + new Vector3(-1, 0, -1), w2.transform.position + new Vector3(1, 0, 1));
			// Selection order need not follow click or drag order, so both sides are sorted by
			// instance ID and compared as sets.
			Assert.Equal(new[] { w1, w2 }.OrderBy(e => e.GetInstanceID()), s.Human.oSelected.OrderBy(e => e.GetInstanceID()));
			s.Human.SetSelectionToControlGroup(1);
			// Clearing the selection first shows that the control group button alone restores the
			// two warriors.
			s.Human.DeselectAll();
			Assert.Empty(s.Human.oSelected);
			GameObject.Find("Canvas/PlayerUI/BottomUIPanel/BottomPanelArt/ControlGroups/ControlGroup_01").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(2, s.Human.oSelected.Count);

			// Three right-clicks in turn: the warriors reach each point (the move marker is shown again).
			foreach (Vector3 target in new[] { home + new Vector3(15, 0, 10), home + new Vector3(5, 0, 16), home + new Vector3(18, 0, 3) })
			{
				s.ClickAt(1, target);
				// Units spread out around the clicked point, so each only has to come within 3
				// units, inside a budget of 600 frames per target.
				Assert.True(Engine.StepUntil(() => Vector3.Distance(w1.transform.position, target) < 3f && Vector3.Distance(w2.transform.position, target) < 3f, 600),
					"the warriors did not reach the clicked point " + target + ": " + w1.transform.position + ", " + w2.transform.position);
			}
		}
	}

	[Fact]
	public void AttackOrderKillsTheEnemyUnit()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity w1 = s.Spawn(s.Human, "Warrior", home + new Vector3(10, 0, 0));
			BaseEntity w2 = s.Spawn(s.Human, "Warrior", home + new Vector3(10, 0, 2));
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", home + new Vector3(15, 0, 1));
			float full = foe.HealthComponent.GetHealth();
			Assert.True(full > 0);

			s.Human.SelectGroup(new List<BaseEntity> { w1, w2 });
			s.ClickAt(1, foe.GetCenterPosition());
			// A destroyed Unity object compares equal to null, so the null test comes first and
			// short-circuits before the health of a removed unit is read.
			Assert.True(Engine.StepUntil(() => foe == null || foe.HealthComponent.GetHealth() < full, 300), "no hit landed");
			Assert.True(Engine.StepUntil(() => foe == null || foe.HealthComponent.GetHealth() <= 0, 900), "the enemy unit did not die");
			// The kill is credited to the one who landed it: a warrior, or the chieftain standing by.
			Assert.Equal(1, s.Entities(s.Human).Sum(e => e.UnitsKilled));
			Assert.True(Engine.StepUntil(() => foe == null, 600), "the dead unit was not cleaned up");
			Assert.DoesNotContain(s.Entities(s.Enemy), e => e == foe);
		}
	}

	[Fact]
	public void VillagerOnABerryBushDeliversFood()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			// The nearest bush keeps the walk short within the 3000-frame budget.
			EntityFoodGatherComponent bush = Object.FindObjectsOfType<EntityFoodGatherComponent>()
				.OrderBy(b => Vector3.Distance(b.transform.position, home)).First();
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);
			int bushStart = bush.iCurrentResource;
			int food = s.Human.oPlayerResources.iCurrentFood;

			s.Human.SelectGroup(new List<BaseEntity> { villager });
			s.ClickAt(1, bush.transform.position + Vector3.up * 0.5f);
			Assert.True(Engine.StepUntil(() => s.Human.oPlayerResources.iCurrentFood > food, 3000), "no food was delivered");
			Assert.True(bush.iCurrentResource < bushStart);
			// Resetting the baseline makes the second wait prove a later delivery, not the first
			// one again.
			food = s.Human.oPlayerResources.iCurrentFood;
			Assert.True(Engine.StepUntil(() => s.Human.oPlayerResources.iCurrentFood > food, 3000), "the villager did not keep gathering");
		}
	}

	[Fact]
	public void CameraFocusesOnTheBaseAndOnASelectedUnit()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			Vector3 look = GameCamera.Instance.GetTargetPositionWithoutZoom();
			// Only x and z are compared, so the camera target's height does not matter.
			Assert.True(Vector2.Distance(new Vector2(look.x, look.z), new Vector2(home.x, home.z)) < 1f, "the camera does not look at the base: " + look);
			// A positive z means the base lies in front of the camera.
			Assert.True(GameCamera.MainCamera.WorldToScreenPoint(home).z > 0f);

			// Halfway between the base and (50, 0, 50), far enough off that a focus on the unit
			// moves the camera target.
			BaseEntity w = s.Spawn(s.Human, "Warrior", (home + new Vector3(50, 0, 50)) / 2f);
			s.Human.SelectEntity(w, true);
			look = GameCamera.Instance.GetTargetPositionWithoutZoom();
			Assert.True(Vector2.Distance(new Vector2(look.x, look.z), new Vector2(w.transform.position.x, w.transform.position.z)) < 1f, "the camera did not focus the unit: " + look);

			// The arrow keys pan, the mouse wheel zooms (mouse in the middle of the screen: no edge scroll).
			InputSim.SetMousePosition(Screen.width / 2f, Screen.height / 2f);
			Engine.Step(1);
			InputSim.Press(KeyCode.RightArrow);
			Engine.Step(10);
			InputSim.Release(KeyCode.RightArrow);
			Engine.Step(1);
			Assert.True(GameCamera.Instance.GetTargetPositionWithoutZoom().x > look.x + 1f, "the camera did not pan");
			float zoom = GameCamera.Instance.CurrentZoomPercentage;
			InputSim.Scroll(1f);
			Engine.Step(30);
			Assert.NotEqual(zoom, GameCamera.Instance.CurrentZoomPercentage);
		}
	}
}
