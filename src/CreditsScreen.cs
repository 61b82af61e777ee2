/*
 * Shows the credits menu with a single Back button, which closes the menu and opens the main menu.
 * Close removes the button's listener and deactivates the menu, so the next Open can register the
 * listener again without stacking a second one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static WindowManager;

public class CreditsScreen : UIWindow
{
    private GameObject _menuRoot;
    private Button _backBtn;

    public CreditsScreen()
    {
        ShowHand = false;
        Open();
    }

    public override void Open()
    {
        base.Open();
        _menuRoot = UIManager.Instance.ActivateMenu("CreditsWindow", true);
        _backBtn = UIManager.Instance.FindButton(_menuRoot.transform, "BackBtn");
        _backBtn.onClick.AddListener(OnBack);
        SetHighlightedGameObject(_menuRoot, _backBtn.gameObject);
        SetHighlightedGameObject(_menuRoot, _backBtn.gameObject);
    }

    protected override void OnBack()
    {
        base.OnBack();
        Close();
        WindowManager.Instance.OpenWindow(new MainMenuWindow());
    }

    public override void Close()
    {
        base.Close();
        _backBtn.onClick.RemoveAllListeners();
        UIManager.Instance.ActivateMenu("CreditsWindow", false);
    }
}
