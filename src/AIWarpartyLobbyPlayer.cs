/*
 * Represents an AI-controlled slot in the multiplayer lobby, adding a difficulty level to the
 * shared lobby-player behaviour and syncing it over Photon. Awake builds the difficulty dropdown
 * and routes its changes into the AiType setter, which refreshes the read-only label. Initialize
 * must run after Awake: it fills the id, team, colour and faction options and picks dropdowns or
 * labels depending on whether this is the host, and OnStartClient later switches them by
 * authority. When the match starts, TransferLobbyPlayerToGamePlayer resolves a random faction,
 * spawns the in-game AI player with the same difficulty and a numbered name, and removes the lobby
 * object.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIWarpartyLobbyPlayer : WarpartyLobbyPlayer
{
    [HideInInspector]
    public ChooseFactionType FactionType;
    
    private Dropdown _AILevelDropdown;
    private TMPro.TextMeshProUGUI _aiLevelInfo;
    
    /// <summary>
    /// Backing field for AiType. Dropdown indexes and this enum are cast to each other directly, so
    /// the option order built in Awake must follow the enum's order.
    /// </summary>
    private AI_PlayerManager.DifficultyLevel m_AiType;

    /// <summary>
    /// The base class's fields go first, then the difficulty, so writer and reader stay in step.
    /// Reading goes through the AiType setter, so remote copies also refresh their label.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        
        if (stream.IsWriting)
        {
            stream.SendNext(AiType);
        }
        if (stream.IsReading)
        {
            AiType = (AI_PlayerManager.DifficultyLevel)stream.ReceiveNext();
        }
    }

    [HideInInspector]
    public AI_PlayerManager.DifficultyLevel AiType
    {
        get { return m_AiType; }
        // OnAiLevelChanged runs only on a real change, which updates the label. Both paths end
        // with the backing field holding the new value.
        set
        {
            if (value != m_AiType)
            {
                OnAiLevelChanged(value);
            }

            m_AiType = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        uiParent = transform.GetChild(0);

        // Five options whose index matches the difficulty cast. For example, index 2 is MEDIUM_AI.
        var levelOptions = new List<Dropdown.OptionData>();
        levelOptions.Add(new Dropdown.OptionData(Language.Get("VERY_EASY_AI")));
        levelOptions.Add(new Dropdown.OptionData(Language.Get("EASY_AI")));
        levelOptions.Add(new Dropdown.OptionData(Language.Get("MEDIUM_AI")));
        levelOptions.Add(new Dropdown.OptionData(Language.Get("HARD_AI")));
        levelOptions.Add(new Dropdown.OptionData(Language.Get("VERY_HARD_AI")));

        _AILevelDropdown = uiParent.Find("AILevel").Find("AILevelDropdown").GetComponent<Dropdown>();
        _aiLevelInfo = uiParent.Find("AILevel").Find("AILevelInfo").GetComponent<TMPro.TextMeshProUGUI>();
        // Shows the current default level before Initialize assigns one.
        OnAiLevelChanged(m_AiType);
        
        _AILevelDropdown.ClearOptions();
        _AILevelDropdown.AddOptions(levelOptions);
        _AILevelDropdown.Hide();
        
        // From here on, choosing an entry goes through AILevelDropdownChanged into AiType.
        // Assigning the dropdown value in Initialize also fires it when the index changes.
        _AILevelDropdown.onValueChanged.AddListener(AILevelDropdownChanged);
    }
    
    public void Initialize(int playerID, AI_PlayerManager.DifficultyLevel aiType, int team, bool isServer, int color = -1)
    {
        Debug.Log("Init Lobby AI", this);
        AiType = aiType;
        
        profileID = (ulong)playerID;

        teamNumber = (byte)team;
        
        // Takes the next free colour and shows it in the colour dropdown.
        playerColorIndex = (byte)GetNextPossibleColorId();
        _colorDropdown.value = playerColorIndex;
        
        _factionDropdown = uiParent.Find("Faction").Find("FactionDropdown").GetComponent<Dropdown>();
        _factionInfo = uiParent.Find("Faction").Find("FactionInfo").GetComponent<TMPro.TextMeshProUGUI>();

        _factionDropdown.ClearOptions();
        
        // _factions is built in parallel with factionOptions, so dropdown index n maps to
        // _factions[n], with Random at 0. Sage is added only when the build enables it, giving
        // three or four entries.
        List<Dropdown.OptionData> factionOptions = new List<Dropdown.OptionData>();
        factionOptions.Add(new Dropdown.OptionData(Language.Get("RANDOM")));
        _factions.Add(ChooseFactionType.FactionType_Random);
        
        factionOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_MIKA_NAME")));
        _factions.Add(ChooseFactionType.FactionType_FactionMika);
        factionOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_CHAR_NAME")));
        _factions.Add(ChooseFactionType.FactionType_FactionChar);

        if (Data.ActiveBuildType.SageEnabled)
        {
            factionOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_SAGE_NAME")));
            _factions.Add(ChooseFactionType.FactionType_FactionSuzn);
        }

        _factionDropdown.AddOptions(factionOptions);
        _factionDropdown.Hide();
        _factionDropdown.value = 0; //RANDOM

        // Enum value becomes dropdown index. For example, HARD_AI sits at index 3.
        _AILevelDropdown.value = (int)aiType;

        // Only the host gets the editable difficulty dropdown; everyone else sees the text label.
        if (isServer)
        {
            _AILevelDropdown.gameObject.SetActive(true);
            _aiLevelInfo.gameObject.SetActive(false);
        }
        else
        {
            _AILevelDropdown.gameObject.SetActive(false);
            _aiLevelInfo.gameObject.SetActive(true);
        }

        uiParent.localScale = new Vector3(1f, 1f, 1f);
        // AI slots count as ready at once and get a fixed rating of 1000.
        playerIsReady = true;

        eloScore = 1000;
        
        // The host recomputes colour options so other slots reflect the colour just taken.
        if (isServer)
        {
            UpdateAllColorOptions();
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // The authority holder gets editable faction, colour, team and level dropdowns; everyone
        // else gets the matching labels. This overrides the visibility set in Initialize.
        if (HasAuthority)
        {
            _factionDropdown.gameObject.SetActive(true);
            _factionInfo.gameObject.SetActive(false);
            
            _colorDropdown.gameObject.SetActive(true);
            _colorInfo.gameObject.SetActive(false);

            _teamDropdown.gameObject.SetActive(true);
            _teamInfo.gameObject.SetActive(false);
            
            _AILevelDropdown.gameObject.SetActive(true);
            _aiLevelInfo.gameObject.SetActive(false);
        }
        else
        {
            _factionDropdown.gameObject.SetActive(false);
            _factionInfo.gameObject.SetActive(true);
            
            _colorDropdown.gameObject.SetActive(false);
            _colorInfo.gameObject.SetActive(true);
            
            _teamDropdown.gameObject.SetActive(false);
            _teamInfo.gameObject.SetActive(true);
            
            _AILevelDropdown.gameObject.SetActive(false);
            _aiLevelInfo.gameObject.SetActive(true);
        }
    }
    
    public void UpdateLobbyPlayer()
    {
        _teamInfo.text = teamNumber.ToString();
        
        // Guards against an index past the end of the palette, leaving the label colour unchanged.
        if (playerColorIndex < playerColors.Count)
        {
            _colorInfo.color = playerColors[playerColorIndex].color;
        }
        
        UpdateAllColorOptions();
    }
    
    public void DestroyAILobbyPlayer()
    {
        // Destroys only before the game starts; the local variant below destroys unconditionally.
        if (!_gameStarted)
        {
            Destroy(gameObject);
        }
    }
    
    public void DestroyAILobbyPlayerLocally()
    {
        Destroy(gameObject);
    }
    
    public override void GameStarted()
    {
        base.GameStarted();
        
        // Difficulty is locked once the match begins.
        _AILevelDropdown.interactable = false;
    }
    
    public override void OnStartAuthority()
    {
        // Requests the name "AI". The final numbered name is set when transferring to the game
        // player.
        CmdChangeName("AI");
    }
    
    private void TeamChanged(int id)
    {
        teamNumber = (byte)id;
    }
    
    /// <summary>
    /// Returns false and keeps the colour if another slot already holds id. Otherwise it moves to
    /// the next free colour when another slot shares this one's current colour, else it takes id.
    /// Example: others hold 1 and 3, this holds 2, id is 4, so the colour becomes 4.
    /// </summary>
    private bool ColorChanged(int id)
    {
        foreach (var lobbyPlayer in WarpartyPUNRoomManager.LobbyPlayers)
        {
            if (lobbyPlayer == this)
            {
                continue;
            }
            
            if (lobbyPlayer.playerColorIndex == id)
            {
                return false;
            }
        }

        foreach (var lobbyPlayer in WarpartyPUNRoomManager.LobbyPlayers)
        {
            if (lobbyPlayer == this)
            {
                continue;
            }
            
            if (lobbyPlayer.playerColorIndex == playerColorIndex)
            {
                playerColorIndex = (byte)GetNextPossibleColorId();
                UpdateAllColorOptions();
                return true;
            }
        }
        
        playerColorIndex = (byte)id;
        UpdateAllColorOptions();
        
        return true;
    }

    private void AILevelDropdownChanged(int id)
    {
        AiType = (AI_PlayerManager.DifficultyLevel)id;
    }

    private void OnAiLevelChanged(AI_PlayerManager.DifficultyLevel diff)
    {
        m_AiType = diff;
        // Reads AiType right after storing it, so the label uses the new level. The enum name
        // doubles as the localization key.
        _aiLevelInfo.text = Language.Get(AiType.ToString());
    }

    public override WarpartyPlayer TransferLobbyPlayerToGamePlayer()
    {
        // Random.Range with ints excludes the upper bound. So the result is 0 or 1 without Sage
        // and 0 to 2 with it, and case 2 is reachable only when Sage is enabled.
        if (factionType == ChooseFactionType.FactionType_Random)
        {
            int randomValue;

            if (Data.ActiveBuildType.SageEnabled)
            {
                randomValue = Random.Range(0, 3);
            }
            else
            {
                randomValue = Random.Range(0, 2);
            }
            
            switch (randomValue)
            {
                case 0:
                    factionType = ChooseFactionType.FactionType_FactionMika;
                    break;
                case 1:
                    factionType = ChooseFactionType.FactionType_FactionChar;
                    break;
                case 2:
                    factionType = ChooseFactionType.FactionType_FactionSuzn;
                    break;
            }
        }
        
        // Name is the localized difficulty plus AllAi.Count plus one. For example, with two
        // entries and HARD_AI, the suffix is 3.
        playerName = Language.Get(AiType.ToString()) + " " + (AllAi.Count + 1);
        name = Language.Get(AiType.ToString()) + " " + (AllAi.Count + 1);
        
        // Spawns the AI prefab over PUN with this slot's init data, then casts it to AIPlayer to
        // copy the difficulty and name. The cast assumes the prefab carries AIPlayer.
        WarpartyPlayer player = WarpartyPUNUtility.PUNInstantiate(WarpartyPUNManager.s_AIplayerPrefab, 0, CreateInitDataPackage()).GetComponent<WarpartyPlayer>();
        
        var aiPlayer = player as AIPlayer;

        aiPlayer.SetDifficultyLevel(AiType);
        aiPlayer.name = Language.Get(AiType.ToString()) + " " + (AllAi.Count + 1);
        aiPlayer.playerName = Language.Get(AiType.ToString()) + " " + (AllAi.Count + 1);

        // Destroy AI Lobby Player
        RemoteDestroy();

        // The lobby object has been destroyed remotely; only the spawned player is returned.
        return player;
    }
}
