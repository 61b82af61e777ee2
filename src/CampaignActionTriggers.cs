/*
 * Campaign scene scripts that act when called. Most derive from CampaignActionTrigger and put
 * their effect in ExecuteAction, which other triggers such as DelayTrigger can invoke. Between
 * them they toggle objects, play animations, start or stop dialogs, activate objectives, spawn
 * waves of AI units, check build orders for achievements, swap spawned entities for another type,
 * set construction abilities' campaign flags, and destroy entities or objects.
 * CampaignUnitSpawnerTrigger is the only one with an Update loop: ExecuteAction switches it on and
 * off, and Update drives its timer and spawning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Turns every GameObject in targets on or off together; targets must be assigned, since both loops
/// read it without a null check.
/// </summary>
public class ActivationScript : MonoBehaviour
{
    public List<GameObject> targets;

    public void Activate()
    {
        foreach (GameObject target in targets)
        {
            target.SetActive(true);
        }
    }

    public void Deactivate()
    {
        foreach (GameObject target in targets)
        {
            target.SetActive(false);
        }
    }
}

public class AnimationTrigger : MonoBehaviour
{
    /// <summary>
    /// Animator on this same GameObject, cached in Awake; Animate plays animName on it, while Stop
    /// plays the Idle state on the separate animToStop.
    /// </summary>
    private Animator anim;
    public string animName;
    public Animator animToStop;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void Animate()
    {
        anim.Play(animName);
    }

    public void Stop()
    {
        animToStop.Play("Idle");
    }
}

public class ActivateDialogTrigger : CampaignActionTrigger
{
    public List<CampaignDialog> DialogItems = new List<CampaignDialog>();

    public override void ExecuteAction()
    {
        foreach (CampaignDialog item in DialogItems)
            item.TriggerDialog();
    }
}

[Serializable]
public class ActivateObjectiveTrigger : CampaignActionTrigger
{
    [SerializeField]
    public List<CampaignObjective> ObjectiveItems = new List<CampaignObjective>();

    public override void ExecuteAction()
    {
        foreach (CampaignObjective item in ObjectiveItems)
            item.SetObjectiveStateActive();
    }
}

/// <summary>
/// Spawns waves of UnitToSpawn for an AI-controlled owner and sends them along one of TargetPaths.
/// Initialize removes the component when the owner has no AIPlayer, and GetOwner removes it when
/// the owner is the local player.
/// </summary>
public class CampaignUnitSpawnerTrigger : CampaignActionTrigger
{
    /// <summary>
    /// Shared by all instances; entries are added in Initialize and removed in OnDestroy, and
    /// ResetAll also prunes destroyed ones.
    /// </summary>
    private static List<CampaignUnitSpawnerTrigger> _allTriggers = new List<CampaignUnitSpawnerTrigger>();

    private int _amountUnitsSpawned;
    private float _currentSpawnInterval;

    public int ownerControllerID;
    public int MinAmount;
    public int MaxAmount;

    public bool IsLimited;
    public bool DeleteUnitsOnDisable;
    /// <summary>
    /// StartWait is seconds of running time before the first wave; SpawnTimeMin and SpawnTimeMax
    /// bound the random gap between waves.
    /// </summary>
    public float StartWait, SpawnTimeMin, SpawnTimeMax;
    private float _spawnTimer;

    [Serializable]
    public struct Path
    {
        public List<Transform> wayPoints;
    }

    public Path[] TargetPaths;
    /// <summary>
    /// Should the units spawned move to the enemy base or attack move around the map?
    /// </summary>
    public bool IsAttackMove;
    public Entity_Unit UnitToSpawn;

    private bool _pastDelay;
    private bool _running;
    private System.Random rnd = new System.Random();
    /// <summary>
    /// Units from all waves, used to delete them on stop and, when IsLimited, to hold back the next
    /// wave until every one is gone.
    /// </summary>
    private List<BaseEntity> _spawnedUnits = new List<BaseEntity>();
    private WaitForSeconds _waiter;
    private bool _initialized;

    /// <summary>
    /// Used for editor stuff
    /// </summary>
    public static void ResetAll() {
        // Iterates forward and steps i back after each removal so the entry that slides into the
        // freed slot is not skipped.
        for (int i = 0; i < _allTriggers.Count; i++) {
            if (!_allTriggers[i]) {
                _allTriggers.RemoveAt(i);
                i--;
                continue;
            }
            _allTriggers[i].ResetTrigger();
        }
    }

    private void ResetTrigger() {
        // Clearing _initialized makes the next Update look up the owner and run Initialize again.
        _initialized = false;
        _waiter = null;
        _running = false;
        _spawnTimer = 0f;
        _spawnedUnits.Clear();
    }

    private void OnDestroy() {
        if (_allTriggers.Contains(this)) {
            _allTriggers.Remove(this);
        }
    }

    public override void ExecuteAction()
    {
        // Each call flips the spawner between running and stopped, so an even number of calls
        // leaves it as it was.
        _running = !_running;
        if (!_running && DeleteUnitsOnDisable) {
            // Walks backwards so RemoveAt does not shift entries still to be visited; entries
            // already destroyed are just dropped, the rest are cleaned up first.
            for (int i = _spawnedUnits.Count - 1; i >= 0; i--) {
                if (_spawnedUnits[i] == null) {
                    _spawnedUnits.RemoveAt(i);
                    continue;
                }
                _spawnedUnits[i].CleanupEntity(null, true);
                _spawnedUnits.RemoveAt(i);
            }
        }
    }

    private float GetRandomSpawnInterval()
    {
        // Uniform in [SpawnTimeMin, SpawnTimeMax): with 10 and 20 and a draw of 0.25, the interval
        // is 10 + 0.25 * 10 = 12.5 seconds.
        var range = SpawnTimeMax - SpawnTimeMin;
        var rand = (float)rnd.NextDouble();
        return SpawnTimeMin + (rand * range);
    }

    /// <summary>
    /// Object will be destroyed if not an AIPlayer, so make sure anything that shouldn't be touched is happening here,
    /// and that everythign that can only happen after we're sure this trigger is for an AIPlayer (The Initialized bool)
    /// is inside of the _initialized bool check
    /// </summary>
    private void Initialize() {

        // Runs only after Update has found an owner. With no AIPlayer the component removes
        // itself; without a PlayerManager it leaves _initialized false, so Update retries each
        // frame.
        var player = GetOwner();
        var ai = player.GetComponent<AIPlayer>();
        if (!ai) {
            Destroy(this);
            return;
        }

        // Gap between units within one wave, created once and reused by SpawnUnits.
        _waiter = new WaitForSeconds(1.5f);

        if (ai.PlayerManager == null)
            return;

        _initialized = true;

        if (!_allTriggers.Contains(this)) {
            _allTriggers.Add(this);
        }
    }

    private void Update()
    {
        // Until initialized, frames with no matching owner do nothing; once an owner exists, the
        // rest of Update runs in the same frame even if Initialize returned early.
        if (!_initialized) {
            if (!GetOwner())
                return;

            Initialize();
        }

        if (_running)
        {
            // Time only accumulates while running, so stopped time counts toward neither StartWait
            // nor the spawn interval.
            _spawnTimer += Time.deltaTime;
        }

        // The start delay is passed once: the timer is reset and _pastDelay stays true, and since
        // _currentSpawnInterval begins at zero the first wave spawns in this same frame. Example:
        // StartWait 5 gives a first wave just after 5 seconds of running.
        if (_spawnTimer > this.StartWait && !_pastDelay)
        {
            _spawnTimer = 0f;
            _pastDelay = true;
        }

        if (_running && _pastDelay)
        {
            if (_spawnTimer >= this._currentSpawnInterval)
            {
                Spawn();
            }
        }
    }

    private void Spawn()
    {
        // The timer reset and the new interval happen even when a limited wave is held back, so
        // the next check waits a full interval.
        _spawnTimer = 0f;
        _currentSpawnInterval = this.GetRandomSpawnInterval();

        // The upper bound is exclusive: MinAmount 2 and MaxAmount 5 give 2, 3 or 4 units; equal
        // bounds give exactly MinAmount, and MinAmount above MaxAmount makes Random.Next throw.
        int amount = rnd.Next(this.MinAmount, this.MaxAmount);

        if (this.IsLimited)
        {
            for (int i = _spawnedUnits.Count - 1; i >= 0; i--) {
                if (_spawnedUnits[i] == null) {
                    _spawnedUnits.RemoveAt(i);
                }
            }

            if (_spawnedUnits.Count == 0)
                StartCoroutine(this.SpawnUnits(amount, this.UnitToSpawn));
        }
        else
        {
            StartCoroutine(this.SpawnUnits(amount, this.UnitToSpawn));
        }
       
    }

    /// <summary>
    /// Coroutine for one wave: all its units take the same randomly chosen path and appear at this
    /// trigger's position one after another.
    /// </summary>
    private IEnumerator SpawnUnits(int amount, Entity_Unit unit)
    {
        Debug.LogWarning("Spawning " + amount + " units from campaign spawner");

        if (!unit)
            yield break;

        _amountUnitsSpawned = 0;

        // TargetPaths must hold at least one path for this index to be valid.
        Path path = this.TargetPaths[rnd.Next(this.TargetPaths.Length)];

        WarpartyPlayer owner = this.GetOwner();
        if (!owner) {
            // Losing the owner clears _initialized so Update goes back to looking for the owner.
            _initialized = false;
            yield break;
        }

        List<EntityAiBehaviour> spawned = new List<EntityAiBehaviour>();

        for (int i = 0; i < amount; i++)
        {
            // Stopping the spawner ends the wave early; units already made stay unless
            // DeleteUnitsOnDisable removed them.
            if (!_running)
                yield break;
            if (!unit || !owner)
                continue;

            Entity_Unit newEntity = null;
            newEntity = Utility.CreateEntity<Entity_Unit>(this.transform.position, Quaternion.identity, unit, owner, null, true, true);
            if (newEntity != null) {
                // Units are recorded before the AI check, so they count toward IsLimited and
                // deletion.
                _spawnedUnits.Add(newEntity);
                _amountUnitsSpawned++;
            }

            if (newEntity == null)
                continue;

            var ai = newEntity.GetComponent<EntityAiBehaviour>();

            if (!ai) {
                Destroy(newEntity);
                continue;
            }

            // Each waypoint is sent as a separate command in list order, with IsAttackMove passed
            // for every leg.
            foreach (var wayPoint in path.wayPoints)
            {
                ai.HandleWayPointClickCommand(wayPoint.position, null, this.IsAttackMove, false, false, null);                    
            }

            spawned.Add(ai);

            // Waits after each unit that got an AI, so a wave of 4 takes about 4.5 seconds from
            // first to last.
            yield return this._waiter;
        }
    }

    private WarpartyPlayer GetOwner()
    {
        // Returns the first game player whose controller ID matches, or null. If that is the local
        // player the component is scheduled for removal, but the player is still returned, so
        // callers in the same frame carry on.
        foreach (WarpartyPlayer player in WarpartyPlayer.AllGamePlayers)
        {
            if (player.playerControllerId == ownerControllerID)
            {
                if (player == WarpartyPlayer.Local)
                    Destroy(this);
                return player;
            }
        }
        return null;
    }

    IEnumerator FreeAttackSecondsDelay(float delay, List<EntityAiBehaviour> units) {
        yield return new WaitForSeconds(delay);
        foreach (var unit in units) {
            unit.LockAttackSequence = false;
        }
    }

}

/// <summary>
/// Unlocks achievementToComplete when the local player's build order passes both checks.
/// canComplete latches: once a check fails, every later call returns at once.
/// </summary>
public class CompleteAchievementTrigger : CampaignActionTrigger
{
    public AchievementManager.AchievementId achievementToComplete;
    public List<UnitEntityType> cantTrainUnits = new List<UnitEntityType>();

    [Serializable]
    public class MustTrainUnit
    {
        public UnitEntityType unitType;
        public int count;
    }

    public List<MustTrainUnit> mustTrainUnits = new List<MustTrainUnit>();
    public bool canComplete = true;

    public override void ExecuteAction()
    {
        if (!canComplete) {
            return;
        }

        if (cantTrainUnits.Count > 0) {
            // Without a local player the call returns without changing canComplete, so a later
            // call can still succeed.
            if (!WarpartyPlayer.Local)
                return;

            foreach (var entry in WarpartyPlayer.Local.BuildOrder) {
                // Entries at 10 seconds or earlier are ignored, so only later trainings of a
                // listed type fail the achievement.
                if (cantTrainUnits.Any(x => entry.seconds > 10 && (x == entry.unitType))) {
                    canComplete = false;
                    return;
                }
            }
        }

        if (mustTrainUnits.Count > 0) {
            if (!WarpartyPlayer.Local)
                return;

            foreach (var entry in WarpartyPlayer.Local.BuildOrder) {
                for (int i = 0; i < mustTrainUnits.Count; i++) {
                    if (entry.unitType == mustTrainUnits[i].unitType) {
                        // Decrements the stored counts themselves, so each call subtracts from
                        // what earlier calls left. Example: count 3 with two matching entries
                        // leaves 1, and the achievement fails.
                        mustTrainUnits[i].count--;
                    }
                }
            }
            if (mustTrainUnits.Any(x => x.count > 0)) {
                canComplete = false;
                return;
            }
        }
        AchievementManager.Instance.UnlockAchievement(this.achievementToComplete);
    }

}

/// <summary>
/// Replaces entities made by the listed spawners with EntityToReplaceWith at the same position and
/// rotation, then cleans the originals up.
/// </summary>
public class ConvertTrigger : CampaignActionTrigger
{

    /// <summary>
    /// Entity to spawn that replaces the entities in the below fields
    /// </summary>
    public BaseEntity EntityToReplaceWith;

	public bool LocalPlayerIsOwner;

	public List<SpawnUnitsTrigger> TriggerSpawnedToReplace = new List<SpawnUnitsTrigger>();
	public List<MapEntitySpawner> MapSpawnedToReplace = new List<MapEntitySpawner>();

	/// <summary>
	/// Player ID of the player spawning the entity
	/// Negative value is a NULL condition
	/// </summary>
	public int NewOwnerID = -1;


	public override void ExecuteAction ()
	{
		for(int i = TriggerSpawnedToReplace.Count-1; i >= 0; i--)
		{
            if(TriggerSpawnedToReplace[i].oSpawnedEntity)
            {
                    // Here a positive NewOwnerID is used only when LocalPlayerIsOwner is false;
                    // with it set, the local player gets the replacement. With neither, no
                    // replacement is made but the original is still removed.
                    if (NewOwnerID > 0 && !LocalPlayerIsOwner)
	                {
		                // One replacement per player in WarpartyPlayer.All whose controller ID
		                // matches.
		                foreach (WarpartyPlayer warpartyPlayer in WarpartyPlayer.All)
		                {
		                    if (warpartyPlayer.playerControllerId == NewOwnerID)
		                    {
		                        Utility.CreateEntity<BaseEntity>(TriggerSpawnedToReplace[i].oSpawnedEntity.transform.position,
                                                                        TriggerSpawnedToReplace[i].oSpawnedEntity.transform.rotation,
                                                                        EntityToReplaceWith,
                                                                        warpartyPlayer, null, true, true);                               
		                    }
		                }
	                }
	                else if (LocalPlayerIsOwner)
	                {
		                Utility.CreateEntity<BaseEntity>(TriggerSpawnedToReplace[i].oSpawnedEntity.transform.position,
                                                                        TriggerSpawnedToReplace[i].oSpawnedEntity.transform.rotation,
                                                                        EntityToReplaceWith,
                                                                        WarpartyPlayer.Local, null, true, true);
	                }
	                TriggerSpawnedToReplace[i].oSpawnedEntity.CleanupEntity(null, false);
            }
		}

		for(int i = MapSpawnedToReplace.Count-1; i >= 0; i--)
		{
            if(MapSpawnedToReplace[i].oSpawnedEntity)
            {
                // Unlike the loop above, a positive NewOwnerID takes precedence over
                // LocalPlayerIsOwner here; zero or negative IDs fall through to
                // LocalPlayerIsOwner.
                if (NewOwnerID > 0)
                {
                    foreach (WarpartyPlayer warpartyPlayer in WarpartyPlayer.All)
                    {
                        if (warpartyPlayer.playerControllerId == NewOwnerID)
                        {
                            Utility.CreateEntity<BaseEntity>(MapSpawnedToReplace[i].oSpawnedEntity.transform.position,
                                                                        MapSpawnedToReplace[i].oSpawnedEntity.transform.rotation,
                                                                        EntityToReplaceWith,
                                                                        warpartyPlayer, null, true, true);
                        }
                    }
                }
                else if (LocalPlayerIsOwner)
                {
                    Utility.CreateEntity<BaseEntity>(MapSpawnedToReplace[i].oSpawnedEntity.transform.position,
                                                                        MapSpawnedToReplace[i].oSpawnedEntity.transform.rotation,
                                                                        EntityToReplaceWith,
                                                                        WarpartyPlayer.Local, null, true, true);
                }
                MapSpawnedToReplace[i].oSpawnedEntity.CleanupEntity(null, false);
            }
		}
	}
}


public class DeactivateDialogTrigger : CampaignActionTrigger
{
    public List<CampaignDialog> DialogItems = new List<CampaignDialog>();

    public override void ExecuteAction()
    {
        foreach (CampaignDialog item in DialogItems)
            item.InstantStop();
    }
}
public class DefeatPlayerTrigger : CampaignActionTrigger
{
    public int controllerIdToDefeat;
    public override void ExecuteAction()
    {
        Debug.Log("test");
        foreach (WarpartyPlayer warpartyPlayer in WarpartyPlayer.AllGamePlayers)
        {
            Debug.Log("TT :: " + warpartyPlayer.playerControllerId);
            // Every game player with a matching controller ID is defeated; no match means no
            // effect.
            if (warpartyPlayer.playerControllerId == controllerIdToDefeat)
            {
                warpartyPlayer.MarkThisPlayerDefeated();
            }
        }
    }
}
/// <summary>
/// Runs ActionTrigger after delayInSeconds; each call starts its own wait, so repeated calls run
/// the target once per call.
/// </summary>
public class DelayTrigger : CampaignActionTrigger
{
    public int delayInSeconds;
    public CampaignActionTrigger ActionTrigger;

    public override void ExecuteAction()
    {
        if (this.ActionTrigger != null)
        {
            this.StartCoroutine(this.Delay());
        }
	}
	
    IEnumerator Delay()
    {
        yield return new WaitForSeconds(this.delayInSeconds);

        // Checked again because the target may have been destroyed during the wait. The wait is a
        // coroutine on this component, so destroying it or deactivating its GameObject cancels the
        // pending action.
        if (this.ActionTrigger != null)
        {
            this.ActionTrigger.ExecuteAction();
        }
    }
}

public class DelistConstructionAbilityTrigger : CampaignActionTrigger
{
    /// <summary>
    /// As enabled, force-enabled and listed flags: CA_ENABLED sets true, false, true;
    /// CA_FORCE_ENABLED true, true, true; CA_DISABLED false, false, true; CA_DELISTED false, false,
    /// false.
    /// </summary>
    public enum ConstructionAbilityCampaignState
    {
		CA_ENABLED = 0,
		CA_FORCE_ENABLED = 1,
        CA_DISABLED = 2,
        CA_DELISTED = 3
    }

    [Serializable]
    public class CampaignConstructionAbilityToggle
    {
        public BaseConstructionAbility Ability;
        public ConstructionAbilityCampaignState State;
    }

    [Header("Buildings")]
	public List<CampaignConstructionAbilityToggle> Buildings;
    [Header("Units")]
	public List<CampaignConstructionAbilityToggle> Units;
    [Header("Upgrades")]
	public List<CampaignConstructionAbilityToggle> Upgrades;

	public override void ExecuteAction ()
	{
		// Buildings, Units and Upgrades use the same mapping, and values outside the enum get the
		// CA_ENABLED flags through default. Every entry needs an Ability, since it is written
		// without a null check.
		foreach(CampaignConstructionAbilityToggle building in Buildings)
		{
			switch(building.State)
			{
				case(ConstructionAbilityCampaignState.CA_ENABLED):
				{
					building.Ability.IsCampaignEnabled = true;
					building.Ability.IsCampaignForceEnabled = false;
					building.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_FORCE_ENABLED):
				{
					building.Ability.IsCampaignEnabled = true;
					building.Ability.IsCampaignForceEnabled = true;
					building.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DISABLED):
				{
					building.Ability.IsCampaignEnabled = false;
					building.Ability.IsCampaignForceEnabled = false;
					building.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DELISTED):
				{
					building.Ability.IsCampaignEnabled = false;
					building.Ability.IsCampaignForceEnabled = false;
					building.Ability.IsCampaignListed = false;
					break;				
				}
				default:
				{
					building.Ability.IsCampaignEnabled = true;
					building.Ability.IsCampaignForceEnabled = false;
					building.Ability.IsCampaignListed = true;
					break;
                }
			}
		}
		foreach(CampaignConstructionAbilityToggle unit in Units)
		{		
			switch(unit.State)
			{
				case(ConstructionAbilityCampaignState.CA_ENABLED):
				{
					unit.Ability.IsCampaignEnabled = true;
					unit.Ability.IsCampaignForceEnabled = false;
					unit.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_FORCE_ENABLED):
				{
					unit.Ability.IsCampaignEnabled = true;
					unit.Ability.IsCampaignForceEnabled = true;
					unit.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DISABLED):
				{
					unit.Ability.IsCampaignEnabled = false;
					unit.Ability.IsCampaignForceEnabled = false;
					unit.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DELISTED):
				{
					unit.Ability.IsCampaignEnabled = false;
					unit.Ability.IsCampaignForceEnabled = false;
					unit.Ability.IsCampaignListed = false;
					break;				
				}
				default:
				{
					unit.Ability.IsCampaignEnabled = true;
					unit.Ability.IsCampaignForceEnabled = false;
					unit.Ability.IsCampaignListed = true;
					break;
                }
			}
		}
		foreach(CampaignConstructionAbilityToggle upgrade in Upgrades)
		{		
			switch(upgrade.State)
			{
				case(ConstructionAbilityCampaignState.CA_ENABLED):
				{
					upgrade.Ability.IsCampaignEnabled = true;
					upgrade.Ability.IsCampaignForceEnabled = false;
					upgrade.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_FORCE_ENABLED):
				{
					upgrade.Ability.IsCampaignEnabled = true;
					upgrade.Ability.IsCampaignForceEnabled = true;
					upgrade.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DISABLED):
				{
					upgrade.Ability.IsCampaignEnabled = false;
					upgrade.Ability.IsCampaignForceEnabled = false;
					upgrade.Ability.IsCampaignListed = true;
					break;				
				}
				case(ConstructionAbilityCampaignState.CA_DELISTED):
				{
					upgrade.Ability.IsCampaignEnabled = false;
					upgrade.Ability.IsCampaignForceEnabled = false;
					upgrade.Ability.IsCampaignListed = false;
					break;				
				}
				default:
				{
					upgrade.Ability.IsCampaignEnabled = true;
					upgrade.Ability.IsCampaignForceEnabled = false;
					upgrade.Ability.IsCampaignListed = true;
					break;
                }
			}
		}	
	}
}

/// <summary>
/// Cleans up the listed spawners' entities, destroys objects at once or after delayedDestroyTime,
/// and plays particle systems, in that order.
/// </summary>
public class DestroyEntityTrigger : CampaignActionTrigger
{
    public float delayedDestroyTime;
    public List<SpawnUnitsTrigger> TriggerSpawnedToCleanUp = new List<SpawnUnitsTrigger>();
    public List<MapEntitySpawner> MapSpawnedToCleanUp = new List<MapEntitySpawner>();

    public List<GameObject> ObjectsToDestroy = new List<GameObject>();
    public List<GameObject> ObjectsToDelayDestroy = new List<GameObject>();

    public List<ParticleSystem> ParticleToPlay = new List<ParticleSystem>();
    public override void ExecuteAction()
    {
        for (int i = TriggerSpawnedToCleanUp.Count - 1; i >= 0; i--)
        {
            if (TriggerSpawnedToCleanUp[i].oSpawnedEntity)
            {
                TriggerSpawnedToCleanUp[i].oSpawnedEntity.CleanupEntity(null, false);
            }
        }
        for (int i = MapSpawnedToCleanUp.Count - 1; i >= 0; i--)
        {
            if (MapSpawnedToCleanUp[i].oSpawnedEntity)
            {
                MapSpawnedToCleanUp[i].oSpawnedEntity.CleanupEntity(null, false);
            }
        }

        for (int i = ObjectsToDestroy.Count - 1; i >= 0; i--)
        {
            if (ObjectsToDestroy[i])
            {
                Destroy(ObjectsToDestroy[i]);
            }
        }

        for (int i = ObjectsToDelayDestroy.Count - 1; i >= 0; i--)
        {
            if (ObjectsToDelayDestroy[i])
            {
                // Each object gets its own coroutine with the same delay; they run on this
                // component, so destroying it or deactivating its GameObject first leaves those
                // objects in place.
                StartCoroutine(lateDestroy(ObjectsToDelayDestroy[i]));
            }
        }

        for (int i = ParticleToPlay.Count - 1; i >= 0; i--)
        {
            // Entries here are used without a check, so each must be assigned.
            ParticleToPlay[i].Play();
        }
    }

    private IEnumerator lateDestroy(GameObject gameObj)
    {
        yield return new WaitForSeconds(delayedDestroyTime);
        Destroy(gameObj);
    }
}
