/*
 * Moves a meteor from where it spawned toward a destination at the speed given to Initialize. Near
 * the target it plays an impact sound and, if the point is visible, shows an impact effect, then
 * it destroys itself on arrival. Initialize should run before the first Update, because Start
 * records the start point and Update interpolates from there toward _destination.
 */
using UnityEngine;

public class MeteorSkill : MonoBehaviour
{
    public AudioClip[] PowerSounds;
    public GameObject Impact;

    private float _lerpTimer;
    private Vector3 StartPosition;
    public bool IsWithinVision;
    public float AOERange = 15f;
    public float Damage = 0.25f;

    private float _meteorSpeed = 1f;

    private bool _impactSpawned;
    
    private Vector3 _destination;

    public void Initialize(Vector3 destination, float speed)
    {
        _meteorSpeed = speed;
        _destination = destination;
    }

    private void Start()
    {
        EffectSoundManager.AddSoundData(PowerSounds, UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Spawn, DinoType.DT_None, PowerType.PT_Meteor, WarpartyPlayer.Local.GetFactionType(), 4, 0.2f);

        StartPosition = transform.position;
    }

    private void Update()
    {
        // _lerpTimer is the interpolation fraction. With speed 0.5 it reaches 1 after two seconds,
        // and Lerp clamps anything beyond that, so the meteor comes to rest exactly on the
        // destination and the 0.1 check below is reached.
        _lerpTimer += Time.deltaTime * _meteorSpeed;
        transform.position = Vector3.Lerp(StartPosition, _destination, _lerpTimer);
        
        // The 3-unit threshold starts the impact slightly before arrival, and _impactSpawned keeps
        // it to a single time.
        if (Vector3.Distance(transform.position, _destination) < 3 && !_impactSpawned && WarpartyPlayer.Local)
        {
            _impactSpawned = true;
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_Spawn, DinoType.DT_None, PowerType.PT_Meteor, WarpartyPlayer.Local.GetFactionType(), true, transform.position, true, false, 1f, 1f, false);

            if (Utility.IsPointVisibleForLocalPlayer(transform.position, 0f))
            {
                if (Impact)
                {
                  // The effect is placed at the destination rather than at the meteor's current
                  // position, and it is removed after 10 seconds.
                  Destroy(Instantiate(Impact, _destination, Impact.transform.rotation), 10);
                }
            }
            
        }
        
        if (Vector3.Distance(transform.position, _destination) < 0.1f)
        {
            Destroy(gameObject);
        }
        
    }
}
