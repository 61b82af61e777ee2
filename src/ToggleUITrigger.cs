/*
 * Sets the active state of fixed PlayerUI children from its flags: ExecuteAction activates the
 * PlayerUI menu and walks named paths under TopUIPanel and BottomUIPanel. Talents go through
 * TalentUIBar.Instance when it exists, and OnDestroy allows talents again when this trigger hid
 * them.
 */
using UnityEngine;
using Rewired;

[System.Serializable]
public class ToggleUITrigger : CampaignActionTrigger
{
    /// <summary>
    /// Shows or hides parts of the in-game UI when the campaign trigger executes.
    /// </summary>

    public bool ShowTalents;

    public bool ShowFood;

    public bool ShowCrystal;

    public bool ShowPower;

    public bool ShowPopulation;

    public bool ShowTimer;

    public bool ShowMinimap;

    public bool ShowBottomBar;

    public bool ShowActionMenu;

    public bool ShowChat;

    public ToggleUITrigger() { }

    public override void ExecuteAction()
    {
        Transform GameUI = UIManager.Instance.ActivateMenu("PlayerUI").transform;

        // Without a TalentUIBar instance, the TalentBar object is switched directly instead.
        if (TalentUIBar.Instance != null)
        {
            TalentUIBar.Instance.AllowCampaignTalents = ShowTalents;
        }
        else
            GameUI.Find("TopUIPanel").Find("TalentBar").gameObject.SetActive(ShowTalents);

        GameUI.Find("TopUIPanel").Find("GameClockShell").gameObject.SetActive(ShowTimer);


        // Each path must match child names exactly; Transform.Find returns null for a missing
        // child, which makes the following .gameObject throw.
        GameUI.Find("TopUIPanel").Find("ResourceBar").Find("Food").gameObject.SetActive(ShowFood);
        GameUI.Find("TopUIPanel").Find("ResourceBar").Find("Crystal").gameObject.SetActive(ShowCrystal);
        GameUI.Find("TopUIPanel").Find("ResourceBar").Find("Power").gameObject.SetActive(ShowPower);
        GameUI.Find("TopUIPanel").Find("ResourceBar").Find("Population").gameObject.SetActive(ShowPopulation);

        GameUI.Find("BottomUIPanel").Find("MiniMapPanel").gameObject.SetActive(ShowMinimap);

        GameUI.Find("BottomUIPanel").Find("BottomPanelArt").gameObject.SetActive(ShowBottomBar);

        GameUI.Find("BottomUIPanel").Find("ActionPanel").gameObject.SetActive(ShowActionMenu);

        // The chat menu is activated through UIManager first, then its object is set to ShowChat.
        UIManager.Instance.ActivateMenu("IngameChatUI").gameObject.SetActive(ShowChat);
    }

    void OnDestroy()
    {
        //Do not do this if we want this off
        if (ShowTalents)
            return;

        // Runs on destroy whenever ShowTalents is false, whether or not ExecuteAction was called.
        if (TalentUIBar.Instance != null)
        {
            TalentUIBar.Instance.AllowCampaignTalents = true;
        }
    }
}
