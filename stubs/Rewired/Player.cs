// Stand-in for Rewired (input system): Player (action queries over its controller maps), its controller and map helpers, and its save data.

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// One input player. An action's value is the sum of the bindings in the player's enabled maps;
	/// digital bindings (keys, mouse buttons) add up to at most 1 in each direction.
	/// </summary>
	public class Player
	{
		private readonly HashSet<string> _warnedActions = new HashSet<string>();

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper(this);
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public ControllerHelper controllers { get; private set; }

		internal List<InputBehavior> inputBehaviors { get; } = new List<InputBehavior>();

		public bool GetButton(string actionName)
		{
			return Query(Find(actionName)).button;
		}

		public bool GetButton(int actionId)
		{
			return Query(ReInput.mapping.GetAction(actionId)).button;
		}

		public bool GetButtonDown(string actionName)
		{
			return Query(Find(actionName)).buttonDown;
		}

		public bool GetButtonUp(string actionName)
		{
			return Query(Find(actionName)).buttonUp;
		}

		public float GetAxis(string actionName)
		{
			return Query(Find(actionName)).value;
		}

		public float GetAxisRaw(string actionName)
		{
			return Query(Find(actionName)).value;
		}

		/// <summary>The player's behaviors and maps (all, or those in user-assignable map categories).</summary>
		public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
		{
			List<ControllerMapSaveData> maps = new List<ControllerMapSaveData>();
			foreach (ControllerMap map in controllers.maps.GetAllMaps())
			{
				if (userAssignableMapsOnly)
				{
					InputMapCategory category = ReInput.mapping.GetMapCategory(map.categoryId);
					if (category != null && !category.userAssignable)
					{
						continue;
					}
				}
				switch (map.controllerType)
				{
					case ControllerType.Keyboard:
						maps.Add(new KeyboardMapSaveData(map, ReInput.controllers.Keyboard));
						break;
					case ControllerType.Mouse:
						maps.Add(new MouseMapSaveData(map, ReInput.controllers.Mouse));
						break;
					case ControllerType.Joystick:
						maps.Add(new JoystickMapSaveData(map, null));
						break;
				}
			}
			return new PlayerSaveData(inputBehaviors.ToArray(), maps);
		}

		private InputAction Find(string actionName)
		{
			InputAction action = ReInput.mapping.GetAction(actionName);
			if (action == null && actionName != null && _warnedActions.Add(actionName))
			{
				Debug.LogWarning("Rewired: no action exists with the name \"" + actionName + "\".");
			}
			return action;
		}

		private struct ActionState
		{
			public float value;
			public bool button;
			public bool buttonDown;
			public bool buttonUp;
		}

		/// <summary>
		/// Combines the action's bindings in the enabled maps: the button is held while any positive
		/// binding is active, goes down when one goes down and none was active on the previous frame,
		/// and goes up when one was active (or went down) and none is held at the end of the frame.
		/// </summary>
		private ActionState Query(InputAction action)
		{
			ActionState result = new ActionState();
			if (action == null || !ReInput.isReady)
			{
				return result;
			}
			InputBehavior behavior = BehaviorOf(action);
			float sensitivity = behavior != null ? behavior.mouseXYAxisSensitivity : 1f;
			float deadZone = behavior != null ? behavior.buttonDeadZone : 0f;
			float digital = 0f;
			float analog = 0f;
			bool anyPrevious = false;
			bool anyDown = false;
			bool anyHeld = false;
			foreach (ControllerMap map in controllers.maps.MapsInternal)
			{
				if (!map.enabled || (map.controllerType == ControllerType.Keyboard && !controllers.hasKeyboard)
					|| (map.controllerType == ControllerType.Mouse && !controllers.hasMouse))
				{
					continue;
				}
				foreach (ActionElementMap element in map.ElementMapsWithAction(action.id))
				{
					ElementState s = element.Evaluate(sensitivity, deadZone);
					if (s.digital)
					{
						digital += s.value;
					}
					else
					{
						analog += s.value;
					}
					if (!s.positive)
					{
						continue;
					}
					result.button |= s.activeNow;
					anyPrevious |= s.activePrevious;
					anyDown |= s.wentDown;
					anyHeld |= s.heldAtEnd;
				}
			}
			result.value = Mathf.Clamp(digital, -1f, 1f) + analog;
			result.buttonDown = anyDown && !anyPrevious;
			result.buttonUp = (anyPrevious || anyDown) && !anyHeld;
			return result;
		}

		private InputBehavior BehaviorOf(InputAction action)
		{
			foreach (InputBehavior b in inputBehaviors)
			{
				if (b.id == action.behaviorId)
				{
					return b;
				}
			}
			return null;
		}

		/// <summary>The controllers a player owns (here the keyboard and the mouse) and its maps.</summary>
		public sealed class ControllerHelper
		{
			internal ControllerHelper(Player player)
			{
				maps = new MapHelper(player);
			}

			public bool hasKeyboard { get; internal set; }
			public bool hasMouse { get; internal set; }
			public MapHelper maps { get; private set; }

			/// <summary>The player's maps for its controllers.</summary>
			public sealed class MapHelper
			{
				private readonly Player _player;
				private readonly List<ControllerMap> _maps = new List<ControllerMap>();

				internal MapHelper(Player player)
				{
					_player = player;
				}

				internal IEnumerable<ControllerMap> MapsInternal { get { return _maps; } }

				public IEnumerable<ControllerMap> GetAllMaps()
				{
					return _maps.ToArray();
				}

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
				{
					return _maps.Where(m => m.controllerType == controllerType).ToArray();
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
				{
					return _maps.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId
						&& m.categoryId == categoryId && m.layoutId == layoutId);
				}

				/// <summary>The button bindings of an action in this player's maps of one controller type.</summary>
				public IEnumerable<ActionElementMap> ButtonMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
				{
					InputAction action = ReInput.mapping.GetAction(actionName);
					if (action == null)
					{
						return Enumerable.Empty<ActionElementMap>();
					}
					return _maps.Where(m => m.controllerType == controllerType && (!skipDisabledMaps || m.enabled))
						.SelectMany(m => m.ElementMapsWithAction(action.id))
						.Where(e => e.elementType == ControllerElementType.Button)
						.ToArray();
				}

				/// <summary>Removes the maps of a controller type (only those in user-assignable categories when asked).</summary>
				public void ClearMaps(ControllerType controllerType, bool userAssignableOnly)
				{
					_maps.RemoveAll(m => m.controllerType == controllerType
						&& (!userAssignableOnly || IsUserAssignableCategory(m.categoryId)));
				}

				/// <summary>
				/// Adds the maps in the XML texts (as written by ControllerMap.ToXmlString) for a
				/// controller; a map replaces the one with the same category and layout. Returns how many
				/// were added.
				/// </summary>
				public int AddMapsFromXml(ControllerType controllerType, int controllerId, IEnumerable<string> xmlStrings)
				{
					if (xmlStrings == null)
					{
						return 0;
					}
					int count = 0;
					foreach (string xml in xmlStrings)
					{
						if (string.IsNullOrEmpty(xml))
						{
							continue;
						}
						ControllerMap map = ControllerMap.FromXml(xml, controllerType, controllerId);
						if (map == null)
						{
							Debug.LogError("Rewired: the XML text is not a " + controllerType + " controller map.");
							continue;
						}
						AddMap(map);
						count++;
					}
					return count;
				}

				/// <summary>Replaces the maps of a controller type with the configuration's defaults for this player.</summary>
				public void LoadDefaultMaps(ControllerType controllerType)
				{
					_maps.RemoveAll(m => m.controllerType == controllerType);
					ReInput.LoadDefaultMaps(_player, controllerType);
				}

				internal void AddMap(ControllerMap map)
				{
					_maps.RemoveAll(m => m.controllerType == map.controllerType && m.controllerId == map.controllerId
						&& m.categoryId == map.categoryId && m.layoutId == map.layoutId);
					// Maps stay ordered by controller, category and layout, whatever order they were added in.
					int index = _maps.FindIndex(m => Compare(m, map) > 0);
					_maps.Insert(index < 0 ? _maps.Count : index, map);
				}

				private static int Compare(ControllerMap a, ControllerMap b)
				{
					int c = a.controllerType.CompareTo(b.controllerType);
					if (c == 0) c = a.controllerId.CompareTo(b.controllerId);
					if (c == 0) c = a.categoryId.CompareTo(b.categoryId);
					if (c == 0) c = a.layoutId.CompareTo(b.layoutId);
					return c;
				}

				private static bool IsUserAssignableCategory(int categoryId)
				{
					InputMapCategory category = ReInput.mapping.GetMapCategory(categoryId);
					return category == null || category.userAssignable;
				}
			}
		}
	}

	/// <summary>What a player saves: its input behaviors and its controller maps.</summary>
	public class PlayerSaveData
	{
		private readonly List<ControllerMapSaveData> _maps;

		internal PlayerSaveData(InputBehavior[] inputBehaviors, List<ControllerMapSaveData> maps)
		{
			this.inputBehaviors = inputBehaviors;
			_maps = maps;
		}

		public InputBehavior[] inputBehaviors { get; private set; }

		public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData { get { return _maps.ToArray(); } }
	}
}
