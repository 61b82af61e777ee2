/*
 * Drives the player's power buttons. Open binds each button to OnButtonPressed with its own index
 * and caches the local player's power handler. UpdateButtons is called from outside each frame; it
 * recolours buttons from CanUsePower and enlarges the hovered one. A click either activates the
 * chosen power or shows an alert explaining the first check that failed. Button i always stands
 * for ChosenPowers[i], so the button list must be at least as long as the chosen powers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerWheel : UIWindow
{
	public override void Open()
	{
		// With no local player there is no power handler to read, so the window closes itself.
		if (WarpartyPlayer.Local == null)
		{
			base.Close();
			return;
		}
		this._player = WarpartyPlayer.Local;
		this._playerPowersHandler = this._player.PowerHandler;
		this._alertManager = AlertManager.Instance;
		// Both colour blocks set normal, highlighted and pressed to one colour, so hovering or
		// pressing does not tint the button.
		this._white = default(ColorBlock);
		this._white.colorMultiplier = 1f;
		this._white.normalColor = Color.white;
		this._white.highlightedColor = Color.white;
		this._white.pressedColor = Color.white;
		this._black = default(ColorBlock);
		this._black.colorMultiplier = 1f;
		this._black.normalColor = Color.black;
		this._black.highlightedColor = Color.black;
		this._black.pressedColor = Color.black;
		for (int i = 0; i < this._powerButtons.Count; i++)
		{
			// A fresh copy per iteration is needed because the delegate captures a variable;
			// capturing i would give every listener the final loop value.
			int index = i;
			// Listeners from an earlier Open are cleared first, so one click fires OnButtonPressed
			// once.
			this._powerButtons[i].PowerBtn.onClick.RemoveAllListeners();
			this._powerButtons[i].PowerBtn.onClick.AddListener(delegate()
			{
				this.OnButtonPressed(index);
			});
		}
	}

	/// <summary>
	/// Buttons keep their last scale while their power is active. A hovered button gets 1.2 in x
	/// and y, and a button that is neither hovered nor active returns to 1.
	/// </summary>
	public void UpdateButtons()
	{
		this.CheckPowerButtons();
		foreach (PowerButton powerButton in this._powerButtons)
		{
			if (powerButton.PowerInfoTrigger.HasMouseHover())
			{
				powerButton.PowerBtnImage.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			}
			else if (powerButton.PowerBtnImage.transform.localScale.x != 1f && !powerButton.IsPowerActive())
			{
				powerButton.PowerBtnImage.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		}
	}

	public override void Update()
	{
	}

	/// <summary>
	/// The stored flag feeds CanUsePower, so a dead chieftain greys out every power button.
	/// </summary>
	public void EnablePowerWheel(bool chieftainAlive)
	{
		this._chieftainAlive = chieftainAlive;
	}

	/// <summary>
	/// The alert branches mirror CanUsePower. When every single-power check passes but CanUsePower
	/// still fails, another power must be activated but not yet placed, so the last branch reports
	/// that.
	/// </summary>
	public void OnButtonPressed(int i)
	{
		if (this._playerPowersHandler.ChosenPowers == null || this._playerPowersHandler.ChosenPowers.Count <= 0)
		{
			return;
		}
		if (this.CanUsePower(i))
		{
			this._playerPowersHandler.ChosenPowers[i].Activate();
			return;
		}
		if (this._playerPowersHandler.ChosenPowers[i].IsActivated)
		{
			this._alertManager.ShowAlert(AlertManager.AlertType.PowerInUse, new Vector3?(new Vector3(-10000f, -10000f, -10000f)), string.Empty, string.Empty);
			return;
		}
		if (this._playerPowersHandler.ChosenPowers[i].CoolingDown)
		{
			this._alertManager.ShowAlert(AlertManager.AlertType.PowerCoolingDown, new Vector3?(new Vector3(-10000f, -10000f, -10000f)), string.Empty, string.Empty);
			return;
		}
		// The cost is scaled and then truncated: cost 50 with a reduction of 0.75 gives 37.5, then
		// 37, so 37 power is enough.
		if (this._playerPowersHandler.GetPowerAmount() < (int)((float)this._playerPowersHandler.ChosenPowers[i].PowerUsageCost * this._playerPowersHandler.PowerReductionValue))
		{
			this._alertManager.ShowAlert(AlertManager.AlertType.NotEnoughPower, new Vector3?(new Vector3(-10000f, -10000f, -10000f)), string.Empty, string.Empty);
			return;
		}
		if (!this._chieftainAlive)
		{
			this._alertManager.ShowAlert(AlertManager.AlertType.ChieftainIsDead, null, string.Empty, string.Empty);
			return;
		}
		this._alertManager.ShowAlert(AlertManager.AlertType.OtherPowerBeingAimed, new Vector3?(new Vector3(-10000f, -10000f, -10000f)), string.Empty, string.Empty);
	}

	/// <summary>
	/// A black button keeps its interactable state, so it can still be clicked and produce an
	/// alert.
	/// </summary>
	private void CheckPowerButtons()
	{
		for (int i = 0; i < this._playerPowersHandler.ChosenPowers.Count; i++)
		{
			if (this.CanUsePower(i) || this._playerPowersHandler.ChosenPowers[i].IsActivated)
			{
				this._powerButtons[i].PowerBtn.colors = this._white;
				this._powerButtons[i].PowerBtn.interactable = true;
			}
			else if (!this._playerPowersHandler.ChosenPowers[i].IsActivated)
			{
				this._powerButtons[i].PowerBtn.colors = this._black;
			}
		}
	}

	private void ProfileImageClicked()
	{
		if (this._player && this._player.GetComponent<HumanPlayer>())
		{
			this._player.GetComponent<HumanPlayer>().DeselectAll();
			this._player.oMouseOverTargets.Clear();
			if (this._chieftain != null)
			{
				this._chieftain.UIComponent.Select();
				this._player.oMouseOverTargets.Add(this._chieftain);
				this._player.oSelected.Add(this._chieftain);
				GameCamera.Instance.InstantFocusOnTargetLocation(this._chieftain.GetCenterPosition(), false, false, false);
				GameCamera.Instance.StartFollowingUnits(true);
				SelectionInfoUI.ShouldRefreshSelection = true;
				ActionButtonPanelUI.ShouldRefreshSelection = true;
			}
		}
	}

	/// <summary>
	/// Does nothing without a handler or once the cached player is no longer the local one;
	/// otherwise every button tied to a chosen power goes white and clickable.
	/// </summary>
	public void ResetColors()
	{
		if (!this._playerPowersHandler || this._player != WarpartyPlayer.Local)
		{
			return;
		}
		for (int i = 0; i < this._playerPowersHandler.ChosenPowers.Count; i++)
		{
			if (this._powerButtons[i].PowerBtn != null)
			{
				this._powerButtons[i].PowerBtn.colors = this._white;
				this._powerButtons[i].PowerBtn.interactable = true;
			}
		}
	}

	/// <summary>
	/// A power that is activated but not yet placed blocks all powers, itself included. Godmode
	/// skips only the power amount check; cooldown, activation and the chieftain still apply.
	/// </summary>
	private bool CanUsePower(int i)
	{
		foreach (Power power in this._playerPowersHandler.ChosenPowers)
		{
			if (power.IsActivated && !power.IsPlaced)
			{
				return false;
			}
		}
		return this._chieftainAlive && !this._playerPowersHandler.ChosenPowers[i].IsActivated && !this._playerPowersHandler.ChosenPowers[i].CoolingDown && (this._playerPowersHandler.GetPowerAmount() >= (int)((float)this._playerPowersHandler.ChosenPowers[i].PowerUsageCost * this._playerPowersHandler.PowerReductionValue) || this._playerPowersHandler.Owner.bGodmode);
	}

	/// <summary>
	/// Activates the "PlayerUI" menu, looks up its "PowerWheel" child and scales it in x and y
	/// while z stays 1.
	/// </summary>
	public static void Scale(float value)
	{
		GameObject gameObject = UIManager.Instance.ActivateMenu("PlayerUI", true);
		GameObject gameObject2 = gameObject.transform.Find("PowerWheel").gameObject;
		gameObject2.transform.localScale = new Vector3(value, value, 1f);
	}

	private AlertManager _alertManager;

	private PlayerPowersHandler _playerPowersHandler;

	private WarpartyPlayer _player;

	private ColorBlock _white;

	private ColorBlock _black;

	private Image _playerHealth;

	private BaseEntity _chieftain;

	private List<PowerButton> _powerButtons = new List<PowerButton>();

	/// <summary>
	/// Starts true, so powers are usable before EnablePowerWheel is first called.
	/// </summary>
	private bool _chieftainAlive = true;
}
