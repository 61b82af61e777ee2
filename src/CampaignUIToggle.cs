/*
 * Shows or hides parts of the in-game player HUD and the chat window according to ten boolean
 * flags, which can be set in the inspector or through the SetShow methods. Each setter only stores
 * its flag and marks the UI dirty. Update then applies all flags in one pass on the next frame
 * that has a local player, so several setters called in the same frame cost a single refresh.
 */
using UnityEngine;
using Rewired;
using Rewired.Integration.UnityUI;

public class CampaignUIToggle : MonoBehaviour
{
	#region inspector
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

	/// <summary>
	/// Starts true so the inspector values are applied on the first frame with a local player.
	/// SetUIActive clears it and every setter sets it again.
	/// </summary>
	private bool _refreshUI = true;
	#endregion

	private void SetUIActive()
	{
		// The paths below are relative to the PlayerUI menu root. Transform.Find returns null for
		// a missing path, so renaming a child in that hierarchy makes the matching line throw.
		Transform playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true).transform;

		//Top LEfT UI
		playerUI.Find("TopUIPanel/TalentBar").gameObject.SetActive(ShowTalents);
		playerUI.Find("TopUIPanel/GameClockShell").gameObject.SetActive(ShowTimer);
		playerUI.Find("TopUIPanel/ResourceBar/Food").gameObject.SetActive(ShowFood);
		playerUI.Find("TopUIPanel/ResourceBar/Crystal").gameObject.SetActive(ShowCrystal);
		playerUI.Find("TopUIPanel/ResourceBar/Power").gameObject.SetActive(ShowPower);
		playerUI.Find("TopUIPanel/ResourceBar/Population").gameObject.SetActive(ShowPopulation);


		//bottom right
		playerUI.Find("BottomUIPanel/MiniMapPanel").gameObject.SetActive(ShowMinimap);
		playerUI.Find("BottomUIPanel/BottomPanelArt").gameObject.SetActive(ShowBottomBar);
		playerUI.Find("BottomUIPanel/ActionPanel").gameObject.SetActive(ShowActionMenu);

		//chat
		UIManager.Instance.ActivateMenu("IngameChatUI", true).gameObject.SetActive(ShowChat);

		_refreshUI = false;
	}

	// Update is called once per frame
	private void Update ()
	{
		// While there is no local player the dirty flag stays set, so the refresh is retried on
		// every frame until one exists.
		if (_refreshUI && WarpartyPlayer.Local != null)
		{
			SetUIActive();
		}
	}

	public void SetShowTalents(bool show)
	{
		ShowTalents = show;
		_refreshUI = true;
	}

	public void SetShowFood(bool show)
	{
		ShowFood = show;
		_refreshUI = true;
	}

	public void SetShowCrystal(bool show)
	{
		ShowCrystal = show;
		_refreshUI = true;
	}

	public void SetShowPower(bool show)
	{
		ShowPower = show;
		_refreshUI = true;
	}

	public void SetShowPopulation(bool show)
	{
		ShowPopulation = show;
		_refreshUI = true;
	}

	public void SetShowTimer(bool show)
	{
		ShowTimer = show;
		_refreshUI = true;
	}

	public void SetShowMinimap(bool show)
	{
		ShowMinimap = show;
		_refreshUI = true;
	}

	public void SetShowBottomBar(bool show)
	{
		ShowBottomBar = show;
		_refreshUI = true;
	}

	public void SetShowActionMenu(bool show)
	{
		ShowActionMenu = show;
		_refreshUI = true;
	}

	public void SetShowChat(bool show)
	{
		ShowChat = show;
		_refreshUI = true;
	}
}
