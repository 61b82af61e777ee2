/*
 * Fills one friend row from its Friend data and moves its duel button between invite, invited and
 * joined states.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamFriendListItem : MonoBehaviour
{
    public SteamConnect.SteamFriend Friend;
    public Color normalColor;
    public Color clickedColor;
    public Color joinedColor;

    Button _duelButton;

    // Start is called before the first frame update
    void Start()
    {
        Transform content = transform.GetChild(0);

        // Friend must already be set when Start runs; FriendlistUI assigns it right after
        // Instantiate, before Start.
        RawImage profileImage = content.Find("ProfileImage").GetComponent<RawImage>();
        profileImage.texture = Friend.smallAvatar;

        Text profileName = content.Find("ProfileName").GetComponent<Text>();
        profileName.text = Friend.steamName;

        _duelButton = content.Find("DuelButton").GetComponent<Button>();
        ResetButtons();
    }

    public void ResetButtons()
    {
        // Clearing first keeps repeated calls from stacking InviteFriendToLobby; a friend already
        // in the lobby ends with no listener, so a click does nothing. This needs _duelButton,
        // which Start assigns.
        _duelButton.onClick.RemoveAllListeners();

        bool alreadyInLobby = false;
        foreach (WarpartyLobbyPlayer player in WarpartyLobbyPlayer.All)
        {
            // A friend counts as joined if any lobby player's profileID, wrapped as a CSteamID,
            // equals the friend's ID; the loop does not stop at the first match.
            if (new Steamworks.CSteamID(player.profileID) == Friend.friendID) alreadyInLobby = true;
        }

        if (!alreadyInLobby)
        {
            _duelButton.onClick.AddListener(InviteFriendToLobby);
            _duelButton.transform.Find("Text").GetComponent<Text>().color = normalColor;
            _duelButton.transform.Find("Text").GetComponent<UITranslatable>().languageID = "INVITE";
        } else
        {
            _duelButton.transform.Find("Text").GetComponent<Text>().color = joinedColor;
            _duelButton.transform.Find("Text").GetComponent<UITranslatable>().languageID = "JOINED";
        }
        _duelButton.transform.Find("Text").GetComponent<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
    }
    
    void InviteFriendToLobby()
    {
        // Removing the listeners first makes the invite a one-shot until ResetButtons wires the
        // button again, e.g. when FriendlistUI.Toggle runs.
        _duelButton.onClick.RemoveAllListeners();
        SteamConnect.Instance.InviteUserToLobby(Friend);
        _duelButton.transform.Find("Text").GetComponent<UITranslatable>().languageID = "INVITED";
        _duelButton.transform.Find("Text").GetComponent<UITranslatable>().UpdateText(Data.UISettings.AllInterfaceInUppercase);
        _duelButton.transform.Find("Text").GetComponent<Text>().color = clickedColor;
    }
}
