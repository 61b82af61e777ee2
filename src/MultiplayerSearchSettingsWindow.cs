/*
 * Shows the multiplayer search menu with back, find-match and host-match buttons. Open adds the
 * click listeners and Close removes all of them, so each open wires the buttons only once.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerSearchSettingsWindow : UIWindow
{
	GameObject menuRoot;
	Button backButton;
	Button findMatch;
	Button hostMatch;

	public MultiplayerSearchSettingsWindow()
	{
		Open();
	}

	public override void Open()
	{
		base.Open();
		menuRoot = UIManager.Instance.ActivateMenu("MultiplayerSearchWindow", true);

		backButton = UIManager.Instance.FindButton(menuRoot.transform, "BackBtn");
		backButton.onClick.AddListener(OnBack);

		findMatch = UIManager.Instance.FindButton(menuRoot.transform, "FindMatchBtn");
		findMatch.onClick.AddListener(FindMatch);

		hostMatch = UIManager.Instance.FindButton(menuRoot.transform, "HostMatchBtn");
		hostMatch.onClick.AddListener(HostGame);
	}

	public override void Close()
	{
		base.Close();

		findMatch.onClick.RemoveAllListeners();
		backButton.onClick.RemoveAllListeners();
		hostMatch.onClick.RemoveAllListeners();

		UIManager.Instance.ActivateMenu("MultiplayerSearchWindow", false);
	}

	/// <summary>
	/// Closes this menu first and then opens the main menu in its place.
	/// </summary>
	protected override void OnBack()
    {
		base.OnBack(); 
		Close();
        WindowManager.Instance.OpenWindow(new MainMenuWindow());
    }

	void FindMatch()
	{
	}

	void HostGame()
	{
	}
}
