/*
 * Maps crowd-control types and string IDs to particle effect prefabs through two lists edited in
 * the inspector. Each of the two lookup overloads returns the effect of the first matching entry,
 * or null when no entry matches, so duplicates after the first are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ParticleData", menuName = "Data/CrowdControlData", order = 1)]
public class CrowdControlParticleSettings : ScriptableObject
{
    /// <summary>
    /// Starts with one entry for each of the listed crowd-control types, and their effects are left
    /// to be assigned in the inspector.
    /// </summary>
    [Header("Particle settings for crowd control")]
    public List<CrowdControlParticleDataStruct> aCrowdControlParticleData = new List<CrowdControlParticleDataStruct>
    {
        new CrowdControlParticleDataStruct { eCC = ECrowdControl.CC_Berserk },
        new CrowdControlParticleDataStruct { eCC = ECrowdControl.CC_BuildingDisable },
        new CrowdControlParticleDataStruct { eCC = ECrowdControl.CC_Fear },
        new CrowdControlParticleDataStruct { eCC = ECrowdControl.CC_Silence },
        new CrowdControlParticleDataStruct { eCC = ECrowdControl.CC_Stun }
    };
    [Header("Particle Data collection")]
    public List<ParticleDefinition> aParticleDefinitions = new List<ParticleDefinition>();

    [System.Serializable]
    public struct CrowdControlParticleDataStruct
    {
        public ECrowdControl eCC;
        [NotNull]
        public GameObject oParticleEffect;
    }

    [System.Serializable]
    public struct ParticleDefinition
    {
        public string sUniqueID;
        public GameObject oParticleEffect;
    }

    public GameObject GetParticleEffect(ECrowdControl ecc)
    {
        // Any is checked first because the entries are structs, so First alone would throw when
        // nothing matches.
        if (!aCrowdControlParticleData.Any((s) => s.eCC == ecc))
            return null;

        return aCrowdControlParticleData.First((s) => s.eCC == ecc).oParticleEffect;
    }

    public GameObject GetParticleEffect(string sID)
    {
        // The Any guard keeps Find from returning a default struct, whose effect would be null
        // anyway.
        if (aParticleDefinitions.Any((p) => p.sUniqueID == sID))
            return aParticleDefinitions.Find((p) => p.sUniqueID == sID).oParticleEffect;
        return null;
    }
}
