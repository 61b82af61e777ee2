/*
 * Acts as the in-game HUD entry point. Init stores itself in the static Instance, builds
 * GeneralPlayerUI for the local player, activates the "PlayerUI" menu, and caches the camera-lock
 * icon and talent bar. Most public methods forward to GeneralPlayerUI, so Init must run before any
 * of them.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
	public static PlayerUI Instance;

	private GeneralPlayerUI _generalPlayerUI;

	private GameObject CameraLockOnObject;

	private static GameObject TalentBar;

	public void Init()
	{
		Instance = this;
		_generalPlayerUI = new GeneralPlayerUI(WarpartyPlayer.Local);
		ToggleVisibility(state: true);
		GameObject gameObject = UIManager.Instance.ActivateMenu("PlayerUI", state: true);
		CameraLockOnObject = gameObject.transform.Find("BottomUIPanel").Find("MiniMapPanel").Find("CameraLockOn")
			.gameObject;
		TalentBar = gameObject.transform.Find("TopUIPanel").Find("TalentBar").gameObject;
	}

	public void OnFlareClicked()
	{
		_generalPlayerUI.BottomBarUI.MinimapUI.OnFlareClicked();
	}

	public void SetCameralockOnIcon(bool isLocked)
	{
		CameraLockOnObject.SetActive(isLocked);
	}

	public void EnterObserverMode()
	{
		_generalPlayerUI.EnterObserverMode();
	}

	public void Close()
	{
		ToggleVisibility(state: false);
	}

	public void ToggleVisibility(bool state)
	{
		UIManager.Instance.ActivateMenu("PlayerUI", state);
	}

	public void Restart()
	{
		_generalPlayerUI.Restart();
	}

	private void Update()
	{
		// Per-frame HUD updates run only while a level and a local player exist and no restart is
		// in progress.
		if (LevelGameState.Instance != null && WarpartyPlayer.Local != null)
		{
			if (!WarpartyPUNGameSettingsManager.Instance.IsRestarting)
			{
				_generalPlayerUI.Update();
			}
		}
	}

	public UnitEntityType GetCurrentlySelectedEntityType()
	{
		return _generalPlayerUI.GetCurrentlySelectedEntityType();
	}

	public void ScaleUI()
	{
		GeneralPlayerUI.SetScale();
	}

	/// <summary>
	/// The static talent bar is set only by Init, so calling this before any Init finds no object.
	/// </summary>
	public static void ToggleHUDVisibility(bool visibility)
	{
		TalentBar.SetActive(visibility);
	}
}
