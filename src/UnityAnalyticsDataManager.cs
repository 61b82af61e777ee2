/*
 * Gathers per-match gameplay counts in one shared instance and sends them as Unity Analytics
 * custom events. Gameplay code feeds it through the AddTo methods during a match,
 * RestartCurrentSession empties it for the next one, and SendEndGameData sends everything at the
 * end if the active build allows analytics. Units and powers keep one counter per type or name,
 * population keeps only its peak, and each talent pick stays a separate entry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Analytics;
using Debug = UnityEngine.Debug;

public class UnityAnalyticsDataManager
{
	private static bool _initialized;
	private static UnityAnalyticsDataManager _instance;

	/// <summary>
	/// The constructor sets _initialized, so only the first access builds the instance and later
	/// ones return it.
	/// </summary>
	public static UnityAnalyticsDataManager Instance
	{
		get
		{
			if (!_initialized)
			{
				_instance = new UnityAnalyticsDataManager();
			}
			return _instance;
		}
	}

	private UnityAnalyticsDataManager()
	{
		_initialized = true;
	}

	//Population Tracker
	private PopulationTracker PopTracker;

	public class PopulationTracker
	{
		public int MaxPopulation;

		/// <summary>
		/// Keeps the peak: reports of 12 then 8 leave 12. It starts at 0, so zero or negative
		/// reports change nothing.
		/// </summary>
		public void AddToPopulationCount(int newPop)
		{
			if (MaxPopulation < newPop)
			{
				MaxPopulation = newPop;
			}
		}
	}

	//Unit Tracker
	private readonly List<UnitTracker> _totalUnitsProducedOfEachType = new List<UnitTracker>();

	public class UnitTracker
	{
		public UnitEntityType UnitType;
		public int Count;

		public UnitTracker(UnitEntityType type, int count)
		{
			UnitType = type;
			Count = count;
		}
	}

	//Powers Tracker
	private readonly List<PowerTracker> _powersUsed = new List<PowerTracker>();

	public class PowerTracker
	{
		public string PowerName;
		public int Count;

		public PowerTracker(string name, int count)
		{
			PowerName = name;
			Count = count;
		}
	}

	//Talent Tracker
	private readonly List<TalentTracker> _talentsPicked = new List<TalentTracker>();

	public class TalentTracker
	{
		public string TalentName;
		public int Count;

		public TalentTracker(string name, int count)
		{
			TalentName = name;
			Count = count;
		}
	}



	/// <summary>
	/// Call before each match so earlier counts are not sent again; PopTracker is replaced with a
	/// fresh tracker, not left null.
	/// </summary>
	public void RestartCurrentSession()
	{
		PopTracker = new PopulationTracker();
		_totalUnitsProducedOfEachType.Clear();
		_powersUsed.Clear();
		_talentsPicked.Clear();
		_talentsPicked.Clear();
	}

	
	public void AddToPopulationList(int population)
	{
		if (PopTracker == null)
			PopTracker = new PopulationTracker();
		PopTracker.AddToPopulationCount(population);
	}

	/// <summary>
	/// Linear search by type: producing A, A, B gives [A:2, B:1], one entry per type in first-seen
	/// order. Powers merge the same way, by exact name.
	/// </summary>
	public void AddToUnitProductionList(UnitEntityType unit)
	{
		for (int i = 0; i < _totalUnitsProducedOfEachType.Count; i++)
		{
			if (_totalUnitsProducedOfEachType[i].UnitType == unit)
			{
				_totalUnitsProducedOfEachType[i].Count++;
				return;
			}
		}

		_totalUnitsProducedOfEachType.Add(new UnitTracker(unit, 1));
	}

	public void AddToPowersUsedList(string name)
	{
		for (int i = 0; i < _powersUsed.Count; i++)
		{
			if (_powersUsed[i].PowerName == name)
			{
				_powersUsed[i].Count++;
				return;
			}
		}

		_powersUsed.Add(new PowerTracker(name, 1));
	}

	/// <summary>
	/// No merge here: picking one talent twice gives two entries with count 1, so two events of
	/// that name are sent.
	/// </summary>
	public void AddToTalentList(string name)
	{
		_talentsPicked.Add(new TalentTracker(name, 1));
	}


	/// <summary>
	/// Nothing is cleared after sending, so a second call resends the same counts until
	/// RestartCurrentSession runs.
	/// </summary>
	public void SendEndGameData()
	{
		if (!Data.ActiveBuildType.UseAnalytics) return;

		SendPlayTimeData();
		SendPopulationData();
		SendUnitData();
		SendPowerData();
		SendTalentData();
	}

	private void SendPlayTimeData()
	{
		Analytics.CustomEvent("PlayTime", new Dictionary<string, object>
		{
			{"Time", WarpartyPlayer.Local.GetComponent<HumanPlayer>().SetEndTime()},
		});
	}

	private void SendPopulationData()
	{
		Analytics.CustomEvent("MaxPopulation", new Dictionary<string, object>
		{
			{"Count", PopTracker.MaxPopulation},
		});
	}

	private void SendUnitData()
	{
		foreach (UnitTracker unit in _totalUnitsProducedOfEachType)
		{
			// The event name is the enum value's name, so each unit type becomes its own event
			// with a Count parameter.
			Analytics.CustomEvent(unit.UnitType.ToString(), new Dictionary<string, object>
			{
				{"Count", unit.Count},
			});
		}
	}

	private void SendPowerData()
	{
		foreach (PowerTracker power in _powersUsed)
		{
			Analytics.CustomEvent(power.PowerName, new Dictionary<string, object>
			{
				{"Count", power.Count},
			});
		}
	}

	private void SendTalentData()
	{
		foreach (TalentTracker talent in _talentsPicked)
		{
			Analytics.CustomEvent(talent.TalentName, new Dictionary<string, object>
			{
				{"Count", talent.Count},
			});
		}
	}

	/// <summary>
	/// Reports one occurrence per call; this method and SendPlayerLeftData do not check the build's
	/// analytics flag.
	/// </summary>
	public void SendDisconnectData()
	{
		Analytics.CustomEvent("Players_Disconnected", new Dictionary<string, object>
		{
			{"Count", 1},
		});
	}

	public void SendPlayerLeftData()
	{
		Analytics.CustomEvent("Players_Left", new Dictionary<string, object>
		{
			{"Count", 1},
		});
	}
}
