/*
 * Moves its object toward a target point at a fixed speed every frame. The target is either a
 * point set once or the live position of a followed Transform, which overrides any set point while
 * it is assigned.
 */
using UnityEngine;

public class MoverTarget : MonoBehaviour
{
    public Transform followTarget;
    public float fMoveSpeed = 1;

    public Vector3 movetarget = Vector3.zero;

    void Start()
    {
        movetarget = transform.position;
    }
    void Update()
    {
        if(followTarget != null)
        {
            movetarget = followTarget.position;
        }

        if(transform.position != movetarget)
        {
            Vector3 _direction = movetarget - transform.position;
            float _moveDelta = (fMoveSpeed * Time.deltaTime);
            
            // Comparing squared lengths avoids a square root. When the remaining distance is
            // within one frame's step (for example 0.05 left with a step of 0.1), the object snaps
            // to the target instead of overshooting.
            if(_direction.sqrMagnitude > Mathf.Pow(_moveDelta, 2f))
            {
                transform.position += (_direction.normalized * _moveDelta);
            }
            else
            {
                transform.position = movetarget;
            }
        }
    }

    public void MoveToPoint(Vector3 point)
    {
        movetarget = point;
    }

    public void MoveToTarget(Transform target)
    {
        movetarget = target.position;
    }

    public void FollowTarget(Transform target)
    {
        followTarget = target;
    }
}
