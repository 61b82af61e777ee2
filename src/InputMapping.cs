/*
 * One Rewired binding slot for input remapping. The constructor fixes the action, field axis
 * range, controller map, existing element map and controller. pollingInfo and modifierKeyFlags are
 * filled in from polled input afterwards. From those, axisRange, elementName and
 * ToElementAssignment work out the range, the display text and the ElementAssignment to apply. The
 * derived values reflect whatever polling data was stored most recently.
 */
using Rewired;

using UnityEngine;

public class InputMapping
{
    string _actionName;
    public string actionName { get { return _actionName; } }

    int _fieldInfoActionId;
    public int fieldInfoActionId { get { return _fieldInfoActionId; } }

    AxisRange _fieldInfoAxisRange;
    public AxisRange fieldInfoAxisRange { get { return _fieldInfoAxisRange; } }

    Rewired.ControllerMap _map;
    public ControllerMap map { get { return _map; } }

    Rewired.ActionElementMap _aem;
    public Rewired.ActionElementMap aem { get { return _aem; } }

    ControllerType _controllerType;
    public ControllerType controllerType { get { return _controllerType; } }

    int _controllerId;
    public int controllerId { get { return _controllerId; } }

    /// <summary>
    /// Set by the ToElementAssignment overloads or directly. Every derived property reads this
    /// stored value.
    /// </summary>
    private Rewired.ControllerPollingInfo _pollingInfo;
    public Rewired.ControllerPollingInfo pollingInfo
    {
        set { _pollingInfo = value; }
        get { return _pollingInfo; }
    }

    private ModifierKeyFlags _modifierKeyFlags;
    public ModifierKeyFlags modifierKeyFlags
    {
        set { _modifierKeyFlags = value; }
        get { return _modifierKeyFlags; }
    }

    public InputMapping(string actionName, AxisRange fieldInfoAxisRange, int fieldInfoActionId, ControllerMap map,
        ActionElementMap aem, ControllerType controllerType, int controllerId)
    {
        _actionName = actionName;
        _fieldInfoAxisRange = fieldInfoAxisRange;
        _fieldInfoActionId = fieldInfoActionId;
        _map = map;
        _aem = aem;
        _controllerType = controllerType;
        _controllerId = controllerId;
    }

    public AxisRange axisRange
    {
        get
        {
            // Non-axis elements such as buttons or keys always report Positive. An axis reports
            // Full when the field expects a full axis, and otherwise the pole that was polled.
            AxisRange newAxisRange = AxisRange.Positive;
            if (pollingInfo.elementType == ControllerElementType.Axis)
            {
                if (fieldInfoAxisRange == AxisRange.Full)
                {
                    newAxisRange = AxisRange.Full;
                }
                else
                {
                    newAxisRange = pollingInfo.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
                }
            }
            return newAxisRange;
        }
    }

    public string elementName
    {
        get
        {
            // Check for key + modifier display
            if (controllerType == ControllerType.Keyboard && modifierKeyFlags != ModifierKeyFlags.None)
            {
                // Keyboard bindings with modifiers show as "modifiers + key" and skip the axis
                // suffix.
                return string.Format("{0} + {1}", Rewired.Keyboard.ModifierKeyFlagsToString(modifierKeyFlags), pollingInfo.elementIdentifierName);
            }
            // No modifier
            string elementName = pollingInfo.elementIdentifierName;
            // Axis bindings get " +" or " -" appended for a half-axis. A full-axis binding gets no
            // suffix.
            if (pollingInfo.elementType == ControllerElementType.Axis)
            {
                if (axisRange == AxisRange.Positive)
                {
                    elementName += " +";
                }
                else if (axisRange == AxisRange.Negative)
                {
                    elementName += " -";
                }
            }

            return elementName;
        }
    }

    public ElementAssignment ToElementAssignment(ControllerPollingInfo pollingInfo)
    {
        // Only the polling info is replaced, so any modifier flags stored earlier are kept.
        this.pollingInfo = pollingInfo;
        return ToElementAssignment();
    }

    public ElementAssignment ToElementAssignment(ControllerPollingInfo pollingInfo, ModifierKeyFlags modifierKeyFlags)
    {
        this.pollingInfo = pollingInfo;
        this.modifierKeyFlags = modifierKeyFlags;
        return ToElementAssignment();
    }

    public ElementAssignment ToElementAssignment()
    {
        // The axis contribution is Negative only when the field's range is Negative. The invert
        // flag is passed as false. The element map id is -1 when there is no existing element map,
        // and otherwise the existing map's id.
        return new ElementAssignment(
            controllerType,
            pollingInfo.elementType,
            pollingInfo.elementIdentifierId,
            this.axisRange,
            pollingInfo.keyboardKey,
            modifierKeyFlags,
            fieldInfoActionId,
            fieldInfoAxisRange == AxisRange.Negative ? Pole.Negative : Pole.Positive,
            false,
            aem == null ? -1 : aem.id
        );
    }
}
