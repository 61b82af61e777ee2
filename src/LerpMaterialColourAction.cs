/*
 * Blends a colour property on the target objects' materials from each material's starting colour
 * toward cTargetColor over fTransitionTime seconds. On the first DoAction it copies every renderer
 * material under the targets that has the named property, records its colour, and puts the copies
 * back on the renderers. Update then drives the blend while the timer runs. The list is built once
 * and reused, so a later DoAction restarts the blend from the colours recorded at that first
 * build.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;

public class LerpMaterialColourAction : LevelAction
{
    [Header("Material colour lerp settings")]
    [Tooltip("List of gameobjects to find renderers in to replace materials with")]
    public List<GameObject> aTargets = new List<GameObject>();
    [Tooltip("Target colour to lerp too")]
    public Color cTargetColor = Color.white;
    [Tooltip("Name of the property in the material")]
    public string sTargetProperty = string.Empty;
    [Tooltip("time to lerp towards targetcolour")]
    public float fTransitionTime = 0.5f;

    /// <summary>
    /// Pairs a per-renderer material copy with the colour it had when copied, so each transition
    /// starts from that colour rather than the current one.
    /// </summary>
    protected struct MatColorDesc
    {
        public Color cOriginal;
        public Material matOriginal;
    }

    protected List<MatColorDesc> oTargetMaterials;
    protected float fTransitionTimeRemaining = 0;

    protected override void Update()
    {
        base.Update();

        // With fTransitionTime 0, DoAction sets the remaining time to 0, so this block never runs
        // and the colour never changes.
        if (fTransitionTimeRemaining > 0 && oTargetMaterials != null)
        {
            fTransitionTimeRemaining -= Time.deltaTime;

            foreach (MatColorDesc cDesc in oTargetMaterials)
            {
                // The blend factor is elapsed time over total time. For example, with
                // fTransitionTime 0.5 and 0.125 seconds left, the factor is 1 - 0.25 = 0.75.
                cDesc.matOriginal.SetColor(sTargetProperty, Utility.slerpColor(cDesc.cOriginal, cTargetColor, 1 - (fTransitionTimeRemaining / fTransitionTime)));
            }
        }
    }

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        // The timer is reset before the list is built, so the first Update after this call already
        // blends the new copies.
        fTransitionTimeRemaining = fTransitionTime;

        ConstructMaterialList();
    }

    protected void ConstructMaterialList()
    {
        // The list is built only once. Targets or renderers added after the first DoAction are not
        // picked up.
        if (oTargetMaterials != null)
        {
            return;
        }

        oTargetMaterials = new List<MatColorDesc>();

        //go trough all targets
        foreach (GameObject target in aTargets)
        {
            //go trough all renderers for each target
            foreach (Renderer oRend in target.GetComponentsInChildren<Renderer>())
            {
                // Slots that have the property get a fresh copy, so the colour change stays on
                // this renderer; the other slots keep their existing material.
                Material[] materialArray = new Material[oRend.materials.Length];

                for (int i = 0; i < oRend.materials.Length; i++)
                {
                    //does the material have the property we are targetting?
                    if (oRend.materials[i].HasProperty(sTargetProperty))
                    {
                        materialArray[i] = new Material(oRend.materials[i]);
                        oTargetMaterials.Add(new MatColorDesc()
                        {
                            cOriginal = materialArray[i].GetColor(sTargetProperty),
                            matOriginal = materialArray[i]
                        });
                    }
                    else
                    {
                        materialArray[i] = oRend.materials[i];
                    }
                }
                //assign materials back to the renderer
                oRend.materials = materialArray;
            }
        }

        // This is reached when the targets are empty or no material has the property; DoAction
        // still runs the timer over an empty list.
        if (oTargetMaterials.Count <= 0)
        {
            OutputDebugLogwarning("No materials have been found with propertyname " + sTargetProperty);
        }
    }
}
