/*
 * Holds the perk upgrades and chieftain button objects listed for one faction.
 */
using System.Collections.Generic;
using UnityEngine;

public class WikiFactionDefaults : MonoBehaviour
{
	public List<ConstructionAbility_Upgrade> Perks = new List<ConstructionAbility_Upgrade>();

	public List<GameObject> ChieftainButtons = new List<GameObject>();
}
