/*
 * Relays trigger enter and exit events to the EntanglePower set through SetPower, adding or
 * removing the collider's BaseEntity. SetPower must run before any trigger fires.
 */
using UnityEngine;

public class EntangleSkill : MonoBehaviour
{
    private EntanglePower _power;

    public void SetPower(EntanglePower power)
    {
        _power = power;
    }

    public void OnTriggerEnter(Collider other)
    {     
        BaseEntity unit = other.GetComponent<BaseEntity>();
        _power.AddUnitToEffect(unit);
    }

    public void OnTriggerExit(Collider other)
    {     
        BaseEntity unit = other.GetComponent<BaseEntity>();
        _power.RemoveUnitFromEffect(unit);
    }
}
