/*
 * Raises the owning player's population cap by _capIncrease when this object starts and takes the
 * same amount back when it is destroyed, if the owner still exists.
 */
using JetBrains.Annotations;
using UnityEngine;

public class FertilityTotemPower : MonoBehaviour
{
    WarpartyPlayer _owner;
    
    [SerializeField] protected int _capIncrease = 10;

    void Start()
    {
        _owner = GetComponent<BaseEntity>().GetOwner();

        _owner.oPopManager.MaxPopulationCap += _capIncrease;
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnDestroy()
    {
        if (_owner)
        {
            _owner.oPopManager.MaxPopulationCap -= _capIncrease;
        }
    }
}
