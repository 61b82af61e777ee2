/*
 * Spawns units at this trigger, once per execution or in a timed loop. With UseTimer,
 * ExecuteAction toggles the SpawnUnits coroutine, which spawns every TimeBetweenSpawns seconds
 * and, with UseLimit, keeps at most MaxUnitsAlive tracked units alive. SpawnUnit picks a point,
 * creates the entity with the owner from GetOwner, optionally orders it to MoveToTarget and, in
 * campaign mode on hard difficulties, raises health and damage of ownerless or AI-owned units. The
 * latest created entity is exposed through oSpawnedEntity, which MoveUnitTrigger and
 * TeleportUnitTrigger read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Rewired;

/// <summary>
/// Allows a trigger to spawn units as an action when triggered.
/// </summary>
public class SpawnUnitsTrigger : CampaignActionTrigger
{
    /// <summary>
    /// Compared only by GetOwner here; it is a separate enum from the
    /// MapEntitySpawner.EOwnerAssignType used by GiveVisionTrigger.
    /// </summary>
    [System.Serializable]
    public enum EOwnerAssignType
    {
        OAT_NoOwner,
        OAT_PlayerOwner
    }


    //Misc trigger variables
    protected Entity_Unit m_oSpawnedUnit = null;
    protected BaseEntity m_oSpawnedEntity = null;

    // Base settings
    [Header("Base Settings")]
    public GameObject oObjecttoSpawn = null;

    // Spawning variables
    [Header("Spawn settings")]
    public bool isEnabled = false;
    public EOwnerAssignType eOwnerAssignMethod = EOwnerAssignType.OAT_NoOwner;
    /// <summary>
    /// Used only with OAT_PlayerOwner; the first game player whose playerControllerId matches
    /// becomes the owner.
    /// </summary>
    public int OwnerControllerId = -1;

    public bool UseTimer = false;
    public float TimeBetweenSpawns = 0;

    public bool UseLimit = false;
    /// <summary>
    /// Counted only in the timed loop; when UseTimer is off, UseLimit changes just the spawn
    /// location, and a limit of 0 never spawns in the loop.
    /// </summary>
    public int MaxUnitsAlive = 0;

    public bool MoveOnSpawn = false;
    public bool AttackMove = false;
    public bool PatrolMove = false;

    public Transform MoveToTarget = null;

    List<BaseEntity> SpawnedUnits = new List<BaseEntity>();
    /// <summary>
    /// Kept so a second execution can stop the running loop.
    /// </summary>
    private Coroutine m_oSpawnRoutine = null;

    // Tripwire settings
    [Header("Tripwire settings")]
    public LevelAction levelActionOnEntityDeath = null;
    public LevelAction levelActionOnEntityDespawn = null;
    public LevelAction levelActionEachEntitySpawn = null;
    public LevelAction levelActionEntityTakeDamage = null;

    // Debug Logging
    [Header("Debug Settings")]
    public bool bEnableDebugLogs = false;
    protected Vector3 vActualSpawnpoint = new Vector3();

    //Used for how we change the AI difficulty based on them
    public List<ThreshHoldAction> aHealthThreshholdActions = new List<ThreshHoldAction>();

    public Entity_Unit oSpawnedUnit { get { return m_oSpawnedUnit; } protected set { m_oSpawnedUnit = value; } }
    /// <summary>
    /// Set only on the CreateEntity path, so an object spawned through PUNInstantiate leaves it
    /// holding the previous entity.
    /// </summary>
    public BaseEntity oSpawnedEntity { get { return m_oSpawnedEntity; } protected set { m_oSpawnedEntity = value; } }

    public Entity_Unit TriggeringUnit { get; protected set; }
    public Component TriggeringComponent { get { return this; } }

    public SpawnUnitsTrigger() { }

    /// <summary>
    /// Also runnable from the component's inspector context menu.
    /// </summary>
    [ContextMenu("Execute Action")]
    public override void ExecuteAction()
    {
        if (UseTimer)
        {
            // With the timer, executions alternate: the first starts the loop, the next stops it.
            if (!isEnabled)
            { 
                isEnabled = true; 
                m_oSpawnRoutine = StartCoroutine(SpawnUnits()); 
            }
            else
            {
                isEnabled = false;
                // isEnabled is already false here, and the running spawn loop is stopped now.
                if (m_oSpawnRoutine != null)
                    StopCoroutine(m_oSpawnRoutine);
                m_oSpawnRoutine = null;
            }
        }
        else
        {
            SpawnUnit();
        }
    }

    //These are only used if timer-based spawning is enabled
    IEnumerator SpawnUnits()
    {
        // isEnabled is checked once per pass, after each wait.
        while (isEnabled)
        {
            if (UseLimit)
            {
                //Cleanup our list from any dead units in it
                for (int i = SpawnedUnits.Count - 1; i >= 0; i--)
                {
                    // Destroyed Unity objects compare equal to null, so dead units drop out before
                    // counting.
                    if (SpawnedUnits[i] == null)
                    {
                        SpawnedUnits.RemoveAt(i);
                    }
                }

                //Spawn the units
                if (MaxUnitsAlive > SpawnedUnits.Count)
                {
                    // Example: MaxUnitsAlive 3 with two live units spawns one; with three, the
                    // pass only waits.
                    BaseEntity unit = SpawnUnit();

                    // SpawnUnit returns null when the instantiated object has no BaseEntity, so
                    // such objects never count toward the limit.
                    if (unit)
                    {
                        SpawnedUnits.Add(unit);
                    }
                }
            }
            else
                SpawnUnit();

            //Wait for our time to spawn again
            yield return new WaitForSeconds(TimeBetweenSpawns);
        }
    }

    public Vector3 GetSpawnLocation()
    {
        // The int overload gives whole degrees from 0 to 359.
        float angle = Random.Range(0, 360);

        Vector3 spawnPos = transform.position;

        int spawnDistance = 5;

        // Places the point 5 units from the trigger on the XZ plane; e.g. angle 90 gives x + 5 and
        // z unchanged.
        spawnPos.x += spawnDistance * Mathf.Sin(angle * Mathf.Deg2Rad);
        spawnPos.z += spawnDistance * Mathf.Cos(angle * Mathf.Deg2Rad);

        Vector3 newPos;
        // The snapped point from the out parameter is returned whatever the call reports.
        Utility.IsPointOnNavmesh(spawnPos, out newPos);

        return newPos;
    }

    // Function to spawn a unit
    BaseEntity SpawnUnit()
    {
        // Calculate spawnpoint
        Ray ray = new Ray(transform.position, Vector3.down);
        // Without UseLimit, the point comes from a terrain-only ray cast 3 units straight down; if
        // it misses or no navmesh point is found, vActualSpawnpoint keeps its previous value,
        // starting as the zero vector.
        RaycastHit hit;

        //Do some fancy shit to get us a valid spawn spot with spawners that we spawn units around
        if (UseLimit)
        {
            //Get where we should spawn out updates
            vActualSpawnpoint = GetSpawnLocation();
        }
        else
        {
            //Get our position to spawn
            if (Physics.Raycast(ray, out hit, 3f, Utility.RayCastOnlyTerrain))
            {
                Vector3 actualSpawnPointOnNav;
                if (Utility.IsPointOnNavmesh(hit.point, 0, out actualSpawnPointOnNav))
                {
                    vActualSpawnpoint = actualSpawnPointOnNav;
                }
            }
        }

        // Prefabs with a BaseEntity go through Utility.CreateEntity; anything else goes through
        // PUNInstantiate below.
        if (oObjecttoSpawn != null && oObjecttoSpawn.GetComponent<BaseEntity>() != null)
        {
            WarpartyPlayer warpartyPlayer = GetOwner();
            if (warpartyPlayer)
            {
                oSpawnedEntity = Utility.CreateEntity(vActualSpawnpoint, transform.rotation, oObjecttoSpawn.GetComponent<BaseEntity>(), warpartyPlayer, null, true, true);
            }
            else
                oSpawnedEntity = Utility.CreateEntity(vActualSpawnpoint, transform.rotation, oObjecttoSpawn.GetComponent<BaseEntity>(), null, null, false, false);

            //Here we make sure that the entity we spawned from here gets moved to MoveToTarget if that's not null
            if (MoveOnSpawn)
            {
                // Asking for both attack and patrol moves returns early, which also skips the
                // difficulty scaling below.
                if (AttackMove && PatrolMove)
                {
                    Debug.Log("Attempting to use both a Patrol and Attack move on a spawned unit! Movement will be ignored!");
                    
                    return oSpawnedEntity;
                }

                if (MoveToTarget != null)
                    oSpawnedEntity.AIBehaviour.HandleClickCommand(MoveToTarget.position, null, AttackMove, PatrolMove, false);
            }

            if (GameState.campaignMode)
            {
                // Human-owned units are never scaled; only ownerless or AI-owned ones.
                if (!warpartyPlayer || warpartyPlayer.GetComponent<AIPlayer>())
                {
                    if (LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI || LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI)
                    {
                        // Example on HARD_AI: max health 150 becomes (ushort)(150 × 1.15) = 172,
                        // as the cast truncates, and current health is then set to that new
                        // maximum.
                        float difficultyBonus = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ? 1.15f : 1.2f;

                        if (oSpawnedEntity.HasHealthComponent)
                        {
                            oSpawnedEntity.HealthComponent.SetMaxHealth((ushort)(oSpawnedEntity.HealthComponent.MaxHealth * difficultyBonus));
                            oSpawnedEntity.HealthComponent.SetHealth(oSpawnedEntity.HealthComponent.MaxHealth);
                        }

                        if (oSpawnedEntity.WeaponComponent)
                        {
                            // Damage is scaled the same way and also truncated to a whole number.
                            oSpawnedEntity.WeaponComponent.SetDamage((ushort)(oSpawnedEntity.WeaponComponent.fDamage * difficultyBonus));
                        }
                    }
                }
            }

            return oSpawnedEntity;
        }
        else
        {
            // spawnlocation            // spawnrotation        // channel  // events
            var _oSpawnedEntity = WarpartyPUNUtility.PUNInstantiate(
                                oObjecttoSpawn, 
                                vActualSpawnpoint, 
                                new Quaternion(0, Random.Range(0f, 1f), 0, 0),
                                0,
                                null);

            // Returns null when the instantiated object has no BaseEntity.
            return _oSpawnedEntity.GetComponent<BaseEntity>();
        }

    }

    /// <summary>
    /// Returns null unless OAT_PlayerOwner is selected and a match is found, which sends SpawnUnit
    /// down the ownerless creation call.
    /// </summary>
    private WarpartyPlayer GetOwner()
    {
        if (eOwnerAssignMethod == EOwnerAssignType.OAT_PlayerOwner)
        {
            foreach (WarpartyPlayer warParty in WarpartyPlayer.AllGamePlayers)
            {
                if (warParty.playerControllerId == OwnerControllerId)
                {
                    return warParty;
                }
            }
        }

        return null;
    }
}
