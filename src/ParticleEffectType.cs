/*
 * Describes one particle effect by its resource path and timing settings, loads its prefab lazily
 * from Resources, and spawns instances. Show instantiates the prefab and tints named children. It
 * schedules destruction after LifeTime and applies mirroring, scale and sorting layer. If the root
 * has a ParticleBehaviour, Show hands it the emission and lifetime timers.
 */
using UnityEngine;
using System;

public class ParticleEffectType
{
    public float LifeTime { get; private set; }
    public float EmittingTime { get; private set; }
    public string AudioID {get; private set; }
    public float StartTimeParticlesDecrease {get; private set; }
    public float DecreaseSpeedParticlesLifeTime {get; private set; }
    public float FadeOutAfterPercentage {get; private set; }
    public string[] ObjectsToColorize { get; private set; }
    string prefabPath;
    UnityEngine.Object prefabObject;
    int lastPreload = -1;

    public ParticleEffectType(string prefabPath, float lifeTime, string audioID = "", float emittingTime = 0f, float startTimeParticlesDecrease = 0f, float decreaseSpeedParticlesLifeTime = 0f, float fadeOutAfterPercentage = 0f, string[] objectsToColorize = null)
    {
        this.prefabPath = prefabPath;
        this.LifeTime = lifeTime;
        this.AudioID = audioID;
        this.EmittingTime = emittingTime;
        this.StartTimeParticlesDecrease = startTimeParticlesDecrease;
        this.DecreaseSpeedParticlesLifeTime = decreaseSpeedParticlesLifeTime;
        this.FadeOutAfterPercentage = fadeOutAfterPercentage;
        // Null becomes an empty array so the loop in Show needs no check.
        ObjectsToColorize = objectsToColorize ?? new string[0];
    }

    public UnityEngine.Object PrefabObject
    {
        get
        {
            // With an empty path nothing is loaded and the getter returns null.
            if (prefabPath.Length > 0)
            {
                if (prefabObject == null)
                    prefabObject = Resources.Load(prefabPath);
            }

            return prefabObject;
        }
    }

    // preload a particle effect because the first time we show it there will be a frame drop
    public void Preload()
    {
        // Comparing frame counts means several calls within one frame attempt the load at most
        // once.
        if (lastPreload != Time.frameCount)
        {
            lastPreload = Time.frameCount;

            if (prefabPath.Length > 0)
            {
                if (PrefabObject == null)
                    prefabObject = Resources.Load(prefabPath);
            }
        }
    }

    public GameObject Show(Vector3 position, float angle, bool isMirrored = false, float scale = 1f, int sortingLayerId = -1, Color multiplyColor = default(Color))
    {
        Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
        GameObject particleObject = (GameObject)MonoBehaviour.Instantiate(PrefabObject, position, rotation);

        for (int i = 0; i < ObjectsToColorize.Length; i++)
        {
            Transform child = TransformFunctions.FindChildRecursively(particleObject.transform, ObjectsToColorize[i]);
            if (child != null)
            {
                SpriteRenderer spriteRend = child.GetComponent<SpriteRenderer>();
                // default(Color) is transparent black and means no tint; any other color replaces
                // the sprite's color outright.
                if (spriteRend != null && multiplyColor != default(Color))
                    spriteRend.color = multiplyColor;
            }
        }

        GameObject.Destroy(particleObject, LifeTime);
        Vector3 scaleVec3 = particleObject.transform.localScale;

        if (isMirrored)
            scaleVec3.x *= -1f;

        scaleVec3 *= scale;
        particleObject.transform.localScale = scaleVec3;

        // The default of -1 keeps the prefab's sorting layers; any non-negative id is set on every
        // renderer under the root.
        if (sortingLayerId >= 0)
            foreach (var renderer in particleObject.GetComponentsInChildren<Renderer>())
                renderer.sortingLayerID = sortingLayerId;

        ParticleBehaviour pb = particleObject.GetComponent<ParticleBehaviour>();
        if (pb)
        {
            // Only positive times are passed on, so a zero keeps emission and lifetimes unchanged
            // until LifeTime destroys the object.
            if (EmittingTime > 0) {
                pb.StopEmittingAfter(EmittingTime);
            }
            if (StartTimeParticlesDecrease > 0) {
                pb.DecreaseParticleLifeTime(StartTimeParticlesDecrease, DecreaseSpeedParticlesLifeTime);
            }
        }

        return particleObject;
    }
}
