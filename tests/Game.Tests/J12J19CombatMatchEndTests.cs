using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J12 combat (archers trained at the barracks shoot arrows, a watch tower fires at an enemy near
/// it, damage numbers, a destroyed building's rubble) and J19 match end (the score window's trained
/// and lost counts), each in an AI skirmish started from the main menu (SkirmishSession).
/// </summary>
public class J12J19CombatMatchEndTests
{
	/// <summary>Selects the building and clicks its HUD action button of the named construction ability.</summary>
	static void Train(SkirmishSession s, BaseEntity building, string abilityName) =>
		s.ActionButtonFor(abilityName, building).GetComponent<Button>().onClick.Invoke();

	static string Table() => GameObject.Find("Canvas/ScoreWindow/ScoreTableText").GetComponent<TMPro.TextMeshProUGUI>().text;

	[Fact]
	public void ArchersKillAnEnemyFromRangeAndATowerFiresAtAnEnemyNearIt()
	{
		using (var s = new SkirmishSession())
		{
			List<string> errors = new List<string>();
			Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
			Application.logMessageReceived += onLog;
			// Damage numbers on, as the options' toggle sets them.
			SettingsSave.Instance.displayDamageNumbersEnabled = true;
			EntityHealthComponent.LabelsChanged = true;

			// Two archers trained at a barracks; the chieftain that the phase-0 talent brings stays out of the fight.
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity chieftain = null;
			Assert.True(Engine.StepUntil(() => (chieftain = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Chieftain)) != null, 300), "no chieftain came");
			chieftain.AIBehaviour.SetCCState(ECrowdControl.CC_Stun, 600f);
			BaseEntity barracks = s.Spawn(s.Human, "Barracks", home + new Vector3(12, 0, 0));
			s.Human.oPlayerResources.SetFoodAmount(200);
			Train(s, barracks, "ET_Archer");
			Train(s, barracks, "ET_Archer");
			List<BaseEntity> archers = null;
			Assert.True(Engine.StepUntil(() => (archers = s.Entities(s.Human).Where(e => e.UnitEntityType == UnitEntityType.ET_Archer).ToList()).Count == 2, 900), "no two archers were trained");
			Vector3 rally = barracks.AbilityCollection.RallyPointPositionList[0].Position;
			Assert.True(Engine.StepUntil(() => archers.All(a => Vector3.Distance(a.transform.position, rally) < 3f && !a.AIBehaviour.IsMoving), 600), "the archers did not stop at the rally point");

			// An enemy held in place by a stun 6 away: out of a warrior's reach, in the archers'.
			Vector3 center = (archers[0].transform.position + archers[1].transform.position) / 2f;
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", center + (center - barracks.transform.position).normalized * 6f);
			foe.AIBehaviour.SetCCState(ECrowdControl.CC_Stun, 60f);
			float full = foe.HealthComponent.GetHealth();
			s.Human.SelectGroup(archers);
			s.ClickAt(1, foe.GetCenterPosition());
			Assert.True(Engine.StepUntil(() => Object.FindObjectsOfType<EntityProjectileComponent>().Length > 0, 300), "no arrow flew");
			Assert.True(Engine.StepUntil(() => foe.HealthComponent.GetHealth() < full, 300), "no arrow hit");
			Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("BloodSplatFX"));
			Assert.True(Engine.StepUntil(() => foe.HealthComponent.GetHealth() <= 0, 1200), "the enemy did not die");
			Assert.All(archers, a => Assert.True(Vector3.Distance(a.transform.position, foe.transform.position) > 4f, "the fight came to melee range"));
			Assert.Equal(1, archers.Sum(a => a.UnitsKilled));
			Assert.Contains(GameObject.Find("Canvas-Dynamic/DamageLabels").GetComponentsInChildren<DamageLabel>(true), l => l.GetComponent<Text>().text != "");
			Assert.True(Engine.StepUntil(() => foe == null, 600), "the dead enemy was not removed");
			DamageLabel[] labels = GameObject.Find("Canvas-Dynamic/DamageLabels").GetComponentsInChildren<DamageLabel>(true);
			Assert.True(Engine.StepUntil(() => labels.All(l => !l.gameObject.activeSelf), 300), "the damage numbers did not fade out");

			// A watch tower beside the base, on the side away from the barracks' archers and off the way
			// that the AI's army comes (the tower fires at the nearest enemy), fires at an enemy held 5
			// away from it (its health read before the tower's first shot); destroyed, it leaves rubble.
			Vector3 side = home + (home - barracks.transform.position) / 2f;
			BaseEntity near = s.Spawn(s.Enemy, "Warrior", side + new Vector3(0, 0, 5));
			near.AIBehaviour.SetCCState(ECrowdControl.CC_Stun, 60f);
			full = near.HealthComponent.GetHealth();
			BaseEntity tower = Utility.CreateEntity(side, Quaternion.identity, Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Watch Tower").GetComponent<BaseEntity>(), s.Human);
			Assert.True(Engine.StepUntil(() => near.HealthComponent.GetHealth() < full, 240), "the tower did not hit the enemy near it");
			// A faded-out damage number, reused for the tower's hits, shows fully visible again.
			DamageLabel shown = null;
			Assert.True(Engine.StepUntil(() => (shown = labels.FirstOrDefault(l => l.gameObject.activeSelf)) != null, 240), "no damage number came back");
			Assert.Equal(1f, shown.GetComponent<Text>().canvasRenderer.GetColor().a);
			tower.HealthComponent.ChangeHealth(-100000f, near, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => Object.FindObjectsOfType<Transform>().Any(t => t.name.StartsWith("BuildingRubble")), 600), "the destroyed tower left no rubble");
			Application.logMessageReceived -= onLog;
			Assert.Empty(errors);
		}
	}

	[Fact]
	public void ScoreWindowShowsTheUnitsTrainedAndLost()
	{
		using (var s = new SkirmishSession())
		{
			BaseEntity settlement = s.Entities(s.Human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
			s.Human.oPlayerResources.SetFoodAmount(500);
			foreach (string unit in new[] { "ET_Villager", "ET_Villager", "ET_Warrior", "ET_Warrior", "ET_Warrior" })
				Train(s, settlement, unit);
			Assert.True(Engine.StepUntil(() => settlement.AbilityCollection.aConstructionqueue.Count == 0, 1800), "the queue did not finish");
			List<BaseEntity> warriors = s.Entities(s.Human).Where(e => e.UnitEntityType == UnitEntityType.ET_Warrior).ToList();
			Assert.Equal(3, warriors.Count);

			// Two warriors fall to an enemy; the enemy's base falls to the third.
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", s.Enemy.oSpawnpoint.transform.position + new Vector3(6, 0, 0));
			warriors[0].HealthComponent.ChangeHealth(-100000f, foe, EDamageType.DT_Passive);
			warriors[1].HealthComponent.ChangeHealth(-100000f, foe, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() =>
			{
				foreach (BaseEntity e in s.Entities(s.Enemy).Where(e => e.HealthComponent != null && e.HealthComponent.GetHealth() > 0).ToList())
					e.HealthComponent.ChangeHealth(-100000f, warriors[2], EDamageType.DT_Passive);
				return s.Human.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Won;
			}, 300), "the skirmish was not won");
			Assert.True(Engine.StepUntil(() => ScoreWindow.Instance != null && ScoreWindow.Instance.Visible, 120), "the score window did not open");
			Engine.Step(40);

			GameObject.Find("Canvas/ScoreWindow").GetComponentsInChildren<Button>(true).First(b => b.name == "MilitaryTab").onClick.Invoke();
			string[] military = Table().Split('\n').First(l => l.Contains(s.Human.playerName)).Split('\t');
			Assert.Equal("3", military[2]);
			Assert.Equal("2", military[3]);
			GameObject.Find("Canvas/ScoreWindow").GetComponentsInChildren<Button>(true).First(b => b.name == "EconomyTab").onClick.Invoke();
			string[] economy = Table().Split('\n').First(l => l.Contains(s.Human.playerName)).Split('\t');
			Assert.Equal("2", economy[5]);
		}
	}
}
