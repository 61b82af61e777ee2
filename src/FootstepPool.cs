/*
 * A global ring buffer of 250 footstep objects, created on first use. Each new footstep takes the
 * next slot, overwriting whichever footstep was placed 250 steps earlier.
 */
using UnityEngine;

public static class FootstepPool
{
    /// <summary>
    /// Data that SetFootstep reads to choose a sound, a footprint texture and the projector size.
    /// </summary>
    [System.Serializable]
    public struct FootstepDescription
    {
        public Texture2D footTexture;

        public AudioClip[] footstepSounds;

        public float footstepSize;

        public int footstepPriority;

        public float centerOffset;
    }

    public const int FOOTSTEPPOOLSIZE = 250;

    public const float FOOTSTEPLIFETIME = 2f;

    public const float FOOTSTEPAUDIOMAXDISTANCE = 35f;

    private static FootStepComponent[] footstepPool = new FootStepComponent[FOOTSTEPPOOLSIZE];

    private static int currentFootstepPoolIndex = 0;

    public static void AddFootstep(Vector3 position, Quaternion rotation, FootstepDescription desc, bool allowSound)
    {
        // Below BEAUTIFUL texture quality, footsteps are skipped entirely and the pool is not
        // built.
        if (SettingsSave.Instance.currentTextureQuality < SettingsSave.GeneralQuality.BEAUTIFUL)
        {
            return;
        }
        // An empty first slot is taken to mean the whole pool has not been created yet.
        if (footstepPool[0] == null)
        {
            InitFootstepPool();
        }
        footstepPool[currentFootstepPoolIndex].SetFootstep(position, rotation, desc, allowSound);
        currentFootstepPoolIndex++;
        // Wraps around, so the 251st footstep reuses slot 0.
        if (currentFootstepPoolIndex >= FOOTSTEPPOOLSIZE)
        {
            currentFootstepPoolIndex = 0;
        }
    }

    private static void InitFootstepPool()
    {
        currentFootstepPoolIndex = 0;
        for (int i = 0; i < FOOTSTEPPOOLSIZE; i++)
        {
            GameObject footstepComponent = new GameObject("Footstep_" + i);
            footstepComponent.AddComponent<AudioSource>();
            footstepComponent.AddComponent<Projector>();
            footstepPool[i] = footstepComponent.AddComponent<FootStepComponent>();
        }
    }
}
