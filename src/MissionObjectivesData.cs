/*
 * Defines an asset listing main and optional objectives twice, as loaded values and as save
 * description, each entry pairing an ObjectiveDescriptionData with a state and a numeric ID.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/MissionSaveDescription", fileName = "MissionObjectiveData", order = 1)]
public class MissionObjectivesData : ScriptableObject
{
	[System.Serializable]
	public struct ObjectiveContainer
	{
		public ObjectiveDescriptionData oObjectiveDesc;
		public ObjectiveState state;
		public int iID;
	}

	public List<ObjectiveContainer> aMainObjectivesLoadedValues=new List<ObjectiveContainer>();
	public List<ObjectiveContainer> aOptionalObjectivesLoadedValues=new List<ObjectiveContainer>();

	public List<ObjectiveContainer> aMainObjectivesSaveDescription=new List<ObjectiveContainer>();
	public List<ObjectiveContainer> aOptionalObjectivesSaveDescription=new List<ObjectiveContainer>();

}
