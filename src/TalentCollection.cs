/*
 * Holds an editable list of talents as an asset and exposes it with an indexer, a Count and
 * foreach enumeration.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TalentCollection", menuName = "Data/Talent Collection", order = 1)]
public class TalentCollection : ScriptableObject, IEnumerable<Talent>
{
    public List<Talent> Talents = new List<Talent>();
    public int Count => Talents.Count;

    public Talent this[int key]
    {
        get { return Talents[key]; }
        set { Talents[key] = value; }
    }

    /// <summary>
    /// Reads through the indexer and checks Count again on each step, so it reflects the list as it
    /// is at that moment.
    /// </summary>
    public IEnumerator<Talent> GetEnumerator()
    {
        for (int i = 0; i < Count; i++)
        {
            yield return this[i];

        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

/// <summary>
/// Holds the data for one talent, edited in the inspector: its text, icon, blue flag, phase and the
/// construction abilities it unlocks.
/// </summary>
[System.Serializable]
public class Talent
{
    [SerializeField]
    public string TalentName;
    [SerializeField]
    public string TalentDescription;
    [SerializeField]
    public Sprite TalentImage;
    [SerializeField]
    public bool IsBlueTalent;
    [SerializeField]
    public int Phase;
    [SerializeField]
    public List<BaseConstructionAbility> ResearchAbilities = new List<BaseConstructionAbility>();
}
