/*
 * Shows the loading screen for a two-player ranked match. Open activates the menu and finds the
 * name, rank, faction, frame and avatar widgets. It fills them from the first two entries of
 * WarpartyPUNRoomManager.LobbyPlayers, shows the selected map preview, and turns on the one badge
 * per player whose object name matches that player's rank. Avatars arrive later through a
 * coroutine that polls Steam and flips each texture vertically before making a sprite. Update
 * spins the loading sign each frame, and Close hides the faction and map images, shows the cursor
 * again, clears the ranked flag and deactivates the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class RankedLoadingWindow : LoadingWindow
{
    /// <summary>
    /// Root of the activated menu; Open searches for every widget relative to it, so it must be
    /// assigned before any lookup.
    /// </summary>
    GameObject menuRoot;
    private TextMeshProUGUI _team1Player1Name;
    private TextMeshProUGUI _team1Player1Rank;
    private TextMeshProUGUI _team1Player1Faction;
    private Image _team1Player1BackgroundImage;
    /// <summary>
    /// Rank of the first lobby player. Its uppercased name is used both as the localization key for
    /// the rank text and as the badge object name, so it must be set before the badge loops at the
    /// end of Open.
    /// </summary>
    private PlayerProfileData.rank _team1Player1RankType;
    private Image _team1Player1ProfilePic;
    /// <summary>
    /// Badge images found under the team 1 text frame, in the order they are added in Open.
    /// </summary>
    private List<Image> _team1Player1Badges = new List<Image>();
    private TextMeshProUGUI _team2Player1Name;
    private TextMeshProUGUI _team2Player1Rank;
    private TextMeshProUGUI _team2Player1Faction;
    private Image _team2Player1BackgroundImage;
    private PlayerProfileData.rank _team2Player1RankType;
    private Image _team2Player1ProfilePic;
    private List<Image> _team2Player1Badges = new List<Image>();
    private Image _minimapImage;
    private TextMeshProUGUI _minimapText;
    
    private Image _loadingImage;

    /// <summary>
    /// Faction images that FindFaction turned on for either player; Close hides them and empties
    /// the list.
    /// </summary>
    private List<GameObject> _activeImage = new List<GameObject>();
    /// <summary>
    /// Passes false to the base constructor, blocks closing with Esc and opens at once. The cursor
    /// is hidden here and shown again only in Close.
    /// </summary>
    public RankedLoadingWindow() : base(false)
    {
        CanBeClosedWithEsc = false;
        Open();
        Cursor.visible = false;
    }



    public override void Open()
    {
        base.Open();
        menuRoot = UIManager.Instance.ActivateMenu("RankedLoadingWindow");
        
        _team1Player1Name = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team1Name");
        _team1Player1Rank = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team1Rank");
        _team1Player1Faction = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team1Faction");
        _team1Player1BackgroundImage = UIManager.Instance.FindImage(menuRoot.transform, "Player1Team1TextFrames");
        
        _team2Player1Name = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team2Name");
        _team2Player1Rank = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team2Rank");
        _team2Player1Faction = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Player1Team2Faction");
        _team2Player1BackgroundImage = UIManager.Instance.FindImage(menuRoot.transform, "Player1Team2TextFrames");
        
        // The profile pictures are searched under the text frame images, so the frames must be
        // found first.
        _team1Player1ProfilePic = UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "ProfilePicture");
        _team2Player1ProfilePic = UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "ProfilePicture");
        
        _loadingImage = UIManager.Instance.FindImage(menuRoot.transform, "LoadingSign");

        // Only indices 0 and 1 fill a slot: the first lobby player goes to team 1 and the second
        // to team 2, and further entries are skipped. With a single player, the team 2 widgets
        // keep their prefab contents and the team 2 rank stays at the enum default.
        for (int i = 0; i < WarpartyPUNRoomManager.LobbyPlayers.Count; i++)
        {
            if (i == 0)
            {
                _team1Player1Name.text = WarpartyPUNRoomManager.LobbyPlayers[i].playerName;
                // FindRank turns the player's elo score and name into a rank value, which drives
                // the text below and the badge choice later in Open.
                _team1Player1RankType = PlayerProfileData.Instance.FindRank(WarpartyPUNRoomManager.LobbyPlayers[i].eloScore, WarpartyPUNRoomManager.LobbyPlayers[i].playerName);
                _team1Player1Rank.text = Language.Get(_team1Player1RankType.ToString().ToUpper());
                FindFaction(_team1Player1Faction, WarpartyPUNRoomManager.LobbyPlayers[i].factionType, _team1Player1BackgroundImage);
                // The coroutine is started on the Image component, so it runs on that object. It
                // makes 5 attempts 0.2 s apart, giving the avatar about one second to appear.
                _team1Player1ProfilePic.StartCoroutine(TryToGetSteamPicture(5 , WarpartyPUNRoomManager.LobbyPlayers[i].profileID, _team1Player1ProfilePic));
                
            }
            else if (i == 1)
            {
                _team2Player1Name.text = WarpartyPUNRoomManager.LobbyPlayers[i].playerName;
                _team2Player1RankType = PlayerProfileData.Instance.FindRank(WarpartyPUNRoomManager.LobbyPlayers[i].eloScore, WarpartyPUNRoomManager.LobbyPlayers[i].playerName);
                _team2Player1Rank.text = Language.Get(_team2Player1RankType.ToString().ToUpper());
                FindFaction(_team2Player1Faction, WarpartyPUNRoomManager.LobbyPlayers[i].factionType, _team2Player1BackgroundImage);
                _team2Player1ProfilePic.StartCoroutine(TryToGetSteamPicture(5 , WarpartyPUNRoomManager.LobbyPlayers[i].profileID, _team2Player1ProfilePic));
            }
        }
        
        // The map preview is only set up when a lobby settings manager exists. Close disables
        // _minimapImage only when it has been assigned.
        if (LobbySettingsManager.Instance)
        {
            // The minimap image is looked up by the level's nameCode, which also serves as the
            // localization key for the map label.
            _minimapImage = UIManager.Instance.FindImage(menuRoot.transform, LobbySettingsManager.Instance.selectedLeveltype.nameCode);
            _minimapImage.gameObject.SetActive(true);
            _minimapText = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "MapText");
            _minimapText.text = Language.Get(LobbySettingsManager.Instance.selectedLeveltype.nameCode);
        }
        
        // Each badge is found by its object name under the player's frame; the loops below compare
        // those same names with the uppercased rank.
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "GONSTEEL"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "CRYSTALI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "CRYSTALII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "CRYSTALIII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "OBSIDIANI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "OBSIDIANII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "OBSIDIANIII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "IRONI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "IRONII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "IRONIII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "BRONZEI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "BRONZEII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "BRONZEIII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "COPPERI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "COPPERII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "COPPERIII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "STONEI"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "STONEII"));
        _team1Player1Badges.Add(UIManager.Instance.FindImage(_team1Player1BackgroundImage.transform, "STONEIII"));
        
        
        
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "GONSTEEL"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "CRYSTALI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "CRYSTALII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "CRYSTALIII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "OBSIDIANI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "OBSIDIANII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "OBSIDIANIII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "IRONI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "IRONII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "IRONIII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "BRONZEI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "BRONZEII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "BRONZEIII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "COPPERI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "COPPERII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "COPPERIII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "STONEI"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "STONEII"));
        _team2Player1Badges.Add(UIManager.Instance.FindImage(_team2Player1BackgroundImage.transform, "STONEIII"));
        
        // Shows the single badge whose name equals the uppercased rank and hides the others. For
        // example, a rank whose ToString is "IronII" becomes "IRONII" and matches the IRONII
        // badge. If no name matches, every badge stays hidden.
        for (int i = 0; i < _team1Player1Badges.Count; i++)
        {
            if (_team1Player1Badges[i].name == _team1Player1RankType.ToString().ToUpper())
            {
                _team1Player1Badges[i].gameObject.SetActive(true);
            }
            else
            {
                _team1Player1Badges[i].gameObject.SetActive(false);
            }
        }
        
        for (int i = 0; i < _team2Player1Badges.Count; i++)
        {
            if (_team2Player1Badges[i].name == _team2Player1RankType.ToString().ToUpper())
            {
                _team2Player1Badges[i].gameObject.SetActive(true);
            }
            else
            {
                _team2Player1Badges[i].gameObject.SetActive(false);
            }
        }
    }

    public override void Update()
    {
        // Turns the sign about the negative z axis at 500 degrees per second. Multiplying by
        // deltaTime keeps the speed independent of frame rate.
        _loadingImage.rectTransform.Rotate(-Vector3.forward * Time.deltaTime * 500);
    }
    /// <summary>
    /// Writes the localized faction name into text and adds the matching faction image under
    /// factionBackground to _activeImage. It then activates every image in that list, which
    /// includes any image added by an earlier call for the other player. A faction type with no
    /// case leaves the text unchanged and adds nothing.
    /// </summary>
    public void FindFaction(TextMeshProUGUI text, ChooseFactionType type, Image factionBackground)
    {
        switch(type)
        {
            case ChooseFactionType.FactionType_FactionChar:
                text.text = Language.Get("FACTION_CHAR_NAME");
                _activeImage.Add(UIManager.Instance.FindImage(factionBackground.transform, "Char").gameObject);
                break;
            case ChooseFactionType.FactionType_FactionMika:
                text.text = Language.Get("FACTION_MIKA_NAME");
                _activeImage.Add(UIManager.Instance.FindImage(factionBackground.transform, "Mika").gameObject);
                break;
            case ChooseFactionType.FactionType_FactionSuzn:
                text.text = Language.Get("FACTION_SAGE_NAME");
                _activeImage.Add(UIManager.Instance.FindImage(factionBackground.transform, "Sage").gameObject);
                break;
            case ChooseFactionType.FactionType_Random:
                text.text = Language.Get("RANDOM");
                _activeImage.Add(UIManager.Instance.FindImage(factionBackground.transform, "Random").gameObject);
                break;
        }
        foreach (var go in _activeImage)
        {
            go.SetActive(true);
        }
    }

    public override void Close()
    {
        base.Close();
        // Hides the faction images before clearing the list; otherwise they would no longer be
        // reachable through it and would stay active in the menu.
        foreach(var go in _activeImage)
        {
            go.SetActive(false);
        }
        
        _activeImage.Clear();
        // _minimapImage is assigned only when a LobbySettingsManager existed during Open.
        if (_minimapImage != null)
            _minimapImage.gameObject.SetActive(false);
        Cursor.visible = true;
        // Resets the ranked flag on the profile data when that instance exists.
        if(PlayerProfileData.Instance != null)
            PlayerProfileData.Instance.rankedGame = false;
        UIManager.Instance.ActivateMenu("RankedLoadingWindow", false);
    }

    /// <summary>
    /// Returns a new texture of the same size with its rows reversed, leaving the original
    /// untouched. Pixel (i, j) moves to (i, h-j-1); with h = 64, row 0 becomes row 63. GetPixel
    /// needs a readable source, and Apply uploads the written pixels.
    /// </summary>
    Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);
 
        int w = original.width;
        int h = original.height;

        for(int i=0; i < w; i++)
        {
            for(int j=0; j < h; j++)
            {
                flipped.SetPixel(i,h-j-1,original.GetPixel(i,j));
            }
        }

        flipped.Apply();
 
        return flipped;
    }

    /// <summary>
    /// Asks SteamConnect for the medium avatar up to tries times, waiting 0.2 s after each miss. On
    /// the first non-null texture it flips it, sets the sprite and stops. If every attempt returns
    /// null, the picture is left unchanged.
    /// </summary>
    IEnumerator TryToGetSteamPicture(float tries, ulong id, Image picture)
    {
        for(int i = 0; i < tries; i++)
        {
            Texture2D tex = SteamConnect.Instance.GetMediumAvatar(id, false);
            if( tex != null )
            {
                tex = FlipTexture(tex);
                // The Image may be destroyed while the coroutine waits; Unity's null comparison
                // also catches destroyed objects.
                if (picture != null)
                {
                    // The sprite covers the whole texture, and new Vector2() puts its pivot at the
                    // bottom-left corner.
                    picture.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2());
                }
                yield break;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
}
