/*
 * Runs per-player text chat over Photon. On the local client it reads the typed line, switches
 * between the All, Team and Post channels, and sends messages. On the server side (isServer) it
 * loops over every human player, and each receiving client tags and filters the line before
 * showing it. A message goes from a Cmd method, through Command by name, to the PUNCmd method and
 * the SendTo loop; from there it goes through each player's Rpc method to the PUNRpc method, which
 * adds it only on the local player's instance. OnStartClient must run before OnGUI or Update,
 * because it sets the owner and creates the chat window that both of them use.
 */
using static Data;
using Photon.Pun;
using UnityEngine;

[System.Serializable]
public class ChatManager : WarpartyNetworkBehaviour
{
	#region private

	//the player attached to the same player as this manager
	private WarpartyPlayer _owner;
	/// <summary>
	/// True while the chat input is open. OnGUI and Update read it to decide whether Return,
	/// Escape, slash commands and the open buttons apply.
	/// </summary>
	private bool _openChatWindow = false;
	private bool _ignoreChat;

	private ChatUIWindow _chatWindow = null;

	public enum Channel { All, Team, Post }
	/// <summary>
	/// Team is the default. Update forces Post for observers, and while in Post the slash commands
	/// cannot switch away from it.
	/// </summary>
	private Channel _currentChannel = Channel.Team;

	/// <summary>
	/// Counts seconds since the input was last closed. Update ignores Escape and the open buttons
	/// until it reaches 0.2, which is about 12 frames at 60 fps.
	/// </summary>
	private float _delayOnNewMessageTimer;
	private float _delayOnNewMessageTime = 0.2f;

	/// <summary>
	/// Accumulates time once the pause window has been seen. _afterPause keeps this branch running
	/// after the window hides, so Update keeps returning early until 0.2 seconds have passed.
	/// </summary>
	private float _delayOpeningAfterPause;
	private float _delayOpeningAfterPauseTime = 0.2f;
	private bool _afterPause = false;

	/// <summary>
	/// Mirrors the text-chat setting, but is forced false in campaign mode both here and in Update.
	/// </summary>
	private bool _chatWindowIsEnabled = false;
	/// <summary>
	/// Last value passed to LockCamera, so camera and input locking change only on a real
	/// transition.
	/// </summary>
	private bool _wasFocussed;
	#endregion

	#region inspector
	[SerializeField]
	public float ChatDisplayTime = 10f;

	#endregion

	public ChatUIWindow ChatWindow
    {
		get { return _chatWindow; }
    }

	protected override void Start()
    {
		base.Start();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		_chatWindowIsEnabled = SettingsSave.Instance.textChatEnabled;
		if (GameState.campaignMode)
		{
			_chatWindowIsEnabled = false;
		}

		_owner = GetComponent<WarpartyPlayer>();

		_chatWindow = new ChatUIWindow();

		ShowStartMessage();
		ChatWindow.UpdateChatLabel(_currentChannel);
	}

	/// <summary>
	/// Return is read here from IMGUI key events, and only for the local player. It either applies
	/// a slash command or sends the text to the current channel, and in every case it clears and
	/// closes the input.
	/// </summary>
	void OnGUI()
	{
		if (!isClient) return;

		if (!_owner.isLocalPlayer) return;

		Event keyEvent = Event.current;
		if (_openChatWindow && keyEvent.isKey && keyEvent.keyCode == KeyCode.Return)
		{
			if (_chatWindow.GetText() != string.Empty)
			{
				// A line starting with '/' is a command. '/' plus the localized ALL or TEAM word,
				// compared after ToUpper on both sides, switches channel unless the channel is
				// Post. Any other slash text is dropped without being sent.
				if (_chatWindow.GetText().Length > 0 && _chatWindow.GetText()[0] == '/')
				{
					if (_chatWindow.GetText().ToUpper().Equals("/" + Language.Get("ALL").ToUpper()) && _currentChannel != Channel.Post)
					{
						_currentChannel = Channel.All;
						ChatWindow.UpdateChatLabel(_currentChannel);
						_openChatWindow = true;
					}
					else if (_chatWindow.GetText().ToUpper().Equals("/" + Language.Get("TEAM").ToUpper()) && _currentChannel != Channel.Post)
					{
						_currentChannel = Channel.Team;
						ChatWindow.UpdateChatLabel(_currentChannel);
						_openChatWindow = true;
					}
				}
				else
				{
					// The current channel selects which server-side loop the Command reaches. Post
					// is used for any channel other than All and Team.
					if (_currentChannel == Channel.All)
					{
						//Server send to all messages in chat
						CmdSendMessageToALL(_chatWindow.GetText(), _owner.gameObject);
					}
					else if (_currentChannel == Channel.Team)
					{
						//Server send to team only
						CmdSendMessageToTeam(_chatWindow.GetText(), _owner.gameObject);
					}
					else
					{
						//Server send to other observers
						CmdSendMessageToPost(_chatWindow.GetText(), _owner.gameObject);
					}
					_openChatWindow = false;
				}
			}

			// Resetting the timer restarts the 0.2-second guard that Update applies to Escape and
			// the open buttons.
			_delayOnNewMessageTimer = 0;
			_chatWindow.ClearText();
			_openChatWindow = false;
			ShowWindow(_openChatWindow);
			LockCamera(_openChatWindow);
		}
	}

	void Update()
	{
		// Checks run in this order: settings sync, campaign override, local-player and window
		// initialization, observer channel, pause delay, live slash commands, and then the
		// new-message delay before Escape and the open buttons.
		if (!isClient || _ignoreChat) return;

		// The settings flag is re-read every frame, so toggling text chat takes effect at once.
		// CheckIfEnabled is called only when the value changes.
		if (_chatWindowIsEnabled != SettingsSave.Instance.textChatEnabled)
		{
			_chatWindowIsEnabled = SettingsSave.Instance.textChatEnabled;
			_chatWindow.CheckIfEnabled();
		}

		if (_chatWindowIsEnabled && GameState.campaignMode)
		{
			_chatWindowIsEnabled = false;
			_chatWindow.CheckIfEnabled();
		}

		if (!_chatWindowIsEnabled) return;

		if (!_owner.isLocalPlayer) return;

		// Initialization takes a whole frame. Nothing else is handled until the window reports
		// that it is ready.
		if (!_chatWindow.ProperlyInitialized)
		{
			_chatWindow.Initialize();
			return;
		}

		if (WarpartyPlayer.Local.IsObserver && _currentChannel != Channel.Post)
		{
			_currentChannel = Channel.Post;
			ChatWindow.UpdateChatLabel(_currentChannel);
		}

		// Example: with deltaTime 0.05, each frame adds 0.05 and the method returns early until
		// the sum reaches 0.2. After that both fields are reset.
		if (WindowManager.Instance.isPauseWindowVisible || _afterPause)
		{
			_delayOpeningAfterPause += Time.deltaTime;
			_afterPause = true;
			if (_delayOpeningAfterPauseTime > _delayOpeningAfterPause)
			{
				return;
			}
			_afterPause = false;
			_delayOpeningAfterPause = 0.0f;
		}

		if (_openChatWindow)
		{
			// A visible loading screen closes the input and unlocks the camera straight away,
			// discarding any typed text.
			if (WindowManager.Instance.IsLoadingWindowVisible)
			{
				_delayOnNewMessageTimer = 0;
				_chatWindow.ClearText();
				_openChatWindow = false;
				ShowWindow(_openChatWindow);
				LockCamera(_openChatWindow);
				return;
			}

			// Slash commands are also matched while the player types, so a complete command
			// switches channel and clears the field before Return is pressed.
			if (_chatWindow.GetText().Length > 0 && _chatWindow.GetText()[0] == '/')
			{
				if (_chatWindow.GetText().ToUpper().Equals("/" + Language.Get("ALL").ToUpper()) && _currentChannel != Channel.Post)
				{
					_currentChannel = Channel.All;
					ChatWindow.UpdateChatLabel(_currentChannel);
					_chatWindow.ClearText();
				}
				else if (_chatWindow.GetText().ToUpper().Equals("/" + Language.Get("TEAM").ToUpper()) && _currentChannel != Channel.Post)
				{
					_currentChannel = Channel.Team;
					ChatWindow.UpdateChatLabel(_currentChannel);
					_chatWindow.ClearText();
				}
			}
		}

		_delayOnNewMessageTimer += Time.deltaTime;
		if (_delayOnNewMessageTime > _delayOnNewMessageTimer)
		{
			return;
		}

		if (_openChatWindow && Input.GetKeyDown(KeyCode.Escape))
		{
			_delayOnNewMessageTimer = 0;
			_chatWindow.ClearText();
			_openChatWindow = false;
			ShowWindow(_openChatWindow);
			LockCamera(_openChatWindow);
		}

		bool openWindow = false;
		// Buttons are read on release and only while the input is closed. If both are released in
		// the same frame, All takes priority.
		if (InputController.Instance.GetButtonUp("OpenAllChat", false) && !_openChatWindow)
		{
			_currentChannel = Channel.All;
			ChatWindow.UpdateChatLabel(_currentChannel);
			openWindow = true;
		}
		else if (InputController.Instance.GetButtonUp("OpenTeamChat", false) && !_openChatWindow)
		{
			_currentChannel = Channel.Team;
			ChatWindow.UpdateChatLabel(_currentChannel);
			openWindow = true;
		}

		if (openWindow)
		{
			_openChatWindow = true;
			ShowWindow(_openChatWindow);
			LockCamera(_openChatWindow);
		}
	}

	/// <summary>
	/// StartCoroutine cannot run on an inactive object, so the move of the text cursor to the end
	/// is skipped while the object is inactive.
	/// </summary>
	private void ShowWindow(bool open)
    {
		_chatWindow.ShowWindow(open);

		if(gameObject.activeSelf == true)
        {
			this.StartCoroutine(_chatWindow.MoveTextEnd_NextFrame());
        }
    }

	private void LockCamera(bool isFocussed)
    {
		// Locks the game camera and blocks game input while the chat has focus, and restores both
		// when it loses focus. Each singleton is skipped if it is absent.
		if (_wasFocussed == isFocussed)
		{
			return;
		}
		if (GameCamera.Instance != null)
		{
			GameCamera.Instance.LockCamera = isFocussed;
		}
		if (InputController.Instance != null)
		{
			InputController.Instance.AllowInput = !isFocussed;
		}

		_wasFocussed = isFocussed;
	}

	/// <summary>
	/// Prints a localized help block listing the slash commands for All and Team, plus a note on
	/// Post. Nothing is printed while chat is disabled, which includes campaign mode.
	/// </summary>
	public void ShowStartMessage()
	{
		if (!_chatWindowIsEnabled) return;

		AddLineToChat(
			"---" + Language.Get("HOW_TO_CHAT") + "---\n" +
			"[" + Language.Get("ALL").ToUpper() + "] - /" + Language.Get("ALL") + "\n" +
			"[" + Language.Get("TEAM").ToUpper() + "] - /" + Language.Get("TEAM") + "\n" +
			"[" + Language.Get("POST").ToUpper() + "] - " + Language.Get("POST_INFO")
			,true);
	}

	/// <summary>
	/// Clears all lines and forces the input closed and the camera unlocked. LockCamera(false) does
	/// nothing if the camera is already unlocked.
	/// </summary>
	public void CleanupChat()
	{
		_chatWindow.RemoveAllLines();
		LockCamera(false);
		ShowWindow(false);
	}

	/// <summary>
	/// While set, Update returns at once, so settings sync, keys and channel changes are all
	/// frozen; OnGUI still handles Return.
	/// </summary>
	public void IgnoreChate(bool ignore)
    {
		_ignoreChat = ignore;
    }

	/// <summary>
	/// Adds a line of text to the player's chat window
	/// </summary>
	/// <param name="message"></param>
	public void AddLineToChat(string message, bool makeSound)
	{
		// Every player's manager receives the RPCs, but only the instance owned by the local
		// player writes to this client's window.
		if (_owner.isLocalPlayer)
		{
			_chatWindow.AddNewLineOfText(message, makeSound);
		}
	}

	#region Send Team Message
	public void RpcSendMessageToTeam(string message, int senderTeamId, int playerId)
    {
		RPC("PUNRpcSendMessageToTeam", message, senderTeamId, playerId);
	}

	[Photon.Pun.PunRPC]
	public void PUNRpcSendMessageToTeam(string message, int senderTeamId, int playerId)
    {
		//check to see if this person is on the same team 
		if (WarpartyPlayer.Local && WarpartyPlayer.Local.iTeamID == senderTeamId)
		{
			message = "[" + Language.Get("TEAM").ToUpper() + "] " + message ;
			// makeSound is true only for lines from other players, so a player's own echoed
			// message plays no sound.
			AddLineToChat(message, playerId != _owner.netId);
		}
	}

	/// <summary>
	/// This is called on the server when a player wants to send a message to the team
	/// </summary>
	/// <param name="message"></param>
	public void CmdSendMessageToTeam(string message, GameObject sender)
	{
		Command("PUNCmdSendMessageToTeam", message, sender);
	}

	[Photon.Pun.PunRPC]
	public void PUNCmdSendMessageToTeam(string message, GameObject sender)
	{
		SendToAllTeamMembers(message, sender);
	}

	/// <summary>
	/// This is the server sending a message to all clients to display in their chat
	/// </summary>
	/// <param name="message"></param>
	public void SendToAllTeamMembers(string message, GameObject sender)
	{
		// This loop runs only on the server. Anywhere else it logs a warning and sends nothing.
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call SendToAllTeamMembers on a non-master client");
			return;
		}

		var player = sender.GetComponent<WarpartyPlayer>();
		// The sender's name is prefixed once here, and each receiver adds the channel tag, giving
		// a line of the form "[tag] name: text".
		string senderName = player.playerName + ": " + message;
		byte senderTeamId = player.iTeamID;
		int playerId = player.netId;

		foreach (HumanPlayer p in WarpartyPlayer.AllHuman)
		{
			// One RPC is sent per human player, through that player's own chat manager.
			p.PlayerChatManager.RpcSendMessageToTeam(senderName, senderTeamId, playerId);
		}
	}
	#endregion

	#region Send All Message
	public void RpcSendMessageToALL(string message, int playerId)
	{
		RPC("PUNRpcSendMessageToALL", message, playerId);
	}

	[Photon.Pun.PunRPC]
	public void PUNRpcSendMessageToALL(string message, int playerId)
    {
		message = "[" + Language.Get("ALL").ToUpper() + "] " + message;
		AddLineToChat(message, playerId != _owner.netId);
	}

	/// <summary>
	/// This is called on the server when a player wants to send a message to all the players
	/// </summary>
	/// <param name="message"></param>
	public void CmdSendMessageToALL(string message, GameObject sender)
	{
		Command("PUNCmdSendMessageToALL", message, sender);
	}

	[Photon.Pun.PunRPC]
	public void PUNCmdSendMessageToALL(string message, GameObject sender)
	{
		SendToAllPlayers(message, sender);
	}

	/// <summary>
	/// This is the server sending a message to all clients to display in their chat
	/// </summary>
	/// <param name="message"></param>
	public void SendToAllPlayers(string message, GameObject sender)
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call SendToAllPlayers on a non-master client");
			return;
		}

		var player = sender.GetComponent<WarpartyPlayer>();
		string senderName = player.playerName + ": " + message;
		int playerId = player.netId;
		foreach (HumanPlayer p in WarpartyPlayer.AllHuman)
		{
			p.PlayerChatManager.RpcSendMessageToALL(senderName, playerId);
		}
	}
	#endregion

	#region Send Post Message
	public void RpcSendMessageToPost(string message, int playerId)
	{
		RPC("PUNRpcSendMessageToPost", message, playerId);
	}

	[Photon.Pun.PunRPC]
	public void PUNRpcSendMessageToPost(string message, int playerId)
    {
		// Post lines are kept only if this instance's channel is Post, which Update sets for a
		// local observer. Other players drop them.
		if (_currentChannel == Channel.Post)
		{
			message = "[" + Language.Get("POST").ToUpper() + "] " + message;
			AddLineToChat(message, playerId != _owner.netId);
		}
	}

	/// <summary>
	/// This is called on the server when a player wants to send a message to the observers
	/// </summary>
	/// <param name="message"></param>
	public void CmdSendMessageToPost(string message, GameObject sender)
	{
		Command("PUNCmdSendMessageToPost", message, sender);
	}

	[Photon.Pun.PunRPC]
	public void PUNCmdSendMessageToPost(string message, GameObject sender)
	{
		SendToAllPostPlayers(message, sender);
	}

	/// <summary>
	/// This is the server sending a message to all clients to display in their chat
	/// </summary>
	/// <param name="message"></param>
	public void SendToAllPostPlayers(string message, GameObject sender)
	{
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call SendToAllPostPlayers on a non-master client");
			return;
		}

		var player = sender.GetComponent<WarpartyPlayer>();
		string senderName = player.playerName + ": " + message;
		int playerId = player.netId;
		foreach (HumanPlayer p in WarpartyPlayer.AllHuman)
		{
			p.PlayerChatManager.RpcSendMessageToPost(senderName, playerId);
		}
	}

	#endregion
}
