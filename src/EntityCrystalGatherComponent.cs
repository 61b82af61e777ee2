/*
 * Crystal resource node. After each gather it raises a one-time near-depletion alert for the local
 * player once fewer than a tenth of its resources remain. Each frame it also shrinks its uniform
 * scale in steps as stock falls. Start records the starting x scale, and the size interpolates
 * between that scale and a fixed minimum.
 */
using UnityEngine;


public class EntityCrystalGatherComponent : EntityGatherComponent
{

    float _minimumScale = 0.7f;
    int _sizeOfChunk = 15;

    private float _startObjectScale = 1;
    private float _currentScale = 1;

    protected override void Start()
    {
        base.Start();

        _startObjectScale = transform.localScale.x;
        _currentScale = _startObjectScale;
    }

    /// <summary>
    /// Always reports room, so the node never refuses an interaction for lack of space.
    /// </summary>
    public override bool HasSpaceLeftToInteract()
    {
        return true;
    }

    public override bool Gather(EntityStorageComponent interactorStorage, bool bForceFullPickup)
    {
        bool v = base.Gather(interactorStorage , bForceFullPickup);

        // The threshold uses integer division. With a maximum of 95 the threshold is 9, so the
        // alert fires once fewer than 9 remain.
        if (!_hasShownAlertMessage && m_iCurrentResource < (m_iMaxResource / 10) && interactorStorage.oEntity.GetOwner().isLocalPlayer)
        {
            _hasShownAlertMessage = true; 
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.CrystalNearDepletion,
                                                                        transform.position, string.Empty, string.Empty);
        }

        return v;
    }

    public void Update()
    {
       // Rescales only when the remaining count is a nonzero multiple of the chunk size, so the
       // size changes in steps, and zero stock keeps the last scale. Example: start scale 1.0 with
       // 45 of 90 left gives 0.7 + 0.5 * 0.3 = 0.85.
       if (iCurrentResource % _sizeOfChunk == 0 && iCurrentResource != 0 && m_iMaxResource != 0)
       {
           _currentScale = _minimumScale + (float)iCurrentResource/(float)m_iMaxResource * (_startObjectScale - _minimumScale);
           transform.localScale = new Vector3(_currentScale,_currentScale,_currentScale);
       }
    }
}
