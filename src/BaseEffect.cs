/*
 * Periodic aura behaviour for a networked entity. Start caches the BaseEntity on the same object
 * and its owner, and Update runs SharedUpdate on a timer. The Photon stream keeps fRange in step
 * between the writing and reading sides. Subclasses do their per-tick work in SharedUpdate and use
 * _AffectedEntitiesList to remember which entities they act on, each with an optional particle
 * object.
 */
using Photon.Pun;

using System.Collections.Generic;
using UnityEngine;

public class BaseEffect : WarpartyNetworkBehaviour
{
    [Header("Visual settings")]
    public Texture2D texRangeIndicator;

    protected WarpartyPlayer oPlayer;
    protected BaseEntity BaseEntityOfEffect;

    protected float LastCheck;

    [Header("Aura settings")]
    public float fRange = 5f;
    public float fUpdateAffectedUnitsTime = 2f;

    public class AffectedEntity
    {
        public BaseEntity BaseEntity;
        public GameObject ParticleEffect;
    };
    /// <summary>
    /// Entities this effect currently acts on; subclasses add and remove entries themselves.
    /// </summary>
    protected List<AffectedEntity> _AffectedEntitiesList = new List<AffectedEntity>();

    public Vector3 ParticleSpawnOffset = new Vector3(0, 1, 0);

    #region WarpartyNetworkBehaviour Implementation
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            // The write and read branches must stay in the same order and type, because the reader
            // casts the next value straight to float.
            stream.SendNext(fRange);
        }

        if (stream.IsReading)
        {
            fRange = (float)stream.ReceiveNext();
        }
    }
    #endregion

    protected override void Start()
    {
        base.Start();

        BaseEntityOfEffect = GetComponent<BaseEntity>();
        oPlayer = BaseEntityOfEffect.GetOwner();
    }

    public void Update()
    {
        // LastCheck starts at 0, so the first frame runs SharedUpdate at once. After a run at time
        // 10 with an interval of 2, the next run happens on the first frame past 12.
        if (LastCheck < Time.time)
        {
            LastCheck = Time.time + fUpdateAffectedUnitsTime;
            SharedUpdate();
        }
    }

    /// <summary>
    /// This effect is called when you need to modify something on the client and server, like updating a list position
    /// </summary>
    protected virtual void SharedUpdate()
    {

    }
}
