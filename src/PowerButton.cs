/*
 * Drives one power's HUD button. The constructor stores the widgets and labels the button with
 * player 0's Rewired hotkey. Update, called with whether the power can be used, picks one of three
 * looks: a pulsing button while the power is activated, a cooldown fill and countdown, or a full
 * overlay when the power is ready but unusable.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PowerButton
{
	public Button PowerBtn;

	public InfoPanelTrigger PowerInfoTrigger;

	public Image PowerBtnImage;

	public Image PowerCooldownImage;

	public TextMeshProUGUI PowerCooldownText;

	public Text SkillLetter;

	public Power Power;

	private float _minAlpha = 0.7f;

	private float _minScale = 1f;

	private float _pulseSpeed = 0.75f;

	public PowerButton(Button btn, InfoPanelTrigger trigger, Image btnImage, Power power, Image cooldownImage, TextMeshProUGUI cooldownText, Text skillLetter)
	{
		PowerBtn = btn;
		PowerInfoTrigger = trigger;
		PowerBtnImage = btnImage;
		Power = power;
		PowerCooldownImage = cooldownImage;
		PowerCooldownText = cooldownText;
		SkillLetter = skillLetter;
		string text = ActionButton.FindMappedKey(Power.PowerAction, ReInput.players.GetPlayer(0));
		if (SkillLetter != null)
		{
			// The label's parent is hidden when the lookup returns "NO_HOTKEY".
			SkillLetter.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
			SkillLetter.text = text;
		}
	}

	public void Update(bool canUsePower)
	{
		// The hotkey label is refreshed only when GeneralPlayerUI flags changed keybinds.
		if (GeneralPlayerUI.UpdateKeybinds && (bool)Power)
		{
			string text = ActionButton.FindMappedKey(Power.PowerAction, ReInput.players.GetPlayer(0));
			if (SkillLetter != null)
			{
				SkillLetter.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
				SkillLetter.text = text;
			}
		}
		if (Power.IsActivated)
		{
			Color color = PowerBtnImage.color;
			// Alpha bounces between 0.7 and 1.0 and scale between 1.0 and 1.1. At Time.time 1,
			// alpha is 0.7 + PingPong(0.75, 0.3) = 0.85, and scale is 1.0 + PingPong(0.75, 0.1) =
			// 1.05.
			color.a = _minAlpha + Mathf.PingPong(Time.time * _pulseSpeed, 0.3f);
			PowerBtnImage.color = color;
			Vector3 localScale = PowerBtnImage.transform.localScale;
			float num = _minScale + Mathf.PingPong(Time.time * _pulseSpeed, 0.1f);
			localScale.x = num;
			localScale.y = num;
			PowerBtnImage.transform.localScale = localScale;
			if (PowerCooldownText.gameObject.activeSelf)
			{
				PowerCooldownText.gameObject.SetActive(false);
			}
		}
		else
		{
			PowerBtnImage.transform.localScale = Vector3.one;
			if (Power.CoolingDown)
			{
				if (!PowerCooldownImage.gameObject.activeSelf)
				{
					PowerCooldownImage.gameObject.SetActive(true);
				}
				// Fill is remaining over total time. Example: 3.5 of 10 seconds gives 0.35, and
				// the text shows "3" because the value is truncated.
				PowerCooldownImage.fillAmount = Power.CurrentCooldown / Power.Cooldown;
				if (!PowerCooldownText.gameObject.activeSelf)
				{
					PowerCooldownText.gameObject.SetActive(true);
				}
				PowerCooldownText.text = ((int)Power.CurrentCooldown).ToString();
			}
			else
			{
				if (PowerCooldownText.gameObject.activeSelf)
				{
					PowerCooldownText.gameObject.SetActive(false);
				}
				// A ready but unusable power keeps a full overlay (fill 1); a usable one hides it.
				if (canUsePower)
				{
					if (PowerCooldownImage.gameObject.activeSelf)
					{
						PowerCooldownImage.gameObject.SetActive(false);
					}
				}
				else if (!PowerCooldownImage.gameObject.activeSelf)
				{
					PowerCooldownImage.gameObject.SetActive(true);
				}
				PowerCooldownImage.fillAmount = 1f;
			}
		}
	}

	public bool IsPowerActive()
	{
		return Power.IsActivated;
	}
}
