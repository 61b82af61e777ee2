/*
 * One slot of the skill bar. Awake caches the child images and labels by name and hides the slot;
 * Link binds a skill, picks the input action for its hotkey, shows the slot and builds the
 * tooltip, and Unlink clears it again. Each frame Update draws the cooldown fill and countdown,
 * and casts when the hotkey is pressed: a click casts at the owning entity's ground position, the
 * hotkey at the ground point under the mouse cursor. When a cooldown ends a short colour and scale
 * pulse runs through InvokeRepeating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class SkillButton : MonoBehaviour {
    public int index;
    public BaseSkill skill { get; private set; }
    public bool InUse { get; private set; }

    private Button button;
    private Image iconImage;
    private Image labelFrame;
    private Text letterLabel;
    private Image fillImage;
    private string hotKeyAction = string.Empty;

    private WarpartyPlayer player;
    private EntitySkillCollectionComponent skillCollectionComponent;
    private Player inputPlayer;
    private Text cooldownLabel;

    private Color iconBackupColor;

    private float readyEffectTimer = 1f;
    private float readyPulseSpeed = 3f;

    InfoPanelTrigger infoPanelTrigger;

    /// <summary>
    /// The children SkillLetterFrame, FillImage, Cooldown and the frame's Text must exist under
    /// these names; Unlink at the end keeps the slot hidden until Link is called.
    /// </summary>
    void Awake() {
        iconImage = GetComponent<Image>();
        button = GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClickSkillBtn);
        infoPanelTrigger = GetComponent<InfoPanelTrigger>();
        labelFrame = transform.Find("SkillLetterFrame").GetComponent<Image>();
        fillImage = transform.Find("FillImage").GetComponent<Image>();
        letterLabel = labelFrame.transform.Find("Text").GetComponent<Text>();
        cooldownLabel = transform.Find("Cooldown").GetComponent<Text>();
        cooldownLabel.enabled = false;
        Unlink();
    }

    public void Link(WarpartyPlayer player, EntitySkillCollectionComponent skillCollectionComponent, BaseSkill skill) {
        this.player = player;
        this.skillCollectionComponent = skillCollectionComponent;
        this.skill = skill;

        // Skills without a fixed binding use the slot action, e.g. index 0 maps to SkillSlot1.
        if (skill.fixedKeybindingActionName.Length == 0) {
            hotKeyAction = ("SkillSlot") + (index + 1).ToString();
        } else {
            hotKeyAction = skill.fixedKeybindingActionName;
        }
        inputPlayer = ReInput.players.GetPlayer(0);

        ToggleVisible(true);
        iconImage.sprite = skill.icon;
        fillImage.sprite = skill.icon;
        fillImage.fillAmount = 0;
        fillImage.color = Data.UISettings.bottomSkillCooldownColor;

        UpdateText();

        InUse = true;
    }

    /// <summary>
    /// Reads the key currently mapped to the action and rebuilds the tooltip; an open info panel is
    /// closed first so the old text is not left on screen.
    /// </summary>
    public void UpdateText() {
        string keyText = FindMappedKey(hotKeyAction);
        if (keyText.Length > 0) {
            letterLabel.text = keyText;
        } else {
            Debug.Log("WARNING: skill button has no hotkey");
        }

        if (infoPanelTrigger != null) {
            infoPanelTrigger.CloseInfoPanel();
        }
        infoPanelTrigger.Init(FormatSkillText(skill.sSkillName, skill.sSkillDescription, skill.oSkillCost.fCooldown, (int)skill.oSkillCost.iEnergyCost, keyText), InfoPanelTrigger.ToolTipType.TTT_GAME_TOOL_TIP);
    }

    /// <summary>
    /// hotKeyAction keeps its last value, so Update still polls that action; the null check on
    /// skill in OnHotKeyPressed keeps an unlinked slot from casting.
    /// </summary>
    public void Unlink() {
        this.skill = null;
        this.skillCollectionComponent = null;
        this.player = null;
        ToggleVisible(false);
        InUse = false;
    }

    public void Update() {
        if (skill != null && fillImage != null) {
            if (fillImage.color != Data.UISettings.bottomSkillCooldownColor) {
                fillImage.color = Data.UISettings.bottomSkillCooldownColor;
            }
            // Fraction of the cooldown still left, e.g. 3 s remaining of 10 s fills 0.3 of the
            // icon.
            float fillAmount = skill.oSkillCost.fCooldownRemaining / skill.oSkillCost.fCooldown;
            fillImage.fillAmount = fillAmount;
            UpdateCooldownLabel(skill.oSkillCost.fCooldownRemaining);

            // Off cooldown but not castable: the icon is filled fully in the disabled colour; the
            // colour check above restores the cooldown colour on the next frame.
            if (skill.oSkillCost.fCooldownRemaining <= 0 && !skill.CanCast()) {
                fillImage.color = Data.UISettings.bottomSkillDisabledColor;
                fillImage.fillAmount = 1;
            }
        }

        if (InputController.Instance.GetButtonDown(hotKeyAction, false)) {
            OnHotKeyPressed();
        }
    }

    /// <summary>
    /// The button is disabled while unlinked, so a click only reaches here with a skill bound.
    /// </summary>
    void OnClickSkillBtn() {
        if (skill.CanCast()) {
            player.CastSkill(skillCollectionComponent, skill.sSkillName, skillCollectionComponent.oEntity.GetGroundPosition());
        }
    }

    /// <summary>
    /// Casts at the point where a ray from the mouse hits within the configured distance; no hit
    /// means no cast.
    /// </summary>
    void OnHotKeyPressed() {
        var ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
        if (skill != null && skill.CanCast() && Physics.Raycast(ray, out var hit, Data.LocalGameSettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar)) {
                player.CastSkill(skillCollectionComponent, skill.sSkillName, hit.point);
        }
    }

    void ToggleVisible(bool visible) {
        button.enabled = visible;
        iconImage.enabled = visible;
        fillImage.enabled = visible;
        labelFrame.enabled = visible;
        letterLabel.enabled = visible;
        cooldownLabel.enabled = visible;
    }

    /// <summary>
    /// Returns the first keyboard mapping that has a valid action and a real key, written as the
    /// key name followed by each set modifier joined with " + "; with no such mapping the localized
    /// NO_HOTKEY text is returned.
    /// </summary>
    string FindMappedKey(string actionName) {
        IEnumerable<ActionElementMap> maps = inputPlayer.controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, actionName, true);
        foreach (ActionElementMap map in maps) {
            InputAction action = ReInput.mapping.GetAction(map.actionId);
            if (action == null) {
                continue;
            };
            if (map.keyCode == KeyCode.None) {
                continue;
            }
            string combinationString = map.keyCode.ToString();
            if (map.modifierKey1 != ModifierKey.None) {
                combinationString += (" + " + map.modifierKey1.ToString());
            }
            if (map.modifierKey2 != ModifierKey.None) {
                combinationString += (" + " + map.modifierKey2.ToString());
            }
            if (map.modifierKey3 != ModifierKey.None) {
                combinationString += (" + " + map.modifierKey3.ToString());
            }
            return combinationString;
        }

        return Language.Get("NO_HOTKEY");
    }

    /// <summary>
    /// The label's enabled state marks the cooldown phase: it turns on, with a greyed icon, when
    /// time remains and off, with a white icon, when it runs out. Link enables the label, so a
    /// castable skill off cooldown pulses on its first frame.
    /// </summary>
    private void UpdateCooldownLabel(float remainingTime) {
        if (remainingTime > 0 && cooldownLabel.enabled != true) {
            cooldownLabel.enabled = true;
            iconImage.color = Data.UISettings.bottomSkillDisabledColor;
        }

        if (remainingTime <= 0 && cooldownLabel.enabled) {
            cooldownLabel.enabled = false;
            iconImage.color = Color.white;
            if (skill.CanCast()) {
                SetSkillButtonReady();
            }
        }

        if (cooldownLabel.enabled) {
            // Below one second one decimal is shown, e.g. 0.46 becomes 0.5; above that the nearest
            // whole second, e.g. 3.4 becomes 3.
            if (remainingTime < 1) {
                cooldownLabel.text = Math.Round(remainingTime, 1).ToString();
            } else {
                cooldownLabel.text = Mathf.RoundToInt(remainingTime).ToString();
            }
        }
    }

    /// <summary>
    /// Saves the icon colour to restore after the pulse; skills flagged skipVisualAdEffect get a
    /// zero timer and no pulse. The repeat rate is the frame time at the moment of the call.
    /// </summary>
    private void SetSkillButtonReady() {
        iconBackupColor = iconImage.color;
        readyEffectTimer = skill.skipVisualAdEffect ? 0f : 1f;
        if (readyEffectTimer > 0) {
            InvokeRepeating("UpdateSkillBtnReadyEffect", 0f, Time.deltaTime);
        }
    }

    /// <summary>
    /// PingPong over (1 - timer) * 2 rises from 0 to 1 and back as the timer falls from 1 to 0; at
    /// 3 per second the pulse lasts about a third of a second and scales the button up to 1.1.
    /// </summary>
    private void UpdateSkillBtnReadyEffect() {
        float pingpong = Mathf.PingPong((1 - readyEffectTimer) * 2, 1);
        readyEffectTimer -= readyPulseSpeed * Time.deltaTime;
        iconImage.color = Color.Lerp(iconBackupColor, Data.UISettings.bottomSkillReadyPulseColor, pingpong);
        transform.localScale = (1 + pingpong * 0.1f) * Vector3.one;
        // On finish the colour and scale are restored before the repeating call is cancelled.
        if (readyEffectTimer <= 0) {
            iconImage.color = iconBackupColor;
            transform.localScale = Vector3.one;
            CancelInvoke("UpdateSkillBtnReadyEffect");
        }
    }

    /// <summary>
    /// Builds rich-text tooltip lines; a negative energy or cooldown leaves that line out, and a
    /// cooldown of exactly 1 uses the singular SECOND text. E.g. energy 20 and cooldown 5 give the
    /// name line, then ENERGY: 20, then COOLDOWN: 5 followed by SECONDS, then the description.
    /// </summary>
    private string FormatSkillText(string name, string description, float cooldown, int energy, string key) {
        string outputText = string.Empty;

        outputText += ("<color=#" + Data.UISettings.skillInfoWhiteColorHex + ">" + name + " (" + key + ")" + "</color>\n\n");
        if(energy >= 0) {
            outputText += ("<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("ENERGY") + ": " + energy + "</color>\n");
        }
        if(cooldown >= 0) {
            outputText += ("<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("COOLDOWN") + ": " + cooldown + "</color> ");
            if(cooldown == 1) {
                outputText += ("<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("SECOND") + "</color>");
            } else {
                outputText += ("<color=#" + Data.UISettings.skillInfoLightBlueHex + ">" + Language.Get("SECONDS") + "</color>");
            }
        }
        if(energy >= 0 || cooldown >= 0) {
            outputText += "\n\n";
        }
        outputText += ("<color=#" + Data.UISettings.skillInfoBlueColorHex + ">" + description + "</color>");

        return outputText;
    }

}
