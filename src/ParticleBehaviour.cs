/*
 * Moves a particle effect along with a target object and winds its emission down on timers.
 * Follow, StopEmittingAfter and DecreaseParticleLifeTime only store settings. Update applies them
 * each frame: it adds the target's position change since the last frame, and optionally its
 * rotation change. It then counts timers down to stop emission or to shrink the start lifetime of
 * every child particle system.
 */
using UnityEngine;
using System;

public class ParticleBehaviour : MonoBehaviour
{
    public GameObject target;
    private Vector3 lastTargetPosition = new Vector3();
    private Vector3 lastTargetRotation = new Vector3();
    private bool followTargetRotation = false;
    private bool destroyWithTarget = false;
    private float stopEmitTimer = 0f;
    private float decreaseParticlesTimer = 0f;
    private float decreaseSpeedParticlesLifeTime = 0f;

    public void Follow(GameObject target, bool followTargetRotation, bool destroyWithTarget)
    {
        this.target = target;
        this.followTargetRotation = followTargetRotation;
        this.destroyWithTarget = destroyWithTarget;
        lastTargetPosition = target.transform.position;
        lastTargetRotation = target.transform.localEulerAngles;
    }

    public void StopEmittingAfter(float time) {
        stopEmitTimer = time;
    }

    public void DecreaseParticleLifeTime(float decreaseTime, float decreaseSpeed) {
        decreaseParticlesTimer = decreaseTime;
        decreaseSpeedParticlesLifeTime = decreaseSpeed;
    }

    private void StopEmittingNow() {
        foreach (ParticleSystem particleSystem in gameObject.GetComponentsInChildren<ParticleSystem>()) {
                var emission = particleSystem.emission;
                emission.enabled = false;
        }
    }

    private void DecreaseParticlesLifeTime(float step) {
        foreach (ParticleSystem particleSystem in gameObject.GetComponentsInChildren<ParticleSystem>()) {
                var main = particleSystem.main;
                // Each call moves the lifetime a fraction step toward zero, so repeated calls
                // shrink it geometrically. Example: a lifetime of 2 with step 0.1 becomes 1.8,
                // then 1.62.
                main.startLifetime = Mathf.Lerp(main.startLifetime.constant, 0f, step);
        }
    }

    void Update()
    {
        if (target != null)
        {
            // A zero stored position counts as not yet recorded; it is taken now, giving no
            // movement this frame.
            if (lastTargetPosition == new Vector3())
                lastTargetPosition = target.transform.position;

            // Only the target's change is applied, so the effect keeps whatever offset it had from
            // the target.
            transform.Translate(target.transform.position - lastTargetPosition, Space.World);
            lastTargetPosition = target.transform.position;

            if (followTargetRotation)
            {
                if (lastTargetRotation == new Vector3())
                    lastTargetRotation = target.transform.localEulerAngles;

                transform.Rotate(target.transform.localEulerAngles - lastTargetRotation);
                lastTargetRotation = target.transform.localEulerAngles;
            }
        }

        // Once a followed target is destroyed, Unity's overloaded null check makes target compare
        // equal to null here, and the effect removes itself if asked to.
        if (target == null && destroyWithTarget)
            GameObject.Destroy(gameObject);

        if (stopEmitTimer > 0) {
            stopEmitTimer = Mathf.Clamp(stopEmitTimer -= Time.deltaTime, 0, System.Single.PositiveInfinity);
            if (stopEmitTimer <= 0) {
                StopEmittingNow();
            }
        }

        if (decreaseParticlesTimer > 0) {
            decreaseParticlesTimer = Mathf.Clamp(decreaseParticlesTimer -= Time.deltaTime, 0, System.Single.PositiveInfinity);
        }

        // Shrinking begins when the delay reaches zero and then repeats every frame, scaled by
        // frame time.
        if (decreaseParticlesTimer == 0 && decreaseSpeedParticlesLifeTime > 0) {
            DecreaseParticlesLifeTime(decreaseSpeedParticlesLifeTime * Time.deltaTime);
        }
    }
}
