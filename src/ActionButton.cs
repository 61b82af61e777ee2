/*
 * Drives one grid slot of an in-game action bar that shows a construction ability, its hotkey
 * label and a hover tooltip, and turns clicks or hotkey presses into construction commands. Link
 * binds the slot to a player, an entity's construction collection and an ability, and passes to
 * ApplyGeneralLinkSettings. That method derives the hotkey action name, fills the label and runs
 * one Update at once. From then on Update runs each frame on clients: it refreshes the label when
 * keybinds change, hides the slot while the ability is unavailable, shows an overlay when it can't
 * start, and fires OnClick on hotkey input. OnClick queues or removes construction through the
 * local player's construction manager, and the static helpers count buildings to choose which
 * alert to raise.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ActionButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	/// <summary>
	/// Awake adds the only onClick listener, which calls OnClick with hotKeyClick false; right
	/// clicks arrive through this same listener.
	/// </summary>
	private RightClickableButton _button;
	private Image _iconImage;
	/// <summary>
	/// Child overlay that is active while the linked ability is available but CanStartConstruction
	/// returns false.
	/// </summary>
	private GameObject _unusableImageObject;
	/// <summary>
	/// Frame around the hotkey letter; the code toggles it through _letterLabel's parent, so it is
	/// hidden whenever the key lookup returns "NO_HOTKEY".
	/// </summary>
	private Image _hotkeyCircle;
	private Text _letterLabel;

	private CanvasGroup _canvasGroup;

	/// <summary>
	/// Set only by pointer events; while it is true, Update rebuilds the tooltip text on every
	/// frame.
	/// </summary>
	private bool _hovering;
	private float _timeWhenShowing;
	/// <summary>
	/// Set when linking and cleared at the end of Update, so the hotkey is ignored during the frame
	/// the slot is linked. Early returns in Update skip the clear, so the flag lasts until some
	/// Update runs to its end.
	/// </summary>
	private bool _delayInput;

	public Vector2 GridPosition
	{
		get
		{
			return this._gridPosition;
		}
	}

	/// <summary>
	/// Set in the inspector and read only when the ability has no fixed keybinding, to build the
	/// hotkey action name.
	/// </summary>
	[SerializeField]
	private Vector2 _gridPosition = Vector2.zero;

	/// <summary>
	/// Input action name that FindMappedKey and InputController look up; it is empty until a link
	/// sets it.
	/// </summary>
	private string _hotKeyAction = string.Empty;
	private WarpartyPlayer _player;
	private EntitySkillCollectionComponent _linkedSkillCollection;
	private Player _inputPlayer;

	public BaseSkill Skill { get; private set; }

	/// <summary>
	/// Resolved lazily with its own init flag, so GetComponent runs once even when no
	/// InfoPanelTrigger is attached. Awake reads it first, which also fills _constructionInfoWindow
	/// for the code that reads the field directly.
	/// </summary>
	public InfoPanelTrigger ConstructionInfoWindow
	{
		get
		{
			if (!this._constructionInfoWindowInit)
			{
				this._constructionInfoWindow = base.GetComponent<InfoPanelTrigger>();
				this._constructionInfoWindowInit = true;
			}
			return this._constructionInfoWindow;
		}
	}

	/// <summary>
	/// True while the tooltip has been filled by hovering. It decides whether text refreshes also
	/// push tooltip text, and Unlink or pointer exit clears it.
	/// </summary>
	private bool _constructionInfoVisible;

	private InfoPanelTrigger _constructionInfoWindow;

	private bool _constructionInfoWindowInit;

	private EntityConstructionAbilityCollectionComponent _linkedConstructionAbilityCollection;

	public bool InUse { get; private set; }

	public BaseConstructionAbility ConstructionAbility { get; private set; }

	/// <summary>
	/// Finds the child images and labels by name and configures the tooltip. It ends with Unlink,
	/// so each slot starts hidden and not in use until Link is called.
	/// </summary>
	private void Awake()
	{
		this._iconImage = base.transform.Find("icon").GetComponent<Image>();
		this._unusableImageObject = base.transform.Find("Unusable").gameObject;
		this._button = base.GetComponent<RightClickableButton>();
		// Removing earlier listeners first keeps a single OnClick call per click, whatever was
		// wired in the inspector.
		this._button.onClick.RemoveAllListeners();
		this._button.onClick.AddListener(delegate()
		{
			this.OnClick(false);
		});
		this._canvasGroup = base.GetComponent<CanvasGroup>();
		this._hotkeyCircle = base.transform.Find("SkillLetterFrame").GetComponent<Image>();
		this._hotkeyCircle.gameObject.SetActive(false);
		this._letterLabel = this._hotkeyCircle.transform.Find("Text").GetComponent<Text>();
		this.ConstructionInfoWindow.UpdateType(InfoPanelTrigger.ToolTipType.TTT_GAME_TOOL_TIP);
		this.ConstructionInfoWindow.IsInUse = false;
		this.ConstructionInfoWindow.IsActionButton = true;
		this.Unlink();
	}

	/// <summary>
	/// Binds a construction ability. Skill and its collection are cleared so ReFormatSkillText
	/// takes the construction branch and OnHotKeyPressed does nothing.
	/// </summary>
	public void Link(WarpartyPlayer player, EntityConstructionAbilityCollectionComponent constructionAbilityCollections, BaseConstructionAbility constructionAbility)
	{
		this.ConstructionInfoWindow.IsInUse = true;
		this._player = player;
		this._linkedConstructionAbilityCollection = constructionAbilityCollections;
		this.ConstructionAbility = constructionAbility;

		this.Skill = null;
		this._linkedSkillCollection = null;

		this.ApplyGeneralLinkSettings(constructionAbility.texIcon, constructionAbility.fixedKeybindingActionName, false);
	}

	/// <summary>
	/// Shared setup after a link. It makes the slot visible, picks the hotkey action, sets the icon
	/// and label, marks the slot in use and runs Update at once so visibility and the overlay are
	/// right before the next frame.
	/// </summary>
	private void ApplyGeneralLinkSettings(Sprite icon, string fixedKeybindingActionName, bool enableCooldownLbl)
	{
		this.ToggleVisible(true);
		if (fixedKeybindingActionName.Length == 0)
		{
			// Slot numbers run four per row, with rows starting at y = 1. For example, grid (2, 3)
			// gives 2 + (3 - 1) * 4 = 10, so the action is "UnitAbility10", and (1, 1) gives
			// "UnitAbility1".
			this._hotKeyAction = string.Concat("UnitAbility", (this._gridPosition.x + (this._gridPosition.y - 1f) * 4f).ToString());
		}
		else
		{
			this._hotKeyAction = fixedKeybindingActionName;
		}

		// Labels and hotkey checks always read Rewired player 0.
		this._inputPlayer = ReInput.players.GetPlayer(0);
		if (this._iconImage == null)
		{
			this._iconImage = base.transform.Find("icon").GetComponent<Image>();
		}

		this._iconImage.sprite = icon;
		// Text refresh takes the tooltip path only when the info panel exists and is already
		// showing; otherwise InitializeText fills the label.
		if (this._constructionInfoWindow != null && this._constructionInfoVisible)
		{
			this.UpdateText();
		}
		else
		{
			this.InitializeText();
		}

		this.InUse = true;
		this._delayInput = true;
		this.Update();
	}

	/// <summary>
	/// Fills the hotkey letter from the current Rewired mapping. It pushes tooltip text only while
	/// the tooltip is marked visible.
	/// </summary>
	public void InitializeText()
	{
		string text = string.Empty;
		if (this._letterLabel == null)
		{
			this._letterLabel = this._hotkeyCircle.transform.Find("Text").GetComponent<Text>();
		}

		// Until Rewired is ready the label stays empty; the frame stays shown, because only
		// "NO_HOTKEY" hides it.
		if (ReInput.isReady)
		{
			text = FindMappedKey(this._hotKeyAction, this._inputPlayer);
		}

		this._letterLabel.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
		this._letterLabel.text = text;
		if (this._constructionInfoVisible)
		{
			string eText = string.Empty;
			this.ReFormatSkillText(out eText, text);
			this._constructionInfoWindow.UpdateText(eText);
		}
	}

	/// <summary>
	/// Returns at once when no tooltip is showing. With no cached panel it falls back to
	/// InitializeText.
	/// </summary>
	public void UpdateText()
	{
		if (!this._constructionInfoVisible)
		{
			return;
		}
		if (this._constructionInfoWindow == null)
		{
			this.InitializeText();
			return;
		}

		string text = FindMappedKey(this._hotKeyAction, this._inputPlayer);
		if (ReInput.isReady)
		{
			text = FindMappedKey(this._hotKeyAction, this._inputPlayer);
		}

		this._letterLabel.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
		this._letterLabel.text = text;
		if (this._constructionInfoVisible)
		{
			string eText = string.Empty;
			this.ReFormatSkillText(out eText, text);
			this._constructionInfoWindow.UpdateText(eText);
		}
	}

	/// <summary>
	/// Builds tooltip text for whichever is linked, with a skill taking precedence over a
	/// construction ability. If neither is linked it leaves the output empty and logs a warning.
	/// </summary>
	private void ReFormatSkillText(out string formattedText, string key)
	{
		formattedText = string.Empty;
		if (this.Skill != null)
		{
			formattedText = this.FormatSkillText(this.Skill.sSkillName, this.Skill.sSkillDescription, this.Skill.oSkillCost.fCooldown, (int)this.Skill.oSkillCost.iEnergyCost, key);
		}
		else if (this.ConstructionAbility != null)
		{
			formattedText = this.FormatInfoText(this.ConstructionAbility.sName, this.ConstructionAbility.GetActualConstructionTime(this._player), this.ConstructionAbility.ActualFoodCost(this._player, this._linkedConstructionAbilityCollection.oEntity), this.ConstructionAbility.ActualCrystalCost(this._player, this._linkedConstructionAbilityCollection.oEntity), this.ConstructionAbility.GetDescription(), this.ConstructionAbility.ActualHealth(), this.ConstructionAbility.ActualArmor(), this.ConstructionAbility.ActualDamage(), this.ConstructionAbility.ActualRegenerationPerSecond(), this.ConstructionAbility.ActualAttackSpeed(), this.ConstructionAbility.ActualPopulationCost(), this.ConstructionAbility.ActualPowerCost(this._player), this.ConstructionAbility.GetMustHaveResearch(this._player), key, this.ConstructionAbility.ActualArmorPen());
		}
		else
		{
			Debug.LogWarning("Trying to format text for missing skill or construction ability");
		}
	}

	/// <summary>
	/// Drops every link and hides the slot. InUse false makes Update return early and makes pointer
	/// enter ignored until the next Link.
	/// </summary>
	public void Unlink()
	{
		this.ConstructionInfoWindow.IsInUse = false;
		this.Skill = null;
		this.ConstructionAbility = null;
		this._linkedConstructionAbilityCollection = null;
		this._linkedSkillCollection = null;
		this._player = null;
		this._constructionInfoVisible = false;
		this.ToggleVisible(false);
		this.InUse = false;
	}

	/// <summary>
	/// Per-frame driver, run only on clients and only while linked; ApplyGeneralLinkSettings also
	/// calls it directly.
	/// </summary>
	public void Update()
	{
		if (!WarpartyNetworkBehaviour.isClient)
		{
			return;
		}
		if (!this.InUse)
		{
			return;
		}
		// A global flag that makes every linked slot re-read its key mapping, so rebinding shows
		// without relinking.
		if (GeneralPlayerUI.UpdateKeybinds)
		{
			string text = FindMappedKey(this._hotKeyAction, this._inputPlayer);
			if (ReInput.isReady)
			{
				text = FindMappedKey(this._hotKeyAction, this._inputPlayer);
			}

			this._letterLabel.transform.parent.gameObject.SetActive(text != "NO_HOTKEY");
			this._letterLabel.text = text;
		}
		if (this.ConstructionAbility != null)
		{
			bool isAvailable;
			// isAvailable decides whether the slot is shown at all, and the return value decides
			// whether the unusable overlay covers it.
			bool canStart = this.ConstructionAbility.CanStartConstruction(this._player, this._linkedConstructionAbilityCollection.oEntity, out isAvailable);
			this.ToggleVisible(isAvailable);
			if (!isAvailable)
			{
				return;
			}
			if (this._unusableImageObject == null)
			{
				this._unusableImageObject = base.transform.Find("Unusable").gameObject;
			}
			this._unusableImageObject.SetActive(!canStart);

			// Fires on the slot's own hotkey, or when SmartQueue and the ability's fixed
			// keybinding both go down in the same frame. Either way OnClick gets hotKeyClick true,
			// so the right-mouse removal path can't be taken.
			if (!this._delayInput && (InputController.Instance.GetButtonDown(this._hotKeyAction, false) || (InputController.Instance.GetButtonDown("SmartQueue", false) && InputController.Instance.GetButtonDown(this.ConstructionAbility.fixedKeybindingActionName, false))))
			{
				this.OnClick(true);
			}
		}
		// While hovered, the tooltip is rebuilt every frame so the red and yellow cost colours
		// follow the player's current resources.
		if (this._hovering)
		{
			string eText = this.FormatInfoText(this.ConstructionAbility.sName, this.ConstructionAbility.GetActualConstructionTime(this._player), this.ConstructionAbility.ActualFoodCost(this._player, this._linkedConstructionAbilityCollection.oEntity), this.ConstructionAbility.ActualCrystalCost(this._player, this._linkedConstructionAbilityCollection.oEntity), this.ConstructionAbility.GetDescription(), this.ConstructionAbility.ActualHealth(), this.ConstructionAbility.ActualArmor(), this.ConstructionAbility.ActualDamage(), this.ConstructionAbility.ActualRegenerationPerSecond(), this.ConstructionAbility.ActualAttackSpeed(), this.ConstructionAbility.ActualPopulationCost(), this.ConstructionAbility.ActualPowerCost(this._player), this.ConstructionAbility.GetMustHaveResearch(this._player), FindMappedKey(this._hotKeyAction, this._inputPlayer), this.ConstructionAbility.ActualArmorPen());
			this.ConstructionInfoWindow.UpdateText(eText);
			this._constructionInfoVisible = true;
		}

		this._delayInput = false;
	}

	/// <summary>
	/// Chooses the alert shown after a failed start. If the ability is a building with a positive
	/// limit that is already reached, counting finished buildings and villager queue entries, it
	/// raises the max-amount alert and sound and returns. Otherwise it raises the
	/// not-enough-resources alert, and only for the local player.
	/// </summary>
	public static void SendCorrectAlertToPlayer(BaseConstructionAbility constructionAbility, WarpartyPlayer player)
	{
		ConstructionAbility_Building buildingAbility = constructionAbility as ConstructionAbility_Building;
		if (buildingAbility != null)
		{
			int maxAmountOfBuildings = buildingAbility.MaxAmountOfBuildings;
			if (maxAmountOfBuildings > 0)
			{
				int buildingCount = 0;
				// A queue item reachable from more than one villager is counted once, because
				// Contains is checked before counting. For example, with a limit of 2, one built
				// copy and a single queued copy held by two villagers give a count of 2, which
				// triggers the max alert.
				List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> countedQueueItems = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
				foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(player))
				{
					if (entity.BuildingEntityType == buildingAbility.BuildingToConstruct.oEntity.BuildingEntityType)
					{
						buildingCount++;
					}
					if (entity.UnitEntityType == UnitEntityType.ET_Villager && entity.AbilityCollection.aConstructionqueue.Count > 0)
					{
						foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem constructionQueueItem in entity.AbilityCollection.aConstructionqueue)
						{
							if (!countedQueueItems.Contains(constructionQueueItem) && constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == buildingAbility.BuildingToConstruct.oEntity.BuildingEntityType)
							{
								countedQueueItems.Add(constructionQueueItem);
								buildingCount++;
							}
						}
					}
				}
				if (maxAmountOfBuildings <= buildingCount)
				{
					AlertManager.Instance.ShowAlert(AlertManager.AlertType.MaxAmountConstructed, new Vector3?(new Vector3(-10000f, -10000f, -10000f)), string.Empty, string.Empty);
					EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_MaxAmountBuild, DinoType.DT_None, PowerType.PT_None, player.GetFactionType(), false, Vector3.zero, false, false, 1f, 1f, false);
					return;
				}
			}
		}
		if (player != null && player.isLocalPlayer)
		{
			AlertManager.Instance.ShowAlert(AlertManager.AlertType.NeedMoreResources, null, string.Empty, string.Empty);
			EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_NotEnoughResources, DinoType.DT_None, PowerType.PT_None, player.GetFactionType(), false, Vector3.zero, false, false, 1f, 1f, false);
		}
	}

	/// <summary>
	/// Only warns: for house abilities it counts owned and queued houses the same way as
	/// SendCorrectAlertToPlayer, and at 12 or more it shows an alert and plays a sound. OnClick
	/// still sends the command after calling it.
	/// </summary>
	public static void CheckForTooManyHousesAlert(BaseConstructionAbility constructionAbility, WarpartyPlayer player)
	{
		ConstructionAbility_Building buildingAbility = constructionAbility as ConstructionAbility_Building;
		if (buildingAbility && buildingAbility.BuildingToConstruct.oEntity.BuildingEntityType == BuildingEntityType.ET_House)
		{
			int houseCount = 0;
			List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> countedQueueItems = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
			foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(player))
			{
				if (entity.BuildingEntityType == BuildingEntityType.ET_House)
				{
					houseCount++;
				}
				if (entity.UnitEntityType == UnitEntityType.ET_Villager && entity.AbilityCollection.aConstructionqueue.Count > 0)
				{
					foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem constructionQueueItem in entity.AbilityCollection.aConstructionqueue)
					{
						if (!countedQueueItems.Contains(constructionQueueItem) && constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_House)
						{
							houseCount++;
							countedQueueItems.Add(constructionQueueItem);
						}
					}
				}
			}
			if (houseCount >= 12)
			{
				AlertManager.Instance.ShowAlert(AlertManager.AlertType.MaxAmountOfHousesReached, null, string.Empty, string.Empty);
				EffectSoundManager.PlaySound(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_MaxAmountBuild, DinoType.DT_None, PowerType.PT_None, player.GetFactionType(), false, Vector3.zero, false, false, 1f, 1f, false);
			}
		}
	}

	/// <summary>
	/// Handles both mouse clicks and hotkey presses. It does nothing without a linked player or
	/// while a drag selection is in progress, and otherwise first cancels moves, power use and any
	/// pending construction placement.
	/// </summary>
	private void OnClick(bool hotKeyClick = false)
	{
		if (this._player == null || this._player.vDragSelectStartPoint != Vector3.zero)
		{
			return;
		}
		WarpartyPlayer.Local.CancelAllMoves();
		HumanPlayer.IsUsingPower = false;
		WarpartyPlayer.Local.oConstructionManager.ClearConstruction();
		if (this.ConstructionAbility != null && this._player != null && this._player.oSelected != null && this._player.oSelected.Count > 0 && this._linkedConstructionAbilityCollection != null && this._linkedConstructionAbilityCollection.oEntity != null)
		{
			bool isAvailable;
			// Villager abilities go to the first matching selected villager that can start. Each
			// matching villager that fails before that one raises an alert, so several alerts can
			// appear in one click.
			if (this._linkedConstructionAbilityCollection.oEntity.UnitEntityType == UnitEntityType.ET_Villager)
			{
				foreach (BaseEntity selectedEntity in this._player.oSelected)
				{
					if (selectedEntity && selectedEntity.UnitEntityType == this._linkedConstructionAbilityCollection.oEntity.UnitEntityType && selectedEntity.BuildingEntityType == this._linkedConstructionAbilityCollection.oEntity.BuildingEntityType)
					{
						if (this.ConstructionAbility.CanStartConstruction(this._player, selectedEntity, out isAvailable))
						{
							ActionButton.CheckForTooManyHousesAlert(this.ConstructionAbility, WarpartyPlayer.Local);
							WarpartyPlayer.Local.oConstructionManager.SendConstructionCommand(this.ConstructionAbility, selectedEntity, this.ConstructionAbility.sName);
							break;
						}
						ActionButton.SendCorrectAlertToPlayer(this.ConstructionAbility, WarpartyPlayer.Local);
					}
				}
			}
			else
			{
				// Right mouse is read directly from Unity input, because the button reports every
				// click through the same onClick.
				bool rightMouseUsed = Input.GetMouseButtonDown(1) || Input.GetMouseButton(1) || Input.GetMouseButtonUp(1);
				if (rightMouseUsed && !hotKeyClick)
				{
					// Shift plus right click removes one queued copy from every matching selected
					// entity. A plain right click removes it only from the linked collection. Both
					// scans run from the end, so the newest matching entry goes.
					if (Input.GetKey(KeyCode.LeftShift))
					{
						foreach (BaseEntity selectedEntity in this._player.oSelected)
						{
							if (selectedEntity != null && !selectedEntity.HasRebuildableComponent && selectedEntity.HasAbilityCollection && selectedEntity.UnitEntityType == this._linkedConstructionAbilityCollection.oEntity.UnitEntityType && selectedEntity.BuildingEntityType == this._linkedConstructionAbilityCollection.oEntity.BuildingEntityType && this.ConstructionAbility.CanStartConstruction(this._player, selectedEntity, out isAvailable))
							{
								for (int i = selectedEntity.AbilityCollection.aConstructionqueue.Count - 1; i >= 0; i--)
								{
									if (selectedEntity.AbilityCollection.aConstructionqueue[i].oConstrucionAbilityTarget == this.ConstructionAbility)
									{
										WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(selectedEntity.gameObject, i, true);
										break;
									}
								}
							}
						}
					}
					else
					{
						for (int j = this._linkedConstructionAbilityCollection.aConstructionqueue.Count - 1; j >= 0; j--)
						{
							if (this._linkedConstructionAbilityCollection.aConstructionqueue[j].oConstrucionAbilityTarget == this.ConstructionAbility)
							{
								WarpartyPlayer.Local.oConstructionManager.CmdRequestConstructionRemoval(this._linkedConstructionAbilityCollection.gameObject, j, true);
								break;
							}
						}
					}
					// Removal returns before the stats action is recorded.
					return;
				}
				// Smart queue: a single selected entity gets up to SmartQueueAmount commands, each
				// checked with CanStartConstruction first. With several selected, each matching
				// entity that can start gets one command.
				if (InputController.Instance.GetButton("SmartQueue", false))
				{
					if (this._player.oSelected.Count == 1)
					{
						BaseEntity singleEntity = this._player.oSelected[0];
						if (singleEntity != null && !singleEntity.HasRebuildableComponent && singleEntity.HasAbilityCollection && singleEntity.UnitEntityType == this._linkedConstructionAbilityCollection.oEntity.UnitEntityType && singleEntity.BuildingEntityType == this._linkedConstructionAbilityCollection.oEntity.BuildingEntityType)
						{
							for (int k = 0; k < LevelGameState.Instance.SmartQueueAmount; k++)
							{
								if (this.ConstructionAbility.CanStartConstruction(this._player, singleEntity, out isAvailable))
								{
									WarpartyPlayer.Local.oConstructionManager.SendConstructionCommand(this.ConstructionAbility, singleEntity, this.ConstructionAbility.sName);
								}
							}
						}
					}
					else
					{
						foreach (BaseEntity selectedEntity in this._player.oSelected)
						{
							if (selectedEntity != null && !selectedEntity.HasRebuildableComponent && selectedEntity.HasAbilityCollection && selectedEntity.UnitEntityType == this._linkedConstructionAbilityCollection.oEntity.UnitEntityType && selectedEntity.BuildingEntityType == this._linkedConstructionAbilityCollection.oEntity.BuildingEntityType && this.ConstructionAbility.CanStartConstruction(this._player, selectedEntity, out isAvailable))
							{
								WarpartyPlayer.Local.oConstructionManager.SendConstructionCommand(this.ConstructionAbility, selectedEntity, this.ConstructionAbility.sName);
							}
						}
					}
				}
				else
				{
					// Default path: all matching selected entities are gathered, only the first is
					// checked with CanStartConstruction, and a single command carries the whole
					// array.
					List<GameObject> matchingObjects = new List<GameObject>();
					for (int l = 0; l < this._player.oSelected.Count; l++)
					{
						BaseEntity selectedEntity = this._player.oSelected[l];
						if (selectedEntity != null && !selectedEntity.HasRebuildableComponent && selectedEntity.HasAbilityCollection && selectedEntity.UnitEntityType == this._linkedConstructionAbilityCollection.oEntity.UnitEntityType && selectedEntity.BuildingEntityType == this._linkedConstructionAbilityCollection.oEntity.BuildingEntityType)
						{
							matchingObjects.Add(selectedEntity.gameObject);
						}
					}
					if (matchingObjects.Count > 0 && this.ConstructionAbility.CanStartConstruction(this._player, matchingObjects[0].GetComponent<BaseEntity>(), out isAvailable))
					{
						WarpartyPlayer.Local.oConstructionManager.SendConstructionCommand(this.ConstructionAbility, matchingObjects.ToArray(), this.ConstructionAbility.sName);
					}
				}
				// Counts one player action for end-game stats on every non-villager path that
				// doesn't return on right click.
				this._player.EndGameStatsManager.AddAction();
			}
		}
	}

	/// <summary>
	/// Casts the linked skill at the world point under the mouse cursor. It does nothing when no
	/// skill is linked, the skill can't cast, or the ray hits nothing within the configured
	/// distance.
	/// </summary>
	private void OnHotKeyPressed()
	{
		RaycastHit raycastHit;
		Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
		if (this.Skill != null && this.Skill.CanCast() && Physics.Raycast(ray, out raycastHit, Data.LocalGameSettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar))
		{
			this._player.CastSkill(this._linkedSkillCollection, this.Skill.sSkillName, raycastHit.point);
		}
	}

	/// <summary>
	/// Hides the slot by alpha alone. The GameObject stays active, so Update keeps running and can
	/// show the slot again when the ability becomes available.
	/// </summary>
	private void ToggleVisible(bool visible)
	{
		if (this._canvasGroup != null)
		{
			this._canvasGroup.alpha = ((!visible) ? 0f : 1f);
		}
	}

	/// <summary>
	/// Returns the first keyboard binding of the action as text, with modifiers first and "Alpha"
	/// removed from digit keys. For example, Shift with Alpha3 gives "Shift + 3". If no binding has
	/// both an action and a key it returns the "NO_HOTKEY" sentinel, which callers compare against
	/// to hide the letter frame.
	/// </summary>
	public static string FindMappedKey(string actionName, Player inputPlayer)
	{
		foreach (ActionElementMap actionElementMap in inputPlayer.controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, actionName, true))
		{
			InputAction action = ReInput.mapping.GetAction(actionElementMap.actionId);
			if (action != null)
			{
				if (actionElementMap.keyCode != KeyCode.None)
				{
					string origStr = string.Empty;
					// Utility.sb is a shared builder, so it is cleared before each use and its
					// text is copied out before returning.
					Utility.sb.Length = 0;
					if (actionElementMap.modifierKey1 != ModifierKey.None)
					{
						Utility.sb.Append(actionElementMap.modifierKey1).Append(" + ");
					}
					if (actionElementMap.modifierKey2 != ModifierKey.None)
					{
						Utility.sb.Append(actionElementMap.modifierKey2).Append(" + ");
					}
					if (actionElementMap.modifierKey3 != ModifierKey.None)
					{
						Utility.sb.Append(actionElementMap.modifierKey3).Append(" + ");
					}
					Utility.sb.Append(actionElementMap.keyCode);
					origStr = Utility.sb.ToString();
					if (origStr.Contains("Alpha"))
					{
						origStr = Utility.sb.Replace("Alpha", string.Empty).ToString();
					}
					return origStr;
				}
			}
		}
		return "NO_HOTKEY";
	}

	/// <summary>
	/// Pulse state: the timer starts at 1 and drops by _readyPulseSpeed each second, so a pulse
	/// lasts about 1/3 s at the default speed of 3.
	/// </summary>
	private float _readyEffectTimer = 1f;

	private Color _iconBackupColor = Color.black;

	private float _readyPulseSpeed = 3f;

	private void SetSkillButtonReady()
	{
	}

	/// <summary>
	/// Per-tick step of the ready pulse. t ping-pongs 0→1→0 as the timer falls from 1 to 0; with
	/// the timer at 0.75, t = 0.5, which tints the icon halfway and scales it to 1.05. At 0 or
	/// below it restores colour and scale and cancels the repeating invoke by name.
	/// </summary>
	private void UpdateSkillBtnReadyEffect()
	{
		float t = Mathf.PingPong((1f - this._readyEffectTimer) * 2f, 1f);
		this._readyEffectTimer -= this._readyPulseSpeed * Time.deltaTime;
		this._iconImage.color = Color.Lerp(this._iconBackupColor, Data.UISettings.bottomSkillReadyPulseColor, t);
		base.transform.localScale = (1f + t * 0.1f) * Vector3.one;
		if (this._readyEffectTimer <= 0f)
		{
			this._iconImage.color = this._iconBackupColor;
			base.transform.localScale = Vector3.one;
			base.CancelInvoke("UpdateSkillBtnReadyEffect");
		}
	}

	/// <summary>
	/// Skill tooltip as rich text: the title with its hotkey, then energy and cooldown lines. A
	/// negative value hides its line, and the blank spacer line appears only if at least one of
	/// them is shown.
	/// </summary>
	private string FormatSkillText(string name, string description, float cooldown, int energy, string key)
	{
		string text = string.Empty;
		text = string.Concat(new string[]
		{
			text,
			"<color=#",
			Data.UISettings.skillInfoOrangeColorHex,
			">",
			name,
			" (",
			Language.Get("HOTKEY"),
			": ",
			key,
			")</color>\n\n"
		});
		if (energy >= 0)
		{
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + Language.Get("ENERGY") + ": " + energy + "</color>\n";
		}
		if (cooldown >= 0f)
		{
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + Language.Get("COOLDOWN") + ": " + cooldown + "</color> ";
			text = text + "<color=#" + Data.UISettings.skillInfoRedColorHex + ">" + Language.Get("SECOND") + "</color>";
		}
		if (energy >= 0 || cooldown >= 0f)
		{
			text += "\n\n";
		}
		return text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + description + "</color>";
	}

	/// <summary>
	/// Construction tooltip as rich text. Each resource cost appears only when positive, in red if
	/// it exceeds the player's current amount or population room and in yellow otherwise. Time
	/// appears when non-negative, required research names are listed in red, and each stat appears
	/// only when positive, before the description.
	/// </summary>
	private string FormatInfoText(string name, float constructionTime, int foodCost, int crystalCost, string description, float health, float armor, float damage, float regenerationPerSecond, float attackSpeed, int populationCost, int powerCost, List<ResearchContainer> requiredResearchList, string key, float armorPenetration)
	{
		string text = string.Empty;
		text = text + "<color=#" + Data.UISettings.skillInfoOrangeColorHex + ">" + Language.Get(name) + " (" + Language.Get("HOTKEY") + ": " + key + ")</color>\n";
		if (foodCost > 0)
		{
			if (foodCost > this._player.oPlayerResources.iCurrentFood)
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoRedColorHex,
					"><sprite=0>      : ",
					foodCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
			else
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"><sprite=0>      : ",
					foodCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
		}
		if (crystalCost > 0)
		{
			if (crystalCost > this._player.oPlayerResources.iCurrentCrystal)
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoRedColorHex,
					"><sprite=1>      : ",
					crystalCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
			else
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"><sprite=1>      : ",
					crystalCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
		}
		if (powerCost > 0)
		{
			if (powerCost > this._player.PowerHandler.GetPowerAmount())
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoRedColorHex,
					"><sprite=2>      : ",
					powerCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
			else
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"><sprite=2>      : ",
					powerCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
		}
		if (populationCost > 0)
		{
			if (!this._player.oPopManager.HasRoomInPopulation(populationCost))
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoRedColorHex,
					"><sprite=3>      : ",
					populationCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
			else
			{
				text = string.Concat(new object[]
				{
					text,
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"><sprite=3>      : ",
					populationCost,
					"</color>",
					"<color=#",
					Data.UISettings.skillInfoYellowColorHex,
					"> / </color>"
				});
			}
		}
		if (constructionTime >= 0f)
		{
			text = string.Concat(new string[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoYellowColorHex,
				">",
				Language.Get("TIME"),
				": ",
				constructionTime.ToString(),
				"</color> "
			});
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + Language.Get("SECONDS") + "</color>\n";
		}
		if (requiredResearchList.Count > 0)
		{
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + Language.Get("REQUIRED_RESEARCH") + ": </color>\n";
			foreach (ResearchContainer researchContainer in requiredResearchList)
			{
				text = text + "<color=#" + Data.UISettings.skillInfoRedColorHex + ">" + Language.Get(researchContainer.languageCode) + "</color>\n";
			}
		}
		text += "\n";
		if (health > 0f)
		{
			text = string.Concat(new object[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoGreenColorHex,
				">",
				Language.Get("HEALTH"),
				": ",
				health,
				"</color>\n"
			});
		}
		if (regenerationPerSecond > 0f)
		{
			text = string.Concat(new object[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoYellowColorHex,
				">",
				Language.Get("REGENERATION"),
				": ",
				regenerationPerSecond,
				"</color>\n"
			});
		}
		// Armor is printed twice, the second time followed by a percent sign.
		if (armor > 0f)
		{
			text = string.Concat(new object[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoYellowColorHex,
				">",
				Language.Get("ARMOR"),
				": ",
				armor,
				" (",
				armor,
				"%)</color>\n"
			});
		}
		if (damage > 0f)
		{
			text = string.Concat(new object[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoYellowColorHex,
				">",
				Language.Get("DAMAGE"),
				": ",
				damage,
				"</color>\n"
			});
		}
		if (attackSpeed > 0f)
		{
			// Attack speed is the only stat given a fixed two-decimal format; the other floats use
			// default formatting.
			text = text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + Language.Get("ATTACK_SPEED") + ": " + attackSpeed.ToString("F2") + "</color>\n";
		}
		if (armorPenetration > 0f)
		{
			text = string.Concat(new object[]
			{
				text,
				"<color=#",
				Data.UISettings.skillInfoYellowColorHex,
				">",
				Language.Get("ARMOR_PENETRATION"),
				": ",
				armorPenetration,
				"</color>\n"
			});
		}
		if (description.Length >= 0)
		{
			text += "\n";
		}
		return text + "<color=#" + Data.UISettings.skillInfoYellowColorHex + ">" + description + "</color>";
	}

	/// <summary>
	/// Clears hover on every exit, but drops the visible flag only while the slot is shown (alpha
	/// above 0).
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		this._hovering = false;
		if (this._button.GetComponent<CanvasGroup>().alpha > 0f)
		{
			this._constructionInfoVisible = false;
		}
	}

	/// <summary>
	/// Hover counts only for linked slots, so an unlinked slot never builds tooltip text.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.InUse)
		{
			this._hovering = true;
		}
	}
}
