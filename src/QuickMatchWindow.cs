/*
 * Runs the quick-match menu. Open activates it, wires the back, find and host buttons, switches
 * all four mode toggles on and highlights the find button. Close removes the button listeners and
 * hides the menu. Going back opens a new main menu window, and finding a match passes a null
 * filter to SearchForMatches.
 */
using UnityEngine;

using UnityEngine.UI;
using Steamworks;
using ExitGames.Client.Photon;
using Photon.Pun;

public class QuickMatchWindow : UIWindow
{
    private GameObject menuRoot;

    private Button backButton;
    private Button findMatch;
    private Button hostMatch;

    private Toggle duelToggle;
    private Toggle doublesToggle;

    private Toggle standardToggle;
    private Toggle chaosToggle;

    public QuickMatchWindow()
    {
        // Opening on construction means that creating the window is enough to show it.
        Open();
    }

    public override void Open()
    {
        base.Open();

        menuRoot = UIManager.Instance.ActivateMenu("QuickMatchWindow", true);

        backButton = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
        backButton.onClick.AddListener(OnBack);

        findMatch = UIManager.Instance.FindButton(menuRoot.transform, "FindMatchBtn");
        findMatch.onClick.AddListener(FindMatch);

        hostMatch = UIManager.Instance.FindButton(menuRoot.transform, "HostMatchBtn");
        hostMatch.onClick.AddListener(HostGame);

        duelToggle = UIManager.Instance.FindToggle(menuRoot.transform, "DuelToggle");
        // Every toggle is switched on each time the window opens, so choices from an earlier visit
        // are not kept.
        duelToggle.isOn = true;

        doublesToggle = UIManager.Instance.FindToggle(menuRoot.transform, "DoublesToggle");
        doublesToggle.isOn = true;

        standardToggle = UIManager.Instance.FindToggle(menuRoot.transform, "StandardToggle");
        standardToggle.isOn = true;

        chaosToggle = UIManager.Instance.FindToggle(menuRoot.transform, "ChaosToggle");
        chaosToggle.isOn = true;

        SetHighlightedGameObject(menuRoot, findMatch.gameObject);
    }

    public override void Close()
    {
        base.Close();
        findMatch.onClick.RemoveAllListeners();
        backButton.onClick.RemoveAllListeners();
        hostMatch.onClick.RemoveAllListeners();
        UIManager.Instance.ActivateMenu("QuickMatchWindow", false);
    }

    protected override void OnBack()
    {
        base.OnBack();
        // Closes this menu first, then hands a new MainMenuWindow to the WindowManager.
        Close();

        WindowManager.Instance.OpenWindow(new MainMenuWindow());
    }

    private void FindMatch()
    {
        SearchForMatches(null);
    }

    private void HostGame()
    {
        Close();
    }

    private void SearchForMatches(MatchFilter filter)
    {

    }
}
