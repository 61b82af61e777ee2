using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J16 god powers and J25 talents: each in a skirmish against a medium AI, started
/// from the main menu through "versus AI" (SkirmishSession).
/// </summary>
public class J16J25PowersTalentsTests
{
	const string HeroSkillArea = "Canvas/PlayerUI/BottomUIPanel/BottomPanelArt/HeroSkillArea/PowerAbility_0";
	const string TalentBar = "Canvas/PlayerUI/TopUIPanel/TalentBar";

	static bool IsDamagingPower(Power p) => p is ThunderPower || p is DeathClawPower || p is TornadoPower;

	[Fact]
	public void PlayerCastsADamagingPowerAndTheCooldownBlocksASecondCast()
	{
		// A Sage player, picked in the lobby: its powers hold Entangle.
		using (var s = new SkirmishSession(lobby =>
		{
			Dropdown faction = lobby.GetComponentsInChildren<Dropdown>(true).First(d => d.name == "FactionDropdown" && d.transform.parent.parent.name == "Player_UI");
			faction.value = faction.options.FindIndex(o => o.text == "Sage");
			Engine.Step(2);
		}))
		{
			PlayerPowersHandler powers = s.Human.PowerHandler;
			Assert.True(Engine.StepUntil(() => powers.ChosenPowers.Count == 5 && GameObject.Find(HeroSkillArea + "0") != null, 300), "the faction's five powers did not arrive");
			int index = powers.ChosenPowers.FindIndex(IsDamagingPower);
			Assert.True(index >= 0, "no damaging power among " + string.Join(", ", powers.ChosenPowers.Select(p => p.PowerName)));
			Power power = powers.ChosenPowers[index];
			Button button = GameObject.Find(HeroSkillArea + index).GetComponent<Button>();

			// Enemy warriors in sight of the player's base, the power's target.
			Vector3 target = s.Human.oSpawnpoint.transform.position + new Vector3(8, 0, 0);
			List<BaseEntity> foes = new List<BaseEntity> { s.Spawn(s.Enemy, "Warrior", target), s.Spawn(s.Enemy, "Warrior", target + new Vector3(1, 0, 1)) };
			float full = foes[0].HealthComponent.GetHealth();
			powers.SetPowerAmount(500);
			Engine.Step(1);

			// The HUD button starts aiming; a left click on the ground casts.
			button.onClick.Invoke();
			Assert.True(power.IsActivated && !power.IsPlaced, "the button did not start aiming the power");
			s.ClickAt(0, target);
			Assert.True(power.IsPlaced, "the click did not cast " + power.PowerName + ": activated " + power.IsActivated + ", input " + s.Human.eCurrentInputState);
			Assert.Equal(500 - power.PowerUsageCost, powers.PowerAmount);
			Assert.True(Engine.StepUntil(() => foes.All(f => f == null || f.HealthComponent.GetHealth() < full), 300), "the enemy units lost no health");

			// The power ends and cools down; a second cast is refused by the HUD and by the host.
			Assert.True(Engine.StepUntil(() => !power.IsActivated && power.CoolingDown, 900), "the power did not end and cool down");
			int amount = powers.PowerAmount;
			button.onClick.Invoke();
			Assert.False(power.IsActivated, "the HUD let a cooling power aim");
			power.ActivateAtTargetLocation(target);
			Engine.Step(30);
			Assert.False(power.IsActivated, "the host accepted a cast during the cooldown");
			Assert.Equal(amount, powers.PowerAmount);

			// Entangle roots three foes; two die inside it, and once it ends the survivor walks at its own speed again.
			Power entangle = powers.ChosenPowers.Single(p => p is EntanglePower);
			foes = new List<BaseEntity> { s.Spawn(s.Enemy, "Warrior", target), s.Spawn(s.Enemy, "Warrior", target + new Vector3(1, 0, 1)), s.Spawn(s.Enemy, "Warrior", target + new Vector3(-1, 0, 1)) };
			entangle.ActivateAtTargetLocation(target);
			float castAt = Time.time;
			Engine.Step(2);
			var path = foes[0].AIBehaviour.MoveBehaviourAstar.AiPath;
			Assert.Equal(2f, path.maxSpeed);
			foes[1].HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			// A third foe dies just before the end: at the end it is dead but not yet despawned.
			Engine.StepUntil(() => Time.time - castAt > entangle.ActiveTime - 0.3f, 900);
			foes[2].HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => entangle.CoolingDown, 900), "Entangle did not end");
			Assert.True(foes[2] != null, "the late victim was despawned before Entangle ended");
			Assert.Equal(foes[0].MovementSpeed, path.maxSpeed);

			// After a restart through the pause menu, one click on a power button aims that power once, with no "in use" alert.
			InputSim.Tap(KeyCode.F10);
			Engine.Step(1);
			GameObject.Find("Canvas/PauseWindow/Background/Btn1").GetComponent<Button>().onClick.Invoke();
			Assert.True(Engine.StepUntil(() => !WindowManager.Instance.LoadingWindowActive && WarpartyPUNGameSettingsManager.Instance != null && !WarpartyPUNGameSettingsManager.Instance.IsRestarting, 3000), "the restart did not finish");
			Assert.True(Engine.StepUntil(() => powers.ChosenPowers.Count == 5 && powers.ChosenPowers.All(p => p != null && !p.IsActivated), 300), "the powers did not come back");
			Engine.Step(2);
			power = powers.ChosenPowers[index];
			powers.SetPowerAmount(500);
			Engine.Step(1);
			GameObject.Find(HeroSkillArea + index).GetComponent<Button>().onClick.Invoke();
			Assert.True(power.IsActivated && !power.IsPlaced, "the button did not start aiming the power after the restart");
			Assert.DoesNotContain(Object.FindObjectsOfType<AlertMessage>(), a => a.AlertType == AlertManager.AlertType.PowerInUse);
		}
	}

	static BaseEntity Chieftain(SkirmishSession s, WarpartyPlayer p) => s.Entities(p).SingleOrDefault(e => e.UnitEntityType == UnitEntityType.ET_Chieftain);

	/// <summary>The banner's talent of the open phase picked through the talent bar.</summary>
	static void PickTalent(Transform bar, string banner)
	{
		bar.Find("TalentBtn").GetComponent<Button>().onClick.Invoke();
		Assert.True(bar.Find("BannerArt").gameObject.activeSelf);
		bar.Find("BannerArt/" + banner).GetComponent<Button>().onClick.Invoke();
	}

	/// <summary>The settlement selected and its HUD action button for the named ability clicked.</summary>
	static void ClickSettlementAction(SkirmishSession s, BaseEntity settlement, string abilityName)
	{
		s.Human.SelectGroup(new List<BaseEntity> { settlement });
		ActionButton button = null;
		Assert.True(Engine.StepUntil(() => (button = Object.FindObjectsOfType<ActionButton>(true)
			.FirstOrDefault(b => b.ConstructionAbility != null && b.ConstructionAbility.sName == abilityName)) != null, 60), "the settlement offers no " + abilityName);
		button.GetComponent<Button>().onClick.Invoke();
		Assert.Single(settlement.AbilityCollection.aConstructionqueue);
	}

	[Fact]
	public void ChieftainTalentThenSettlementUpgradesOpenTheLaterTalentPhases()
	{
		using (var s = new SkirmishSession())
		{
			TalentManager talents = s.Human.PlayerTalentManager;
			// The bar is built and the chieftain talent (phase 0) taken as the match starts: it
			// brings each player's chieftain at the settlement.
			Assert.True(Engine.StepUntil(() => TalentUIBar.Instance != null && talents.completedTalents.Any(t => t.phase == 0), 300), "the talent bar was not built");
			Assert.True(Engine.StepUntil(() => Chieftain(s, s.Human) != null && Chieftain(s, s.Enemy) != null, 300), "the phase-0 talent brought no chieftain");
			BaseEntity settlement = s.Entities(s.Human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
			Assert.True(Vector3.Distance(Chieftain(s, s.Human).transform.position, settlement.transform.position) < 15f);
			Assert.Equal(1, talents.AtPhase());
			Transform bar = GameObject.Find(TalentBar).transform;
			int food = s.Human.oPlayerResources.iCurrentFood;
			int crystal = s.Human.oPlayerResources.iCurrentCrystal;

			// The pulsing talent button opens the banner with the phase's blue and red talents.
			bar.Find("TalentBtn").GetComponent<Button>().onClick.Invoke();
			Assert.True(bar.Find("BannerArt").gameObject.activeSelf);
			Talent red = talents.GetRedTalent();
			Assert.NotNull(red);
			bar.Find("BannerArt/RedBannerBtn").GetComponent<Button>().onClick.Invoke();
			Assert.True(Engine.StepUntil(() => talents.CompletedPhaseOneResearch, 120), "the phase was not completed");

			// The talent is listed, the phase is over, and its stores arrived.
			Assert.Contains(talents.completedTalents, t => t.talentName == red.TalentName && t.phase == 1);
			Assert.Equal(-1, talents.AtPhase());
			Assert.True(s.Human.oPlayerResources.iCurrentFood >= food + 200, "food " + food + " -> " + s.Human.oPlayerResources.iCurrentFood);
			Assert.True(s.Human.oPlayerResources.iCurrentCrystal >= crystal + 100, "crystal " + crystal + " -> " + s.Human.oPlayerResources.iCurrentCrystal);
			Engine.Step(2);
			Assert.Contains(bar.Find("PlayerPickedTalentList").Cast<Transform>(), t => t.name == red.TalentName);
			Assert.False(bar.Find("TalentBtn").GetComponent<Button>().interactable);

			// The settlement's first upgrade opens phase 2; its talent also upgrades the chieftain.
			ClickSettlementAction(s, settlement, "SETTLEMENT_UPGRADE_1");
			Assert.True(Engine.StepUntil(() => talents.AtPhase() == 2 && bar.Find("TalentBtn").GetComponent<Button>().interactable, 600), "the first settlement upgrade did not open phase 2");
			PickTalent(bar, "RedBannerBtn");
			Assert.True(Engine.StepUntil(() => talents.CompletedPhaseTwoResearch && s.Human.oResearchComponent.HasCompletedResearch("ChieftainUpgrade"), 120), "phase 2 was not completed");
			Assert.Equal(-1, talents.AtPhase());

			// The second upgrade, offered once the first is done, opens phase 3.
			ClickSettlementAction(s, settlement, "SETTLEMENT_UPGRADE_2");
			Assert.True(Engine.StepUntil(() => talents.AtPhase() == 3, 900), "the second settlement upgrade did not open phase 3");
			PickTalent(bar, "BlueBannerBtn");
			Assert.True(Engine.StepUntil(() => talents.CompletedPhaseThreeResearch, 120), "phase 3 was not completed");
			Assert.Equal(-1, talents.AtPhase());
			Assert.Equal(new[] { 0, 1, 2, 3 }, talents.completedTalents.Select(t => t.phase).OrderBy(x => x));
		}
	}
}
