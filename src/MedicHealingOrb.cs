/*
 * Flies an orb in a straight line from where it spawns to the center of a target entity, then
 * plays ImpactFX there and removes itself. Initialize must set the target before the first Update.
 * Start fixes the start point, and each Update advances an interpolation fraction toward 1.
 */
using UnityEngine;

public class MedicHealingOrb : MonoBehaviour
{
    private BaseEntity _target;
    [Header("Orb settings")]
    public float MovementSpeed = 2f;

    private float _lerpValue = 0;
    private Vector3 _startPosition;

    public GameObject ImpactFX;


    public void Initialize(BaseEntity target)
    {
        _target = target;
    }


    private void Start()
    {
        _startPosition = transform.position;
    }


    private void Update()
    {
        // If the target is gone or dead, the orb is removed with no impact effect.
        if (_target == null || (_target.HasAnimatorHandler && _target.AnimatorHandler.IsDead))
        {
            Destroy(gameObject);    return;
        }
        if(_lerpValue >= 1f)
        {
            if(ImpactFX != null && _target != null)
            {
                GameObject tmpImpactFX = Instantiate(ImpactFX, _target.GetCenterPosition(), ImpactFX.transform.rotation);
                Destroy(tmpImpactFX, 3f);
                tmpImpactFX.transform.localScale = _target.transform.localScale;
            }
            Destroy(gameObject);   return;
        }

        // At the default speed of 2, the fraction reaches 1 after 0.5 s. The end point is read
        // every frame, so the orb follows a moving target.
        _lerpValue += (MovementSpeed * Time.deltaTime);
        transform.position = Vector3.Lerp(_startPosition, _target.GetCenterPosition(), _lerpValue);
        transform.LookAt(_target.GetCenterPosition());
    }
}
