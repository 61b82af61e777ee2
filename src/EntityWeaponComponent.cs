/*
 * Holds an entity's attack stats and weapon visuals and carries out its attacks. Each stat setter
 * changes its value only when it differs; on the server it then sends the value through a PUN RPC
 * whose handler applies it only on non-server peers. Each change therefore travels from server to
 * clients once. The server resolves the projectile origin in ServerPostOwnershipInit, while
 * clients also attach weapon models in ClientPostOwnershipInit. PerformAutoAttack runs on the
 * server and applies on-hit effects, damage and stun counting; OnKill and OnDealDamage raise the
 * events created in Awake.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// UnityEvent carrying the killed entity, raised by OnKill.
/// </summary>
[Serializable]
public class EventKillContainer : UnityEvent<BaseEntity> {}

/// <summary>
/// UnityEvent carrying the target, the damage amount and the damage type, raised by OnDealDamage.
/// </summary>
[Serializable]
public class EventDealDamageContainer : UnityEvent<BaseEntity,float, EDamageType> {}


// Entity component for handling the weapons of the entity
[Serializable]
public class EntityWeaponComponent : BaseEntityComponent
{
    /// <summary>
    /// One weapon model to attach to a named bone. Its scale, position offset and extra rotation
    /// are applied when SetWeaponSet instantiates it.
    /// </summary>
    [Serializable]
    public struct Weapon
    {
        public string sBone;
        public GameObject oWeaponModel;
        public Vector3 oScale;
        public Vector3 oPositionOffSet;
        public  Vector3 oRotationOffset;
    }

    /// <summary>
    /// A projectile prefab, the name of the bone it launches from, and the weapon models shown
    /// together.
    /// </summary>
    [Serializable]
    public struct WeaponSet
    {
        public EntityProjectileComponent oProjectile;
        public string sProjectileOrigin;
        public List<Weapon> oWeapons;
    }

    [HeaderAttribute("Sound Fx Settings")]
    public AudioClip[] AttackHitSound;
    [HeaderAttribute("Weapon Settings")]
    [SerializeField]
    public float fSpeed;
    [SerializeField]
    public float fDamage;
    [SerializeField]
    public float MinimumRange;
    [SerializeField]
    public float MaximumRange;
    [SerializeField]
    public float fArmorPen;

    [SerializeField] 
    public ELifeStealType LifeStealType;
    
    /// <summary>
    /// A percentage for the damage-based and max-health-based lifesteal types, or flat health for
    /// the flat type; see HandleLifesteal.
    /// </summary>
    public float LifestealAmount;
    
    public WeaponAttackEffect[] EffectsToAddOnHit;
    public WeaponSet oBaseWeaponSet;

    [HeaderAttribute("Stun Settings")]
    public float StunDuration = 3;
    /// <summary>
    /// Hits by this weapon, across all targets, before a stun lands. The counter belongs to this
    /// weapon, not to any one target.
    /// </summary>
    public int AmountOfHitsPerStun = 3;

    //Hits counted towards the next stun.
    private int _stunHitCounter = 0;
    
    //Can this unit stun another entity.
    public bool CanStun = false;
    
    [Tooltip("Describe the autoattack for this unit")]
    public DamageDesc oAutoAttackDescription;
    protected EntityProjectileComponent oCurrentProjectile;
    protected Transform oCurrentProjectileBone;

    // For handling damage in different ways (such as thorns)
    private EventDealDamageContainer m_EventOnDealDamage;
    /// <summary>
    /// Damage multiplier per category. A category with no entry gets 1 from
    /// GetCategorisedDamageMultiplier.
    /// </summary>
    protected Dictionary<EDamageableCategory, float> dicEntityTypeDamageMultipliers = new Dictionary<EDamageableCategory, float>();
    private EventKillContainer m_EventOnKill;

    #region Weapon Stat Updates 

    /// <summary>
    /// Runs on receiving peers. The server guard stops the server from re-applying and
    /// re-broadcasting its own change.
    /// </summary>
    [PunRPC]
    protected void PUNRpcSetSpeed(float newfSpeed)
    {
        
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetSpeed(newfSpeed);
        }
    }
    /// <summary>
    /// The inequality check means an unchanged value sends no RPC. On a client this changes only
    /// the local copy.
    /// </summary>
    public void SetSpeed(float newfSpeed)
    {
        if (fSpeed != newfSpeed)
        {
            fSpeed = newfSpeed;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetSpeed", newfSpeed);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetDamage(float newDamage)
    {
        
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetDamage(newDamage);
        }
    }
    
    public void SetDamage(float newDamage)
    {
        if (fDamage != newDamage)
        {
            fDamage = newDamage;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetDamage", newDamage);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetMinimumRange(float newMinimumRange)
    {
        
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetMinimumRange(newMinimumRange);
        }
    }
    
    public void SetMinimumRange(float newMinimumRange)
    {
        if (MinimumRange != newMinimumRange)
        {
            MinimumRange = newMinimumRange;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetMinimumRange", newMinimumRange);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetMaximumRange(float newMaximumRange)
    {
        
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetMaximumRange(newMaximumRange);
        }
    }
    
    public void SetMaximumRange(float newMaximumRange)
    {
        if (MaximumRange != newMaximumRange)
        {
            MaximumRange = newMaximumRange;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetMaximumRange", newMaximumRange);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetArmorPen(float newArmorPen)
    {
        
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetArmorPen(newArmorPen);
        }
    }
    
    public void SetArmorPen(float newArmorPen)
    {
        if (fArmorPen != newArmorPen)
        {
            fArmorPen = newArmorPen;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetArmorPen", newArmorPen);
            }
        }
    }
    #endregion

    public float RangeOnSpawn { get; set; }
    
    public float DamageOnSpawn { get; set; }
    
    public float ArmPenOnSpawn { get; set; }

    public bool HasProjectile
    {
        get { return oCurrentProjectile != null; }
    }

    public EventDealDamageContainer EventOnDealDamage
    {
        get { return m_EventOnDealDamage; }
    }

    public EventKillContainer EventOnKill
    {
        get { return m_EventOnKill; }
    }

    public DamageDesc GetAutoAttackDesc()
    {
        return oAutoAttackDescription;
    }

    #region Unity Event Functions
    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
        // The server only needs the projectile and its origin bone to spawn projectiles, so weapon
        // models are left to clients.
        SetProjectile(oBaseWeaponSet);
    }

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
        // SetWeaponSet returns early on a non-client, so models and the projectile origin are set
        // on client peers here.
        SetWeaponSet(oBaseWeaponSet);
    }

    protected override void Awake()
    {
        base.Awake();
        // The events are created here, so EventOnKill and EventOnDealDamage can be used only after
        // Awake.
        m_EventOnDealDamage = new EventDealDamageContainer();
        // Captures the inspector values before any setter changes them; RangeOnSpawn stores the
        // minimum range.
        RangeOnSpawn = MinimumRange;
        DamageOnSpawn = fDamage;
        ArmPenOnSpawn = fArmorPen;

        m_EventOnKill = new EventKillContainer();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Registers this unit's hit sounds as attack sounds under its unit, building, dino and
        // faction types.
        EffectSoundManager.AddSoundData(AttackHitSound,oEntity.UnitEntityType,oEntity.BuildingEntityType, SoundDataCollection.SoundType.ST_Attack,oEntity.DinoType,PowerType.PT_None,oEntity.FactionType, 3, 0.2f);
    }
    #endregion

    /// <summary>
    /// Searches every skinned mesh's bones for the origin name, and the last match wins. While the
    /// origin field is still null it falls back to a direct child of the entity with that name,
    /// then to this transform. A null projectile leaves the previous origin in place.
    /// </summary>
    public void SetProjectile(WeaponSet newWeaponSet)
    {
        oCurrentProjectile = newWeaponSet.oProjectile;
        if (newWeaponSet.oProjectile != null)
        {
            SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

            // Iterate through each SkinnedMeshRenderer
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
            {
                // Iterate through each bone in the skinnedMeshRenderer
                foreach (Transform bone in skinnedMeshRenderer.bones)
                {
                    if (bone.name == newWeaponSet.sProjectileOrigin)
                    {
                        oCurrentProjectileBone = bone;
                    }
                }
            }

            if (oCurrentProjectileBone == null)
            {
                oCurrentProjectileBone = oEntity.transform.Find(newWeaponSet.sProjectileOrigin);
                if (oCurrentProjectileBone == null)
                {
                    oCurrentProjectileBone = transform;
                }
            }
        }
    }

    public void SetWeaponSet(WeaponSet newWeaponSet)
    {
        if (!WarpartyNetworkBehaviour.isClient)
        {
            Debug.LogWarning("Attempted to call SetWeaponSet on a non-client");
            return;
        }

        // Every descendant named "Weapon" is destroyed, and each new model below is given that
        // name, so calling again replaces the previous set. Unity defers Destroy to the end of the
        // frame, so old models linger briefly.
        List<Transform> oChildren = transform.FindDeepChildren("Weapon");
        // Remove old weapons
        foreach (Transform child in oChildren)
        {
            Destroy(child.gameObject);
        }

        //Instantiate all new weapons
        foreach (Weapon oWeapon in newWeaponSet.oWeapons)
        {
            if (oWeapon.oWeaponModel != null)
            {
                Transform oBone = oEntity.transform.FindDeepChild(oWeapon.sBone);
                if (oBone != null)
                {
                    // The rotation composes the bone's rotation, the prefab's own rotation and the
                    // configured offset, in that order, and the model is parented to the bone.
                    GameObject oNewGO = Instantiate(oWeapon.oWeaponModel,
                        oBone.position,
                        oBone.rotation * oWeapon.oWeaponModel.transform.rotation *
                        Quaternion.Euler(oWeapon.oRotationOffset), oBone);
                    // The position offset is applied in the bone's local space after parenting.
                    oNewGO.transform.localPosition = oWeapon.oPositionOffSet;
                    if (oNewGO != null)
                    {
                        oNewGO.transform.localScale = oWeapon.oScale;
                        oNewGO.name = "Weapon";

                    }
                }
            }
        }

        oCurrentProjectile = newWeaponSet.oProjectile;
        if (newWeaponSet.oProjectile != null)
        {
            // Unlike SetProjectile, this finds the origin through the entity's bone lookup, with
            // the same child and self fallbacks.
            oCurrentProjectileBone = oEntity.FindBoneTransform(newWeaponSet.sProjectileOrigin);
            if (oCurrentProjectileBone == null)
            {
                oCurrentProjectileBone = oEntity.transform.Find(newWeaponSet.sProjectileOrigin);
                if (oCurrentProjectileBone == null)
                {
                    oCurrentProjectileBone = transform;
                }
            }
        }

        // Materials are refreshed only when the set contains weapon models.
        if (newWeaponSet.oWeapons.Count > 0 && oEntity.UIComponent != null)
        {
            oEntity.UIComponent.RefreshMaterials();
        }
    }

    /// <summary>
    /// Runs only on the server, and a null or dead target gets nothing. If the target already has
    /// an effect of the same type, that effect is reset instead of stacking a new one. Otherwise a
    /// fresh copy is instantiated and started on the target. All effects are applied before damage.
    /// </summary>
    public void PerformAutoAttack( BaseEntity oTarget, Vector3 vDirection = new Vector3())
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call PerformAutoAttack on a non-master client");
            return;
        }
        
        if (oTarget == null || ( oTarget.AnimatorHandler != null && oTarget.AnimatorHandler.IsDead))
        {
            return;
        }
        
        foreach (WeaponAttackEffect oEffect in EffectsToAddOnHit)
        {
            bool bMatch = false;
            foreach (WeaponAttackEffect oCurrentEffect in oTarget.HealthComponent.EffectedByEffects)
            {
                if (oEffect.GetType() == oCurrentEffect.GetType())
                {
                    bMatch = true;
                    oCurrentEffect.ResetEffect();
                    break;
                }
            }

            if (bMatch)
            {
                continue;
            }

            WeaponAttackEffect oNewEffect = Instantiate(oEffect);
            oNewEffect.InitiateEffect(oTarget);
        }
        
        GetAutoAttackDesc().HandleDamage(this, oTarget, vDirection);

        if (CanStun)
        {
            
            // Example: with AmountOfHitsPerStun 3, the third hit stuns for StunDuration and resets
            // the count to zero. A target without an AI behaviour still uses up the count.
            _stunHitCounter++;

            if (_stunHitCounter >= AmountOfHitsPerStun)
            {
                _stunHitCounter = 0;
                
                EntityAiBehaviour EnemyAiBehaviour = oTarget.AIBehaviour;

                if(EnemyAiBehaviour)
                    EnemyAiBehaviour.SetCCState(ECrowdControl.CC_Stun, StunDuration);
            }
        }

    }

    /// <summary>
    /// Visual-only projectile for a client. It spawns only when this entity is visible, the
    /// target's position is visible to the local player and a projectile is set. IsServer false
    /// marks it as the client copy.
    /// </summary>
    public void ClientSideProjectileSpawn(GameObject oTarget)
    {
        if (oTarget == null)
        {
            return;
        }

        
        // Check if we are visible or the target is visible before spawning the visual effect
        if (oEntity.bIsVisible && Utility.IsPointVisibleForLocalPlayer(oTarget.transform.position) && oCurrentProjectile)
        {
            EntityProjectileComponent oProjectile =
            Instantiate(oCurrentProjectile, oCurrentProjectileBone.position, transform.rotation);
            
            oProjectile.SetTarget(oTarget.GetComponent<BaseEntity>());
            oProjectile.SetOwner(this);
        oProjectile.SetAllDamageHandleVariables(this, oTarget.GetComponent<BaseEntity>());
        
        oProjectile.IsServer = false;
        }

    }

    /// <summary>
    /// Unlike the client version, visibility does not stop the spawn; it only hides the projectile
    /// when either side is not visible.
    /// </summary>
    public void ServerSideProjectileSpawn(GameObject oTarget)
    {
        if (oTarget == null)
        {
            return;
        }

        if (oCurrentProjectile)
        {
            EntityProjectileComponent oProjectile =
            Instantiate(oCurrentProjectile, oCurrentProjectileBone.position, transform.rotation);

            // Set invisible if either us or the attacker are invisible
            if (!oEntity.bIsVisible || !Utility.IsPointVisibleForLocalPlayer(oTarget.transform.position))
            {
                oProjectile.SetInvisible();
            }
            
            oProjectile.SetTarget(oTarget.GetComponent<BaseEntity>());
            oProjectile.SetOwner(this);
            oProjectile.SetAllDamageHandleVariables(this, oTarget.GetComponent<BaseEntity>());

            oProjectile.IsServer = true;
        }
    }

    public void SetAutoAttackDesc(DamageDesc newDesc)
    {
        oAutoAttackDescription = newDesc;
    }

    public float GetArmorPen()
    {
        return fArmorPen;
    }

    public float GetFlatDamage()
    {
        return fDamage;
    }
    
    /// <summary>
    /// Increments the entity's kill count. When the owner has a score manager, the kill is recorded
    /// as a building or unit kill and milestones are updated. NPC enemies count as dino kills, with
    /// an extra count for a T-rex, and buildings count as structures destroyed. The kill event
    /// fires in every case.
    /// </summary>
    public void OnKill(BaseEntity killedTarget)
    {
        oEntity.UnitsKilled++;

        //*** PLAYER STATS ***
        WarpartyPlayer oPlayer = GetOwner();
        
        if(oPlayer != null && oPlayer.ScoreManager != null)
        {
            if (Utility.CompareSourceToBitmask(killedTarget.BuildingEntityType, BuildingEntityType.ET_AllBuildings))
            {
                oPlayer.ScoreManager.AddBuildingKill(killedTarget);
            }
            else if (Utility.CompareSourceToBitmask(killedTarget.UnitEntityType, UnitEntityType.ET_AllWarpartyUnits) ||
                     killedTarget.UnitEntityType == UnitEntityType.ET_All_NpcEnemies)
            {
                oPlayer.ScoreManager.AddUnitKill(killedTarget);
            }
            // Dino kills use exact equality with the all-NPC-enemies value, the same test that
            // counts NPC enemies as unit kills above.
            if (killedTarget.UnitEntityType == UnitEntityType.ET_All_NpcEnemies)
            {
                oPlayer.UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.DINO_KILLS, 1);

                if (killedTarget.DinoType == DinoType.DT_Trex)
                    oPlayer.UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.WILD_TREX_KILLS, 1);
            }

            if(Utility.CompareSourceToBitmask(killedTarget.BuildingEntityType, BuildingEntityType.ET_AllBuildings))
            {
                //Update milestone tracker
                oPlayer.UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.STRUCTURES_DESTROYED, 1);
            }

        }

        EventOnKill.Invoke(killedTarget);

    }
    
    /// <summary>
    /// Passes the hit to listeners; the fDamage parameter hides the field of the same name.
    /// </summary>
    public void OnDealDamage(BaseEntity target, float fDamage, EDamageType type)
    {
        EventOnDealDamage.Invoke(target, fDamage, type);
    }

    /// <summary>
    /// Heals only when the entity has a health component and is alive. Example with LifestealAmount
    /// 10: the percentage type with 50 damage heals 5, the flat type heals 10, and the max-health
    /// type with 200 max heals 20.
    /// </summary>
    public void HandleLifesteal(float DamageDealt)
    {
        if (oEntity.GetComponent<EntityHealthComponent>() && oEntity.GetComponent<EntityHealthComponent>().GetHealth() > 0)
        {
            EntityHealthComponent oHealthComponent = oEntity.GetComponent<EntityHealthComponent>();
        
            switch (LifeStealType)
            {
                case ELifeStealType.LST_DamagePercentage:
                    oHealthComponent.SetHealth(oHealthComponent.GetHealth()+ (DamageDealt * (LifestealAmount/100)));
                    break;
                case ELifeStealType.LST_FlatAmount:
                    oHealthComponent.SetHealth(oHealthComponent.GetHealth()+ LifestealAmount);
                    break;
                case ELifeStealType.LST_MaxHealth:
                    oHealthComponent.SetHealth(oHealthComponent.GetHealth()+ (oHealthComponent.GetMaxHealth() *LifestealAmount/100));
                    break;
            }
        }

    }

    /// <summary>
    /// Scans the dictionary linearly and returns the multiplier stored for the category, or 1 when
    /// none is stored.
    /// </summary>
    public float GetCategorisedDamageMultiplier(EDamageableCategory category)
    {
        float multiplier = 1f;

        foreach (var entry in dicEntityTypeDamageMultipliers)
        {
            if (entry.Key == category)
            {
                multiplier = entry.Value;
                break;
            }
        }

        return multiplier;
    }
}
