/*
 * Tracks one campaign objective made of several CampaignObjectiveItem entries, marking each item
 * completed as game events and polling show its goal is met. Progress arrives by three paths:
 * event methods called from outside (RecruitEntity, KillEntity, CompleteResearch, OnPowerUsed),
 * shrine events subscribed in FindCurrentNumberOfEntities, and the Unity trigger callbacks on the
 * required BoxCollider. Update also polls resource, selection, item, timer and shrine-hold items
 * through ObjectiveItemUpdate. Update first initializes against the HumanPlayer found in the
 * scene. It then sweeps the items: a newly completed item fires its dialogs and TriggerAction and
 * is removed three seconds later. Once every item is completed, the objective ends and starts its
 * own dialogs and destroys its GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
[RequireComponent(typeof(BoxCollider), typeof(AudioSource))]
public class CampaignObjective : MonoBehaviour
{
	/// <summary>
	/// Seconds that _textUpdateTimer must accumulate before Update asks the objectives window to
	/// reformat its text.
	/// </summary>
	private float TEXT_UPDATE_INTERVAL = 1.0f;

	/// <summary>
	/// Loaded in Initialize and played by TriggerAction when an item completes, unless the
	/// objective is hidden.
	/// </summary>
	private AudioClip _completeObjectiveSound;
	private AudioSource _source;

	/// <summary>
	/// The human player found by Initialize; ownership, team and controller-id checks all compare
	/// against it, and Update does nothing past initialization while it is null.
	/// </summary>
	public HumanPlayer Player;
	/// <summary>
	/// Set only when Initialize finds a player, so Initialize is retried on every Update and
	/// trigger callback until one exists.
	/// </summary>
	private bool IsInitialized;
	private bool _updateObjectiveText;
	/// <summary>
	/// Counts seconds in Update while UpdateObjectiveText is true; the setter resets it when the
	/// flag is cleared.
	/// </summary>
	private float _textUpdateTimer;

	/// <summary>
	/// OT_Hidden is the only value with an effect here: it silences the completion sound in
	/// TriggerAction.
	/// </summary>
	public enum ObjectiveType
	{
		OT_Hidden,
		OT_Main,
		OT_Optional
	}

	[SerializeField]
    public ObjectiveType CurrentObjectiveType = ObjectiveType.OT_Main;
	[SerializeField]
	public Transform ParentObjective;
    [SerializeField]
    public bool ShowDescription;
    [SerializeField]
	public List<CampaignObjective> NextObjectivesToEnable = new List<CampaignObjective>();
	[SerializeField]
	public List<CampaignObjective> ObjectivesToDisable = new List<CampaignObjective>();

	[SerializeField]
	public List<CampaignObjectiveItem> CampaignObjectiveItemsList = new List<CampaignObjectiveItem>();

	/// <summary>
	/// Objective-level dialogs started once when all items are done; each item also has its own
	/// DialogToTrigger list, which fires when that item completes.
	/// </summary>
	[SerializeField]
	public List<CampaignDialog> DialogToTrigger = new List<CampaignDialog>();

	/// <summary>
	/// Dialogs stopped instantly at the same moment the objective-level dialogs start.
	/// </summary>
	[SerializeField]
	public List<CampaignDialog> DialogsToEnd = new List<CampaignDialog>();

	/// <summary>
	/// Executed each time an item completes; when null, TriggerAction also skips enabling and
	/// disabling the chained objectives.
	/// </summary>
	[SerializeField]
	public List<CampaignActionTrigger> ActionToTrigger;


	/// <summary>
	/// Clearing the flag resets the text timer and reformats CampaignObjectiveWindow at once, if
	/// that window exists. Setting it only lets the timer in Update run.
	/// </summary>
	private bool UpdateObjectiveText 
	{
		get 
		{
			return _updateObjectiveText;
		}
		set 
		{
			_updateObjectiveText = value;
			if (_updateObjectiveText == false && CampaignObjectiveWindow.Instance != null)
			{
				_textUpdateTimer = 0;
				CampaignObjectiveWindow.Instance.FormatText();
			}
		}
	}

	public bool EnableLogging;

	/// <summary>
	/// Delegates to each item; items already removed from the list by Update after completion are
	/// not restarted.
	/// </summary>
	public void Restart ()
	{
		foreach (var objective in CampaignObjectiveItemsList)
		{
			objective.Restart();
		}
	}

	public const float DeleteObjectiveTimer = 10.0f;
	private bool _finishedObjective;
	/// <summary>
	/// Placeholder in item text that FormatTextAndIcons swaps for the caller's value.
	/// </summary>
	public const string REPLACE_TAG = "[value]";
	
	
	private string FormattedText = string.Empty;
	/// <summary>
	/// Both stay -1 until a value first replaces the tag, then keep the position and length of the
	/// latest replacement.
	/// </summary>
	private int _replacedValueStartIndex = -1;
	private int _replacedValueLength = -1;

	/// <summary>
	/// Rebuilds the text from scratch on each call. Every item after the first adds a "\n\t"
	/// separator, inactive ones included, so an inactive item leaves a blank line. Example: items
	/// A, B (inactive), C give "\t" + A + "\n\t" + "\n\t" + C. Items are always formatted with an
	/// empty value, so replacement happens only here.
	/// </summary>
	public string FormatTextAndIcons (string replacingValue = "")
	{
		FormattedText = "\t";
		for (int i = 0; i < CampaignObjectiveItemsList.Count; i++)
		{
			if (i != 0) 
			{
				FormattedText += "\n\t";
			}

			CampaignObjectiveItem item = CampaignObjectiveItemsList[i];

			if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
			{
				FormattedText += item.FormatTextAndIcons(string.Empty);
			}
		}
	
		// If the text holds the tag and a value is given, the tag is replaced and its position and
		// the value's length are stored. Example: tag at index 5 replaced by "12" stores start 5,
		// length 2. The text is rebuilt on every call, so a later call replaces the tag again.
		if (FormattedText.Contains(REPLACE_TAG) && replacingValue.Length > 0) 
		{
			_replacedValueStartIndex = FormattedText.IndexOf(REPLACE_TAG);
			FormattedText = FormattedText.Replace(REPLACE_TAG, replacingValue);
			_replacedValueLength = replacingValue.Length;
		} 
		else if (_replacedValueStartIndex > -1)
		{
			FormattedText = FormattedText.Replace(REPLACE_TAG, replacingValue);
		}

		return FormattedText;
	}

	/// <summary>
	/// Active items get their start snapshot from FindCurrentNumberOfEntities before their own
	/// Initialize; inactive items are snapshotted later by SetObjectiveStateActive.
	/// </summary>
	private void Initialize ()
	{
		Player = FindObjectOfType<HumanPlayer>();
		_source = GetComponent<AudioSource>();
		// A missing resource or one that is not an AudioClip leaves the field null, and
		// TriggerAction checks it before playing.
		_completeObjectiveSound = Resources.Load("Sound/max_population") as AudioClip;

		// Without a player nothing is counted and IsInitialized stays false, so the whole method
		// runs again next time.
		if (Player != null)
		{
			foreach (var item in CampaignObjectiveItemsList)
			{
				if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
				{
					FindCurrentNumberOfEntities(item);
				}

				item.Initialize();
			}

			IsInitialized = true;
		}
	}

    /// <summary>
    /// Listener added for CT_Power items. For each active item, an RCT_Any power objective
    /// completes on any power, and an RCT_Specific one completes only when PowerToUse equals the
    /// index i that was passed.
    /// </summary>
    public void OnPowerUsed(int i)
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				if (item.PowerObjective.PowerCollectionType == CampaignObjectiveItem.PowerCollectionType.RCT_Any)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}

				if (item.PowerObjective.PowerToUse == i && item.PowerObjective.PowerCollectionType == CampaignObjectiveItem.PowerCollectionType.RCT_Specific)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}
			}
		}
    }

	/// <summary>
	/// Listener for shrine captures; a null player is ignored. Items that list specific shrines
	/// ignore any other shrine. Active shrine items count captures by the side they track:
	/// UTO_Player needs the capturer on Player's team, UTO_Enemy any other team. Example: required
	/// 2, count 1, matching capture makes 2, which completes the item or, with MustHoldShrine,
	/// starts its hold timer.
	/// </summary>
	private void ShrineCaptured(ShrineCaptureLogic shrine, WarpartyPlayer p)
	{
		if (!p)
		{
			return;
		}
		
		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.SpecificShrinesToCapture != null && item.SpecificShrinesToCapture.Length > 0)
			{
				// Spawn points are mapped to their spawned shrine GameObjects, with null for empty
				// or missing ones, so only a shrine that actually spawned from the list can match.
				if (!item.SpecificShrinesToCapture.Select(x => (x && x.oSpawnedEntity) ? x.oSpawnedEntity.gameObject : null).ToList().Contains(shrine.gameObject))
				{
					continue;
				}
			}
			
			if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				if (item.ObjectiveRequirementToComplete == CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture)
				{
					if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && p.iTeamID == Player.iTeamID) 
					{
						item.CurrentAmount++;

						if (item.CurrentAmount >= item.ShrinesRequiredToCapture)
						{
							if (item.MustHoldShrine)
							{
								item.TimerRunning = true;
							}
							else
							{
								item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;								
							}
						}
					}
					else if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Enemy && p.iTeamID != Player.iTeamID)
					{
                        item.CurrentAmount++;

						if (item.CurrentAmount >= item.ShrinesRequiredToCapture)
						{
							if (item.MustHoldShrine)
							{
								item.TimerRunning = true;
							}
							else
							{
								item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;				
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Listener for shrine losses. Unlike captures, sides are filtered by controller id: UTO_Player
	/// items skip losses where p has Player's id, and UTO_Enemy items skip shrines previously owned
	/// by Player's id.
	/// </summary>
	private void ShrineLost(ShrineCaptureLogic shrine, WarpartyPlayer p)
	{
		if (!p)
		{
			return;
		}

		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.SpecificShrinesToCapture != null && item.SpecificShrinesToCapture.Length > 0)
			{
				if (!item.SpecificShrinesToCapture.Select(x => (x && x.oSpawnedEntity) ? x.oSpawnedEntity.gameObject : null).ToList().Contains(shrine.gameObject))
				{
					continue;
				}
			}
			
			if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && p.playerControllerId == Player.playerControllerId) 
			{
				continue;
			}

			if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Enemy && shrine.PreviousPlayerID == Player.playerControllerId)
			{
				continue;
			}
			
			if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				if (item.ObjectiveRequirementToComplete == CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture)
				{
					// Decrements but never below zero: a count of 0 becomes Clamp(-1, 0, 0) = 0,
					// while a count of 3 becomes 2.
					item.CurrentAmount = Mathf.Clamp(item.CurrentAmount - 1, 0, item.CurrentAmount);

					// Still at or above the requirement keeps the hold running. Example: required
					// 2, count 3 to 2 keeps the timer, count 2 to 1 stops it and clears it when
					// ResetTimerOnLoss is set.
					if (item.CurrentAmount >= item.ShrinesRequiredToCapture)
					{
						if (item.MustHoldShrine)
						{
							item.TimerRunning = true;
							UpdateObjectiveText = true;
						}
						else
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;								
						}
					}
					else if (item.MustHoldShrine)
					{
						item.TimerRunning = false;
						
						if (item.ResetTimerOnLoss)
						{
							item.HoldShrineTimer = 0f;
						}

						UpdateObjectiveText = false;
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Resets CurrentAmount and takes the start snapshot for one item by requirement type. It is
	/// called from Initialize for active items and from SetObjectiveStateActive for every item
	/// before activation.
	/// </summary>
	private void FindCurrentNumberOfEntities (CampaignObjectiveItem item)
	{
		item.CurrentAmount = 0;

		switch (item.ObjectiveRequirementToComplete)
		{
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Trigger:
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Selection:
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Recruit:
				// For each filter, ET_None or DT_None accepts any type; otherwise the entity must
				// pass Utility.CompareSourceToBitmask against the filter. Matching owned
				// non-rebuildable entities are recorded, so RecruitEntity can skip them under
				// RecruitedUnitsOnly.
				var entities = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(Player);

				foreach (var e in entities)
				{
					if (Utility.CompareSourceToBitmask(item.EntityRecruitmentObjective.UnitType, e.oEntity.UnitEntityType) || item.EntityRecruitmentObjective.UnitType == UnitEntityType.ET_None)
					{						
						if (Utility.CompareSourceToBitmask(item.EntityRecruitmentObjective.BuildingType, e.oEntity.BuildingEntityType) || item.EntityRecruitmentObjective.BuildingType == BuildingEntityType.ET_None)
						{							
							if (e.oEntity.HasRebuildableComponent == false)
							{
								item.PlayerEntitiesExistingOnStart.Add(e.oEntity);
							}
						}
					}
				}

				break;
			// Kill objectives collect matching enemies present at start, without duplicates. Only
			// kills count toward RequiredAmount; the item completes at once only if they already reach it.
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Kill:
				var e2 = LevelCollectionManager.Instance.GetAllComponentsNotOwnedBy<EntityHealthComponent>(Player);
				
				foreach (var e in e2)
				{
					if (Utility.CompareSourceToBitmask(item.EntityKillObjective.UnitType, e.oEntity.UnitEntityType) || item.EntityKillObjective.UnitType == UnitEntityType.ET_None)
					{						
						if (Utility.CompareSourceToBitmask(item.EntityKillObjective.BuildingType, e.oEntity.BuildingEntityType) || item.EntityKillObjective.BuildingType == BuildingEntityType.ET_None)
						{
							if (Utility.CompareSourceToBitmask(item.EntityKillObjective.DinoType, e.oEntity.DinoType) || item.EntityKillObjective.DinoType == DinoType.DT_None)
							{
								if (e && e.oEntity && !item.EnemyEntitiesExistingOnStart.Contains(e.oEntity))
								{
									item.EnemyEntitiesExistingOnStart.Add(e.oEntity);
								}
							}
						}
					}
				}

				if (item.CurrentlyCollectedUnits.Count >= item.EntityKillObjective.RequiredAmount)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}

				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ResourceGather:
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ResearchComplete:

				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Power:
				// CT_Power items are driven by OnPowerUsed through this notification.
				PowerUI.PowerUsedNotification.AddListener(OnPowerUsed);
				break;
			// Both capture and loss events are subscribed, so the count can go up and down while
			// shrines change hands. Any earlier subscription is removed first, so each event reaches
			// this objective once however many shrine items it activates.
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture:
				ShrineCaptureLogic.NotifyWhenShrineIsCaptured.RemoveListener(ShrineCaptured);
				ShrineCaptureLogic.NotifyWhenShrineIsLost.RemoveListener(ShrineLost);
				ShrineCaptureLogic.NotifyWhenShrineIsCaptured.AddListener(ShrineCaptured);
				ShrineCaptureLogic.NotifyWhenShrineIsLost.AddListener(ShrineLost);

				// Recounts every shrine item in the list, not just the one passed in. Each one's
				// CurrentAmount becomes the number of its listed shrines whose current owner is on
				// the tracked side. Unowned shrines and items without a list give 0. Example:
				// three listed shrines, two held by Player's team, UTO_Player gives 2.
				foreach (var obj in CampaignObjectiveItemsList)
				{
					int count = 0;
					
					if (obj.ObjectiveRequirementToComplete != CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture)
					{
						continue;
					}
					
					if (obj.SpecificShrinesToCapture != null && obj.SpecificShrinesToCapture.Length > 0)
					{
						foreach (var sp in obj.SpecificShrinesToCapture)
						{
							if (sp == null || sp.oSpawnedEntity == null)
							{
								continue;
							}
							
							ShrineCaptureLogic s = sp.oSpawnedEntity.GetComponent<ShrineCaptureLogic>();
							
							if (s.CurrentOwner == null)
							{
								continue;
							}

							if (obj.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && s.CurrentOwner.iTeamID == Player.iTeamID) 
							{
								count++;
							}
							else if (obj.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Enemy && s.CurrentOwner.iTeamID != Player.iTeamID)
							{
								count++;
							}
						}
					}

					obj.CurrentAmount = count;
				}

				break;
		}
	}

	public void Update ()
	{
		if(IsInitialized == false)
		{
			Initialize();
		}

		// While no player exists or the settings manager reports a restart, no item is polled,
		// removed or finished.
		if (Player == null || WarpartyPUNGameSettingsManager.Instance.IsRestarting)
		{
			return;
		}

		// Once the accumulated time reaches the interval, ObjectivesWindow reformats its text.
		if (UpdateObjectiveText && ObjectivesWindow.Instance != null)
		{
            _textUpdateTimer += Time.deltaTime;

			if (_textUpdateTimer >= TEXT_UPDATE_INTERVAL)
			{
				ObjectivesWindow.Instance.FormatText();
			}
		}

		// Stays true only if every remaining item is completed; an empty list also counts as
		// complete, which is how the objective ends after all items are removed.
		bool objectiveSetAsComplete = true;
		//Go backwards in the list because items will get removed and we don't want an InvalidOperationException

		for (int i = CampaignObjectiveItemsList.Count - 1; i >= 0; i--)
		{
			//Update objectives
			CampaignObjectiveItem item = CampaignObjectiveItemsList[i];

			if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Completed)
			{
				//Remove objectives that are completed, this will update the objectives UI nicely
				if (CampaignObjectiveItemsList[i].ObjectiveCompletedTimer == 0)
				{
					CampaignObjectiveItemsList[i].ObjectiveCompletedTimer = Time.time;
					
					foreach (var d in item.DialogToTrigger)
					{
						d.TriggerDialog();
					}
					
					TriggerAction();
				}

				// Completed items linger for three seconds. Example: stamped at 10.0 s, the item
				// is removed on the first frame after 13.0 s.
				if (CampaignObjectiveItemsList[i].ObjectiveCompletedTimer < Time.time - 3.0f)
				{
					CampaignObjectiveItemsList.RemoveAt(i);
				}
			}
			else
			{
				objectiveSetAsComplete = false;

				// Inactive items still block completion but are not polled.
				if (item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Inactive)
				{
					continue;
				}

				ObjectiveItemUpdate(item);
			}
		}

		if (objectiveSetAsComplete)
		{
			// Guards the end sequence to a single run, since Update keeps running during the
			// two-second destroy delay.
			if (_finishedObjective == false)
			{
				_finishedObjective = true;

				foreach (var item in DialogsToEnd)
				{
					if (item)
					{
						item.InstantStop();
					}
				}
				
				foreach (var item in DialogToTrigger)
				{
					if (item)
					{
						item.TriggerDialog();
					}
				}
				
                Destroy(this.gameObject, 2f);
			}
		}
	}

	/// <summary>
	/// Called for each entity to consider for recruit items. Matches unit, building and wild dino
	/// filters, then requires ownership by Player and no rebuildable component. Under
	/// RecruitedUnitsOnly, entities from the start snapshot are skipped. Either way each entity is
	/// collected once. Example: required 3, two collected, a new match makes 3 and completes the
	/// item.
	/// </summary>
	public void RecruitEntity (BaseEntity entity)
	{
		for (int i = CampaignObjectiveItemsList.Count - 1; i >= 0; i--)
		{
			//Update objectives
			CampaignObjectiveItem item = CampaignObjectiveItemsList[i];
			
			if (item.ObjectiveRequirementToComplete != CampaignObjectiveItem.CompleteObjectiveType.CT_Recruit)
			{
				continue;
			}

			if (Utility.CompareSourceToBitmask(item.EntityRecruitmentObjective.UnitType, entity.UnitEntityType) || item.EntityRecruitmentObjective.UnitType == UnitEntityType.ET_None)
			{						
				if (Utility.CompareSourceToBitmask(item.EntityRecruitmentObjective.BuildingType, entity.BuildingEntityType) || item.EntityRecruitmentObjective.BuildingType == BuildingEntityType.ET_None)
				{
                    if (Utility.CompareSourceToBitmask(item.EntityRecruitmentObjective.WildDinoType, entity.DinoType) || item.EntityRecruitmentObjective.WildDinoType == DinoType.DT_None)
                    {
                        if (entity.GetOwner() == Player && entity.HasRebuildableComponent == false)
						{
							if (item.EntityRecruitmentObjective.RecruitedUnitsOnly)
							{
								//if the objective only wants a requirement of newly created units, make sure it wasn't one of the objectives that was part of the start of the level.
								if (item.PlayerEntitiesExistingOnStart.Contains(entity) || item.CurrentlyCollectedUnits.Contains(entity))
								{
									continue;
								}

								item.CurrentlyCollectedUnits.Add(entity);
							}
							else
							{
								if (!item.CurrentlyCollectedUnits.Contains(entity))
								{
									item.CurrentlyCollectedUnits.Add (entity);
								}
							}
						}
                    }
				}
			}

			// Runs for every recruit item even when the entity did not match, keeping
			// CurrentAmount equal to the collected count.
			item.CurrentAmount = item.CurrentlyCollectedUnits.Count;

			if (item.EntityRecruitmentObjective.RequiredAmount <= item.CurrentAmount)
			{
				item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
			}
		}
	}

	/// <summary>
	/// Handles a kill for active CT_Kill items in one of three modes: a fixed list of spawns, the
	/// defeat of a named player, or a filtered kill count.
	/// </summary>
	public void KillEntity (BaseEntity entity)
	{
		for (int i = CampaignObjectiveItemsList.Count - 1; i >= 0; i--)
		{
			//Update objectives
			CampaignObjectiveItem item = CampaignObjectiveItemsList[i];

			if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				continue;
			}

			if (item.ObjectiveRequirementToComplete != CampaignObjectiveItem.CompleteObjectiveType.CT_Kill)
			{
				continue;
			}

			if (item.EntityKillObjective.spawnsToKill.Count > 0) //this has specified spawns that need to be killed
			{
				// Walks backwards so RemoveAt does not skip entries. It drops the killed entity's
				// spawn and any spawn with no entity left. Example: spawns [A, B], A dies leaving
				// [B], B dies leaving none, which completes the item.
				for (int s = item.EntityKillObjective.spawnsToKill.Count - 1; s >= 0 ; s--)
				{
					BaseEntity s2 = item.EntityKillObjective.spawnsToKill[s].oSpawnedEntity; 
					
					if (s2 == null || s2 == entity)
					{
						item.EntityKillObjective.spawnsToKill.RemoveAt(s);
					}
				}

				if(item.EntityKillObjective.spawnsToKill.Count <= 0)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}

				// The later items in the list still see this kill.
				continue;
			}

			//Not a specific spawn to kill so lets check the rest
			if (item.EntityKillObjective.KillEnemyPlayer)
			{
				// The killed entity is not examined here; any kill event rechecks whether a player
				// with the given name has reached VS_Lost.
				foreach (var p in WarpartyPlayer.All)
				{
					if (p.playerName == item.EntityKillObjective.PlayerToKillName && p.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						break;
					}
				}
			}
			else
			{
				if (entity != null)
				{
					if (Utility.CompareSourceToBitmask(item.EntityKillObjective.UnitType, entity.UnitEntityType) || item.EntityKillObjective.UnitType == UnitEntityType.ET_None)
					{						
						if (Utility.CompareSourceToBitmask(item.EntityKillObjective.BuildingType, entity.BuildingEntityType) || item.EntityKillObjective.BuildingType == BuildingEntityType.ET_None)
						{
							if (Utility.CompareSourceToBitmask(item.EntityKillObjective.DinoType, entity.DinoType) || item.EntityKillObjective.DinoType == DinoType.DT_None)
							{
								// With OnlyCountSpecificOwner, only entities owned by the
								// controller id PlayerID count, and unowned ones never do.
								if (item.EntityKillObjective.OnlyCountSpecificOwner == false || (entity.HasOwner && entity.GetOwner().playerControllerId == item.EntityKillObjective.PlayerID))
								{
									item.CurrentlyCollectedUnits.Add(entity);
								}
							}
						}
					}
				}

				// Checked even when the entity is null, so the call can complete an item that
				// already has enough kills.
				if (item.CurrentlyCollectedUnits.Count >= item.EntityKillObjective.RequiredAmount)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}
			}
		}
	}

	/// <summary>
	/// Applies a finished research to CT_ResearchComplete items. UTO_Player items ignore research
	/// by anyone but the local player when one exists. Each required entry is tested as four
	/// construction-ability types by its oResearchToComplete. RCT_Any completes on the first match.
	/// Otherwise a match is removed, and RCT_All completes when the list is empty. Example: [X, Y],
	/// X finishes giving [Y], then Y finishes and the item completes.
	/// </summary>
	public void CompleteResearch (ResearchContainer researchBase, WarpartyPlayer completingPlayer)
	{
		for (int i = CampaignObjectiveItemsList.Count - 1; i >= 0; i--)
		{
			//Update objectives
			CampaignObjectiveItem item = CampaignObjectiveItemsList[i];
			if (item.ObjectiveRequirementToComplete != CampaignObjectiveItem.CompleteObjectiveType.CT_ResearchComplete
				|| (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && WarpartyPlayer.Local != null && completingPlayer != WarpartyPlayer.Local))
			{
				continue;
			}

			for (int j = 0; j < item.ResearchObjective.RequiredResearch.Count; j++)
			{
				ConstructionAbility_Upgrade res = item.ResearchObjective.RequiredResearch[j] as ConstructionAbility_Upgrade;
				
				if (res && res.oResearchToComplete == researchBase)
				{
					// For "one can be complete", any single listed research finishes the item. The
					// remaining items still see this research.
					if (item.ResearchObjective.ResearchCollectionType == CampaignObjectiveItem.ResearchCollectionType.RCT_Any)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed; //One and done!
						break;
					}
					else
					{
						item.ResearchObjective.RequiredResearch.RemoveAt(j);
					}

					continue;
				}
				
				ConstructionAbility_Research res2 = item.ResearchObjective.RequiredResearch[j] as ConstructionAbility_Research;

				if (res2 && res2.oResearchToComplete == researchBase)
				{
					if (item.ResearchObjective.ResearchCollectionType == CampaignObjectiveItem.ResearchCollectionType.RCT_Any)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed; //One and done!
						break;
					}
					else
					{
						item.ResearchObjective.RequiredResearch.RemoveAt(j);
					}
					
					continue;
				}

				ConstructionAbility_Replace res3 = item.ResearchObjective.RequiredResearch[j] as ConstructionAbility_Replace;

				if (res3 && res3.oResearchToComplete == researchBase)
				{
					if (item.ResearchObjective.ResearchCollectionType == CampaignObjectiveItem.ResearchCollectionType.RCT_Any)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed; //One and done!
						break;
					}
					else
					{
						item.ResearchObjective.RequiredResearch.RemoveAt(j);
					}
					
					continue;
				}

				ConstructionAbility_ReplaceUnitsOfType res4 = item.ResearchObjective.RequiredResearch[j] as ConstructionAbility_ReplaceUnitsOfType;

				if (res4 && res4.oResearchToComplete == researchBase)
				{
					if (item.ResearchObjective.ResearchCollectionType == CampaignObjectiveItem.ResearchCollectionType.RCT_Any)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed; //One and done!
						break;
					}
					else
					{
						item.ResearchObjective.RequiredResearch.RemoveAt(j);
					}
				}
			}

			// An RCT_All item whose list is already empty also completes on any research event
			// that reaches it.
			if (item.ResearchObjective.RequiredResearch.Count <= 0 && item.ResearchObjective.ResearchCollectionType == CampaignObjectiveItem.ResearchCollectionType.RCT_All)
			{
				item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
			}
		}
	}

	/// <summary>
	/// Per-frame polling for items that are not completed and not inactive. Counts are taken from
	/// live state each frame, so resource, selection and item counts can fall as well as rise.
	/// </summary>
	private void ObjectiveItemUpdate (CampaignObjectiveItem item)
	{
		switch (item.ObjectiveRequirementToComplete)
		{
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Trigger:
				// CurrentlyCollectedUnits is filled and emptied by the trigger callbacks below.
				if (item.TriggerObjective.RequiredAmount <= item.CurrentlyCollectedUnits.Count)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ResourceGather:
				switch (item.ResourceObjective.ResourceType)
				{
					// RT_None never updates or completes.
					case CampaignObjectiveItem.ResourceType.RT_None:
						break;
					case CampaignObjectiveItem.ResourceType.RT_Food:
						item.CurrentAmount = Player.oPlayerResources.iCurrentFood;

						if (item.CurrentAmount >= item.ResourceObjective.RequiredAmount)
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						}
						break;
					case CampaignObjectiveItem.ResourceType.RT_Crystal:
						item.CurrentAmount = Player.oPlayerResources.iCurrentCrystal;
						
						if (item.CurrentAmount >= item.ResourceObjective.RequiredAmount)
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						}
						break;
					case CampaignObjectiveItem.ResourceType.RT_Power:
						item.CurrentAmount = Player.PowerHandler.GetPowerAmount();
						
						if (item.CurrentAmount >= item.ResourceObjective.RequiredAmount)
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						}
						break;
					case CampaignObjectiveItem.ResourceType.RT_CurrentPopulation:
                        item.CurrentAmount = Player.oPopManager.CurrentPopulationCost;
						
						if (item.CurrentAmount >= item.ResourceObjective.RequiredAmount)
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						}
						break;
					case CampaignObjectiveItem.ResourceType.RT_MaxPopulation:
                        item.CurrentAmount = Player.oPopManager.MaxPopulationCap;
						
						if (item.CurrentAmount >= item.ResourceObjective.RequiredAmount)
						{
							item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
						}
						break;
				}
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Selection:
				// Recounted from zero each frame, so deselecting units lowers the count again.
				item.CurrentAmount = 0; 
				foreach (var selectedEntity in Player.oSelected)
				{
                    if (Utility.CompareSourceToBitmask(item.SelectionObjective.UnitType, selectedEntity.UnitEntityType) || item.SelectionObjective.UnitType == UnitEntityType.ET_None)
                    {
                        if (Utility.CompareSourceToBitmask(item.SelectionObjective.BuildingType, selectedEntity.BuildingEntityType) || item.SelectionObjective.BuildingType == BuildingEntityType.ET_None)
                        {
                            item.CurrentAmount++;
                        }
                    }
				}

				if (item.CurrentAmount >= item.SelectionObjective.RequiredAmount)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ItemTrigger:
				int amount = 0;
					
				foreach (var i in item.ItemObjective.ObjectsToWatch)
				{
					if (item.ItemObjective.ItemState == CampaignObjectiveItem.RequiredItemState.RCT_Activated)
					{
						if (i.IsTriggered)
						{
							amount++;
						}
					}
					else
					{
						if (i.IsTriggered == false)
						{
							amount++;
						}
					}
				}
				
				item.CurrentAmount = amount;
				
				// Complete when every watched object is in the required state; an empty watch list
				// completes on the first poll, since 0 >= 0.
				if (item.CurrentAmount >= item.ItemObjective.ObjectsToWatch.Count)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}

				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_Timer:
				// The countdown starts on the first polled frame, not at activation, and only
				// advances while the item is polled. Example: RequiredTime 5 completes after about
				// 5 s of polled frames.
				if (item.TimeObjective.WasStarted == false)
				{
					item.TimeObjective.Timer = item.TimeObjective.RequiredTime;
					item.TimeObjective.WasStarted = true;
				}

				item.TimeObjective.Timer -= Time.deltaTime;

				if (item.TimeObjective.Timer <= 0)
				{
					item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
				}
				break;
			case CampaignObjectiveItem.CompleteObjectiveType.CT_ShrineCapture:
				// HoldShrineTimer is started and stopped by the shrine listeners; it accumulates
				// here and completes at HoldShrineDuration.
				if (item.MustHoldShrine && item.TimerRunning)
				{
					item.HoldShrineTimer += Time.deltaTime;
					
					if (item.HoldShrineTimer >= item.HoldShrineDuration)
					{
						item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Called once per item completion from Update. Plays the sound unless the objective is hidden,
	/// runs every action, then chains to other objectives.
	/// </summary>
	private void TriggerAction ()
	{
		if (_completeObjectiveSound && _source && CurrentObjectiveType != ObjectiveType.OT_Hidden)
		{
			_source.PlayOneShot(_completeObjectiveSound);
		}

		if (ActionToTrigger == null)//Nothing to do
		{
			return;
		}

		foreach (var action in ActionToTrigger)
		{
			action.ExecuteAction();
		}

		if (NextObjectivesToEnable == null && ObjectivesToDisable == null) //Nothing else to do
		{	
			return;
		}
		
		bool objectiveSetAsComplete = true;
		// The check covers every item still listed, including the one that just completed, so
		// chaining waits until no item is left in any other state.
		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Completed)
			{
				objectiveSetAsComplete = false;
			}
		}
		
		if (!objectiveSetAsComplete)
		{
			return;
		}
		
		if (NextObjectivesToEnable.Count > 0)
		{
			foreach (var item in NextObjectivesToEnable)
			{
				item.SetObjectiveStateActive ();
			}
		}
		
		if (ObjectivesToDisable.Count > 0)
		{
			foreach (var item in ObjectivesToDisable)
			{
				item.SetObjectiveStateInactive ();
			}
		}
	}

	/// <summary>
	/// Lazily initializes, then ignores colliders without a BaseEntity. Active CT_Trigger items of
	/// the enter type collect entities on the tracked side that pass the unit, building and wild
	/// dino filters.
	/// </summary>
	private void OnTriggerEnter (Collider other)
	{
		if (IsInitialized == false)
		{
			Initialize();
		}

		if (other.GetComponent<BaseEntity>() == null)
		{
			return;
		}

		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.ObjectiveRequirementToComplete == CampaignObjectiveItem.CompleteObjectiveType.CT_Trigger && item.TriggerObjective.TriggerType == OnTriggerType.TT_TriggerEnter && item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				// && binds tighter than ||, so this reads as (UTO_Player and owned by Player) or
				// (UTO_Enemy and not owned by Player).
				if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && other.GetComponent<BaseEntity>().GetOwner() == Player || item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Enemy && other.GetComponent<BaseEntity>().GetOwner() != Player)
				{
					BaseEntity trigger = other.gameObject.GetComponent<BaseEntity> ();
					
					if (Utility.CompareSourceToBitmask(item.TriggerObjective.UnitType, trigger.UnitEntityType) || item.TriggerObjective.UnitType == UnitEntityType.ET_None)
					{						
						if (Utility.CompareSourceToBitmask(item.TriggerObjective.BuildingType, trigger.BuildingEntityType) || item.TriggerObjective.BuildingType == BuildingEntityType.ET_None)
						{
							if (Utility.CompareSourceToBitmask(item.TriggerObjective.WildDinoType, trigger.DinoType) || item.TriggerObjective.WildDinoType == DinoType.DT_None)
							{
								item.CurrentlyCollectedUnits.Add(trigger);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the leaving entity from every active trigger item, enter and stay types alike; an
	/// entity not in the list leaves it unchanged.
	/// </summary>
	private void OnTriggerExit (Collider other)
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.ObjectiveRequirementToComplete == CampaignObjectiveItem.CompleteObjectiveType.CT_Trigger && item.CurrentObjectiveState == CampaignObjectiveItem.ObjectiveState.OS_Active)
			{
				item.CurrentlyCollectedUnits.Remove(other.gameObject.GetComponent<BaseEntity> ());
			}
		}
	}

	/// <summary>
	/// Stay items are matched on side, unit type and building type. Unity calls this for every
	/// physics step a collider stays inside, so Contains keeps each entity collected once.
	/// </summary>
	private void OnTriggerStay (Collider other)
	{
		if (IsInitialized == false)
		{
			Initialize();
		}

		if (other.GetComponent<BaseEntity>() == null)
		{
			return;
		}

		foreach (var item in CampaignObjectiveItemsList)
		{
			if (item.ObjectiveRequirementToComplete == CampaignObjectiveItem.CompleteObjectiveType.CT_Trigger && item.TriggerObjective.TriggerType == OnTriggerType.TT_TriggerStay)
			{
				if (item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Player && other.GetComponent<BaseEntity>().GetOwner() == Player || item.EntityToTriggerObjective == CampaignObjectiveItem.UnitToTriggerObjective.UTO_Enemy && other.GetComponent<BaseEntity>().GetOwner() != Player)
				{
					BaseEntity trigger = other.gameObject.GetComponent<BaseEntity> ();
					if (Utility.CompareSourceToBitmask(item.TriggerObjective.UnitType, trigger.UnitEntityType) || item.TriggerObjective.UnitType == UnitEntityType.ET_None)
					{						
						if (Utility.CompareSourceToBitmask(item.TriggerObjective.BuildingType, trigger.BuildingEntityType) || item.TriggerObjective.BuildingType == BuildingEntityType.ET_None)
						{
							if (!item.CurrentlyCollectedUnits.Contains (trigger))
							{
								item.CurrentlyCollectedUnits.Add(trigger);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Every item is snapshotted and recounted before any is set active. Then each item becomes
	/// active, whatever its previous state.
	/// </summary>
	public void SetObjectiveStateActive ()
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			FindCurrentNumberOfEntities(item);
		}

		foreach (var item in CampaignObjectiveItemsList)
		{
			item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Active;
		}
	}

	/// <summary>
	/// On the next Update each item gets its completion stamp, fires its dialogs and TriggerAction,
	/// and is removed three seconds later.
	/// </summary>
	public void SetObjectiveStateComplete ()
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Completed;
		}
	}

	/// <summary>
	/// Update skips inactive items, but they still count as incomplete, so they keep the objective
	/// from finishing.
	/// </summary>
	public void SetObjectiveStateInactive ()
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Inactive;
		}
	}

	/// <summary>
	/// Failed items count as incomplete in Update, so the objective's end sequence does not run
	/// while one remains.
	/// </summary>
	public void SetObjectiveStateFailed ()
	{
		foreach (var item in CampaignObjectiveItemsList)
		{
			item.CurrentObjectiveState = CampaignObjectiveItem.ObjectiveState.OS_Failed;
		}
	}
}
