/// <summary>
/// Holds a region ID and maximum player count, both set once at construction.
/// </summary>
public class MatchFilter
{
	public MatchFilter(int regionID, int maxPlayers)
	{
		RegionID = regionID;
		MaxPlayers = maxPlayers;
	}

	// Properties
	public int RegionID { get; private set; }
	public int MaxPlayers { get; private set; }
}
