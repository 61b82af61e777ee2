/*
 * Base class for UI windows whose Open, Close, Update, FixedUpdate, OnBack and OnGUI are virtual
 * hooks for subclasses. Open binds the Rewired player used to detect the cancel action, and Update
 * turns that action into OnBack. Close and SetHighlightedGameObject share WindowManager's
 * lastSelectedDictionary, which remembers, per window type, the name of the selected object so
 * that it can be selected again later.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWindow
{
	public delegate void SimpleEvent();

	private Player player;

	private static GameObject _handImage;

	public Text buttonInfo;

	public bool CanExitWithback = true;

	protected bool CanBeClosedWithEsc = true;

	public static int lastWindowClosedFrame = -1;

	public Selectable _lastSelectedButton;

	public bool ShowHand;

	private int playerId;

	public ConsoleMainMenuOverlayWindow ConsoleOverlay { get; set; }

	public bool Visible { get; private set; }

	public bool DontDestroy { get; protected set; }

	public static GameObject HandImage
	{
		get
		{
			if (_handImage == null)
			{
				_handImage = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/HandImageConsole")) as GameObject;
			}
			return _handImage;
		}
		set
		{
			_handImage = value;
		}
	}

	public event SimpleEvent OnClosed;

	public virtual void Open()
	{
		Visible = true;
		// Without Rewired ready, player stays unset and Update never reacts to the cancel action.
		if (!ReInput.isReady)
		{
			Debug.Log("UIWindow Rewired ReInput not ready");
			return;
		}
		player = ReInput.players.GetPlayer(playerId);
		Master.SetCursor(Data.LocalGameSettings.csPointerCursor);
	}

	public virtual void Close()
	{
		// Closing the main menu or pause window forgets every stored selection; the entry for this
		// type is removed first because Dictionary.Add throws on an existing key.
		if (GetType() == typeof(MainMenuWindow) || GetType() == typeof(PauseWindow))
		{
			WindowManager.Instance.lastSelectedDictionary.Clear();
		}
		if (WindowManager.Instance.lastSelectedDictionary.ContainsKey(GetType()))
		{
			WindowManager.Instance.lastSelectedDictionary.Remove(GetType());
		}
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
		{
			WindowManager.Instance.lastSelectedDictionary.Add(GetType(), EventSystem.current.currentSelectedGameObject.name);
		}
		Visible = false;
		// Windows marked DontDestroy do not raise OnClosed.
		if (this.OnClosed != null && !DontDestroy)
		{
			this.OnClosed();
		}
		lastWindowClosedFrame = Time.frameCount;
	}

	public virtual void Update()
	{
		if (CanBeClosedWithEsc && player != null && ReInput.isReady && player.GetButtonDown("UICancel"))
		{
			bool noDropdownOpen = true;
			// FindObjectsOfTypeAll also returns inactive dropdowns; any dropdown with a "Dropdown
			// List" child counts as open, and then cancel is ignored.
			Dropdown[] array = Resources.FindObjectsOfTypeAll(typeof(Dropdown)) as Dropdown[];
			foreach (Dropdown dropdown in array)
			{
				if ((bool)dropdown.transform.Find("Dropdown List"))
				{
					noDropdownOpen = false;
				}
			}
			if (noDropdownOpen)
			{
				OnBack();
			}
		}
	}

	public virtual void FixedUpdate()
	{
	}

	public IEnumerator delayedConsoleWindow()
	{
		yield return new WaitForEndOfFrame();
		ConsoleOverlay = new ConsoleMainMenuOverlayWindow(string.Empty, string.Empty, ConsoleInputButtons.ControllerButton.ActionBottomRow2, string.Empty, ConsoleInputButtons.ControllerButton.ActionBottomRow2);
	}

	protected virtual void OnBack()
	{
	}

	private void UpdateButtonInfoText(string message)
	{
		if (buttonInfo != null)
		{
			buttonInfo.text = message;
		}
	}

	private IEnumerator SetSelectedGameObject(GameObject selectedGameObject)
	{
		if (EventSystem.current != null)
		{
			// Clears the selection, waits one frame, then selects the target; a null target leaves
			// nothing selected.
			EventSystem.current.SetSelectedGameObject(null);
		}
		yield return null;
		if (!(selectedGameObject == null))
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(selectedGameObject);
			}
		}
	}

	public void SetHighlightedGameObject(GameObject windowRoot, GameObject toBeSelected)
	{
		string text = null;
		for (int i = 0; i < WindowManager.Instance.lastSelectedDictionary.Count; i++)
		{
			KeyValuePair<Type, string> keyValuePair = WindowManager.Instance.lastSelectedDictionary.ElementAt(i);
			if (keyValuePair.Key == GetType())
			{
				KeyValuePair<Type, string> keyValuePair2 = WindowManager.Instance.lastSelectedDictionary.ElementAt(i);
				text = keyValuePair2.Value;
			}
		}
		// The remembered button is used only if it is found and active in the hierarchy; otherwise
		// toBeSelected is selected.
		Button button = UIManager.Instance.FindButton(windowRoot.transform, text);
		if (text != null && button != null && button.gameObject != null && button.gameObject.activeInHierarchy)
		{
			GameState.master.StartCoroutine(SetSelectedGameObject(button.gameObject));
		}
		else
		{
			GameState.master.StartCoroutine(SetSelectedGameObject(toBeSelected));
		}
	}

	public virtual void OnGUI()
	{
	}
}
