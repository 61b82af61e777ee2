/*
 * Owns a human player's in-game HUD. The constructor builds the bottom bar, top bar and spectator
 * panels, switches the PlayerUI menu to the play layout and applies the saved HUD scales. Update
 * and Restart forward to the three panels, with Update running the top bar, then the bottom bar,
 * then the spectator panel. The static UpdateKeybinds flag tells panels to rebuild hotkey text,
 * and Update clears it on its second call after it is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GeneralPlayerUI
{
    #region PUBLIC MEMBERS
    public BottomBarUI BottomBarUI;
    public TopBarUI TopBarUI;
    public SpectatorUI SpectatorUI;
    /// <summary>
    /// Starts true, so the panels refresh keybind-dependent text during the first Update after
    /// startup.
    /// </summary>
    public static bool UpdateKeybinds = true;
    #endregion

    /// <summary>
    /// Records that one Update has already run with UpdateKeybinds set, so the next call can clear
    /// it.
    /// </summary>
    private bool hasCheckedKeybinds = false;

    public GeneralPlayerUI(WarpartyPlayer player)
    {
        BottomBarUI = new BottomBarUI(player);
        TopBarUI = new TopBarUI(player.GetComponent<HumanPlayer>());
        SpectatorUI = new SpectatorUI();
        EnterPlayMode();
        SetScale();
    }

    public void Restart()
    {
        BottomBarUI.Restart();
        TopBarUI.Restart();
        SpectatorUI.Restart();
    }

    public void Update()
    {
        // First call with the flag set only marks it; the second clears it before the panels
        // update, so panels updated here see it true in exactly one call.
        if(UpdateKeybinds && hasCheckedKeybinds)
        {
            hasCheckedKeybinds = false;
            UpdateKeybinds = false;
        }
        else if(UpdateKeybinds)
        {
            hasCheckedKeybinds = true;
        }

        TopBarUI.Update();
        BottomBarUI.Update();
        SpectatorUI.Update();
    }

    public UnitEntityType GetCurrentlySelectedEntityType()
    {
        return BottomBarUI.GetCurrentlySelectedEntityType();
    }
    /// <summary>
    /// Static, reading sizes from SettingsSave: the bottom art uses BottomHUDSize, the action panel
    /// 0.2 less, the minimap MiniMapSize minus 0.2, and the top-bar elements UpperHUDSize. For
    /// example, BottomHUDSize 1.0 gives art 1.0 and action panel 0.8. The menu's current activeSelf
    /// is passed to ActivateMenu instead of true, unlike the other methods here.
    /// </summary>
    public static void SetScale()
    {
        Transform playerUITransform = UIManager.Instance.ActivateMenu("PlayerUI", UIManager.Instance.FindMenu("PlayerUI").activeSelf).transform;
        playerUITransform.Find("BottomUIPanel").Find("BottomPanelArt").transform.transform.localScale = new Vector3(SettingsSave.Instance.BottomHUDSize, SettingsSave.Instance.BottomHUDSize, SettingsSave.Instance.BottomHUDSize);
        playerUITransform.Find("BottomUIPanel").Find("ActionPanel").transform.transform.localScale = new Vector3(SettingsSave.Instance.BottomHUDSize - 0.2f, SettingsSave.Instance.BottomHUDSize - 0.2f, SettingsSave.Instance.BottomHUDSize - 0.2f);
        playerUITransform.Find("BottomUIPanel").Find("MiniMapPanel").transform.transform.localScale = new Vector3(SettingsSave.Instance.MiniMapSize - 0.2f, SettingsSave.Instance.MiniMapSize - 0.2f, SettingsSave.Instance.MiniMapSize - 0.2f);
        playerUITransform.Find("TopUIPanel").Find("GameClockShell").transform.transform.localScale = new Vector3(SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize);
        playerUITransform.Find("TopUIPanel").Find("TalentBar").transform.transform.localScale = new Vector3(SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").transform.transform.localScale = new Vector3(SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize);
        playerUITransform.Find("TopUIPanel").Find("SurvivalMode").transform.localScale = new Vector3(SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize);
        playerUITransform.Find("TopUIPanel").Find("KingOfTheHill").transform.localScale = new Vector3(SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize, SettingsSave.Instance.UpperHUDSize);

    }

    /// <summary>
    /// Keeps the bottom art and minimap on, hides the hero skill area and action panel, and hides
    /// each top-bar child listed while leaving TopUIPanel itself active.
    /// </summary>
    public void EnterObserverMode()
    {
        Transform playerUITransform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
        playerUITransform.Find("BottomUIPanel").Find("BottomPanelArt").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("BottomPanelArt").Find("HeroSkillArea").gameObject.SetActive(false);
        playerUITransform.Find("BottomUIPanel").Find("ActionPanel").gameObject.SetActive(false);
        playerUITransform.Find("BottomUIPanel").Find("MiniMapPanel").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("SurvivalMode").gameObject.SetActive(false);
        playerUITransform.Find("TopUIPanel").Find("TalentBar").gameObject.SetActive(false);
        playerUITransform.Find("TopUIPanel").Find("KingOfTheHill").gameObject.SetActive(false);
        playerUITransform.Find("TopUIPanel").Find("GameClockShell").gameObject.SetActive(false);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").gameObject.SetActive(false);
    }
    /// <summary>
    /// Turns back on what observer mode hides, plus each resource entry and the in-game chat menu.
    /// SurvivalMode and KingOfTheHill are not touched here, so they keep whatever state they had.
    /// </summary>
    public void EnterPlayMode()
    {
        Transform playerUITransform = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;
        playerUITransform.Find("TopUIPanel").Find("TalentBar").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("GameClockShell").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").Find("Food").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").Find("Crystal").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").Find("Power").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").Find("ResourceBar").Find("Population").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("MiniMapPanel").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("BottomPanelArt").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("BottomPanelArt").Find("HeroSkillArea").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("ActionPanel").gameObject.SetActive(true);
        playerUITransform.Find("BottomUIPanel").Find("MiniMapPanel").gameObject.SetActive(true);
        playerUITransform.Find("TopUIPanel").gameObject.SetActive(true);
        UIManager.Instance.ActivateMenu("IngameChatUI", true).gameObject.SetActive(true);
    }
}
