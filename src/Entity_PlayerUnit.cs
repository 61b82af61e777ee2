/*
 * A player unit that, on its first full server initialisation, gains the map's extra skills and
 * starting effects, and that tells its owner when it dies.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using static EntitySkillCollectionComponent;

[RequireComponent(typeof(EntitySkillCollectionComponent))]
[RequireComponent(typeof(EntityHealthComponent))]
[RequireComponent(typeof(EntityWeaponComponent))]
public class Entity_PlayerUnit : Entity_Unit
{
    [Header("Player Unit Settings")]
    public EfficiencyStatList oBaseEfficiencyStatlist;

    protected float fEnergyRegenTimer = 0.0f;

    public EntityAiBehaviourPlayer oPlayerAiBehaviour
    {
        get { return AIBehaviour as EntityAiBehaviourPlayer; }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
    }

    public override void ServerPostOwnershipInit(bool bInitServerOnly = false)
    {
        // The base always runs with false. The map setup below is skipped when
        // bHasFullyInitializedServer is already set.
        base.ServerPostOwnershipInit(false);

        if (bHasFullyInitializedServer)
        {
            return;
        }

        foreach (SkillUsageDescription skillUsageDescription in LevelGameState.Instance.MapManager.aMapSpecificSkillset)
        {
            GetComponent<EntitySkillCollectionComponent>().CreateAndAddSkill(skillUsageDescription);
        }
        foreach (EntityEffect effect in LevelGameState.Instance.MapManager.aEffectToApplyToChieftainAtStartOfLevel )
        {
            ApplyEntityEffect(effect);
        }
    }

    /// <summary>
    /// After the base kill handling, the owner is notified only if one exists.
    /// </summary>
    public override void OnKillEntity(bool playSound = true)
    {
        base.OnKillEntity();

        if (GetOwner() != null)
        {
            GetOwner().OnPlayerUnitDied();
        }
    }
}
