using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Script for cycling the material(s) of a single rendering by cycling a color.<para />
/// - The color goes by slerping a color between day and night based on the day/night transition value of the MapManager.<para />
/// When using this script you can change only one gameobject which will affect all materials on that gameobject,<para />
/// but it does not work with material on child gameobjects.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class CycleMaterial : MonoBehaviour
{
    /// <summary>
    /// One colour property, with its day and night values, that is blended on each matching
    /// material.
    /// </summary>
    [System.Serializable]
    public struct MaterialPropertyTarget
    {
        public string sPropName;
        public Color fDayValue;
        public Color fNightValue;
    }

    public List<MaterialPropertyTarget> aPropertyTargets = new List<MaterialPropertyTarget>();
    Renderer m_oRenderer;
    protected float fPrevTransitionValue = 0.0f; //prev value


    protected List<Material> aMaterials = new List<Material>();

    protected Renderer oRenderer
    {
        get
        {
            if (m_oRenderer == null)
            {
                m_oRenderer = GetComponent<Renderer>();
            }
            return m_oRenderer;
        }
    }
    
    public MapManager MapManager
    {
        get { return LevelGameState.Instance.MapManager; }
    }
    
    // Use this for initialization
    void Start()
    {
        //Instansiate all the material
        Material[] materialInstances = new Material[oRenderer.materials.Length];
        // Only materials that have at least one of the listed properties are copied, so that
        // shared assets are not changed.
        bool bMatch = false;
        int index = 0;
        foreach (Material mat in oRenderer.materials)
        {
            foreach (MaterialPropertyTarget target in aPropertyTargets)
            {
                if (mat.HasProperty(target.sPropName))
                {
                    aMaterials.Add(new Material(mat));
                    bMatch = true;
                    break;
                }
            }

            // aMaterials.Last() is the copy added for this material in the loop above.
            materialInstances[index] = bMatch ? aMaterials.Last() : mat;
            bMatch = false;
            index++;
        }

        oRenderer.materials = materialInstances;
    }

    // Update is called once per frame
    void Update()
    {
        // fPrevTransitionValue is never updated, so after any change away from 0 this blends every
        // frame.
        if (MapManager != null && fPrevTransitionValue != MapManager.fDayNightTransitionValue) //a change has been made
        {
            foreach (MaterialPropertyTarget target in aPropertyTargets)
            {
                foreach (Material mat in aMaterials)
                {
                    if (mat.HasProperty(target.sPropName))
                    {
                        // Every target property is set on every material that has it.
                        mat.SetColor(target.sPropName, Utility.slerpColor(target.fDayValue, target.fNightValue, MapManager.fDayNightTransitionValue));
                    }
                }
            }
        }
    }
}
