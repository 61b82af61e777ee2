/*
 * A timed weapon effect. InitiateEffect records the target, registers this effect with the
 * target's health component and starts the LifeTime countdown. Update counts down each frame, and
 * at zero DestroyEffect unregisters the effect, runs the RemoveEffect hook and destroys the game
 * object.
 */
using UnityEngine;

public class WeaponAttackEffect : MonoBehaviour
{
    public float LifeTime;
    protected BaseEntity AffectedEntity;
    private float _timeRemaining;

    public virtual void InitiateEffect(BaseEntity entity)
    {
        AffectedEntity = entity;
        
        AffectedEntity.HealthComponent.EffectedByEffects.Add(this);
        _timeRemaining = LifeTime;
    }
    
    private void Update()
    {
        _timeRemaining -= Time.deltaTime;
        if (_timeRemaining <= 0)
        {
            DestroyEffect();
        }
    }
    
    public void ResetEffect()
    {
        _timeRemaining = LifeTime;
    }

    protected virtual void RemoveEffect()
    {
    }

    protected void DestroyEffect()
    {
        AffectedEntity.HealthComponent.EffectedByEffects.Remove(this);
        RemoveEffect();
        Destroy(gameObject);
    }
}
