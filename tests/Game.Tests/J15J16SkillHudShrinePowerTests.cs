using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J15 a chieftain skill cast from the HUD (its skill button and its key), J16 god power charged
/// by a shrine of the skirmish map and then cast: each in an AI skirmish started from the main
/// menu (SkirmishSession).
/// </summary>
public class J15J16SkillHudShrinePowerTests
{
	const string HeroSkillArea = "Canvas/PlayerUI/BottomUIPanel/BottomPanelArt/HeroSkillArea/PowerAbility_0";

	static AlertMessage Alert(AlertManager.AlertType type)
	{
		AlertMessage alert = null;
		Assert.True(Engine.StepUntil(() => (alert = Object.FindObjectsOfType<AlertMessage>().FirstOrDefault(a => a.AlertType == type)) != null, 30), "no " + type + " alert");
		Assert.DoesNotContain("MISSING_NAMECODE", alert.text.text);
		return alert;
	}

	/// <summary>With the skill aiming, a left click on the enemy strikes it.</summary>
	static void ClickOn(BaseEntity target)
	{
		GameCamera.Instance.InstantFocusOnTargetLocation(target.transform.position);
		Engine.Step(1);
		InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(target.GetCenterPosition()));
		Engine.Step(1);
		InputSim.PressMouse(0);
		Engine.Step(1);
		InputSim.ReleaseMouse(0);
		Engine.Step(1);
	}

	[Fact]
	public void SelectedChieftainsSkillIsCastFromItsButtonAndItsKey()
	{
		using (var s = new SkirmishSession())
		{
			// The chieftain that the phase-0 talent brings.
			BaseEntity chieftain = null;
			Assert.True(Engine.StepUntil(() => (chieftain = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Chieftain)) != null, 300), "no chieftain came");
			chieftain.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			List<BaseEntity> foes = new List<BaseEntity> { s.Spawn(s.Enemy, "Warrior", chieftain.transform.position + new Vector3(6, 0, 0)), s.Spawn(s.Enemy, "Warrior", chieftain.transform.position + new Vector3(-6, 0, 0)) };
			// Spawned in the default stance, a foe may already walk at the nearest enemy; standing ground
			// does not stop that walk, so it is cleared too.
			foreach (BaseEntity foe in foes)
			{
				foe.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
				foe.AIBehaviour.MoveBehaviourAstar.ClearMoveCommands();
			}
			float full = foes[0].HealthComponent.GetHealth();

			// Selecting the chieftain shows its skill on the HUD's skill button, with its key.
			SkillButton button = GameObject.Find("Canvas/PlayerUI/BottomUIPanel/ActionPanel/SkillButton").GetComponent<SkillButton>();
			Assert.False(button.InUse);
			s.ClickAt(0, chieftain.GetCenterPosition());
			Engine.Step(2);
			BaseSkill skill = chieftain.GetComponent<EntitySkillCollectionComponent>().aSkills["SKILL_CRUSHING_BLOW"];
			Assert.True(button.InUse, "the selected chieftain's skill is not on the HUD");
			Assert.Same(skill, button.skill);
			Assert.True(button.GetComponent<Image>().enabled && button.GetComponent<Button>().enabled);
			Assert.Equal("P", button.transform.Find("SkillLetterFrame/Text").GetComponent<Text>().text);

			// The button starts the aiming; a click on the first enemy strikes it and starts the cooldown.
			button.GetComponent<Button>().onClick.Invoke();
			Assert.True(skill.bIsActive, "the button did not start the skill");
			ClickOn(foes[0]);
			Assert.True(foes[0].HealthComponent.GetHealth() < full, "the skill did no damage");
			Assert.NotNull(foes[0].GetEffectByName("EFFECT_BLEEDING"));
			Assert.Equal(full, foes[1].HealthComponent.GetHealth());
			Assert.False(skill.CanCast());

			// Selected again, the chieftain's button shows the cooldown.
			s.ClickAt(0, chieftain.GetCenterPosition());
			Engine.Step(2);
			Assert.Same(skill, button.skill);
			Assert.True(button.transform.Find("Cooldown").GetComponent<Text>().enabled, "no cooldown on the button");
			Assert.True(button.transform.Find("FillImage").GetComponent<Image>().fillAmount > 0f);

			// During the cooldown the key does nothing; once it ends the key aims the skill at the second enemy.
			InputSim.Tap(KeyCode.P);
			Engine.Step(1);
			Assert.False(skill.bIsActive, "the key cast a skill during its cooldown");
			Assert.True(Engine.StepUntil(() => skill.CanCast(), (int)(skill.oSkillCost.fCooldown / Engine.FrameTime) + 30), "the cooldown did not run out");
			Assert.True(Engine.StepUntil(() => !button.transform.Find("Cooldown").GetComponent<Text>().enabled, 5), "the button still shows a cooldown");
			GameCamera.Instance.InstantFocusOnTargetLocation(foes[1].transform.position);
			Engine.Step(1);
			InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(foes[1].GetCenterPosition()));
			Engine.Step(1);
			InputSim.Tap(KeyCode.P);
			Engine.Step(1);
			Assert.True(skill.bIsActive, "the key did not start the skill");
			ClickOn(foes[1]);
			Assert.True(foes[1].HealthComponent.GetHealth() < full, "the skill cast by key did no damage");
			Assert.False(skill.CanCast());
			Assert.Equal(new[] { chieftain }, s.Human.oSelected);

			// Another selection takes the skill off the button.
			s.Human.SelectGroup(new List<BaseEntity> { s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager) });
			Engine.Step(2);
			Assert.False(button.InUse);
		}
	}

	[Fact]
	public void ChieftainsAuraWoundsAnEnemyNearItUntilItLeaves()
	{
		using (var s = new SkirmishSession())
		{
			// The map gives every chieftain its aura at the start.
			BaseEntity chieftain = null;
			Assert.True(Engine.StepUntil(() => (chieftain = s.Entities(s.Human).FirstOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Chieftain)) != null, 300), "no chieftain came");
			Assert.NotNull(chieftain.GetEffectByName("EFFECT_CHIEFTAIN_AURA"));
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", chieftain.transform.position + new Vector3(2, 0, 0));
			foe.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
			float wounds = 0f;
			foe.HealthComponent.EventOnTakeDamage.AddListener((source, change, type) => { if (type == EDamageType.DT_Passive) wounds -= change; });

			// Beside the chieftain the enemy is wounded every second.
			Assert.True(Engine.StepUntil(() => foe.GetEffectByName("EFFECT_CHIEFTAIN_AURA_WOUND") != null, 30), "the aura did not reach the enemy beside the chieftain");
			Assert.True(Engine.StepUntil(() => wounds >= 4f, 90), "the aura did not wound the enemy: " + wounds);

			// Once they are apart the wound ends.
			s.Human.SelectGroup(new List<BaseEntity> { chieftain });
			s.ClickAt(1, chieftain.transform.position + new Vector3(-15, 0, 0));
			Assert.True(Engine.StepUntil(() => foe.GetEffectByName("EFFECT_CHIEFTAIN_AURA_WOUND") == null, 150), "the wound stayed after the enemy left the aura: " + chieftain.DistanceToEntity(foe));
			float taken = wounds;
			Engine.Step(90);
			Assert.Equal(taken, wounds);
		}
	}

	[Fact]
	public void CapturedMapShrineChargesPowerThatIsThenCast()
	{
		// A Mika player (no starting power in any resource setting) against a very easy opponent,
		// picked in the lobby.
		void PickMika(GameObject lobby)
		{
			Dropdown faction = lobby.GetComponentsInChildren<Dropdown>(true).First(d => d.name == "FactionDropdown" && d.transform.parent.parent.name == "Player_UI");
			faction.value = faction.options.FindIndex(o => o.text == "Mika");
			Dropdown ai = lobby.GetComponentsInChildren<Dropdown>(true).First(d => d.name == "AILevelDropdown");
			ai.value = ai.options.FindIndex(o => o.text == "Very easy AI");
			Engine.Step(2);
		}
		using (var s = new SkirmishSession(PickMika, SkirmishSession.MapScene))
		{
			Assert.Equal(ChooseFactionType.FactionType_FactionMika, s.Human.GetPlayerFactionType());
			PlayerPowersHandler powers = s.Human.PowerHandler;
			Assert.True(Engine.StepUntil(() => powers.ChosenPowers.Count == 5 && GameObject.Find(HeroSkillArea + "0") != null, 300), "the faction's powers did not arrive");
			int index = powers.ChosenPowers.FindIndex(p => p is ThunderPower);
			Power power = powers.ChosenPowers[index];
			Button button = GameObject.Find(HeroSkillArea + index).GetComponent<Button>();

			// Without power the HUD refuses the power.
			Assert.True(powers.GetPowerAmount() < power.PowerUsageCost);
			button.onClick.Invoke();
			Assert.False(power.IsActivated);
			Alert(AlertManager.AlertType.NotEnoughPower);

			// The map's shrines: warriors sent to the nearest one capture it, and the power rises.
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			List<ShrineCaptureLogic> shrines = Object.FindObjectsOfType<ShrineCaptureLogic>().ToList();
			Assert.Equal(2, shrines.Count);
			ShrineCaptureLogic shrine = shrines.OrderBy(x => Vector3.Distance(x.transform.position, home)).First();
			List<BaseEntity> warriors = new List<BaseEntity>();
			foreach (Vector3 offset in new[] { new Vector3(4, 0, 4), new Vector3(6, 0, 4), new Vector3(4, 0, 6), new Vector3(6, 0, 6) })
				warriors.Add(s.Spawn(s.Human, "Warrior", home + offset));
			s.Human.SelectGroup(warriors);
			s.ClickAt(1, shrine.transform.position);
			// The AI sends its chieftain and warriors at the shrine: the warriors stay on it and take no
			// damage (as the Immortality power makes them), so the fight's outcome does not decide the test.
			foreach (BaseEntity w in warriors)
			{
				w.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
				w.HealthComponent.DamageImmune = true;
			}
			Assert.True(Engine.StepUntil(() => shrine.GetCaptureState() == ShrineCaptureLogic.CaptureState.CS_Captured, 1200), "the shrine was not captured: " + shrine.GetCaptureState());
			Assert.Equal(s.Human, shrine.GetCurrentOwner());
			Alert(AlertManager.AlertType.ShrineCaptured);
			// Inside its capture area a right click on the ground moves the warriors, and a click selects one.
			Vector3 spot = shrine.transform.position + new Vector3(-4, 0, -3);
			s.ClickAt(1, spot);
			Assert.True(Engine.StepUntil(() => Vector3.Distance(warriors[0].transform.position, spot) < 3, 300), "no move inside the shrine's area");
			s.ClickAt(0, warriors[0].GetCenterPosition());
			Assert.Equal(new[] { warriors[0] }, s.Human.oSelected.ToArray());
			int captured = powers.GetPowerAmount();
			Assert.True(Engine.StepUntil(() => powers.GetPowerAmount() >= power.PowerUsageCost, (int)((power.PowerUsageCost + 5) / Engine.FrameTime)), "the shrine gives no power: " + powers.GetPowerAmount());
			Assert.True(powers.GetPowerAmount() > captured);

			// Aimed where the player sees nothing, the power is refused; cast beside the shrine it is placed and paid.
			button.onClick.Invoke();
			Assert.True(power.IsActivated && !power.IsPlaced, "the button did not start aiming the power");
			s.ClickAt(0, s.Enemy.oSpawnpoint.transform.position);
			Assert.False(power.IsPlaced);
			Alert(AlertManager.AlertType.CannotUsePowerHere);
			int before = powers.GetPowerAmount();
			s.ClickAt(0, shrine.transform.position + new Vector3(2, 0, 0));
			Assert.True(power.IsPlaced, "the click did not cast " + power.PowerName);
			Assert.True(powers.GetPowerAmount() <= before - power.PowerUsageCost + 1, "the power was not paid: " + before + " -> " + powers.GetPowerAmount());
		}
	}
}
