using static Data;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Wraps the in-game chat prefab. Calls made before a successful Initialize reach null fields.
/// </summary>
public class ChatUIWindow : UIWindow
{
  private GameObject _windowroot;
  private GameObject _textField;
  private IngameChatUI _nowChatText; // A window above the input of the text.
  private InputField _textInput; // Input of the text
  private Text _chatLabel;
  public bool ProperlyInitialized;

	// Constructor
  public ChatUIWindow()
  {
    Initialize();
  }

	/// <summary>
	/// Function that initializes the Chat-UI-Window.
	/// Find all needed variables and hides the window.
	/// </summary>
  public void Initialize()
  {
    // When text chat is off the root is activated as hidden. A null root leaves
    // ProperlyInitialized false.
    _windowroot = UIManager.Instance.ActivateMenu("IngameChatUI", SettingsSave.Instance.textChatEnabled);

    if (!_windowroot)
      return;

    _nowChatText = _windowroot.GetComponent<IngameChatUI>();

    // Passing true includes inactive children, because the input row starts hidden.
    foreach (Transform t in _windowroot.GetComponentsInChildren<Transform>(true))
    {
      if (t.name == "Input")
      {
        _textField = t.gameObject;
      }

      if (t.name == "InputField")
      {
        _textInput                                   = t.GetComponent<InputField>();
        _textInput.transform.Find("Placeholder").GetComponent<Text>().text = Language.Get("CHAT_PLACEHOLDER_MESSAGE");
      }

      if (t.name == "ChatLabel")
      {
        _chatLabel = t.GetComponent<Text>();
      }
    }

    ShowWindow(false);
    ProperlyInitialized = true;
  }

	/// <summary>
	/// Function that is responsible for showing the Chat-UI-Window.
  /// Also will activate the Text-Input.
	/// </summary>
  public void ShowWindow(bool show)
  {
    // Does nothing if the "Input" child was not found, which also skips the focus and message
    // calls.
    if (!_textField) return;
    _textField.SetActive(show);

    if (show)
    {
      _textInput.ActivateInputField();
      _textInput.Select();

      _nowChatText.ShowMessages();
    }
    else
    {
      _textInput.DeactivateInputField();
      _nowChatText.HideMessages();
    }
  }

  public IEnumerator MoveTextEnd_NextFrame()
  {
    // Run as a coroutine; moving the caret in the same frame as activation does not hold.
    yield return 0; // Skip the first frame in which this is called.
    _textInput.MoveTextEnd(false); // Do this during the next frame.
  }

	/// <summary>
	/// Function to return if the Chat-InputText is active.
	/// </summary>
  public bool InputFieldIsFocused()
  {
    return _textInput.isFocused;
  }

	/// <summary>
  /// Function that adds a new line of text. The parameter will be the message.
	/// </summary>
  public void AddNewLineOfText(string text, bool makeSound)
  {
    // The numbers are forwarded as given to IngameChatUI.AddNewLine.
    _nowChatText.AddNewLine(text, 8f, 4f, 1f, makeSound);
  }

  public void RemoveAllLines()
  {
    _nowChatText.RemoveAllLines();
  }

	/// <summary>
  /// Getter for the inputText variable.
	/// </summary>
  public string GetText()
  {
    return _textInput.text;
  }

	/// <summary>
  /// Clears the inputText variable.
	/// </summary>
  public void ClearText()
  {
    _textInput.text = string.Empty;
  }

  /// <summary>
  /// Rebuilds the chat root whenever its active state differs from the chat setting, for example
  /// after the setting is changed.
  /// </summary>
  public void CheckIfEnabled()
  {
    if (_windowroot == null || _windowroot.activeSelf != SettingsSave.Instance.textChatEnabled)
    {
      _windowroot = UIManager.Instance.ActivateMenu("IngameChatUI", SettingsSave.Instance.textChatEnabled);
    }
  }

  public void UpdateChatLabel(ChatManager.Channel channel)
  {
    // Only clients show a channel label.
    if (WarpartyNetworkBehaviour.isClient == false)
    {
      return;
    }

    if (channel == ChatManager.Channel.All)
    {
      _chatLabel.text = "[" + Language.Get("ALL").ToUpper() + "]" + Language.Get("CHAT");
    }
    else if (channel == ChatManager.Channel.Team)
    {
      _chatLabel.text = "[" + Language.Get("TEAM").ToUpper() + "]" + Language.Get("CHAT");
    }
    else if (channel == ChatManager.Channel.Post)
    {
      _chatLabel.text = "[" + Language.Get("POST").ToUpper() + "]" + Language.Get("CHAT");
    }
  }
}
