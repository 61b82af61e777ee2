/*
 * Adds unit behaviour on top of BaseEntity. After ownership init, it passes movement speed to the
 * A* move behaviour, and the server update runs the AI unless the unit is stunned or feared. On
 * death, an RPC plays the sound and handles chieftain UI, and FadeOutUnit sinks the body or
 * despawns it. On the server, ownership changes recalculate population for the old and new owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine;
using Photon.Pun;

public class Entity_Unit : BaseEntity 
{
    #region PRIVATE
    #endregion
    #region PUBLIC

    [HideInInspector]
    public bool IsBeingUpgraded = false;

    internal float fArmorPen = 0f;

    [Header("Construction")]
    public int iUnitcost = 1;

    public bool HasFadeOut = true;
    
    #endregion

    #region UNITY METHODS

    protected override void Start()
    {
        base.Start();
        CheckComponents();
        CheckAnims();
    }

    /// <summary>
    /// Speed is handed to the pathing component here, after base init, so the A* mover uses the
    /// value set during ownership setup.
    /// </summary>
    public override void ServerPostOwnershipInit(bool bInitServerOnly = false)
    {
        base.ServerPostOwnershipInit(bInitServerOnly);

        // Also pass the movement speed onto the ai move behaviour object
        EntityAiBehaviour oAiBeh = GetComponent<EntityAiBehaviour>();
        if (oAiBeh != null && oAiBeh.MoveBehaviourAstar != null)
        {
            oAiBeh.MoveBehaviourAstar.SetSpeed(MovementSpeed);
        }
    }

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();

        // The AI also ticks for units the local player owns, even when bIsActive is false.
        if (bIsActive || OwnerIsLocalPlayer())
        {
            if (IsCrowdControlActive(ECrowdControl.CC_Stun) == false && IsCrowdControlActive(ECrowdControl.CC_Fear) == false)
            {
                AIBehaviour.AiUpdate();
            }
        }
    }

    #endregion

    #region PUBLIC METHODS
    
    public override void OnKillEntity(bool playSound = true)
    {
        // The RPC goes out before base.OnKillEntity so clients play death effects while the entity
        // still exists.
        RpcUnitKilled(playSound);
        
        StartCoroutine(FadeOutUnit());

        base.OnKillEntity(playSound);
    }
    
    private void RpcUnitKilled(bool playSound)
    {
        RPC("PUNRpcUnitKilled", new object[] { playSound });
    }

    /// <summary>
    /// Runs on receiving clients and plays the death sound only where the unit is currently
    /// visible.
    /// </summary>
    [PunRPC]
    protected void PUNRpcUnitKilled(bool playSound)
    {
        if (playSound && bIsVisible)
        {
            EffectSoundManager.PlaySound(UnitEntityType, BuildingEntityType, SoundDataCollection.SoundType.ST_Death, DinoType, PowerType.PT_None, FactionType, true, transform.position, true);
        }

        // The power wheel is disabled only when the local player's own chieftain dies, and never
        // for the Dinos faction.
        if (GetOwner() == WarpartyPlayer.Local && FactionType != FactionType.FT_Dinos && UnitEntityType == UnitEntityType.ET_Chieftain)
        {
            oOwner.PowerHandler.PowerWheelUI.EnablePowerWheel(false);
        }

        // OnKillEntity already starts the fade directly, so this check leaves the RPC to start it
        // only on non-server clients.
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            StartCoroutine(FadeOutUnit());
        }
    }
    
    /// <summary>
    /// Without a fade, the unit waits the despawn time and only the server cleans it up. With a
    /// fade, it waits the sink delay, or a fifth of the despawn time when that delay is zero or
    /// less. It then clears team-colour alpha and sinks every frame.
    /// </summary>
    public IEnumerator FadeOutUnit()
    {
        if (HasFadeOut == false)
        {
            yield return new WaitForSeconds(fTimeTillDespawnAfterDestroy);
            if (WarpartyNetworkBehaviour.isServer)
            {
                CleanupEntity();
            }
            yield break;
        }
        if (fTimeTillStartSinkingAfterDestroy <= 0)
            yield return new WaitForSeconds(fTimeTillDespawnAfterDestroy / 5);
        else
            yield return new WaitForSeconds(fTimeTillStartSinkingAfterDestroy);

        List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
        
        renderers.AddRange(GetComponents<SkinnedMeshRenderer>());
        renderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());
        
        // Renderer.materials returns this renderer's own material instances, so zeroing _TeamColor
        // alpha changes only this unit.
        foreach (SkinnedMeshRenderer mesh in renderers)
            foreach(Material mat in mesh.materials)
                if (mat.HasProperty("_TeamColor"))
                {
                    Color col = mat.GetColor("_TeamColor");
                    col.a = 0;
                    mat.SetColor("_TeamColor", col);
                }

        foreach(MeshRenderer mesh in GetComponentsInChildren<MeshRenderer>())
            foreach(Material mat in mesh.materials)
                if (mat.HasProperty("_TeamColor"))
                {
                    Color col = mat.GetColor("_TeamColor");
                    col.a = 0;
                    mat.SetColor("_TeamColor", col);
                }

        // The loop has no end condition of its own. It stops only through the check below, or when
        // the coroutine's object is destroyed.
        while (true)
        {
            if (fTimeTillDespawnAfterDestroy <= 0) 
                yield break;

            Vector3 pos = transform.position;
            // The speed is chosen so the unit sinks 1.5 radii over the sinking window. For
            // example, Radius 1, despawn 5 and sink start 2 give 1.5 / 3 = 0.5 units per second,
            // which is 1.5 units over the remaining 3 seconds.
            pos.y -= Radius * 1.5f / (fTimeTillDespawnAfterDestroy - fTimeTillStartSinkingAfterDestroy) * Time.deltaTime;
            transform.position = pos;

            yield return new WaitForEndOfFrame();
        }
    }
    

    
    
    /// <summary>
    /// Only the server may change owners. The old owner is read before base.SetOwner so both the
    /// losing and the gaining player's populations are recalculated.
    /// </summary>
    public override void SetOwner(WarpartyPlayer newOwner)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call SetOwner on a non-master client");
            return;
        }

        WarpartyPlayer oldowner = GetOwner();
        base.SetOwner(newOwner);

        // Skipped when the owner did not actually change, so the same manager is not recalculated
        // twice.
        if (oldowner != null && oldowner != GetOwner() && oldowner.oPopManager != null)
            oldowner.oPopManager.RecalculatePopulation();

        if (GetOwner() != null && GetOwner().oPopManager != null)
            GetOwner().oPopManager.RecalculatePopulation();
    }

    #endregion

    #region INTERNAL METHODS

    void CheckComponents()
    {
    }

    void CheckAnims()
    {
    }

    public override Vector3 GetGroundPosition()
    {
        Ray r = new Ray(transform.position, Vector3.down);
        // Casts up to 10 units straight down with the fog-ignoring mask. If nothing is hit, the
        // unit's own position is used.
        if (Physics.Raycast(r, out RaycastHit hit, 10, Utility.RayCastIgnoreFogOfWar))
        {
            return hit.point;
        }
        return transform.position;
    }

    #endregion

    protected override bool ShouldBeStealthed()
    {
        return AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral) == false && false;
    }
}
