/*
 * Wires the minimap panel of the PlayerUI menu. The constructor finds the minimap image and
 * frames, attaches click handlers and tooltips to the idle-villager, flare, score, home and view
 * buttons, and shows or hides the score panel by game mode. Update copies the player's current
 * minimap texture into the image and shows the idle villager count. The three view buttons set the
 * same static filter on both EntityUIComponent and DummyUIComponent, then refresh every entity's
 * minimap icons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MinimapPanelUI
{
    private GameObject miniMapPanel;
    private RawImage miniMapImage;
    private HumanPlayer _player;
    private GameObject _scoreText;
    private Image _cameraLockOn; 
    private Button _idleVillagerBtn;
    private TextMeshProUGUI _idleVillagersAmount;
    private Button _flareBtn;
    private Button _scoreBtn;
    private Button _homeBtn;
    private Button _fullViewBtn;
    private Button _ecoViewBtn;
    private Button _militaryViewBtn;

    public MinimapPanelUI(HumanPlayer p)
    {
        _player = p;
        Transform playerUITransform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
        miniMapPanel = playerUITransform.Find("BottomUIPanel").Find("MiniMapPanel").gameObject;
        miniMapImage = UIManager.Instance.FindRawImage(miniMapPanel.transform, "MiniMapRawImage");
        var miniMapFrame = UIManager.Instance.FindImage(miniMapPanel.transform, "MiniMapFrame");
        var miniMapFrameConsole = UIManager.Instance.FindImage(miniMapPanel.transform, "MiniMapFrameConsole");
        miniMapFrame.gameObject.SetActive(true);
        miniMapFrameConsole.gameObject.SetActive(true);
        _idleVillagerBtn = miniMapPanel.transform.Find("IdleVillagerSelectBtn").GetComponent<Button>();
        _idleVillagerBtn.onClick.RemoveAllListeners();
        _idleVillagerBtn.onClick.AddListener(OnIdleVillagerClicked);

        _idleVillagersAmount = _idleVillagerBtn.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
        // Tooltip text is looked up through Language.Get by key, so each button's label follows
        // the active language.
        _idleVillagerBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("IDLE_VILLAGER"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);

        // These buttons are searched for under the whole PlayerUI transform through UIManager, not
        // only inside the minimap panel.
        _flareBtn = UIManager.Instance.FindButton(playerUITransform, "FlareBtn");
        // Existing listeners are removed before adding, so rebuilding this panel does not fire a
        // handler twice. The idle-villager button is handled the same way.
        _flareBtn.onClick.RemoveAllListeners();
        _flareBtn.onClick.AddListener(OnFlareClicked);
        _flareBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("FLARE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);

        _scoreText = miniMapPanel.transform.Find("ScorePanel").gameObject;

        _scoreBtn = UIManager.Instance.FindButton(playerUITransform, "HideScoreBtn");
        _scoreBtn.onClick.RemoveAllListeners();
        _scoreBtn.onClick.AddListener(OnShowScoreClicked);
        _scoreBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("TOGGLE_SCORE"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);

        _homeBtn = UIManager.Instance.FindButton(playerUITransform, "HomeBtn");
        _homeBtn.onClick.RemoveAllListeners();
        _homeBtn.onClick.AddListener(OnHomeClicked);
        _homeBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("HOME"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _fullViewBtn = UIManager.Instance.FindButton(playerUITransform, "FullViewBtn");
        _fullViewBtn.onClick.RemoveAllListeners();
        _fullViewBtn.onClick.AddListener(OnFullViewClicked);
        _fullViewBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("FULL_VIEW"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _ecoViewBtn = UIManager.Instance.FindButton(playerUITransform, "EconomicViewBtn");
        _ecoViewBtn.onClick.RemoveAllListeners();
        _ecoViewBtn.onClick.AddListener(OnEconomicViewClicked);
        _ecoViewBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("ECONOMIC_VIEW"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
        _militaryViewBtn = UIManager.Instance.FindButton(playerUITransform, "MilitaryViewBtn");
        _militaryViewBtn.onClick.RemoveAllListeners();
        _militaryViewBtn.onClick.AddListener(OnMilitaryViewClicked);
        _militaryViewBtn.gameObject.GetComponent<InfoPanelTrigger>().Init(Language.Get("MILITARY_VIEW"), InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);

        // The score panel starts hidden in campaign mode, in the tutorial, or when the local
        // player is an observer. A missing local player fails the Unity bool check and is treated
        // as not an observer.
        if (GameState.campaignMode || PlayerProfileData.Instance.IsTutorial || (WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver))
        {
            _scoreText.SetActive(false);
        }
        else
        {
            _scoreText.SetActive(true);
        }
    }

    public void OnIdleVillagerClicked()
    {
        if (_player != null)
        {
            _player.SelectNextIdleVillager();
        }
    }

    public void OnFlareClicked()
    {
        if (_player != null)
        {
            _player.FlareClicked = true;
        }
    }
    void OnShowScoreClicked()
    {
        // Repeats the constructor's condition, so the toggle can never reveal the score in those
        // modes; otherwise it flips the panel's current visibility.
        if (GameState.campaignMode || PlayerProfileData.Instance.IsTutorial || (WarpartyPlayer.Local && WarpartyPlayer.Local.IsObserver))
        {
            _scoreText.SetActive(false);
        }
        else
        {
            _scoreText.SetActive(!_scoreText.activeSelf);
        }
    }
    void OnHomeClicked()
    {
        if (_player != null)
        {
            // Once the player has won, the home button pauses instead of toggling the options
            // menu.
            if (_player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Won) // meaning you haven't won yet
            {
                _player.ToggleOptionsMenu();
            }
            else
            {
                _player.Pause();
            }
        }
    }
    void OnMilitaryViewClicked()
    {
        if (_player != null)
        {
            // Skips the icon refresh when this filter is already active, so repeated clicks do no
            // work.
            if (EntityUIComponent.EntityTypeToShow != EntityUIType.ET_MilitaryEntities)
            {
                // Both static filters are kept equal, and set before UpdateMiniMapIcons runs so
                // the refresh sees the new value.
                DummyUIComponent.EntityTypeToShow = EntityUIType.ET_MilitaryEntities;
                EntityUIComponent.EntityTypeToShow = EntityUIType.ET_MilitaryEntities;
                UpdateMiniMapIcons();
            }
        }
    }
    void OnEconomicViewClicked()
    {
        if (_player != null)
        {
            if (EntityUIComponent.EntityTypeToShow != EntityUIType.ET_EconomyEntities)
            {
                DummyUIComponent.EntityTypeToShow = EntityUIType.ET_EconomyEntities;
                EntityUIComponent.EntityTypeToShow = EntityUIType.ET_EconomyEntities;
                UpdateMiniMapIcons();
            }
        }
    }
    void OnFullViewClicked()
    {
        if (_player != null)
        {
            if(EntityUIComponent.EntityTypeToShow != EntityUIType.ET_None)
            {
                    DummyUIComponent.EntityTypeToShow = EntityUIType.ET_None;
                    EntityUIComponent.EntityTypeToShow = EntityUIType.ET_None;
                    UpdateMiniMapIcons();
            }
         }
    }
    public void Update()
    {
        // Reassigned every frame, so a texture replaced by the rendering manager is picked up
        // without extra wiring.
        miniMapImage.texture = _player.oRenderingManager.oMinimapTex;

        int idleVillagersCount = _player.GetIdlingVillagers().Count;
        // The button is hidden when there are no idle villagers; otherwise its label reads "x 3"
        // for three villagers.
        if (idleVillagersCount < 1)
        {
            _idleVillagerBtn.gameObject.SetActive(false);
        }
        else
        {
            _idleVillagerBtn.gameObject.SetActive(true);
            // Utility.sb is a shared builder, so it is emptied before each use.
            Utility.sb.Length = 0;
            Utility.sb.Append("x ").Append(idleVillagersCount);
            _idleVillagersAmount.text = Utility.sb.ToString();
        }
    }
    private void UpdateMiniMapIcons()
    {
        // Walks every entity in the level, not only the player's own, skipping those with no UI
        // component.
        foreach (BaseEntity ent in LevelCollectionManager.Instance.aAllEntities)
        {
            if (ent.UIComponent)
            {
                // Berry bushes, crystals and capture points always pass true even when not
                // visible; every other entity passes its bIsVisible value.
                ent.UIComponent.RefreshMinimapIcons(ent.bIsVisible || ent.BuildingEntityType == BuildingEntityType.ET_BerryBush || ent.BuildingEntityType == BuildingEntityType.ET_Crystal || ent.BuildingEntityType == BuildingEntityType.ET_CapturePoint);
            }
        }
        // Raised after the real entities are refreshed, so dummy components can react to the new
        // filter.
        DummyUIComponent.UpdateMinimapIcon = true;
    }
}
