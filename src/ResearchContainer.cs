/*
 * Research definition asset holding its action type, a completion event with a string and the
 * player, a notify flag, an ID, a language code, and a list of effects, each pairing an
 * affected-target description with the effect applied once researched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A concrete non-generic subclass of the generic UnityEvent, so the event and its listeners can be
/// serialized.
/// </summary>
[Serializable]
public class EventResearchComplete : UnityEngine.Events.UnityEvent<string, WarpartyPlayer>
{
    
}

[CreateAssetMenu(fileName = "Research_", menuName = "Construction abilities/Research Container", order = 1)]
public class ResearchContainer : ScriptableObject
{
    [Serializable]
    public struct researchEffectDesc
    {
        public AffectedDesc oAffectedByResearch;
        public EntityEffect oEffectWhenResearched;
    };

    public ActionTypeResearch ResearchType;

    public EventResearchComplete ResearchCompleteEvent = new EventResearchComplete();

    public bool ShouldNotifyOnComplete = true;

    public string sResearchID = "Doot";

    public List<researchEffectDesc> researchEffectDescriptions = new List<researchEffectDesc>();

    public string languageCode = string.Empty;
}
