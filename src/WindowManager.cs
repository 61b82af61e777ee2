/*
 * Keeps a single lazily created manager that owns up to four UI window slots: active, secondary,
 * message and loading. Update, FixedUpdate and OnGUI forward to whichever slots are filled.
 * Opening a window into a slot first closes the visible window already there. Most open and close
 * calls do nothing unless WarpartyNetworkBehaviour.isClient is true. The active slot is also
 * cleared when that window raises OnClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowManager
{
	private static WindowManager instance;

	private UIWindow loadingWindow;

	private UIWindow rankedLoadingWindow;

	public Dictionary<Type, string> lastSelectedDictionary = new Dictionary<Type, string>();

	/// <summary>
	/// Frame of the last OpenWindow call, used only to log repeated opens within one frame.
	/// </summary>
	private int lastWindowOpenedFrame = -1;

	public static WindowManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new WindowManager();
			}
			return instance;
		}
	}

	public bool LoadingWindowActive
	{
		get
		{
			return loadingWindow != null;
		}
	}

	public UIWindow activeWindow { get; private set; }

	public UIWindow secondaryWindow { get; private set; }

	public UIWindow messageWindow { get; private set; }

	public bool isSecondaryWindowVisible
	{
		get
		{
			return secondaryWindow != null && secondaryWindow.Visible;
		}
	}

	public bool isPauseWindowVisible
	{
		get
		{
			return activeWindow != null && activeWindow.GetType() == typeof(PauseWindow) && activeWindow.Visible;
		}
	}

	public bool IsLoadingWindowVisible
	{
		get
		{
			return loadingWindow != null && loadingWindow.Visible;
		}
	}

	public bool ActiveWindowVisible
	{
		get
		{
			return activeWindow != null && activeWindow.Visible;
		}
	}

	public bool OpeningInSameFrameWeClosed
	{
		get
		{
			// Compares against the frame recorded by UIWindow when a window last closed.
			return Time.frameCount == UIWindow.lastWindowClosedFrame;
		}
	}

	public void Update()
	{
		if (activeWindow != null)
		{
			activeWindow.Update();
		}
		if (secondaryWindow != null)
		{
			secondaryWindow.Update();
		}
		if (messageWindow != null)
		{
			messageWindow.Update();
		}
		if (loadingWindow != null)
		{
			loadingWindow.Update();
		}
	}

	/// <summary>
	/// The message window is not stepped here, unlike in Update.
	/// </summary>
	public void FixedUpdate()
	{
		if (activeWindow != null)
		{
			activeWindow.FixedUpdate();
		}
		if (secondaryWindow != null)
		{
			secondaryWindow.FixedUpdate();
		}
		if (loadingWindow != null)
		{
			loadingWindow.FixedUpdate();
		}
	}

	/// <summary>
	/// Has no isClient check and does not call Open on the new window. A window of the same type as
	/// the current one is ignored, even if it is a different instance.
	/// </summary>
	public void OpenWindow(UIWindow newWindow)
	{
		if (Time.frameCount == lastWindowOpenedFrame)
		{
			Debug.Log("OpenWindow() in same frame: " + newWindow.GetType());
		}
		lastWindowOpenedFrame = Time.frameCount;
		if (activeWindow != null && activeWindow.GetType() == newWindow.GetType())
		{
			return;
		}
		if (activeWindow != null && activeWindow.Visible)
		{
			activeWindow.Close();
		}
		activeWindow = newWindow;
		// Subscribes so the slot empties itself when this window closes.
		activeWindow.OnClosed += ActiveWindow_OnClosed;
	}

	private void ActiveWindow_OnClosed()
	{
		// While ScoreWindow.STOPSCOREWINDOW is set, the window stays in the slot and the handler
		// stays subscribed.
		if (!(activeWindow == null) && !ScoreWindow.STOPSCOREWINDOW)
		{
			activeWindow.OnClosed -= ActiveWindow_OnClosed;
			activeWindow = null;
		}
	}

	public void CloseActiveWindow()
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		// A hidden active window is left in the slot.
		if (activeWindow != null && activeWindow.Visible)
		{
			activeWindow.Close();
			activeWindow = null;
		}
	}

	public void OpenSecondaryWindow(UIWindow newSecondaryWindow)
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (secondaryWindow != null && secondaryWindow.Visible)
		{
			secondaryWindow.Close();
			secondaryWindow = null;
		}
		secondaryWindow = newSecondaryWindow;
	}

	public void CloseSecondaryWindow()
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (secondaryWindow != null)
		{
			if (secondaryWindow.Visible)
			{
				secondaryWindow.Close();
			}
			secondaryWindow = null;
		}
	}

	public void OpenMessageWindow(UIWindow newMessageWindow)
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (messageWindow != null && messageWindow.Visible)
		{
			messageWindow.Close();
			messageWindow = null;
		}
		messageWindow = newMessageWindow;
		// Unlike the other slots, the message window is opened here.
		newMessageWindow.Open();
	}

	public void CloseMessageWindow()
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (messageWindow != null)
		{
			if (messageWindow.Visible)
			{
				messageWindow.Close();
			}
			messageWindow = null;
		}
	}

	/// <summary>
	/// When isRanked is true, showFacts has no effect. An existing loading window is closed
	/// instantly, so it never lingers behind the new one.
	/// </summary>
	public void OpenLoadingWindow(bool isRanked = false, bool showFacts = false)
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (loadingWindow != null)
		{
			CloseLoadingWindow(true);
		}
		if (isRanked)
		{
			loadingWindow = new RankedLoadingWindow();
		}
		else
		{
			loadingWindow = new LoadingWindow(showFacts);
		}
	}

	public void CloseLoadingWindow(bool instant = false)
	{
		if (instant)
		{
			if (loadingWindow != null)
			{
				// Re-enables input before closing.
				InputController.Instance.AllowInput = true;
				loadingWindow.Close();
				loadingWindow = null;
			}
		}
		else
		{
			// Deferred close; the field is read only after the wait, so a loading window opened in
			// the meantime is the one that gets closed.
			LevelCoroutineHelper.BeginCoroutine(DelayedCloseLoadingWindow());
		}
	}

	private IEnumerator DelayedCloseLoadingWindow()
	{
		// Waits for two frame ends before closing.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (loadingWindow != null)
		{
			InputController.Instance.AllowInput = true;
			loadingWindow.Close();
			loadingWindow = null;
		}
	}

	public void OnGUI()
	{
		if (activeWindow != null)
		{
			activeWindow.OnGUI();
		}
	}
}
