/*
 * Narrows the local player's vision in a campaign level and thins the sandstorm particles as that
 * player holds more of the shrines made by shrineSpawners. Awake keeps a single instance in the
 * static Instance, collects shrines now or as they spawn, and subscribes to the static capture and
 * loss events; OnDestroy unsubscribes. GetCurrentVisionRange is read on demand. A capture by the
 * local player, or a loss from that player, refreshes entity apertures and particle alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SandStorm : MonoBehaviour
{
	[SerializeField]
	private float reducedVisionRange = 0.25f;

	public static SandStorm Instance;

	public MapEntitySpawner[] shrineSpawners;

	private List<ShrineCaptureLogic> _shrines = new List<ShrineCaptureLogic>();

	private ParticleSystem particleSystemSandStorm;

	private float startingParticleAlpha;

	private List<CompleteAchievementTrigger> _achievementTriggers;

	private void Awake()
	{
		// A second sandstorm destroys itself before registering anything, so the first one stays
		// as Instance.
		if ((bool)(UnityEngine.Object)Instance)
		{
			Debug.LogError("Oh boy, multiple sandstorms in the level, not good!");
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		if (!GameState.campaignMode)
		{
			Debug.LogWarning("Sandstorm in non campaign level, auto destroying");
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Instance = this;
		ShrineCaptureLogic.NotifyWhenShrineIsCaptured.AddListener(ShrineCaptured);
		ShrineCaptureLogic.NotifyWhenShrineIsLost.AddListener(ShrineLost);
		MapEntitySpawner[] spawners = shrineSpawners;
		for (int i = 0; i < spawners.Length; i++)
		{
			MapEntitySpawner mSpawner = spawners[i];
			// Shrines that have already spawned are taken now. The rest are added by the spawner's
			// onSpawn callback, so _shrines can grow after Awake.
			if ((bool)(UnityEngine.Object)mSpawner.oSpawnedEntity)
			{
				ShrineCaptureLogic shrine = mSpawner.oSpawnedEntity.GetComponent<ShrineCaptureLogic>();
				_shrines.Add(shrine);
			}
			else
			{
				mSpawner.onSpawn += delegate(BaseEntity x)
				{
					ShrineCaptureLogic spawnedShrine = x.GetComponent<ShrineCaptureLogic>();
					_shrines.Add(spawnedShrine);
				};
			}
		}
		particleSystemSandStorm = GetComponent<ParticleSystem>();
		// Baseline opacity kept for UpdateVision, which scales alpha down from it.
		startingParticleAlpha = particleSystemSandStorm.main.startColor.color.a;
		_achievementTriggers = Enumerable.ToList<CompleteAchievementTrigger>((IEnumerable<CompleteAchievementTrigger>)UnityEngine.Object.FindObjectsOfType<CompleteAchievementTrigger>());
	}

	public float GetCurrentVisionRange()
	{
		if (!(bool)(UnityEngine.Object)WarpartyPlayer.Local)
		{
			// Without a local player, vision is not reduced.
			return 1f;
		}
		int ownedShrineCount = Enumerable.Count<ShrineCaptureLogic>((IEnumerable<ShrineCaptureLogic>)_shrines, (Func<ShrineCaptureLogic, bool>)((ShrineCaptureLogic shrine) => (UnityEngine.Object)shrine.CurrentOwner == (UnityEngine.Object)WarpartyPlayer.Local));
		float visionRangeSpan = 1f - reducedVisionRange;
		// Vision scales linearly from reducedVisionRange to 1. For example, with 0.25 and one of
		// four shrines owned: 0.25 + 1/4 × 0.75 = 0.4375. With no shrines collected the reduced
		// range is returned.
		if (_shrines.Count == 0)
		{
			return reducedVisionRange;
		}
		return reducedVisionRange + (float)ownedShrineCount / (float)_shrines.Count * visionRangeSpan;
	}

	private void OnDestroy()
	{
		ShrineCaptureLogic.NotifyWhenShrineIsCaptured.RemoveListener(ShrineCaptured);
		ShrineCaptureLogic.NotifyWhenShrineIsLost.RemoveListener(ShrineLost);
	}

	private void ShrineCaptured(ShrineCaptureLogic shrine, WarpartyPlayer p)
	{
		// Only captures by the local player change vision. Each such capture also blocks
		// completion of live MIKA_MISSION_3_ACHIEVEMENT triggers.
		if (p == WarpartyPlayer.Local)
		{
			UpdateVision();
			foreach (CompleteAchievementTrigger achievementTrigger in _achievementTriggers)
			{
				if ((bool)(UnityEngine.Object)achievementTrigger && achievementTrigger.achievementToComplete == AchievementManager.AchievementId.MIKA_MISSION_3_ACHIEVEMENT)
				{
					achievementTrigger.canComplete = false;
				}
			}
		}
	}

	private void ShrineLost(ShrineCaptureLogic shrine, WarpartyPlayer p)
	{
		// Compares the shrine's previous owner id with the local player's controller id, so only
		// losses from the local player refresh vision.
		if (shrine.PreviousPlayerID == WarpartyPlayer.Local.playerControllerId)
		{
			UpdateVision();
		}
	}

	private void UpdateVision()
	{
		if (!(bool)(UnityEngine.Object)WarpartyPlayer.Local)
		{
			return;
		}
		List<BaseEntity> playerEntities = LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local);
		foreach (BaseEntity item in playerEntities)
		{
			// Each entity refreshes its aperture planes so the value now returned by
			// GetCurrentVisionRange takes effect.
			item.RefreshAperturePlanes();
		}
		int ownedShrineCount = Enumerable.Count<ShrineCaptureLogic>((IEnumerable<ShrineCaptureLogic>)_shrines, (Func<ShrineCaptureLogic, bool>)((ShrineCaptureLogic shrine) => (UnityEngine.Object)shrine.CurrentOwner == (UnityEngine.Object)WarpartyPlayer.Local));
		float ownedFraction = (float)ownedShrineCount / (float)_shrines.Count;
		// Alpha falls linearly to zero as more shrines are owned. Example: starting alpha 0.8 with
		// two of four owned gives 0.8 − 0.5 × 0.8 = 0.4; owning all gives 0.
		float alpha = startingParticleAlpha - ownedFraction * startingParticleAlpha;
		ParticleSystem.MainModule main = particleSystemSandStorm.main;
		Color color = main.startColor.color;
		// Only alpha changes; red, green and blue are copied from the current start color.
		main.startColor = new Color(color.r, main.startColor.color.g, main.startColor.color.b, alpha);
	}
}
