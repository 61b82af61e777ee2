/*
 * Runs the hero power bar. The constructor binds the five PowerAbility slots to the player's first
 * five chosen powers, setting icon, tooltip and click handler for each. Update polls each power's
 * hotkey, refreshes each button's usable state, rebuilds tooltips when the cost reduction or
 * keybinds change, enlarges hovered buttons, and looks up the chieftain while none is stored.
 * OnButtonPressed and CanUsePower apply the same conditions, so a press either activates the power
 * or shows an alert for the first failing check. Restart restarts each power and destroys its
 * GameObject.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// UnityEvent carrying an int, exposed through the static PowerUsedNotification instance.
/// </summary>
[System.Serializable]
public class EventPowerUsedActionNotify : UnityEvent<int>
{
}
public class PowerUI
{
    public static EventPowerUsedActionNotify PowerUsedNotification = new EventPowerUsedActionNotify();

    private HumanPlayer _player;
    private PlayerPowersHandler _playerPowersHandler;
    private List<PowerButton> _powerButtons = new List<PowerButton>();
    private ColorBlock _white;
    private ColorBlock _black;
    private bool _resetColors;
    private bool _chieftainAlive = true;
    private BaseEntity _chieftain;

    /// <summary>
    /// Starts at 0, so the first Update rebuilds every tooltip unless the reduction value is itself
    /// 0.
    /// </summary>
    private float _previousPowerReductionValue;
    public PowerUI(HumanPlayer p)
    {
        _player = p;
        _playerPowersHandler = _player.PowerHandler;

        GameObject playerUI = UIManager.Instance.ActivateMenu("PlayerUI", true);
        GameObject heroSkillArea = playerUI.transform.Find("BottomUIPanel").Find("BottomPanelArt").Find("HeroSkillArea").gameObject;

        _powerButtons.Clear();

        for (int i = 0; i < 5; ++i)
        {
            // Builds names PowerAbility_00 to PowerAbility_04, so slot i shows ChosenPowers[i].
            Transform powerAbilityTransform = heroSkillArea.transform.Find("PowerAbility_0" + i);
           
            Image cooldownImage = powerAbilityTransform.Find("CountdownBorder").GetComponent<Image>();
            TMPro.TextMeshProUGUI cooldownText = cooldownImage.transform.Find("CooldownText").GetComponent<TMPro.TextMeshProUGUI>();
            Text letterText = powerAbilityTransform.Find("SkillLetterFrame").Find("Text").GetComponent<Text>();
            Button buttonObj = powerAbilityTransform.GetComponent<Button>();
            InfoPanelTrigger powerInfoTrigger = powerAbilityTransform.GetComponent<InfoPanelTrigger>();
            Power power = _playerPowersHandler.ChosenPowers[i];

            Image iconImage = powerAbilityTransform.Find("icon").GetComponent<Image>();
            iconImage.sprite = power.PowerImage;

            // Copied so each handler captures its own value; capturing the shared loop variable i
            // would make every button pass 5.
            int index = i;
            buttonObj.onClick.RemoveAllListeners();
            buttonObj.onClick.AddListener(() => OnButtonPressed(index));
            // Built with a reduction of 1, so the first tooltip shows the full cost until Update
            // applies the real value.
            powerInfoTrigger.Init(GetInfoText(power, 1f), InfoPanelTrigger.ToolTipType.TTT_GAME_TOOL_TIP);
            _powerButtons.Add(new PowerButton(buttonObj, powerInfoTrigger, iconImage, power, cooldownImage, cooldownText, letterText));
            cooldownImage.gameObject.SetActive(false);
        }
    }

    public void Restart()
    {
        // Entries with a null Power are skipped; every other power is restarted before its
        // GameObject is destroyed.
        for (int i = _powerButtons.Count - 1; i > -1; --i)
        {
            if(_powerButtons[i].Power == null)
            {
                continue;
            }
            _powerButtons[i].Power.RestartPower();
            GameObject.Destroy(_powerButtons[i].Power.gameObject);
        }
    }
    private string GetInfoText(Power power, float reductionValue)
    {
        // The cost is truncated after scaling, so a cost of 150 with a reduction of 0.85 gives
        // 127.5 and shows 127. The hotkey text comes from the mapping of Rewired player 0.
        return (Language.Get(power.PowerName) + " (" + Language.Get("HOTKEY") + ": " + ActionButton.FindMappedKey(power.PowerAction, ReInput.players.GetPlayer(0)) + ")" + "\n" +
                Language.Get("COST") + ": " + (int)(power.PowerUsageCost * reductionValue) + "<sprite=2>" + "\n" +
                GetPowerDescription(Language.Get(power.PowerDescription), power));
    }

    public void Update()
    {
        if (_player == null || _playerPowersHandler == null)
        {
            return;
        }

        // Hotkeys are ignored while a drag selection has a start point and for observers.
        if ((_player.vDragSelectStartPoint == Vector3.zero && !_player.IsObserver))
        {
            for (int i = 0; i < 5; ++i)
            {
                if (_player.IsObserver)
                {
                    continue;
                }
                if (InputController.Instance.GetButtonDown(_playerPowersHandler.ChosenPowers[i].PowerAction, false))
                {
                    OnButtonPressed(i);
                }
            }
        }

        for (int i = 0; i < _powerButtons.Count; ++i)
        {
            PowerButton button = _powerButtons[i];
            button.Update(CanUsePower(i));

            // The tooltip is rebuilt when the reduction value changed since the last Update, or
            // when keybinds were flagged as changed.
            if (_previousPowerReductionValue != _playerPowersHandler.PowerReductionValue || GeneralPlayerUI.UpdateKeybinds)
            {
                button.PowerInfoTrigger.UpdateText(GetInfoText(button.Power, _playerPowersHandler.PowerReductionValue));
            }

            if (button.PowerInfoTrigger.HasMouseHover())
            {
                if (_playerPowersHandler.ChosenPowers.Count < 1)
                {
                    // An empty power list ends the whole Update here, before the stored reduction
                    // value and the chieftain lookup are reached.
                    return;
                }

                // Hovered buttons grow to 1.2; unhovered ones return to 1 unless their power is
                // active, which keeps an active power's button at its current scale.
                button.PowerBtnImage.transform.localScale = new Vector3(1.2f, 1.2f, 1);
            }
            else if (button.PowerBtnImage.transform.localScale.x != 1 && !button.IsPowerActive())
                button.PowerBtnImage.transform.localScale = new Vector3(1, 1, 1);
        }

        _previousPowerReductionValue = _playerPowersHandler.PowerReductionValue;

        if (_chieftain == null)
        {
            FindChieftain();
        }
    }
    /// <summary>
    /// Fills placeholders by power type; [TIME] is replaced for every power. For example, a warcry
    /// DamageMultiplier of 1.25 turns [WARCRY] into 25.
    /// </summary>
    public static string GetPowerDescription(string desc, Power power)
    {
        if (power is WarcryPower)
        {
            WarcryPower warcry = (WarcryPower)power;
            desc = desc.Replace("[WARCRY]", StatToPercent(warcry.DamageMultiplier) + "");
            desc = desc.Replace("[WARCRY_SPEED]", StatToPercent(warcry.MovementMultiplier) + "");

        }
        if (power is HarvestPower)
        {
            HarvestPower harvest = (HarvestPower)power;
            desc = desc.Replace("[HARVEST]", StatToPercent(harvest.HarvestPowerIncrease) + "");
        }
        desc = desc.Replace("[TIME]", power.ActiveTime + "");
        if (power is MeteorPower)
        {
            MeteorPower meteor = (MeteorPower)power;
            desc = desc.Replace("[METEOR]", StatToPercent(meteor.MeteorObject.GetComponent<MeteorSkill>().Damage) + "");
        }
        if (power is ThunderPower)
        {
            ThunderPower thunder = (ThunderPower)power;
            desc = desc.Replace("[THUNDER]", thunder.DamageAmountFlat + "");
        }
        return desc;
    }
    /// <summary>
    /// Values of 1 or more are treated as multipliers and lose 1 before scaling, so 1.25 gives 25;
    /// smaller values are only scaled, so 0.3 gives 30.
    /// </summary>
    public static float StatToPercent(float stat)
    {
        if (stat >= 1)
        {
            stat -= 1;
        }
        stat *= 100;
        return stat;
    }
    public void OnButtonPressed(int i)
    {
        // A null or empty power list makes a press do nothing.
        if (_playerPowersHandler.ChosenPowers == null || _playerPowersHandler.ChosenPowers.Count <= 0)
        {
            return;
        }
        // Failure checks run in a fixed order: in use, cooling down, not enough power, chieftain
        // dead. The final branch covers what remains, such as another power being disabled or
        // activated without being placed.
        if (CanUsePower(i))
        {
            //this powerbutton is being aimed, disable input from other powers
            _playerPowersHandler.ChosenPowers[i].Activate();
        }
        else if (_playerPowersHandler.ChosenPowers[i].IsActivated)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.PowerInUse, new Vector3(-10000, -10000, -10000));
        }
        else if (_playerPowersHandler.ChosenPowers[i].CoolingDown)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.PowerCoolingDown, new Vector3(-10000, -10000, -10000));
        }
        else if (_playerPowersHandler.GetPowerAmount() < (int)(_playerPowersHandler.ChosenPowers[i].PowerUsageCost * _playerPowersHandler.PowerReductionValue))
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.NotEnoughPower, new Vector3(-10000, -10000, -10000));
        }
        else if (!_chieftainAlive)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.ChieftainIsDead);
        }
        else
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.OtherPowerBeingAimed, new Vector3(-10000, -10000, -10000));
        }
    }

    private bool CanUsePower(int i)
    {
        // An index past the chosen powers reports unusable.
        if (_playerPowersHandler == null || _playerPowersHandler.ChosenPowers.Count <= i)
        {
            return false;
        }

        // Any disabled power, or any activated but not placed power, blocks every power. Null
        // entries fail the Unity bool check and are skipped.
        foreach (Power P in _playerPowersHandler.ChosenPowers)
        {
            if (!P)
            {
                continue;
            }
            if (P.IsDisabled)
            {
                return false;
            }
            if (P.IsActivated && !P.IsPlaced)
            {
                return false;
            }
        }

        // Needs the chieftain alive, and this power neither active nor cooling down. It also needs
        // enough power against the truncated, reduced cost; godmode skips only this cost check.
        return _chieftainAlive && !_playerPowersHandler.ChosenPowers[i].IsActivated &&
                !_playerPowersHandler.ChosenPowers[i].CoolingDown &&
                (_playerPowersHandler.GetPowerAmount() >= (int)(_playerPowersHandler.ChosenPowers[i].PowerUsageCost * _playerPowersHandler.PowerReductionValue) || _playerPowersHandler.Owner.bGodmode);
        }
    /// <summary>
    /// Scans all of the player's entities, and the last chieftain found wins. If none is found,
    /// _chieftain stays null and Update tries again on its next call.
    /// </summary>
    private void FindChieftain()
    {
        List<BaseEntity> playerEnts = LevelCollectionManager.Instance.GetPlayerEntities(_player);
        foreach (BaseEntity e in playerEnts)
        {
            if (e.UnitEntityType == UnitEntityType.ET_Chieftain)
            {
                _chieftain = e;
            }
        }
    }
}
