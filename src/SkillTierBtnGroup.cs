/*
 * Formats rich-text skill descriptions, and closes a group's info panels and its warning message,
 * with a countdown that closes the warning after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SkillTierBtnGroup : MonoBehaviour {
	public int index;
	Image leftImage;
	Image rightImage;
	InfoTextPanel warningMessage;
	/// <summary>
	/// Static, so every instance shares one countdown; each ShowWarningHintMessage call resets it
	/// to 2 seconds for every loop that is running.
	/// </summary>
	static float warningMessageAutoCloseTimer = 0;

	/// <summary>
	/// Gives the name, then an energy line and a cooldown line, then the description, each in a
	/// color tag from Data.UISettings. A negative energy or cooldown drops that line, and the break
	/// before the description is added only if one of them is shown. E.g. energy 5 with cooldown -1
	/// shows the name and the energy line, with no cooldown line.
	/// </summary>
	string FormatSkillText (string name, string description, float cooldown, int energy, int currentLevel, int maxLevel) {
		string info = string.Empty;

		// Name
		info += "<color=#" + Data.UISettings.skillInfoWhiteColorHex + ">" + name + "</color>" + "\n\n";

		// Energy type
		if (energy >= 0) {
			info += "<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("ENERGY") + ": " + energy + "</color>\n";
		}

		// Cooldown type
		if (cooldown >= 0) {
			info += "<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("COOLDOWN") + ": " + cooldown + "</color> ";
            // Exactly 1 uses the singular SECOND key; any other value, such as 0.5, uses SECONDS.
            if (cooldown == 1)
            {
                info += "<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("SECOND") + "</color>";
            }
            else
            {
                info += "<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("SECONDS") + "</color>";
            }
		}

		if(energy >= 0 || cooldown >= 0) {
			info += "\n\n";
		}

		// Description
		info += "<color=#" + Data.UISettings.skillInfoBlueColorHex + ">" + description + "</color>";

		return info;
	}

	public void Close() {
		if(leftImage != null) {
			leftImage.GetComponent<InfoPanelTrigger> ().CloseInfoPanel ();
		}
		if(rightImage != null) {
			rightImage.GetComponent<InfoPanelTrigger> ().CloseInfoPanel ();
		}
		if (warningMessage != null) {
			warningMessage.Close ();
			warningMessage = null;
		}
	}

	IEnumerator ShowWarningHintMessage (string message, Vector2 position) {
		warningMessageAutoCloseTimer = 2f;
		// Ends early once warningMessage is null, for example after Close, so this loop never
		// closes the message a second time.
		while (warningMessage != null && warningMessageAutoCloseTimer > 0) {
			warningMessageAutoCloseTimer -= Time.deltaTime;
			if(warningMessageAutoCloseTimer <= 0) {
				warningMessage.Close ();
				warningMessage = null;
			}
			yield return null;
		}
	}
}
