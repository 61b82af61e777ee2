/*
 * Swaps the local player's special units inside this trigger volume for EntityToTransformInto,
 * keeping their position, rotation and owner. It swaps at most one unit per DelayBetweenSwaps
 * seconds.
 */
using UnityEngine;

public class CampaignUnitTransformer : MonoBehaviour {

    public BaseEntity EntityToTransformInto;
    public float DelayBetweenSwaps = 2.0f;

    /// <summary>
    /// Despite its name, this holds the Time.time at which the next swap becomes allowed.
    /// </summary>
    private float _timeSinceLastSwap = 0;
    
    private void OnTriggerStay(Collider other)
    {
        // For example, a swap at t = 10 with a 2 s delay blocks further swaps until t passes 12.
        if(_timeSinceLastSwap < Time.time)
        {
            BaseEntity toTransform = other.GetComponent<BaseEntity>();
            if (toTransform == null)
                return;

            if(!toTransform.OwnerIsLocalPlayer())
                return;

            if (toTransform.UnitEntityType == UnitEntityType.ET_SpecialUnit)
            {
                BaseEntity newTransform = Utility.CreateEntity<BaseEntity>(toTransform.GetGroundPosition(), toTransform.transform.rotation, EntityToTransformInto, toTransform.GetOwner());

                // The old entity is cleaned up and given the new entity as its replacement.
                toTransform.CleanupEntity(newTransform, true);

                _timeSinceLastSwap = Time.time + DelayBetweenSwaps;
            }
        }
    }
}
