/*
 * Forwards trigger contacts to the DeathClawPower given by SetPower: an entering collider's
 * BaseEntity joins its effect and an exiting one leaves it. SetPower must come first.
 */
using UnityEngine;

public class DeathClawsSkill : MonoBehaviour
{
    private DeathClawPower _power;

    public void SetPower(DeathClawPower power)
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
