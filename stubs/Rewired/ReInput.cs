// Stand-in for Rewired (input system): ReInput, the entry point to players, the action/category/layout configuration, and the keyboard and mouse controllers with polling.

using System.Collections.Generic;
using System.Linq;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public const int SystemPlayerId = 9999999;

		private static UserData _data;
		private static readonly PlayerHelper _players = new PlayerHelper();
		private static readonly MappingHelper _mapping = new MappingHelper();
		private static readonly ControllerHelper _controllers = new ControllerHelper();

		static ReInput()
		{
			UnityStandIn.Engine.OnPreUpdate += BeginFrame;
			UnityStandIn.Engine.OnReset += Shutdown;
		}

		/// <summary>True once an InputManager has loaded its configuration.</summary>
		public static bool isReady { get; private set; }

		public static PlayerHelper players { get { return _players; } }
		public static MappingHelper mapping { get { return _mapping; } }
		public static ControllerHelper controllers { get { return _controllers; } }

		internal static InputManager ActiveManager { get; private set; }

		/// <summary>Builds the actions, categories, layouts and players from the configuration.</summary>
		internal static void Initialize(InputManager manager, UserData data)
		{
			Shutdown();
			if (data == null)
			{
				Debug.LogError("Rewired: the Input Manager has no configuration data; input is not available.");
				return;
			}
			_data = data;
			ActiveManager = manager;
			_mapping.Load(data);
			foreach (PlayerEntry entry in data.players)
			{
				Player player = new Player(entry.id, entry.name);
				player.controllers.hasKeyboard = entry.assignKeyboard;
				player.controllers.hasMouse = entry.assignMouse;
				foreach (BehaviorEntry b in data.inputBehaviors)
				{
					player.inputBehaviors.Add(_mapping.CreateBehavior(b));
				}
				_players.Add(player);
			}
			if (_players.SystemPlayer == null)
			{
				Player system = new Player(SystemPlayerId, "SYSTEM");
				system.controllers.hasKeyboard = true;
				system.controllers.hasMouse = true;
				_players.Add(system);
			}
			isReady = true;
			foreach (Player player in _players.AllPlayers)
			{
				LoadDefaultMaps(player, ControllerType.Keyboard);
				LoadDefaultMaps(player, ControllerType.Mouse);
			}
		}

		private static void BeginFrame()
		{
			InputSource.BeginFrame();
			_controllers.UpdateLastActive();
		}

		internal static void Shutdown()
		{
			isReady = false;
			_data = null;
			ActiveManager = null;
			_players.Clear();
			_mapping.Clear();
			_controllers.Clear();
			ControllerMap.ResetIds();
			InputSource.Clear();
		}

		/// <summary>Adds copies of the configuration's default maps of one controller type that the player lists.</summary>
		internal static void LoadDefaultMaps(Player player, ControllerType controllerType)
		{
			if (_data == null)
			{
				return;
			}
			PlayerEntry entry = _data.players.FirstOrDefault(p => p.id == player.id);
			if (entry == null)
			{
				return;
			}
			List<MapEntry> source = controllerType == ControllerType.Keyboard ? _data.keyboardMaps
				: controllerType == ControllerType.Mouse ? _data.mouseMaps : null;
			if (source == null)
			{
				return;
			}
			foreach (MapAssignmentEntry assignment in entry.maps)
			{
				if (assignment.controllerType != controllerType)
				{
					continue;
				}
				MapEntry mapEntry = source.FirstOrDefault(m => m.categoryId == assignment.categoryId && m.layoutId == assignment.layoutId);
				if (mapEntry == null)
				{
					continue;
				}
				ControllerMap map = ControllerMap.Create(controllerType, 0, mapEntry.categoryId, mapEntry.layoutId);
				map.enabled = assignment.enabled;
				foreach (ElementEntry e in mapEntry.elements)
				{
					InputAction action = _mapping.GetAction(e.action);
					if (action == null)
					{
						Debug.LogError("Rewired: a default map names the unknown action \"" + e.action + "\".");
						continue;
					}
					ActionElementMap element = new ActionElementMap();
					if (controllerType == ControllerType.Keyboard)
					{
						element.Set(action.id, ControllerElementType.Button, (int)e.key, e.axisRange, e.axisContribution, e.invert, e.key, e.modifiers);
					}
					else
					{
						int index = MouseElements.IndexOf(e.element);
						if (index < 0)
						{
							Debug.LogError("Rewired: unknown mouse element \"" + e.element + "\".");
							continue;
						}
						element.Set(action.id, MouseElements.IsAxis(index) ? ControllerElementType.Axis : ControllerElementType.Button,
							index, e.axisRange, e.axisContribution, e.invert, KeyCode.None, ModifierKeyFlags.None);
					}
					map.AddElementMap(element);
				}
				player.controllers.maps.AddMap(map);
			}
		}

		public sealed class PlayerHelper
		{
			private readonly List<Player> _all = new List<Player>();

			internal void Add(Player player)
			{
				_all.Add(player);
			}

			internal void Clear()
			{
				_all.Clear();
			}

			internal IEnumerable<Player> AllPlayers { get { return _all; } }

			public Player SystemPlayer { get { return _all.FirstOrDefault(p => p.id == SystemPlayerId); } }

			public Player GetPlayer(int playerId)
			{
				return _all.FirstOrDefault(p => p.id == playerId);
			}

		}

		public sealed class MappingHelper
		{
			private readonly List<InputAction> _actions = new List<InputAction>();
			private readonly Dictionary<string, InputAction> _actionsByName = new Dictionary<string, InputAction>();
			private readonly List<InputMapCategory> _mapCategories = new List<InputMapCategory>();
			private readonly Dictionary<ControllerType, List<InputLayout>> _layouts = new Dictionary<ControllerType, List<InputLayout>>();

			internal void Load(UserData data)
			{
				foreach (ActionEntry a in data.actions)
				{
					InputAction action = new InputAction
					{
						id = a.id,
						name = a.name,
						descriptiveName = a.descriptiveName,
						positiveDescriptiveName = a.positiveDescriptiveName,
						negativeDescriptiveName = a.negativeDescriptiveName,
						type = a.type,
						categoryId = a.categoryId,
						behaviorId = a.behaviorId,
						userAssignable = a.userAssignable
					};
					_actions.Add(action);
					if (!string.IsNullOrEmpty(a.name))
					{
						_actionsByName[a.name] = action;
					}
				}
				foreach (CategoryEntry c in data.mapCategories)
				{
					_mapCategories.Add(new InputMapCategory { id = c.id, name = c.name, userAssignable = c.userAssignable });
				}
				_layouts[ControllerType.Keyboard] = ToLayouts(data.keyboardLayouts);
				_layouts[ControllerType.Mouse] = ToLayouts(data.mouseLayouts);
			}

			private static List<InputLayout> ToLayouts(List<LayoutEntry> entries)
			{
				return entries.Select(l => new InputLayout { id = l.id, name = l.name }).ToList();
			}

			internal InputBehavior CreateBehavior(BehaviorEntry b)
			{
				return new InputBehavior
				{
					id = b.id,
					name = b.name,
					mouseXYAxisSensitivity = b.mouseXYAxisSensitivity,
					buttonDeadZone = b.buttonDeadZone,
					buttonDoubleClickSpeed = b.buttonDoubleClickSpeed
				};
			}

			internal void Clear()
			{
				_actions.Clear();
				_actionsByName.Clear();
				_mapCategories.Clear();
				_layouts.Clear();
			}

			public IEnumerable<InputAction> UserAssignableActions { get { return _actions.Where(a => a.userAssignable).ToArray(); } }

			public IEnumerable<InputMapCategory> MapCategories { get { return _mapCategories.ToArray(); } }

			public InputAction GetAction(int actionId)
			{
				foreach (InputAction a in _actions)
				{
					if (a.id == actionId)
					{
						return a;
					}
				}
				return null;
			}

			public InputAction GetAction(string actionName)
			{
				InputAction action;
				return actionName != null && _actionsByName.TryGetValue(actionName, out action) ? action : null;
			}

			internal InputMapCategory GetMapCategory(int categoryId)
			{
				return _mapCategories.FirstOrDefault(c => c.id == categoryId);
			}

			public IEnumerable<InputLayout> MapLayouts(ControllerType controllerType)
			{
				List<InputLayout> list;
				return _layouts.TryGetValue(controllerType, out list) ? list.ToArray() : new InputLayout[0];
			}

			/// <summary>The player's own input behaviors (changing one changes that player's input).</summary>
			public IList<InputBehavior> GetInputBehaviors(int playerId)
			{
				Player player = _players.GetPlayer(playerId);
				return player != null ? (IList<InputBehavior>)player.inputBehaviors.ToArray() : new InputBehavior[0];
			}
		}

		public sealed class ControllerHelper
		{
			private readonly Keyboard _keyboard = new Keyboard();
			private readonly Mouse _mouse = new Mouse();
			private readonly PollingHelper _polling = new PollingHelper();
			private Controller _lastActive;

			public Keyboard Keyboard { get { return _keyboard; } }
			public Mouse Mouse { get { return _mouse; } }
			public PollingHelper polling { get { return _polling; } }

			/// <summary>The controller that last gave input; null before any input.</summary>
			public Controller GetLastActiveController()
			{
				return _lastActive;
			}

			/// <summary>True while any key or mouse button is held.</summary>
			public bool GetAnyButton()
			{
				return _keyboard.AnyButton() || _mouse.AnyButton();
			}

			/// <summary>True on the frame any key or mouse button goes down.</summary>
			public bool GetAnyButtonDown()
			{
				return _keyboard.AnyButtonDown() || _mouse.AnyButtonDown();
			}

			/// <summary>
			/// Only one keyboard and one mouse exist in this stub. Any other type, or any id other
			/// than 0, gives null, whereas Rewired also serves joysticks and custom controllers.
			/// </summary>
			internal Controller Get(ControllerType type, int controllerId)
			{
				if (controllerId != 0)
				{
					return null;
				}
				switch (type)
				{
					case ControllerType.Keyboard: return _keyboard;
					case ControllerType.Mouse: return _mouse;
					default: return null;
				}
			}

			/// <summary>
			/// Only the keyboard or mouse can become the last active controller here. In Rewired a
			/// joystick can too.
			/// </summary>
			internal void UpdateLastActive()
			{
				if (!isReady)
				{
					return;
				}
				if (_keyboard.AnyButton())
				{
					_lastActive = _keyboard;
				}
				else if (_mouse.AnyButton() || _mouse.ElementsActive(false).Any())
				{
					_lastActive = _mouse;
				}
			}

			internal void Clear()
			{
				_lastActive = null;
			}

			public sealed class PollingHelper
			{
				/// <summary>The elements of a controller that went down (became active) this frame.</summary>
				public IEnumerable<ControllerPollingInfo> PollControllerForAllElementsDown(ControllerType controllerType, int controllerId)
				{
					Controller controller = _controllers.Get(controllerType, controllerId);
					return controller != null ? controller.ElementsActive(true) : Enumerable.Empty<ControllerPollingInfo>();
				}

				/// <summary>The first element of a controller that went down this frame; success is false when none did.</summary>
				public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId)
				{
					foreach (ControllerPollingInfo info in PollControllerForAllElementsDown(controllerType, controllerId))
					{
						return info;
					}
					return new ControllerPollingInfo();
				}
			}
		}
	}
}
