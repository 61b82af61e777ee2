/// <summary>
/// A server region the online lobbies can be searched in: the save id, the text key and the
/// Photon region token (empty for all regions).
/// </summary>
public class RegionType
{
	public RegionType(int saveId, string languageID, string regionToken)
	{
		this.SaveId = saveId;
		this.LanguageID = languageID;
		this.RegionToken = regionToken;
	}

	public int SaveId
	{
		get; set;
	}

	public string LanguageID
	{
		get; set;
	}

	public string RegionToken
	{
		get; set;
	}
}

public static class RegionTypeData
{
	public static RegionType all;
	public static RegionType europe;
	public static RegionType us;
	public static RegionType asia;
	public static RegionType oceania;
	public static RegionType southAmerica;

	static RegionType[] regionTypes;

	public static void Init()
	{
		all = new RegionType(0, "REGION_ALL", string.Empty);
		europe = new RegionType(1, "REGION_EUROPE", "eu");
		us = new RegionType(2, "REGION_US", "us");
		asia = new RegionType(3, "REGION_ASIA", "asia");
		oceania = new RegionType(4, "REGION_OCEANIA", "au");
		southAmerica = new RegionType(5, "REGION_SOUTH_AMERICA", "sa");

		// Init must run before lookups; the array order is the save id order.
		regionTypes = new RegionType[] { all, europe, us, asia, oceania, southAmerica };
	}

	/// <summary>
	/// Unknown save ids fall back to all regions rather than returning null.
	/// </summary>
	public static RegionType GetRegionTypeBySaveId(int saveId)
	{
		for (int i = 0; i < regionTypes.Length; i++)
		{
			if (regionTypes[i].SaveId == saveId)
				return regionTypes[i];
		}
		return all;
	}

	/// <summary>
	/// The region with this Photon token, or all regions when none matches.
	/// </summary>
	public static RegionType GetRegionTypeByToken(string regionToken)
	{
		for (int i = 0; i < regionTypes.Length; i++)
		{
			if (regionTypes[i].RegionToken == (regionToken ?? string.Empty))
				return regionTypes[i];
		}
		return all;
	}

	public static RegionType[] GetAllRegionTypes()
	{
		return regionTypes;
	}
}
