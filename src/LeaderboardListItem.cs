using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a leaderboard list ("LBListItemNumberN"): place, name, Elo, wins, losses and the
/// button that shows the player's profile. Fields left unset in the layout are looked up by child
/// name on Awake.
/// </summary>
public class LeaderboardListItem : MonoBehaviour
{
	public Button ViewprofileButton;
	public Image ViewprofileButtonImage;
	public Text PlayerName;
	public Text PlayerRank;
	public Text WinGames;
	public Text LoseGames;
	public Text ELOScore;

	private void Awake()
	{
		if (ViewprofileButton == null)
		{
			ViewprofileButton = FindChild<Button>("ViewprofileButton");
		}
		if (ViewprofileButtonImage == null && ViewprofileButton != null)
		{
			ViewprofileButtonImage = ViewprofileButton.GetComponent<Image>();
		}
		if (PlayerName == null) PlayerName = FindChild<Text>("PlayerName");
		if (PlayerRank == null) PlayerRank = FindChild<Text>("PlayerRank");
		if (WinGames == null) WinGames = FindChild<Text>("WinGames");
		if (LoseGames == null) LoseGames = FindChild<Text>("LoseGames");
		if (ELOScore == null) ELOScore = FindChild<Text>("ELOScore");
	}

	private T FindChild<T>(string childName) where T : Component
	{
		Transform child = TransformFunctions.FindChildRecursively(transform, childName);
		return child != null ? child.GetComponent<T>() : null;
	}
}
