/*
 * After the first frame update, a timer runs for 6.5 seconds. Then the child particle systems stop
 * emitting once, and the particles already alive finish on their own.
 */
using UnityEngine;

public class BuildingRubbleFade : MonoBehaviour
{
    private ParticleSystem _particles;

    private float _timer;

    private bool _fading;

    private float _timeTillFade = 6.5f;

    private void Awake()
    {
        _particles = GetComponentInChildren<ParticleSystem>();
    }

    private void Update()
    {
        _timer += Time.deltaTime;
        if (!_fading && _timer > _timeTillFade)
        {
            _fading = true;
            // _fading stays true from here on, so the Stop call below runs only once for the life
            // of the component.
            _timer = 0f;
            _particles.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
