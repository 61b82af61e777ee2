using System;
using UnityEngine;

/// <summary>
/// One unit a chieftain's warparty can hold from the start (ChieftainSettings.aBaseAvailableUnits):
/// the unit prefab and how many of it may be in the warparty.
/// </summary>
[Serializable]
public class FactoryItem
{
	public Entity_Unit oUnitPrefab;

	[Tooltip("How many of this unit the warparty can hold")]
	public int iMaxAmount = 1;
}
