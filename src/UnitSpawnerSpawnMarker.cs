/*
 * Keeps a hidden map marker that, on the server, spawns one entity chosen by weighted random pick
 * from a configured list, or from an explicit override. OnStartServer totals the weights, and
 * RespawnUnitSpawner then checks that no player is near and no entity overlaps before creating the
 * entity at the marker. The spawned entity's EntitySpawnerComponent is kept in oActiveSpawner,
 * which blocks further respawns while it is set. In campaign mode, AI-owned spawns get boosted
 * health and damage on the harder difficulties.
 */
using Photon.Pun;
using System.Linq;
using UnityEngine;

public class UnitSpawnerSpawnMarker : WarpartyNetworkBehaviour
{
    public WeightedEntitySpawner[] aUnitSpawners;
    /// <summary>
    /// Rebuilt as a copy of aUnitSpawners each time CalculateTotalWeight runs, so it always has the
    /// same entries as the configured list.
    /// </summary>
    protected WeightedEntitySpawner[] aAvailableUnitSpawners;
    public bool bForceSpawnAtGameStart = false;

    /// <summary>
    /// Set by CreateSpawner; while it is non-null, RespawnUnitSpawner refuses to spawn again.
    /// </summary>
    [HideInInspector] public EntitySpawnerComponent oActiveSpawner;
    public ESpawnerGroup eSpawnGroup = ESpawnerGroup.ESG_GenericEnemies;

    public enum ESpawnerGroup { ESG_GenericEnemies, ESG_SpecialSpawn }
    protected float fTotalWeight;
    public float fMinimumDistanceFromPlayerToRespawn = 20f;

    [System.Serializable]
    public struct WeightedEntitySpawner
    {
        public EntitySpawnerComponent oSpawner;
        public float fWeight;
        public int iMinAvgPlayerLevel;
    }

    public override void OnStartClient()
    {
        // Clients hide the marker's mesh so it is never visible in play.
        gameObject.GetComponent<MeshRenderer>().enabled = false;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // The total weight must exist before RespawnUnitSpawner picks a random entry.
        CalculateTotalWeight();
    }

    public void CalculateTotalWeight()
    {
        fTotalWeight = 0;

        // Get the total weight for spawning calculations
        foreach (WeightedEntitySpawner oSpawner in aUnitSpawners)
        {
            fTotalWeight += oSpawner.fWeight;
        }

        aAvailableUnitSpawners = aUnitSpawners.ToArray();
    }

    /// <summary>
    /// Spawns a unit at this marker
    /// </summary>
    public bool RespawnUnitSpawner(EntitySpawnerComponent spawnerOverride = null)
    {
        if (!isServer) { Debug.LogWarning("Attempted to call RespawnUnitSpawner on a non-master client"); return false;  }
        // An override lets a spawn happen even with an empty list, but no call spawns while an
        // earlier spawn is still active.
        if ((aAvailableUnitSpawners.Length <= 0 && spawnerOverride == null) || oActiveSpawner != null) return false;

        EntitySpawnerComponent oSpawningUnitExample = spawnerOverride;
        if (oSpawningUnitExample == null)
        {
            // Randomly choose an entity based on assigned weights
            oSpawningUnitExample = GetRandomSpawner();
        }

        if (oSpawningUnitExample != null)
        {
            // The overlap check uses the chosen entity's own radius, so larger units need more
            // clear space.
            if (HasRoomToSpawn(oSpawningUnitExample.oEntity.Radius))
                oActiveSpawner = CreateSpawner(oSpawningUnitExample);
            else
                return false; // nothing was destroyed, so don't delete self
        }

        return oActiveSpawner != null; // True if we spawned an entity. False otherwise.
    }

    private EntitySpawnerComponent GetRandomSpawner()
    {
        CalculateTotalWeight();
        // Picks a point on the cumulative weight line; the loop walks entries until their running
        // sum reaches it. With weights 1 and 3 and a roll of 2.5, the first entry brings the sum
        // to 1, which is still below 2.5, so the second is chosen.
        float fRandomWeight = Random.Range(0f, fTotalWeight);
        float fCurrentWeight = 0;
        int i = 0;
        EntitySpawnerComponent oChosenSpawner = null;

        while (fCurrentWeight < fRandomWeight)
        {
            oChosenSpawner = aAvailableUnitSpawners[i].oSpawner;
            fCurrentWeight += aAvailableUnitSpawners[i].fWeight;
            i++;
        }

        return oChosenSpawner;
    }

    private EntitySpawnerComponent CreateSpawner(EntitySpawnerComponent spawner)
    {
        Vector3 vCenterOffset = transform.position;
        var obj = Utility.CreateEntity(vCenterOffset, Quaternion.identity, spawner.oEntity);
        // Gives each spawned entity a random facing around its up axis.
        obj.transform.Rotate(obj.transform.up, Random.Range(0f, 360f));

        if (GameState.campaignMode && obj && obj.GetOwner().GetComponent<AIPlayer>())
        {
            if (LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI || LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI)
            {
                // Hard uses 1.15 and very hard 1.20; for example, 100 max health on very hard
                // becomes 120.
                float fMultiplier = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ? 1.15f : 1.20f;
                // Hacky stat boost to improve campaign difficulty
                if (obj.HasHealthComponent)
                {
                    // The product is truncated to ushort, and health is then refilled to the new
                    // maximum so the unit starts at full.
                    obj.HealthComponent.SetMaxHealth((ushort)(obj.HealthComponent.MaxHealth * fMultiplier));
                    obj.HealthComponent.SetHealth(obj.HealthComponent.MaxHealth);
                }

                if (obj.WeaponComponent)
                {
                    obj.WeaponComponent.SetDamage((ushort)(obj.WeaponComponent.fDamage * fMultiplier));
                }
            }
        }

        return obj.GetComponent<EntitySpawnerComponent>();
    }

    private bool HasRoomToSpawn(float fToSpawnRadius)
    {
        bool bCanSpawn = true;

        // Don't spawn too close to player
        if (LevelCollectionManager.Instance.GetTeamEntities(BaseEntity.EentityTeams.TEAM_Player).Any((o) =>
        {
            // The exclusion distance grows with each player entity's vision range, so with a range
            // of 30 and the default 20, a player must be at least 50 units away.
            return o.DistanceToPoint(transform.position) < o.ActualVisionRange + fMinimumDistanceFromPlayerToRespawn;
        }))
        {
            bCanSpawn = false;
        }

        // Don't Spawn on top of another object
        if (bCanSpawn && LevelCollectionManager.Instance.aAllEntities.Any((o) =>
        {
            return o.DistanceToPoint(transform.position) < fToSpawnRadius;
        }))
        {
            bCanSpawn = false;

        }

        return bCanSpawn;
    }

    // Called by Unity Editor, used for debugging.
    private void OnDrawGizmos()
    {
        //Unit Colour
        if(eSpawnGroup == ESpawnerGroup.ESG_GenericEnemies)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        // The sphere only marks the marker's position; its radius is fixed and unrelated to spawn
        // checks.
        Gizmos.DrawIcon(transform.position,"pokeball");
        Gizmos.DrawWireSphere(transform.position, 2f);
    }

    // Called by Unity Editor when marker is selected, used for debugging
    private void OnDrawGizmosSelected()
    {
        if (oActiveSpawner == null)
        {
            if (eSpawnGroup == ESpawnerGroup.ESG_GenericEnemies)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.blue;
            }
        }
        else
        {
            // Green shows that this marker's spawn is still active.
            Gizmos.color = Color.green;
        }
        // Draw a sphere around where the player spawner will try to spawn in the player
        Gizmos.DrawWireSphere(transform.position, fMinimumDistanceFromPlayerToRespawn);
    }
}
