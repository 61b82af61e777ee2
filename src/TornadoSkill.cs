/*
 * Sizes this object's capsule trigger to a TornadoPower's range and reports entities entering or
 * leaving it to that power, so SetPower must run before any trigger event.
 */
using UnityEngine;

public class TornadoSkill : MonoBehaviour
{
    TornadoPower _power;

    public void SetPower(TornadoPower power)
    {
        _power = power;

        var capsule = GetComponent<CapsuleCollider>();
        capsule.radius = power.PowerRange;
    }

    public void OnTriggerEnter(Collider other)
    {
        // A collider without a BaseEntity yields null, which is still passed on.
        var unit = other.GetComponent<BaseEntity>();
        _power.AddUnitToEffect(unit);
    }

    public void OnTriggerExit(Collider other)
    {
        var unit = other.GetComponent<BaseEntity>();
        _power.RemoveUnitFromEffect(unit);
    }
}
