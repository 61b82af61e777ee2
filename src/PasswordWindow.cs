/*
 * Shows a password prompt for a chosen lobby entry and joins that entry's room only when the typed
 * password matches. The constructor stores the entry and the list window, then opens the screen at
 * once. Open finds and wires the buttons, field and error text, and Close unhooks and resets them.
 * EnterPassword runs from the Continue button or the Enter keys and either shows the error text or
 * closes both windows, joins the room and opens a lobby window.
 */
using UnityEngine;
using UnityEngine.UI;

public class PasswordWindow : UIWindow
{
    GameObject _menuRoot;
    Button _continueButton;
    Button _cancelButton;
    InputField _passwordField;

    LobbyListEntry _lobbyItem;
    LobbyListWindow _lobbyWindow;

    public Text passwordIncorrectText;

    public PasswordWindow(LobbyListEntry lobbyItem, LobbyListWindow lobbyWindow)
    {
        _lobbyItem = lobbyItem;
        _lobbyWindow = lobbyWindow;
        // Open runs here, so the fields that Update and Close use are already set.
        Open();
    }

    public override void Open()
    {
        base.Open();

        _menuRoot = UIManager.Instance.ActivateMenu("PasswordScreen", true);

        _continueButton = UIManager.Instance.FindButton(_menuRoot.transform, "ContinueButton");
		_continueButton.onClick.AddListener(EnterPassword);

		_cancelButton = UIManager.Instance.FindButton(_menuRoot.transform, "CancelButton");
		_cancelButton.onClick.AddListener(Close);

		_passwordField = UIManager.Instance.FindInputField(_menuRoot.transform, "PasswordInputField");
        _passwordField.text = string.Empty;

        // Set selectable button highlight
        SetHighlightedGameObject(_menuRoot, _passwordField.gameObject);

        passwordIncorrectText = UIManager.Instance.FindText(_menuRoot.transform, "TryAgainText");
        passwordIncorrectText.gameObject.SetActive(false);
    }

    public override void Update()
    {
        // Enter on the keypad or the main keyboard submits, just like Continue.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            EnterPassword();
        }
    }

    public override void Close()
    {
        base.Close();

        UIManager.Instance.ActivateMenu("PasswordScreen", false);

        // Open adds listeners each time it runs, so removing them here stops a reopened screen
        // from handling one click twice.
        _continueButton.onClick.RemoveAllListeners();
		_cancelButton.onClick.RemoveAllListeners();

        _passwordField.text = string.Empty;
        passwordIncorrectText.gameObject.SetActive(false);
    }

    public void EnterPassword()
    {
        // The typed text is hashed together with the room ID, so the stored Password must come
        // from the same hash.
        if (SteamConnect.HashLobbyPassword(_lobbyItem.MatchSettings.PUNRoomNameID, _passwordField.text) != _lobbyItem.MatchSettings.Password)
        {
            passwordIncorrectText.gameObject.SetActive(true);
            _passwordField.text = string.Empty;
            // Set selectable button highlight
            SetHighlightedGameObject(_menuRoot, _passwordField.gameObject);
        }
        else
        {
            // The list window closes first, then this one, before the room join and the new lobby
            // window.
            _lobbyWindow.Close();
            Close();
            Debug.Log("JoinGameClicked name: " + _lobbyItem.MatchSettings.GameName + " NAME: " + _lobbyItem.MatchSettings.PUNRoomNameID);
            WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Online, _lobbyItem.MatchSettings.PUNRoomNameID, _lobbyItem.MatchSettings.CloudRegion);
            WindowManager.Instance.OpenWindow(new LobbyWindow(false));
        }
    }
}
