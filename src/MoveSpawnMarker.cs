/*
 * A reusable marker. Reset places it at a point and restarts its particles and its Action
 * animation. Once RemoveTime seconds have passed, Update moves it to a fixed distant position
 * instead of disabling or destroying it.
 */
using UnityEngine;

public class MoveSpawnMarker : MonoBehaviour
{
    float _removeTimer = 0;
    public float RemoveTime = 2;
    ParticleSystem _particleSystem;
    Animator _animator;

    void Update()
    {
        _removeTimer += Time.deltaTime;
        if(RemoveTime > _removeTimer)
        {
            return;
        }

        // This repeats every frame after the time runs out. The object stays active, so the next
        // Reset can reuse it.
        this.transform.position = new Vector3(-50, -50, -200);
    }

    public void Reset(Vector3 pos)
    {
        this.transform.position = pos;
        // The Animator and ParticleSystem are found on the first Reset, so the marker needs both
        // somewhere in its children.
        if (!_animator)
        {
            _animator = gameObject.GetComponentInChildren<Animator>();
        }
        if (!_particleSystem)
        {
            _particleSystem = gameObject.GetComponentInChildren<ParticleSystem>();
        }
        // Clearing and rewinding restarts the effect from empty, even while an earlier burst is
        // still playing.
        _particleSystem.Clear();
        _particleSystem.time = 0f;
        _particleSystem.Play();
        _animator.Play("Action", -1, 0);
        _removeTimer = 0;
    }
}
