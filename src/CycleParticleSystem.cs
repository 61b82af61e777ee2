/*
 * Holds whether a particle system cycles on by night or by day. It also gives lazily cached access
 * to the ParticleSystem and the level's MapManager. Update returns early while either of them is
 * missing.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CycleParticleSystem : MonoBehaviour
{    
    [Header("Cycling settings")]
    public CyclingType eCyclingType = CyclingType.ECT_OnByNight;

    ParticleSystem m_oParticleSystem;
    public ParticleSystem oParticleSystem
    {
        get
        {
            if (m_oParticleSystem == null)
            {
                m_oParticleSystem = GetComponent<ParticleSystem>();
            }
            return m_oParticleSystem;
        }
    }

    /// <summary>
    /// Read through LevelGameState.Instance on every access, so it always reflects the current
    /// level.
    /// </summary>
    public MapManager MapManager
    {
        get { return LevelGameState.Instance.MapManager; }
    }
    
    /// <summary>
    /// ECT_OnByNight has the value 0, so it is also what an unset serialized value reads as.
    /// </summary>
    public enum CyclingType
    {
        ECT_OnByNight=0,
        ECT_OnByDay,
    };

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (MapManager == null || oParticleSystem == null)
        {
            return;
        }
    }
}
