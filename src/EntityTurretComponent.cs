/*
 * Runs a turret that picks an enemy in range and attacks it, with separate server and client
 * passes. Each pass counts down its own timer, which is reset to the weapon's fSpeed. When a timer
 * runs out, CheckList prunes the manual target queue. The queue's head becomes oTarget; otherwise
 * HandleDetection scans the grid and SetDetectedUnit and SetNearestTarget keep the closest
 * eligible enemy. The server side calls PerformAutoAttack, while the client side only plays a
 * sound and spawns a projectile. Right-clicking an enemy sends a command whose handler edits the
 * queue and then repeats the same change through an RPC.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EntityWeaponComponent))]
public class EntityTurretComponent : BaseEntityComponent
{    
    [Tooltip("Distance from the tower to detect possible targets")]
    float DetectionRange;    

    /// <summary>
    /// Two independent countdowns, so the server and client passes each run once per weapon fSpeed
    /// interval.
    /// </summary>
    float _serverSideAttackTimer, _clientSideAttackTimer;

    BaseEntity oTarget = null;

    protected HumanPlayer _serverPlayer;
    EntityHealthComponent _detectedUnit;
    [HideInInspector]
    public List<BaseEntity> selectedTarget = new List<BaseEntity>();
    protected List<BaseEntity> _entitiesInRange = new List<BaseEntity>();
    /// <summary>
    /// Running minimum for one detection pass. It starts at float.MaxValue, and SetNearestTarget
    /// resets it to DetectionRange after each pass.
    /// </summary>
    float DistanceToNearestUnit = float.MaxValue;
    protected override void Start()
    {
        base.Start();
        // Example: MinimumRange 10 and Radius 2 give 12, so a target counts as in range when its
        // squared distance is below 144.
        DetectionRange = oEntity.WeaponComponent.MinimumRange + oEntity.Radius;
    }    

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();
        //if player is in tourist mode then return
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            return;
        }
        if (oEntity.IsCrowdControlActive(ECrowdControl.CC_BuildingDisable))
        {
            return;
        }

        _serverSideAttackTimer -= Time.deltaTime;

        if (_serverSideAttackTimer <= 0)
        {
            CheckList(false);
            // The final check uses Unity's object truthiness, so a destroyed entity at the head is
            // treated as no manual target.
            if (selectedTarget != null && selectedTarget.Count > 0 && selectedTarget[0])
            {
                if ((selectedTarget[0].transform.position - transform.position).sqrMagnitude < DetectionRange * DetectionRange)
                {
                    oTarget = selectedTarget[0];
                }
                else
                {
                    HandleDetection();
                }
            }
            else
            {
                HandleDetection();
            }

            // oTarget carries over between ticks. If detection finds nothing, the previous target
            // is still attacked when it remains within range.
            if (oTarget != null)
            {
                float sqrMagnitude = (oTarget.transform.position - transform.position).sqrMagnitude;
                if (sqrMagnitude < DetectionRange * DetectionRange && oEntity.WeaponComponent)
                {
                    oEntity.WeaponComponent.PerformAutoAttack(oTarget, Vector3.zero);
                }
            }
            // The timer resets whether or not an attack happened; with fSpeed 1.5, the next check
            // runs 1.5 seconds later.
            _serverSideAttackTimer = oEntity.WeaponComponent.fSpeed;
        }
    }

    protected override void ClientSideUpdate()
    {
        base.ClientSideUpdate();
        // Right-clicks are handled before the disable check, so targets can still be queued while
        // the building is disabled.
        if (Input.GetMouseButtonDown(1))
        {
            HandleClickOnEnemy();
        }
        if (oEntity.IsCrowdControlActive(ECrowdControl.CC_BuildingDisable))
        {
            return;
        }

        _clientSideAttackTimer -= Time.deltaTime;

        if (_clientSideAttackTimer <= 0)
        {
            // A dead target is dropped first, so detection or the queue supplies a replacement in
            // this same tick.
            if (oTarget != null && oTarget.HealthComponent != null && oTarget.HealthComponent.GetHealth() <= 0)
            {
                oTarget = null;
            }

            CheckList(true);
            // The queue head is taken without a range check here; range is checked before spawning
            // the projectile.
            if (selectedTarget != null && selectedTarget.Count > 0)
            {
                oTarget = selectedTarget[0];
            }
            else
            {
                HandleDetection();
            }
            if (oTarget != null)
            {
                float sqrMagnitude = (oTarget.transform.position - transform.position).sqrMagnitude;
                if (sqrMagnitude < DetectionRange * DetectionRange && oEntity.WeaponComponent)
                {
                    if (oEntity.bIsVisible)
                        EffectSoundManager.PlaySound(oEntity.UnitEntityType, oEntity.BuildingEntityType, SoundDataCollection.SoundType.ST_Attack, oEntity.DinoType, PowerType.PT_None, oEntity.FactionType, true, transform.position, true);

                    oEntity.WeaponComponent.ClientSideProjectileSpawn(oTarget.gameObject);
                }
            }
            _clientSideAttackTimer = oEntity.WeaponComponent.fSpeed;
        }
    }    

    /// <summary>
    /// Returns -1 beyond range, otherwise the real distance. The test is strict, so a unit at
    /// exactly 12 with a range of 12 still returns 12.
    /// </summary>
    private float IsValidEnemyTarget(EntityHealthComponent target)
    {
        float sqrMagnitude = (target.transform.position - transform.position).sqrMagnitude;
        if (sqrMagnitude > (DetectionRange) * (DetectionRange))
        {
            return -1;
        }
        return Mathf.Sqrt(sqrMagnitude);
    }

    public virtual void HandleDetection()
    {
        Vector3 currentPosition = transform.position;
        // The position is cast before dividing into 5-unit grid cells. For example, x 23.7 becomes
        // 23/5 = 4, and x -7.2 becomes -7/5 = -1 because both steps truncate toward zero.
        int currentX = (int)currentPosition.x / 5;
        int currentZ = (int)transform.position.z / 5;
        _entitiesInRange = GridSystem.FindAllEnemyUnitsWithinRange(currentX, currentZ, oEntity, DetectionRange);
        // Each candidate goes through SetDetectedUnit, which remembers only the closest valid one;
        // SetNearestTarget then commits it.
        foreach (BaseEntity entity in _entitiesInRange)
        {
            SetDetectedUnit(entity.HealthComponent);
        }
        SetNearestTarget();
        return;
    }

    public void SetDetectedUnit(EntityHealthComponent detectedUnit)
    {
        if (!detectedUnit || detectedUnit.GetHealth() <= 0f || !oEntity)
        {            
            return;
        }

        // Ownerless AI units are ignored until their AI behaviour has a last detected entity.
        if (detectedUnit.oEntity && detectedUnit.oEntity.AIBehaviour 
            && !detectedUnit.oEntity.HasOwner && detectedUnit.oEntity.AIBehaviour.oLastDetectedEntity == null)
        {
            return;
        }

        // Sage turrets only auto-target owned units.
        if(oEntity.FactionType == FactionType.FT_Sage && !detectedUnit.oEntity.HasOwner)
        {
            return;
        }

        float DistanceToUnit = IsValidEnemyTarget(detectedUnit);
        if (DistanceToUnit >= 0f)
        {
            // The strict comparison keeps the first unit found when distances tie.
            if (DistanceToUnit < DistanceToNearestUnit)
            {
                _detectedUnit = detectedUnit;
                DistanceToNearestUnit = DistanceToUnit;
            }
        }
    }
    public void SetNearestTarget()
    {
        // If no unit qualified, oTarget keeps its previous value.
        if (_detectedUnit)
        {
            oTarget = _detectedUnit.oEntity;
        }
        DistanceToNearestUnit = DetectionRange;
        _detectedUnit = null;
    }

    public bool HandleClickOnEnemy()
    {
        CheckList(true);
        // Proceeds only for an owned turret that is in the local player's current selection.
        if (oEntity != null && oEntity.HasOwner && oEntity.GetOwner().isLocalPlayer == (WarpartyPlayer.Local != null) && WarpartyPlayer.Local.oSelected.Contains(oEntity))
        {            
            Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
            // The first non-allied BaseEntity along the ray decides the result; later hits are
            // ignored.
            RaycastHit[] hits = Physics.RaycastAll(ray, WarpartySettings.fRayCastDistance);
            for (int i = 0; i < hits.Length; i++)
            {
                var entity = hits[i].collider.transform.gameObject.GetComponent<BaseEntity>();
                if (entity != null && !entity.IsAllied(oEntity))
                {
                    // Ownerless entities without AI are skipped, so the search continues to the
                    // next hit.
                    if (!entity.HasOwner && !entity.HasAIBehaviour)
                    {
                        continue;
                    }

                    // For Sage turrets, an ownerless hit consumes the click without queueing
                    // anything.
                    if (oEntity.FactionType == FactionType.FT_Sage && !entity.HasOwner)
                    {
                        return true;
                    }

                    if ((entity.transform.position - transform.position).sqrMagnitude < DetectionRange * DetectionRange)
                    {
                        StartCoroutine(entity.HighlightFlash());
                        // Holding LeftShift appends the target; otherwise the queue is replaced
                        // with this one target.
                        CmdUpdateTarget(entity.gameObject, !Input.GetKey(KeyCode.LeftShift));
                    }
                    // Also reached for out-of-range enemies, so the click counts as handled even
                    // though nothing is queued.
                    return true;
                }
            }                        
        }
        return false;
    }
    public void CmdUpdateTarget(GameObject target, bool clear)
    {
        Command(nameof(PUNCmdUpdateTargetOnServer), target, clear);
    }

    [PunRPC]
    public void PUNCmdUpdateTargetOnServer(GameObject target, bool clear)
    {
        if (target == null)
        {
            return;
        }
        if (clear && selectedTarget != null)
        {
            selectedTarget.Clear();
        }
        BaseEntity entity = target.GetComponent<BaseEntity>();
        if (selectedTarget != null && entity)
        {
            if (!selectedTarget.Contains(entity))
            {
                selectedTarget.Add(entity);
            }
        }

        RPC(nameof(PUNRpcUpdateTargetServer), target, clear);
    }

    [PunRPC]
    protected void PUNRpcUpdateTargetServer(GameObject target, bool clear)
    {
        if (clear && selectedTarget != null)
        {
            selectedTarget.Clear();
        }
        BaseEntity entity = target.GetComponent<BaseEntity>();
        if (selectedTarget != null && entity)
        {
            if (!selectedTarget.Contains(entity))
            {
                selectedTarget.Add(entity);
                WarpartyPlayer.Local.DrawSequenceLinesForTurret();    
            }
        }
    }

    /// <summary>
    /// Removes entries that are destroyed, have a health component at or below zero, or are out of
    /// range. Entries without a health component are kept while in range. The loop runs backwards
    /// so RemoveAt does not shift entries that have not been checked yet.
    /// </summary>
    void CheckList(bool drawLines)
    {
        bool changeMade = false;
        if (selectedTarget != null && selectedTarget.Count > 0)
        {
            for (int i = selectedTarget.Count - 1; i >= 0; i--)
            {
                if (selectedTarget[i] != null && (selectedTarget[i].HealthComponent == null || selectedTarget[i].HealthComponent.GetHealth() > 0) && (selectedTarget[i].transform.position - transform.position).sqrMagnitude < DetectionRange * DetectionRange)
                {
                    continue;
                }
                selectedTarget.RemoveAt(i);
                changeMade = true;
            }
        }
        if (changeMade)
        {
            // Lines are redrawn only by client-side callers (drawLines true) and only when
            // something was removed.
            if (drawLines && WarpartyPlayer.Local != null)
            {
                WarpartyPlayer.Local.DrawSequenceLinesForTurret();
            }
        }
    }
}
