/*
 * One pooled footstep, made of an AudioSource that plays a random step sound and an orthographic
 * Projector that stamps a footprint texture. Awake configures both once. SetFootstep reuses the
 * object by moving it, restarting the sound and resetting a two-second lifetime. Update then fades
 * the footprint's alpha from 0.4 down to 0 over that time.
 */
using UnityEngine;

public class FootStepComponent : MonoBehaviour
{
    private AudioSource audioSource;

    private Projector projector;

    private float endOfLifetime;

    private void Awake()
    {
        audioSource = base.gameObject.GetComponent<AudioSource>();
        audioSource.maxDistance = 35f;
        audioSource.spatialBlend = 1f;
        audioSource.dopplerLevel = 0f;
        projector = base.gameObject.GetComponent<Projector>();
        projector.orthographic = true;
        projector.ignoreLayers = -67108865;
        projector.farClipPlane = 0.5f;
        if (projector.material == null)
        {
            // Each footstep gets its own copy of the settings material, so fading one footprint's
            // colour leaves the others alone.
            projector.material = new Material(Data.LocalGameSettings.footStepMaterial);
        }
    }

    public void SetFootstep(Vector3 position, Quaternion rotation, FootstepPool.FootstepDescription description, bool allowSound)
    {
        if (!base.isActiveAndEnabled)
        {
            // Reactivates a pooled object that was switched off before this reuse.
            base.gameObject.SetActive(value: true);
        }
        audioSource.Stop();
        // Sound plays only when it is allowed and the description has clips. Random.Range with int
        // bounds excludes the upper bound, so the index is always valid.
        if (description.footstepSounds.Length > 0 && allowSound)
        {
            audioSource.time = 0f;
            audioSource.clip = description.footstepSounds[Random.Range(0, description.footstepSounds.Length)];
            audioSource.volume = SettingsSave.Instance.AmbientVolumeFactor;
            audioSource.Play();
        }
        // Without a texture or a material, the projector is disabled, and the step can still play
        // its sound.
        if (description.footTexture != null && projector.material != null)
        {
            projector.enabled = true;
            projector.material.SetTexture("_ShadowTex", description.footTexture);
            projector.orthographicSize = description.footstepSize;
        }
        else
        {
            projector.enabled = false;
        }
        // The footstep is raised 0.2 units and pitched to point straight down (x = 90). It keeps
        // only the yaw of the given rotation.
        base.transform.position = position + Vector3.up * 0.2f;
        Vector3 euler = rotation.eulerAngles;
        euler.x = 90f;
        base.transform.rotation = Quaternion.Euler(euler);
        endOfLifetime = Time.time + 2f;
    }

    private void Update()
    {
        if (base.isActiveAndEnabled)
        {
            // (endOfLifetime - Time.time) / 2 falls from 1 to 0 over the lifetime, and Lerp clamps
            // it. Alpha therefore goes from 0.4 to 0 and stays at 0; one second in, it is 0.2.
            projector.material.SetColor("_Color", new Color(0f, 0f, 0f, Mathf.Lerp(0f, 0.4f, (endOfLifetime - Time.time) / 2f)));
        }
    }

    private void ClearFootstep()
    {
        if (base.isActiveAndEnabled)
        {
            base.gameObject.SetActive(value: false);
        }
    }
}
