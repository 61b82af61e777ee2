namespace PlatformRegion
{
	/// <summary>
	/// Sales regions of the Nintendo Switch build; ConsoleSettings keeps the active one.
	/// </summary>
	public enum SwitchRegion
	{
		JPN,
		USA,
		EUR,
		AUS,
		KOR,
		CHN,
		TWN
	}

	/// <summary>
	/// Sony regions of the PS4 build, named as in PS4DefaultAges and PS4ParentalControlLevels.
	/// </summary>
	public enum PS4Region
	{
		SCE_ASIA,
		SCEJ,
		SCEA,
		SCEE,
		SCEK
	}
}
