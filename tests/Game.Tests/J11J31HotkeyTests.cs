using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// J11 selection keys and J31 camera locations in an AI skirmish (SkirmishSession), pressed through
/// the Input stand-in as Rewired reads them.
/// </summary>
public class J11J31HotkeyTests
{
	static void CtrlTap(KeyCode key)
	{
		InputSim.Press(KeyCode.LeftControl);
		Engine.Step(1);
		InputSim.Tap(key);
		Engine.Step(2);
		InputSim.Release(KeyCode.LeftControl);
		Engine.Step(1);
	}

	static float FlatDistance(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

	[Fact]
	public void CtrlMSelectsTheArmyAndTheSettlementKeyFindsTheSettlement()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			BaseEntity w1 = s.Spawn(s.Human, "Warrior", home + new Vector3(12, 0, 0));
			BaseEntity w2 = s.Spawn(s.Human, "Warrior", home + new Vector3(12, 0, 2));
			Assert.Contains(s.Entities(s.Human), e => e.UnitEntityType == UnitEntityType.ET_Villager);

			// Ctrl+M: the military units (the chieftain that the phase-0 talent brings among them), no villager.
			Assert.True(Engine.StepUntil(() => s.Entities(s.Human).Any(e => e.UnitEntityType == UnitEntityType.ET_Chieftain), 300), "no chieftain came");
			BaseEntity chieftain = s.Entities(s.Human).Single(e => e.UnitEntityType == UnitEntityType.ET_Chieftain);
			CtrlTap(KeyCode.M);
			Assert.Equal(new[] { w1, w2, chieftain }.OrderBy(e => e.GetInstanceID()), s.Human.oSelected.OrderBy(e => e.GetInstanceID()));

			// End (the settlement key), seen from away: the settlement is selected and the camera centres on it.
			BaseEntity settlement = s.Entities(s.Human).Single(e => e.BuildingEntityType == BuildingEntityType.ET_Settlement);
			GameCamera.Instance.InstantFocusOnTargetLocation(home + new Vector3(40, 0, 40));
			Engine.Step(2);
			InputSim.Tap(KeyCode.End);
			Engine.Step(2);
			Assert.Equal(new[] { settlement }, s.Human.oSelected.ToArray());
			Assert.True(FlatDistance(GameCamera.Instance.GetTargetPositionWithoutZoom(), settlement.GetCenterPosition()) < 1f, "the camera is not on the settlement");
		}
	}

	[Fact]
	public void CtrlF1StoresTheCameraLocationAndF1JumpsBack()
	{
		using (var s = new SkirmishSession())
		{
			Vector3 home = s.Human.oSpawnpoint.transform.position;
			Assert.True(FlatDistance(GameCamera.Instance.GetTargetPositionWithoutZoom(), home) < 1f);
			CtrlTap(KeyCode.F1);

			GameCamera.Instance.InstantFocusOnTargetLocation(home + new Vector3(40, 0, 40));
			Engine.Step(2);
			Assert.True(FlatDistance(GameCamera.Instance.GetTargetPositionWithoutZoom(), home) > 10f);
			InputSim.Tap(KeyCode.F1);
			Engine.Step(2);
			Assert.True(FlatDistance(GameCamera.Instance.GetTargetPositionWithoutZoom(), home) < 1f, "F1 did not jump back to the base");
		}
	}
}
