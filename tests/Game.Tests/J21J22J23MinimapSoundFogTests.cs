using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// J21 HUD (minimap icons, spectator panel), J22 sound (the effect and voice clips of play), J23
/// fog of war (ghosts of seen enemy buildings, full vision): each in a skirmish started from the
/// main menu (SkirmishSession).
/// </summary>
public class J21J22J23MinimapSoundFogTests
{
	static Renderer Icon(BaseEntity e)
	{
		Transform icon = LevelGameState.Instance.MiniMapQuadParent.transform.Cast<Transform>().FirstOrDefault(t => t.name == "minimapIcon_" + e.name && t.GetComponent<BoneTracker>().oTransformTracker == e.transform);
		Assert.True(icon != null, "no minimap icon for " + e.name);
		return icon.GetComponent<Renderer>();
	}

	static bool SameSpot(Vector3 a, Vector3 b) => Mathf.Abs(a.x - b.x) < 0.5f && Mathf.Abs(a.z - b.z) < 0.5f;

	[Fact]
	public void UnitsAndBuildingsShowOnTheMinimapAndASeenEnemyBuildingStaysAsAGhost()
	{
		using (var s = new SkirmishSession())
		{
			// The own base shows on the minimap where it stands.
			BaseEntity home = s.Entities(s.Human).Single(e => e.HasBuildingComponent);
			BaseEntity villager = s.Entities(s.Human).First(e => e.UnitEntityType == UnitEntityType.ET_Villager);
			Assert.True(Engine.StepUntil(() => Icon(home).enabled && Icon(villager).enabled, 60), "the own base has no visible minimap icons");
			Assert.True(SameSpot(Icon(home).transform.position, home.transform.position));

			// A unit's icon moves with it.
			BaseEntity w = s.Spawn(s.Human, "Warrior", home.transform.position + new Vector3(8, 0, 0));
			Vector3 target = home.transform.position + new Vector3(16, 0, 10);
			s.ClickAt(0, w.GetCenterPosition());
			s.ClickAt(1, target);
			Assert.True(Engine.StepUntil(() => Vector3.Distance(w.transform.position, target) < 1.5f, 300), "the warrior did not walk there");
			Assert.True(Icon(w).enabled);
			// (an icon follows its unit every few frames)
			Assert.True(Engine.StepUntil(() => SameSpot(Icon(w).transform.position, w.transform.position), 60), "the icon stayed at " + Icon(w).transform.position);

			// The enemy base is off the minimap until seen; its ghost waits unseen.
			BaseEntity enemyBase = s.Entities(s.Enemy).Single(e => e.HasBuildingComponent);
			Vector3 at = enemyBase.transform.position;
			DummyUIComponent ghost = enemyBase.DummyComp;
			Assert.True(ghost != null, "the enemy base has no ghost");
			Assert.False(Icon(enemyBase).enabled);
			Assert.False(ghost.HasBeenVisibleForLocalPlayer);

			BaseEntity scout = s.Spawn(s.Human, "Warrior", at + new Vector3(8, 0, 8));
			Assert.True(Engine.StepUntil(() => enemyBase.bIsVisible && Icon(enemyBase).enabled, 90), "the scouted enemy base does not show");
			Assert.True(ghost.HasBeenVisibleForLocalPlayer);

			// Out of sight again, the base is destroyed unseen: its ghost stays where it stood, until
			// the place is seen again.
			Vector3 scoutAt = scout.transform.position;
			scout.HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => !enemyBase.bIsVisible && !Icon(enemyBase).enabled, 300), "the enemy base stayed in sight");
			enemyBase.HealthComponent.ChangeHealth(-100000f, null, EDamageType.DT_Passive);
			Assert.True(Engine.StepUntil(() => enemyBase == null, 600), "the enemy base was not removed");
			Engine.Step(60);
			Assert.True(ghost != null, "the ghost went with the unseen base");
			Assert.True(SameSpot(ghost.transform.position, at));
			// The dead scout's fog cut-out has faded out and gone.
			Assert.True(Engine.StepUntil(() => !Object.FindObjectsOfType<FadingAperturePlane>().Any(p => SameSpot(p.transform.position, scoutAt)), 300), "the dead scout's fog cut-out stayed");
			s.Spawn(s.Human, "Warrior", at + new Vector3(8, 0, 8));
			Assert.True(Engine.StepUntil(() => ghost == null, 120), "the ghost stays at a place in sight");
		}
	}

	[Fact]
	public void SpectatingAnAiMatchListsBothPlayers()
	{
		// SPECTATE GAME (the lobby player joins the button on its Start, a few frames after the
		// lobby opens), one more AI, Start.
		using (var s = new SkirmishSession(lobby =>
		{
			Button Find(string name) => lobby.GetComponentsInChildren<Button>(true).First(b => b.name == name);
			Engine.Step(5);
			Find("SpectateButton").onClick.Invoke();
			Find("ADD_AI").onClick.Invoke();
			Assert.True(Engine.StepUntil(() => WarpartyLobbyPlayer.AllGamePlayers.Count == 2 && Find("StartGameButton").interactable, 60), "the lobby does not start with two AIs");
		}))
		{
			Assert.Equal(HumanPlayer.ViewType.OBSERVER_SPECTATOR, s.Human.viewType);
			Transform panel = GameObject.Find("Canvas/PlayerUI/SpectatorInfoPanel").transform;
			Assert.True(panel.gameObject.activeInHierarchy);
			List<SpectatorPlayerInfo> rows = panel.Find("PlayerDetailsList").GetComponentsInChildren<SpectatorPlayerInfo>().ToList();
			Assert.Equal(WarpartyPlayer.AllGamePlayers.OrderBy(p => p.playerName), rows.Select(r => r.AssignedPlayer).OrderBy(p => p.playerName));

			// The match runs: the clock goes on and the rows follow the players.
			string clock = panel.Find("GameClock").GetComponent<TMPro.TextMeshProUGUI>().text;
			Engine.Step(90);
			Assert.NotEqual(clock, panel.Find("GameClock").GetComponent<TMPro.TextMeshProUGUI>().text);
			foreach (SpectatorPlayerInfo row in rows)
				Assert.Equal(row.AssignedPlayer.oPlayerResources.iCurrentFood.ToString(), row.FoodText.text);

			// A row's eye gives the observer that player's vision.
			rows[1].VisionIndicator.isOn = true;
			Assert.Equal(rows[1].AssignedPlayer, SpectatorDetails.CurrentVisionHolder);
			Assert.True(s.Human.oRenderingManager.oFogOfWarProjector.enabled);
		}
	}

	static AudioSource Source(string clip) =>
		Object.FindObjectsOfType<AudioSource>().LastOrDefault(a => a.clip != null && a.clip.name == clip);

	static void AssertPlayed(string clip, float volume)
	{
		Assert.True(Engine.StepUntil(() => AudioLog.Played.Any(e => e.Clip == clip), 300), clip + " did not play: " + string.Join(", ", AudioLog.Played.Select(e => e.Clip)));
		Assert.Equal(volume, Source(clip).volume, 3);
	}

	[Fact]
	public void SelectMoveQueueCancelAttackAndDefeatPlayTheirClipsAtTheSetVolume()
	{
		using (var s = new SkirmishSession())
		{
			SettingsSave.Instance.masterVolume = 1f;
			SettingsSave.Instance.voiceVolume = 0.8f;
			SettingsSave.Instance.effectsVolume = 0.5f;
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity w = s.Spawn(s.Human, "Warrior", home + new Vector3(8, 0, 0));
			// A unit's voice lines keep 5 s apart (counted from the start of the game).
			Engine.StepUntil(() => Time.time > 5.5f, 300);

			// Voice lines: selecting and moving.
			s.ClickAt(0, w.GetCenterPosition());
			AssertPlayed("Select", 0.8f);
			Engine.Step((int)(5.5f / Engine.FrameTime));
			s.ClickAt(1, home + new Vector3(14, 0, -8));
			AssertPlayed("MoveCommand", 0.8f);

			// Effects: queueing a unit at the settlement and cancelling it.
			BaseEntity settlement = s.Entities(s.Human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
			s.Human.oPlayerResources.SetFoodAmount(500);
			s.Human.SelectGroup(new List<BaseEntity> { settlement });
			ActionButton train = null;
			Assert.True(Engine.StepUntil(() => (train = Object.FindObjectsOfType<ActionButton>(true).FirstOrDefault(b => b.ConstructionAbility != null && b.ConstructionAbility.sName == "ET_Warrior")) != null, 60), "no train button");
			train.GetComponent<Button>().onClick.Invoke();
			AssertPlayed("AddToQueue", 0.5f);
			GameObject.Find("Canvas/PlayerUI").GetComponentsInChildren<Button>(true).First(b => b.name == "CancelCommandBtn").onClick.Invoke();
			AssertPlayed("CancelQueue", 0.5f);

			// A changed effects volume applies to the next clip: a hit, and the defeat.
			SettingsSave.Instance.effectsVolume = 0.25f;
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", w.transform.position + new Vector3(1.5f, 0, 0));
			Assert.True(Engine.StepUntil(() => Object.FindObjectsOfType<AudioSource>().Any(a => a.clip != null && a.clip.name == "AttackHit"
				&& Vector3.Distance(a.transform.position, w.transform.position) < 3f && Mathf.Abs(a.volume - 0.25f) < 0.001f), 300), "the warriors' fight plays no hit at the effects volume");
			foreach (BaseEntity b in s.Entities(s.Human).Where(e => e.HasBuildingComponent).ToList())
				b.HealthComponent.ChangeHealth(-100000f, foe, EDamageType.DT_Passive);
			AssertPlayed("Defeat", 0.25f);
		}
	}

	[Fact]
	public void FullVisionShowsEnemiesFarAway()
	{
		using (var s = new SkirmishSession(lobby =>
		{
			Engine.Step(5);
			lobby.GetComponentsInChildren<Dropdown>(true).First(d => d.name == "FogOfWarDropdown").value = (int)LobbySettingsHook.FogOfWarType.FOWT_Full_Vision;
		}))
		{
			BaseEntity foe = s.Spawn(s.Enemy, "Warrior", s.Enemy.oSpawnpoint.transform.position + new Vector3(5, 0, 5));
			Engine.Step(30);
			Assert.True(foe.bIsVisible, "an enemy far away is hidden with full vision");
			Assert.All(s.Entities(s.Enemy), e => Assert.True(e.bIsVisible, e.name + " is hidden"));

			// A new aperture given an eased range opens from nothing up to that range.
			AperturePlane plane = new GameObject("Aperture").AddComponent<AperturePlane>();
			plane.SetFollowTarget(foe.transform);
			plane.SetRange(20f, true);
			Engine.Step((int)(2f * Data.LocalGameSettings.fVisionSmoothingTime / Engine.FrameTime) + 2);
			Assert.Equal(20f, plane.fCurrentActualVisionRange);
		}
	}
}
