using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

// EventTakeDamageContainer can be generated from the triggers window in the editor, so we need a reference to it here. Can change this later if needed.
[System.Serializable] public class EventTakeDamageContainer : UnityEvent<BaseEntity, float, EDamageType> { }
[System.Serializable] public class EventHealingContainer : UnityEvent<BaseEntity, float, bool> { }// Added bool to check if it's healing actions
[System.Serializable] public class EventOnHealthChangeContainer : UnityEvent<BaseEntity, float, float> { }


// Is a part of entity components.
// Holds all basic data regarding if this is an entity that can be destroyed. health,armor, HP and all effects once hp reaches certain value.
[NetworkSettingsAttribute(channel = 9)]
public class EntityHealthComponent : BaseEntityComponent
{
    public bool ignoreSpawn = true;

    public static bool DamageLabelsEnabled = false;
    public static bool HealthLabelsEnabled = false;

    private float m_fHealth = 0.0f;
    
    public float DamageReturnedOnHit = 3.0f;
    public int HealthRegen = 0;
    public ushort MaxHealth = 0;
    public byte Armor = 0;
    [HideInInspector]
    public bool HasElderMedicBuff = false;

    public byte HealthRegenOnSpawn { get; set; }
    public byte ArmorOnSpawn { get; set; }

    public byte AbsorbHealingAmount = 0;
    public bool CanReturnDamageOnHit = false;

    [HideInInspector]
    [Header("Health Component settings")]
    public List<WeaponAttackEffect> EffectedByEffects = new List<WeaponAttackEffect>();


    [Header("Tripwire connections")]
    public LevelAction oLevelActionOnDamage; // on default npc's won't need this. Used for a custom event trigger on a 'taking damage' event.

    [Header("VFX settings")]
    public DamageEffects[] aDamageEffects;
    [System.Serializable]
    public struct DamageEffects
    {
        public GameObject oEffect;
        public float fThreshhold;
    }

    protected bool _enemyDamage;

    protected int iCurrentDamageEffectsIndex    = -1;
    protected List<GameObject> oDamageEffect    = new List<GameObject>();
    protected float fTotalShield                = 0.0f;
    protected float fHealthRegenTimer           = 0.0f;

    private bool HasReportedDanger;

    [Tooltip("Determines if this entity is attackable at this time,syncvar for mouseover purposes. Can be changed through the use of tripwire actions")]
    [Header("Health component settings")]
    public bool bAttackable          = true;
    public bool IsDestructable       = true;
    public bool DamageImmune         = false;

    public List<ThreshHoldAction> aThreshHoldAction = new List<ThreshHoldAction>();

    public List<GameObject> BloodFx = new List<GameObject>();
    public float BloodLifeTime = 6.0f;

    public EDamageableCategory eDamageableCategory = EDamageableCategory.Cat_Neutral;

    [PunRPC]
    protected void PUNRpcSetHealthRegen(byte newHealthRegen)
    {
        // The server already set the value and sent this RPC, so it only applies on clients.
        if(!WarpartyNetworkBehaviour.isServer)
        {
            SetHealthRegen(newHealthRegen);
        }
    }

    /// <summary>
    /// The RPC is only sent when the value really changes and only from the server; the setters
    /// below follow the same pattern.
    /// </summary>
    public void SetHealthRegen(byte newHealthRegen)
    {
        if (HealthRegen != newHealthRegen)
        {
            HealthRegen = newHealthRegen;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetHealthRegen", newHealthRegen);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetMaxHealth(ushort newMaxHealth)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetMaxHealth(newMaxHealth);
        }
    }

    public void SetMaxHealth(ushort newMaxHealth)
    {
        if (MaxHealth != newMaxHealth)
        {
            MaxHealth = newMaxHealth;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetMaxHealth", newMaxHealth);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetArmor(byte newArmor)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetArmor(newArmor);
        }
    }

    public void SetArmor(byte newArmor)
    {
        if (Armor != newArmor)
        {
            Armor = newArmor;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetArmor", newArmor);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcSetAttackable(bool newAttackable)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            SetAttackable(newAttackable);
        }
    }

    public void SetAttackable(bool newAttackable)
    {
        if (bAttackable != newAttackable)
        {
            bAttackable = newAttackable;
            if (WarpartyNetworkBehaviour.isServer)
            {
                RPC("PUNRpcSetAttackable", newAttackable);
            }
        }
    }

    /// <summary>
    /// Only health and the enemy damage flag go through the stream; regen, max health, armour and
    /// attackable are sent by their own RPCs.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(_enemyDamage);
            stream.SendNext(fHealth);
        }
        else if (stream.IsReading)
        {
            _enemyDamage    = (bool)stream.ReceiveNext();
            fHealth         = (float)stream.ReceiveNext();
        }
    }

    // syncronized value, wont notify values unless they differ, which allows us to only update damage effects and colors
    // whenever a change has happend to the actual health value
    [SerializeField] // Don't want to store this in save game since it is a structural thing and not a persistent value, so we reference the local m_fHealth member instead of the property
    protected float fHealth {
        get {
            return m_fHealth;
        }
        set {
            if (m_fHealth != value) {
                OnHealthValueChanged(value);
            }
            m_fHealth = value;
        }
    }
    
    public void SetTotalShieldValue(float value)
    {
        fTotalShield = value;
    }

    protected override void Awake() {
        base.Awake();
        if (BloodFx.Count == 0 && !oEntity.HasBuildingComponent)
        {
            BloodFx.Add((GameObject)Resources.Load("Prefabs/Misc/BloodSplatFX"));
        }
        m_EventOnHealing = new EventHealingContainer();
        ArmorOnSpawn = Armor;
        HealthRegenOnSpawn = (byte)HealthRegen;
        m_EventOnHealthChange = new EventOnHealthChangeContainer();
        m_EventOnTakeDamage = new EventTakeDamageContainer();
        m_EventOnHit = new EventTakeDamageContainer();
        // Health starts full locally; the server sets it again after ownership init.
        fHealth = MaxHealth;
        ignoreSpawn = true;
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
        if (oEntity.bVerboseStatLogging)
        {
            Debug.Log("Setting maxhealth as current health for health component");
        }
        fHealth = MaxHealth;

    }
    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
    }

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();
        float maxHealth = GetMaxHealth();
        if (GetHealth() > 0)
        {
            float healthRegen = GetHealthRegeneration();
            if (healthRegen > 0 && GetHealth() < maxHealth)
            {
                fHealthRegenTimer += Time.deltaTime;
                // One point is healed each time the timer passes 1/regen seconds, so a regen of 4
                // heals a point about every 0.25 seconds.
                if (fHealthRegenTimer > (1f / Mathf.Abs(healthRegen)))
                {
                    ChangeHealth(1, null, EDamageType.DT_Passive, false);
                    fHealthRegenTimer = 0;
                }
            }
            else if (healthRegen < 0)
            {
                fHealthRegenTimer += Time.deltaTime;
                if (fHealthRegenTimer > (1f / Mathf.Abs(healthRegen)))
                {
                    ChangeHealth(-1, null, EDamageType.DT_Passive, true);
                    // Subtracting keeps the leftover time, so the loss per second tracks the regen
                    // rate even when frames overshoot the interval.
                    fHealthRegenTimer -= (1f / Mathf.Abs(healthRegen)); // subtracking instead of setting to 0 here, for more accurate per second damage
                }
            }
        }
        // Health above the maximum, for example after MaxHealth was lowered, is clamped back down
        // here each server update.
        if (GetHealth() > maxHealth)
        {
            SetHealth(maxHealth);
        }
    }
        

    protected override void ClientSideUpdate()
    {
        base.ClientSideUpdate();
        // Check if setting about damage/heal labels enabled
        if (LabelsChanged)
        {
            DamageLabelsEnabled = SettingsSave.Instance.displayDamageNumbersEnabled;
            HealthLabelsEnabled = SettingsSave.Instance.displayHealingNumbersEnabled;
            LabelsChanged = false;
        }
    }

    public static bool LabelsChanged = true;   // This will be set by player settings so we knowlocal settings changed
    // This is how we notify about the health changes
    private EventTakeDamageContainer m_EventOnTakeDamage;
    private EventTakeDamageContainer m_EventOnHit;
    private EventHealingContainer m_EventOnHealing;
    private EventOnHealthChangeContainer m_EventOnHealthChange;

    public EventTakeDamageContainer EventOnTakeDamage
    {
        get { return m_EventOnTakeDamage; }
    }

    public EventTakeDamageContainer EventOnHit
    {
        get { return m_EventOnHit; }
    }

    public EventHealingContainer EventOnHealing
    {
        get { return m_EventOnHealing; }
    }

    public EventOnHealthChangeContainer EventOnHealthChange
    {
        get { return m_EventOnHealthChange; }
    }


    public delegate void OnHealthChangedEventHandler();
    public event OnHealthChangedEventHandler OnHealthChanged;

    public virtual void SetHealth(float newHealth)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call SetHealth on a non-master client");
            return;
        }

        //Reset instant kill buff
        if (HasElderMedicBuff && newHealth <= 0)
        {
            newHealth = GetMaxHealth() / 2;
            HasElderMedicBuff = false;
        }

        //Disable damage/Godmode Godmode
        if (DamageImmune || GetOwner() != null && GetOwner().bGodmode)
        {
            if (newHealth < fHealth)
            {
                return;
            }
        }

        // This only catches an exact zero, and the clamp below still lets a negative value reach
        // 0.
        if (!IsDestructable && newHealth == 0)
        {
            fHealth = 1;
            return;
        }

        float fPreviousHealth = fHealth;
        // Threshold actions, health change events and the kill only run from this clamped value.
        fHealth = Mathf.Clamp(newHealth, 0, MaxHealth);

        if (fPreviousHealth != fHealth)
        {
            Utility.CheckThreshHolds(fPreviousHealth, fHealth, oEntity, ref aThreshHoldAction);
            EventOnHealthChange.Invoke(oEntity, fPreviousHealth, fHealth);
        }

        // Every call at zero health runs the kill again, not just the first one.
        if (fHealth <= 0)
        {
            oEntity.OnKillEntity();
            if (GameState.campaignMode && CampaignObjectiveManager.Instance)
                CampaignObjectiveManager.Instance.SendKillToActiveCampaignObjectives(oEntity);
        }
        
        if(OnHealthChanged != null) {
            OnHealthChanged();
        }
    }

    /// <summary>
    /// Only the first active effect is faded out and destroyed after 8 seconds; then the effect for
    /// the new index, if any, is attached to this transform.
    /// </summary>
    protected virtual void UpdateDamageEffects(int idamageindex)
    {
        if (oDamageEffect != null && oDamageEffect.Count > 0 && oDamageEffect[0] != null)
        {
            oDamageEffect[0].GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Destroy(oDamageEffect[0], 8);
            oDamageEffect.RemoveAt(0);
        }

        if (idamageindex != -1)
        {
            if (aDamageEffects[idamageindex].oEffect)
            {
                oDamageEffect.Add((GameObject)Instantiate(aDamageEffects[idamageindex].oEffect, transform));
            }
        }       
    }

    public virtual float ChangeHealth(float healthChange, BaseEntity source, EDamageType damagetype, bool bIsDamage = true)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ChangeHealth on a non-master client");
            return fHealth;
        }

        if (source)
        {
            // This is read by clients through the serialised stream to decide on under attack
            // alerts.
            _enemyDamage = !source.IsAllied(oEntity);
        }

        //Disable damage
        if (DamageImmune && bIsDamage)
        {
            return fHealth;
        }

        //Instant kill
        if (HasElderMedicBuff)
        {
            // Damage arrives as a negative change here, so this subtraction only goes to zero when
            // healing is large.
            if(bIsDamage && GetHealth() - healthChange <= 0)
            {
                healthChange = GetMaxHealth() / 2;
                SetHealth(healthChange);
                HasElderMedicBuff = false;
                return GetHealth();
            }
        }

        //Absorb healing
        if (!bIsDamage)
        {
            // Absorb is applied before the clamp below, so healing smaller than
            // AbsorbHealingAmount becomes zero.
            healthChange -= AbsorbHealingAmount;
        }

        // DT_Return is skipped so that two reflecting entities don't bounce damage back and forth
        // forever.
        if (CanReturnDamageOnHit && !ReferenceEquals(source, null) && damagetype != EDamageType.DT_Return)
        {
            EntityHealthComponent sourceHealthComp = source.HealthComponent;
            if (sourceHealthComp && healthChange < 0)
            {
                sourceHealthComp.ChangeHealth(-DamageReturnedOnHit, oEntity, EDamageType.DT_Return);
            }
        }

        if (GetOwner() != null && GetOwner().bGodmode && bIsDamage)
        {
            return fHealth;
        }
        // An entity that can't be destroyed is set to 2 and takes 1, so it ends at 1 health.
        if (!IsDestructable && (fHealth + healthChange <= 1f))
        {
            healthChange = -1;
            fHealth = 2;
        }
        if (!bIsDamage)
        {
            // Healing is clamped to the missing health, so healing 50 at 90 out of 100 gives 10.
            healthChange = Mathf.Clamp(healthChange, 0, GetMaxHealth() - fHealth);
        }

        if (Utility.IsNullOrDestroyed(source) == false)
        {
            oEntity.oKillSource = source;
        }


        // An entity already at zero can still be healed, but further damage stops here.
        if (fHealth <= 0 && healthChange <= 0)
        {
            return fHealth; // for safe measure ..? was trying to check why an alive cannon was doing damage
        }

        // Damage is taken if the entity has shield, for possible downfalls/flaws, check twobodytechnique for more info.
        if (bIsDamage &&  healthChange < 0)
        {
            EventOnHit.Invoke(source, healthChange, damagetype);
            // The shield takes damage first, so 30 damage against a 20 shield leaves no shield and
            // 10 damage to health.
            float healthChangeAsPositiveValue   = Mathf.Abs(healthChange);
            float shieldLeftAfterChange         = fTotalShield;
            shieldLeftAfterChange               -= healthChangeAsPositiveValue;
            healthChangeAsPositiveValue         -= fTotalShield; // remaining damage to hp

            if (shieldLeftAfterChange > 0)
            {
                fTotalShield = shieldLeftAfterChange;
            }
            else
            {
                fTotalShield = 0;
            }
            healthChange = -healthChangeAsPositiveValue;
            // When the shield took all the damage, health, events and labels are left alone.
            if (healthChange >= 0)
            {
                return fHealth; // for clarity, would also be possible to invert the statement above and run the rest of the code
            }
        }

        if (healthChange != 0f)
        {
            if (healthChange < 0)
            {
                // Hit and take damage events differ: EventOnHit also fires when the shield takes
                // the whole hit, and this one only fires when health drops.
                EventOnTakeDamage.Invoke(source, healthChange, damagetype);
                if (oLevelActionOnDamage != null)
                {
                    if (damagetype == EDamageType.DT_Attack || damagetype == EDamageType.DT_Skill)
                    {
                        oLevelActionOnDamage.DoAction(oEntity, false);
                    }
                }
            }

            if (healthChange > 0)
            {
                EventOnHealing.Invoke(source, healthChange, damagetype != EDamageType.DT_Passive);
            }

            if (!IsDestructable && fHealth < 1)
            {
                healthChange = 0;
                fHealth = 1;
            }


            SetHealth(fHealth + healthChange);
        }


        if (OnHealthChanged != null)
        {
            OnHealthChanged();
        }

        return fHealth;
    }

    /// <summary>
    /// This runs from the fHealth setter before the new value is stored, so fHealth still holds the
    /// old value here.
    /// </summary>
    private void OnHealthValueChanged(float healthValue) {
        // Positive means damage; integer truncation makes changes under one whole point count as
        // no change.
        int healthChange = (int)fHealth - (int)healthValue;
        m_fHealth = healthValue;
        if (healthChange == 0) // Ignoring 'no change'.
        {
            return;
        }
        // on clients we update damage effects and colors.
        if (WarpartyNetworkBehaviour.isClient)
        {
            int damageEffectIndex = -1;
            // searching the damage effect array for the effect representing the current hp threshhold
           
            if (aDamageEffects != null && damageEffectIndex < aDamageEffects.Length)
            {
                for (int i = 0; i < aDamageEffects.Length; i++)
                {
                    // This picks the smallest threshold that is still above the health fraction;
                    // for thresholds 0.75, 0.5 and 0.25 at 40 percent health, the 0.5 effect is
                    // used.
                    if (aDamageEffects[i].fThreshhold > m_fHealth / MaxHealth) // because lower would just spam effects, so they overlay
                    {
                        // if damage effect threshhold is lower or damageeffectindex has not been found,
                        // set the found threshhold index to the current one, deeming it the closest one to hp if subsequently lower than hp %
                        if (damageEffectIndex == -1 || aDamageEffects[damageEffectIndex].fThreshhold > aDamageEffects[i].fThreshhold)
                        {
                            damageEffectIndex = i;
                        }
                    }
                }
            }

            // Effects are swapped only when the band changes, so a steady band doesn't spawn the
            // effect again.
            if (damageEffectIndex != iCurrentDamageEffectsIndex) {
                iCurrentDamageEffectsIndex = damageEffectIndex;
                UpdateDamageEffects(iCurrentDamageEffectsIndex);
            }
            bool bIsDamage = healthChange > 0; // true if damage, false if healed

            // play bloodsplat effect and audio
            if (bIsDamage && oEntity) {
                if (Utility.IsPointVisibleForLocalPlayer(transform.position)) {
                    if (BloodFx != null && BloodFx.Count > 0) {
                        int randomIndex = Random.Range(0, BloodFx.Count);

                        if (BloodFx[randomIndex] != null) {
                            Destroy(Instantiate(BloodFx[randomIndex], transform.position, transform.rotation), BloodLifeTime);
                        }
                    } 
                }
             
                // Under attack alerts
                if (oEntity.OwnerIsLocalPlayer()) {
                    if (_enemyDamage) {
                        AlertManager.Instance.ShowAlert(AlertManager.AlertType.UnderAttack, transform.position);
                    }

                    if (_enemyDamage && oEntity.UnitEntityType == UnitEntityType.ET_Chieftain)
                    {
                        // Hero in danger
                        if (m_fHealth < GetMaxHealth() * 0.15f && !HasReportedDanger) {
                            HasReportedDanger = true;
                            if (GetOwner() == WarpartyPlayer.Local) {
                                AlertManager.Instance.ShowAlert(AlertManager.AlertType.HeroIsInDanger, transform.position);
                            }
                        } else if (m_fHealth > GetMaxHealth() * 0.5f) {
                            HasReportedDanger = false;
                        }
                    }

                    //Reset for future healing
                    _enemyDamage = false;
                    // Play settlement attacked audio
                    if (oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement && WarpartyPlayer.Local) {
                        EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_SettlementAttack, DinoType.DT_None, PowerType.PT_None, WarpartyPlayer.Local.GetFactionType(), true, transform.position);
                    }
                }
            }
            //Damage type settings
            if (bIsDamage && !DamageLabelsEnabled)
            {
                return;
            }
            //Healing type settings
            if (!bIsDamage && !HealthLabelsEnabled)
            {
                return;
            }
            //You don't need to see the damage label of Creating res nodes
            if (ignoreSpawn)
            {
                ignoreSpawn = false;
                return;
            }
            CreateDamageLabel(bIsDamage, healthChange);
        }
    }

    /// <summary>
    /// The base defence values, as the entity settings file holds them.
    /// </summary>
    public override Dictionary<System.Type, GenericStatboost> SerializeStats(Dictionary<System.Type, GenericStatboost> ostatdictionary)
    {
        if (ostatdictionary == null)
        {
            ostatdictionary = new Dictionary<System.Type, GenericStatboost>();
        }
        ostatdictionary[typeof(DefenseStatList)] = new GenericStatboost<DefenseStatList>(EStatboostType.type_Additive, new DefenseStatList { MaxHealth = MaxHealth, Armor = Armor, HealthRegen = HealthRegen, AbsorbHealingAmount = AbsorbHealingAmount });
        return base.SerializeStats(ostatdictionary);
    }

    /// <summary>
    /// Takes the base defence values that the entity settings file gives this entity, if any.
    /// </summary>
    public override void DeserializeStats()
    {
        GenericStatboost stat;
        if (oEntity.entitySettingsOverride.oStatboostCollection != null && oEntity.entitySettingsOverride.oStatboostCollection.TryGetValue(typeof(DefenseStatList), out stat))
        {
            DefenseStatList defense = ((GenericStatboost<DefenseStatList>)stat).Statlist;
            // The setters pass the values on to the other peers.
            SetMaxHealth((ushort)defense.MaxHealth);
            SetArmor(ArmorOnSpawn = (byte)defense.Armor);
            SetHealthRegen(HealthRegenOnSpawn = (byte)defense.HealthRegen);
        }
    }

    //Getter
    //Maxhealth
    public virtual ushort GetMaxHealth() {
        return MaxHealth;
    }

    //Current health
    public virtual float GetHealth()
    {
        return fHealth;
    }

    //Armor value of the target
    public virtual byte GetArmorValue()
    {
        return Armor;
    }

    //Current shield value
    public virtual float GetShieldValue()
    {
        return fTotalShield;
    }

    //Category of the target: Building, Air,Ground...
    public virtual EDamageableCategory GetCategory()
    {
        return eDamageableCategory;
    }

    //Returns hp gain per sec on th target
    public virtual int GetHealthRegeneration()
    {
        return HealthRegen;
    }

    private void OnDestroy()
    {
        foreach(var damageEffectInstanced in oDamageEffect)
        {
            Destroy(damageEffectInstanced, 5f);
        }
        oDamageEffect.Clear();
    }

    private void CreateDamageLabel(bool bIsDamage, int healthChange)
    {
        // Labels are dropped for entities hidden from the local player or when both number
        // settings are off.
        if (oEntity != null && !oEntity.bIsVisible || SettingsSave.Instance != null && !SettingsSave.Instance.displayDamageNumbersEnabled && !SettingsSave.Instance.displayHealingNumbersEnabled)
        {
            return;
        }

        if (gameObject != null)
        {
            DamageLabel obj = DamageLabel.GetFreeDamageLabel();
            if (obj != null && obj.gameObject != null)
            {
                // Pick the label type based on if this is a damage or a healing
                obj.Init((bIsDamage ? DamageLabel.Type.Damage : DamageLabel.Type.Healing), Mathf.Abs(healthChange).ToString(), gameObject);
            }
        }
    }

}
