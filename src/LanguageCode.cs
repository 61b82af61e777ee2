/// <summary>
/// The languages the game has texts for; the names are the codes the settings store ("EN", "DE",
/// ...). Korean, Chinese and Japanese are KR, CN and JP.
/// </summary>
public enum LanguageCode
{
	EN,
	DE,
	FR,
	NL,
	ES,
	PT,
	RU,
	PL,
	IT,
	TR,
	KR,
	CN,
	JP,
	BG
}
