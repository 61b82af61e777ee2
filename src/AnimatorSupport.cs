/*
 * Spawns and removes effect objects described by AnimationObject assets on an entity's bones.
 * StartAnimationObject passes its argument to Attach, which records each spawned instance in
 * aAnimObjectsAttached. EndAnimationObject finds an instance in that list by its ID-based name and
 * removes it. Both paths then refresh the entity UI component's materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorSupport : BaseEntityComponent {
	[HideInInspector]
	public List<GameObject> aAnimObjectsAttached = new List<GameObject> ();

	private void StartAnimationObject(Object source) 
	{
		Attach (source as AnimationObject);
	}	

	private void EndAnimationObject(Object source) 
	{
		AnimationObject animobj = source as AnimationObject;

		// Destroyed Unity objects compare equal to null, so this drops instances already removed
		// by a timed Destroy before the name search dereferences them.
		aAnimObjectsAttached.RemoveAll(e => e == null);
		// Find returns only the first instance with this name, so when two live instances share an
		// ID, each call removes one of them.
		GameObject temp = aAnimObjectsAttached.Find (e => e.name == animobj.sID);
		aAnimObjectsAttached.Remove(temp);

        if (temp != null)
		{
			// Plain effect objects are destroyed directly, and entity objects are released through
			// their own CleanupEntity.
			if (temp.GetComponent<BaseEntity>() == null)
                Destroy(temp);
            else
                temp.GetComponent<BaseEntity>().CleanupEntity();
        }
		
		if (oEntity.UIComponent != null)
			oEntity.UIComponent.RefreshMaterials();
	}		

	private GameObject Attach(AnimationObject animobj) 
	{
		if (animobj == null) {
			return null;
		}		

		// If the bone name is empty or not found, the object attaches to this component's own
		// transform.
		Transform boneTransform = oEntity.transform.FindDeepChild(animobj.sBoneToAttachTo);
		if (boneTransform == null) { 
			boneTransform = transform; 
		} 		

		GameObject musicObject = null;
		if (animobj.oObjectToAttach.GetComponent<BaseEntity>() == null)
		{
			// Effects are only spawned where the local player can see the point; otherwise nothing
			// is tracked and null is returned.
			if (Utility.IsPointVisibleForLocalPlayer (boneTransform.position))
			{
				musicObject = Instantiate (animobj.oObjectToAttach,
                boneTransform.position + animobj.vTranslationOffset,
                boneTransform.rotation * animobj.oObjectToAttach.transform.rotation * animobj.qRotationOffset);
			}
		}
		else
		{
			Debug.LogWarning("you should not be adding entities as part of the animation for now");
		}
		
		if (musicObject != null) {
			if (animobj.fMaxLifeTime > 0.0f) {
				Destroy (musicObject, animobj.fMaxLifeTime);
			}			

			musicObject.name = animobj.sID;			
	        musicObject.transform.SetParent(boneTransform);
	        musicObject.transform.localScale = animobj.vScale;			
	        aAnimObjectsAttached.Add(musicObject);
		}

		if (oEntity.UIComponent != null)
			oEntity.UIComponent.RefreshMaterials();
		
		return musicObject;
	}	
}
