/*
 * Spawns a visual effect prefab when the effect is initialised on the server, attached to a named
 * bone of the owning entity or to the entity itself, and destroys it again with this component.
 * The object is parented to that target so it follows it, and its scale is derived from the
 * entity's capsule size, vScale and radius before the entity's materials are refreshed.
 */
using System;
using UnityEngine;

public class EntityEffectVisualComponent : EntityEffectComponent
{
    #region Properties

    public GameObject oObjectEffecToCreate;

    protected GameObject oActualEffectObject;

    public Vector3 vSpawnOffset = Vector3.zero;
    public Vector3 vSpawnRotation = Vector3.zero;
    public Vector3 vScale = Vector3.one;
    public bool bTransferRadius = true;

    public string sAttachbone = String.Empty;
    #endregion


    public override void ServerSideInit() 
    {
        base.ServerSideInit();

        if (oObjectEffecToCreate != null)
        {
            Transform TargetTransform = null;

            // An empty bone name, or a lookup that returns null, falls back to the entity
            // transform.
            if (sAttachbone != String.Empty)
            {
                TargetTransform = oEntity.FindBoneTransform(sAttachbone);
            }

            if (TargetTransform == null)
            {
                TargetTransform = oEntity.transform;  //set offset, spawn rotation, etc relative to entity itself
            }


            // The offset is rotated into the target's frame, and vSpawnRotation is applied on top
            // of the target's and the prefab's own rotation.
            oActualEffectObject = (GameObject)Instantiate(oObjectEffecToCreate,
                                                            TargetTransform.position + TargetTransform.rotation * vSpawnOffset,
                                                            Quaternion.Euler(vSpawnRotation) * TargetTransform.rotation * oObjectEffecToCreate.transform.rotation,
                                                            TargetTransform);
            Vector3 vEffectMultiplier;

            CapsuleCollider entityCollider = oEntity.gameObject.GetComponent<CapsuleCollider>();
            if(entityCollider != null)
            {
                // With a capsule of radius 0.5 and height 2, vScale (1, 1, 1) and Radius 2, the
                // scale becomes (0.5, 0.5, 2) * 2 = (1, 1, 4).
                vEffectMultiplier.x = entityCollider.radius;
                vEffectMultiplier.y = entityCollider.radius;
                vEffectMultiplier.z = entityCollider.height;
            }
            else
            {
                vEffectMultiplier = oActualEffectObject.transform.localScale;
            }


            vEffectMultiplier.x *= vScale.x;
            vEffectMultiplier.y *= vScale.y;
            vEffectMultiplier.z *= vScale.z;

            if(bTransferRadius)
                vEffectMultiplier *= oEntity.Radius;

            oActualEffectObject.transform.localScale = vEffectMultiplier;



            oEntity.UIComponent.RefreshMaterials();
        }
    }

	private void OnDestroy()
	{
        if (this.oActualEffectObject != null)
            Destroy(oActualEffectObject);
	}
}
