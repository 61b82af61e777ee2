// Stand-in for Rewired (input system): the configuration asset (players, map categories, layouts, behaviors, actions, default maps) that the InputManager holds.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired.Data
{
	/// <summary>
	/// The input configuration, loaded from a Resources JSON asset and referenced by the InputManager
	/// prefab. Maps name their actions by action name.
	/// </summary>
	public class UserData : ScriptableObject
	{
		public List<PlayerEntry> players = new List<PlayerEntry>();
		public List<CategoryEntry> mapCategories = new List<CategoryEntry>();
		public List<LayoutEntry> keyboardLayouts = new List<LayoutEntry>();
		public List<LayoutEntry> mouseLayouts = new List<LayoutEntry>();
		public List<BehaviorEntry> inputBehaviors = new List<BehaviorEntry>();
		public List<ActionEntry> actions = new List<ActionEntry>();
		public List<MapEntry> keyboardMaps = new List<MapEntry>();
		public List<MapEntry> mouseMaps = new List<MapEntry>();
	}

	[Serializable]
	public class PlayerEntry
	{
		public int id;
		public string name = string.Empty;
		public bool assignKeyboard = true;
		public bool assignMouse = true;
		/// <summary>The default maps this player loads, by controller type, category and layout.</summary>
		public List<MapAssignmentEntry> maps = new List<MapAssignmentEntry>();
	}

	[Serializable]
	public class MapAssignmentEntry
	{
		public ControllerType controllerType = ControllerType.Keyboard;
		public int categoryId;
		public int layoutId;
		public bool enabled = true;
	}

	[Serializable]
	public class CategoryEntry
	{
		public int id;
		public string name = string.Empty;
		public bool userAssignable = true;
	}

	[Serializable]
	public class LayoutEntry
	{
		public int id;
		public string name = string.Empty;
	}

	[Serializable]
	public class BehaviorEntry
	{
		public int id;
		public string name = string.Empty;
		public float mouseXYAxisSensitivity = 1f;
		public float buttonDeadZone;
		public float buttonDoubleClickSpeed = 0.3f;
	}

	[Serializable]
	public class ActionEntry
	{
		public int id;
		public string name = string.Empty;
		public string descriptiveName = string.Empty;
		public string positiveDescriptiveName = string.Empty;
		public string negativeDescriptiveName = string.Empty;
		public InputActionType type = InputActionType.Button;
		public int categoryId;
		public int behaviorId;
		public bool userAssignable = true;
	}

	[Serializable]
	public class MapEntry
	{
		public int categoryId;
		public int layoutId;
		public List<ElementEntry> elements = new List<ElementEntry>();
	}

	/// <summary>
	/// One binding of a default map: a keyboard key (with modifiers) or a mouse element by name.
	/// </summary>
	[Serializable]
	public class ElementEntry
	{
		public string action = string.Empty;
		public KeyCode key = KeyCode.None;
		public ModifierKeyFlags modifiers = ModifierKeyFlags.None;
		/// <summary>Mouse element name, e.g. "Left Mouse Button" or "Mouse Horizontal".</summary>
		public string element = string.Empty;
		public AxisRange axisRange = AxisRange.Positive;
		public Pole axisContribution = Pole.Positive;
		public bool invert;
	}
}
