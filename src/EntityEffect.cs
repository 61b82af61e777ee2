/*
 * A server-driven status effect on a target entity, with stacking, an optional lifetime and a
 * choice of whether the target's death or despawn ends it. Init binds source and target, sets the
 * starting stack count and initialises every EntityEffectComponent on the same object. Only then
 * does it set bHasFullyInit, which the components' Update waits for. AddStacks and SubstractStacks
 * end the effect when the stack count crosses iStacksReachedToDestroy, and Update ends it once
 * fLifeTime has passed. KillEffect detaches the effect from its target, lets each component clean
 * up and schedules destruction; stack, init and kill calls log a warning and do nothing off the
 * server.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

/// <summary>
/// Entity effects are bound to a network object.
/// They are null objects outside of this and can, therefore, not contain RPCs.
/// RPCs and Commands need WarpartyNetworkBehaviors
/// </summary>
[System.Serializable]
[NetworkSettings(channel = 0, sendInterval = 1)]
public class EntityEffect : WarpartyNetworkBehaviour
{
    public enum EDestroyType
    {
        EDT_DestroyOnEntityKilled,
        EDT_DestroyOnEntityDespawned
    }

    [Header("Stack Settings")]
    public bool bEffectStacks;
    public bool bAddingStacksRefreshTimer;
    /// <summary>
    /// Threshold stack count; reaching it from below in AddStacks or from above in SubstractStacks
    /// kills the effect.
    /// </summary>
    public int iStacksReachedToDestroy;

    [Header("Additional Destruction Settings")]
    public bool bDestroyEntityWhenEffectIsDestroyed;

    /// <summary>
    /// Component lists cached per component type by ConstructListOfEntityEffectComponents.
    /// </summary>
    protected Dictionary<System.Type, object> dicEntityEffectComponents = new Dictionary<System.Type, object>();

    public string sName = "Default Entity Effect";
    public string sDescription = "Default Entity Effect Description";

    public Sprite oUISprite;
    public EDestroyType eDestroyType;
    /// <summary>
    /// Seconds before the effect expires; 0 or less means it never expires by time.
    /// </summary>
    public float fLifeTime;

    public int iMaxStackCount = 1;

    public int iStartingStacks = 1;
    public int iStacksAddedWhenApplied = 1;

    [HideInInspector]
    public bool bHasFullyInit = false;

    private List<EntityEffectComponent> m_aEffectComponents;
    public List<EntityEffectComponent> aEffectComponents
    {
        get
        {
            if (m_aEffectComponents == null)
            {
                // Looked up once on first access, so components added later are not picked up.
                m_aEffectComponents = GetComponents<EntityEffectComponent>().ToList();
            }
            return m_aEffectComponents;
        }
    }

    private float m_fTimer;
    private byte m_iStacks;
    public BaseEntity oEntity { get; private set; }
    public BaseEntity oSource { get; private set; }

    public List<T> GetEntityEffectComponents<T>() where T : EntityEffectComponent
    {
        object components;
        if (dicEntityEffectComponents.TryGetValue(typeof(T), out components))
        {
            return components as List<T>;
        }
        else
        {
            // The first request for a type builds and caches the list, and later calls return that
            // same list object.
            return ConstructListOfEntityEffectComponents<T>();
        }
    }

    protected List<T> ConstructListOfEntityEffectComponents<T>() where T : EntityEffectComponent
    {
        List<T> aComponents = GetComponents<T>().ToList();
        dicEntityEffectComponents[typeof(T)] = aComponents;
        return aComponents;
    }

    public void AddStacks(int iAmount)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AddStacks on a non-master client");
            return;
        }

        int iNewStacks = m_iStacks;
        // Abs makes a negative amount still add stacks, so 2 stacks with AddStacks(-3) gives 5.
        iNewStacks += Mathf.Abs(iAmount);

        //remove
        if (m_iStacks < iStacksReachedToDestroy && iNewStacks >= iStacksReachedToDestroy)
        {
            // Only an upward crossing counts. With a threshold of 3, going from 2 to 4 kills the
            // effect, while starting at 3 or more never does; with a threshold of 0, adding never
            // kills.
            KillEffect();
            return;
        }

        if (bAddingStacksRefreshTimer) //reset times when adding
        {
            foreach (EntityEffectComponent oEntityEffectComponent in aEffectComponents) //reset time
            {
                oEntityEffectComponent.ResetEffect();
            }
            // Zeroing m_fTimer restarts the lifetime countdown in Update.
            m_fTimer = 0.0f;
        }
        // The stored count is clamped to 0..iMaxStackCount, so with the default maximum of 1 extra
        // stacks are dropped, though the threshold check above uses the unclamped sum.
        m_iStacks = (byte)Mathf.Clamp(iNewStacks, 0, iMaxStackCount);
    }
    public void SubstractStacks(int iAmount)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SubstractStacks on a non-master client");
            return;
        }

        int iNewStacks = m_iStacks;
        iNewStacks -= Mathf.Abs(iAmount);

        // The mirror of AddStacks: only a downward crossing kills. For example, a threshold of 0
        // with 2 stacks minus 2 gives 0 and ends the effect.
        if (m_iStacks > iStacksReachedToDestroy && iNewStacks <= iStacksReachedToDestroy)
        {
            KillEffect();
            return;
        }

        m_iStacks = (byte)Mathf.Clamp(iNewStacks, 0, iMaxStackCount);
    }

    /// <summary>
    /// Use this to instantiate an entity effect. They will do things to the targeted entities.
    /// Use entity effect components to modify what those things are
    /// </summary>
    /// <param name="source"></param>
    /// <param name="target"></param>
    public void Init(BaseEntity source, BaseEntity target)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call Init on a non-master client");
            return;
        }

        oEntity = target;
        oSource = source;
        m_iStacks = (byte)iStartingStacks;

        // Components initialise before the death or despawn listener is added and before
        // bHasFullyInit is set, so their Update skips work until Init has finished.
        foreach (EntityEffectComponent oEntityEffectComponent in aEffectComponents)
        {
            oEntityEffectComponent.ServerSideInit();
        }

        switch (eDestroyType)
        {
            case EDestroyType.EDT_DestroyOnEntityKilled:
                oEntity.EventOnDeath.AddListener(OnEntityDeath);
                break;
            case EDestroyType.EDT_DestroyOnEntityDespawned:
                oEntity.EventOnDespawn.AddListener(OnEntityDespawn);
                break;
        }

        bHasFullyInit = true;
    }

    private void Update()
    {
        // Only the server counts down; clients never expire the effect on their own.
        if (fLifeTime > 0.0f && isServer)
        {
            m_fTimer += Time.deltaTime;
            if (m_fTimer > fLifeTime)
            {
                KillEffect();
            }
        }
    }

    private void OnEntityDeath(BaseEntity source, BaseEntity killer)
    {
        KillEffect();
    }

    private void OnEntityDespawn()
    {
        KillEffect();
    }

    public virtual void KillEffect()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call KillEffect on a non-master client");
            return;
        }

        // Nothing happens without a target, or when the target returns no effect under sName.
        if (oEntity != null && oEntity.GetEffectByName(sName) != null)
        {
            oEntity.RemoveEffect(this);

            // The entity is cleaned up before the components run their own cleanup.
            if (bDestroyEntityWhenEffectIsDestroyed)
            {
                oEntity.CleanupEntity();
            }
            foreach (EntityEffectComponent oEntityEffectComponent in aEffectComponents)
            {
                oEntityEffectComponent.ServerCleanupEffect();
            }
            DelayedDestroy();
        }
    }
}
