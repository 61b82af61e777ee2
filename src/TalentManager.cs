/*
 * Tracks which talents a player has picked and which phase and settlement researches they have
 * finished, and turns a talent pick into server-side research. A pick starts in CompletePhase
 * (human) or CompleteAIPhase (AI). It sends PUNCmdResearchAbility, which runs ResearchAbility to
 * construct the talent's research abilities at the player's settlement. It also adds the pick to
 * completedTalents, which is sent to every peer. Research-complete events set the Completed*
 * flags, and AtPhase reads those flags to decide which talent tier can be picked next.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TalentManager : WarpartyNetworkBehaviour
{
	[System.Serializable]
	public enum TalentType
	{
		BLUE,
		RED,
		NEUTRAL
	}

	/// <summary>
	/// Loaded by faction in LinkTalents or SetAiChieftain unless it is already assigned.
	/// </summary>
	public TalentCollection Talents;

	public BaseConstructionAbility ChieftainUpgradeResearch;
	public List<ResearchContainer> PhaseResearches = new List<ResearchContainer>();
	public List<ResearchContainer> SettlementUpgradeResearches = new List<ResearchContainer>();

	public ChooseFactionType _factionType;

	private WarpartyPlayer _owner;
	private BaseEntity _settlement;

	public bool CompletedPhaseOneResearch;
	public bool CompletedPhaseTwoResearch;
	public bool CompletedPhaseThreeResearch;

	public bool CompletedSettlementOneResearch;
	public bool CompletedSettlementTwoResearch;

	public List<SaveGame.TalentSave> completedTalents = new List<SaveGame.TalentSave>();

	public EventTalentPicked EventTalentPicked = new EventTalentPicked();

	public WarpartyPlayer Owner
	{
		get
		{
			if (_owner == null)
			{
				_owner = GetComponent<WarpartyPlayer>();
			}
			return _owner;
		}
	}

	public BaseEntity Settlement
	{
		get
		{
			// An unset settlement is not cached, so each access rescans until one exists. If the
			// owner has several settlements, the last one found wins.
			if (!_settlement)
			{
				List<EntityBuildingComponent> allComponentsOwnedBy = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(Owner);
				foreach (EntityBuildingComponent item in allComponentsOwnedBy)
				{
					if (item.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement)
					{
						_settlement = item.oEntity;
					}
				}
			}
			return _settlement;
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		LinkTalents();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		LinkTalents();
	}

	private void LinkTalents()
	{
		_owner = GetComponent<WarpartyPlayer>();
		if ((bool)_owner)
		{
			_factionType = _owner.GetPlayerFactionType();
			Debug.Log("LinkTalents for " + _owner.playerName + " with faction " + _factionType);
			// An assigned collection is kept. The level's TalentOverride applies only to human
			// players. A faction outside these three cases leaves Talents null.
			if (Talents == null)
			{
				if (LevelGameState.Instance.levelType.TalentOverride != null && _owner is HumanPlayer)
				{
					Talents = LevelGameState.Instance.levelType.TalentOverride;
				}
				else
				{
					switch (_factionType)
					{
					case ChooseFactionType.FactionType_FactionMika:
						Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Wildlanders");
						break;
					case ChooseFactionType.FactionType_FactionChar:
						Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Necromas");
						break;
					case ChooseFactionType.FactionType_FactionSuzn:
						Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_BeastMasters");
						break;
					}
				}
			}
		}
	}

	public void Initialize()
	{
		if (Talents == null)
		{
			Debug.LogError("Something went wrong while trying to load the default talents, reinitializing");
			LinkTalents();
		}
		// These calls assume at least three phase researches and two settlement researches. Any
		// missing entry throws.
		PhaseResearches[0].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		PhaseResearches[1].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		PhaseResearches[2].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		SettlementUpgradeResearches[0].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		SettlementUpgradeResearches[1].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		// Picks restored from a save are kept. Otherwise, picks from a previous run are discarded.
		if (completedTalents != null && !GameState.loadFromSave)
		{
			completedTalents.Clear();
		}
		foreach (Talent talent in Talents)
		{
			// Only the first phase-0 talent is completed. It acts as the starting talent for the
			// player.
			if (talent.Phase == 0)
			{
				CompletePhase(0, talent.TalentName);
				break;
			}
		}
	}

	/// <summary>
	/// Does the same setup as Initialize, for AI players. It also resolves the owner and faction
	/// itself, skips the level override, and completes phase 0 through CompleteAIPhase.
	/// </summary>
	public void SetAiChieftain()
	{
		PhaseResearches[0].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		PhaseResearches[1].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		PhaseResearches[2].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		SettlementUpgradeResearches[0].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		SettlementUpgradeResearches[1].ResearchCompleteEvent.AddListener(CompleteResearchCheck);
		if (_owner == null)
		{
			_owner = GetComponent<WarpartyPlayer>();
		}
		_factionType = _owner.GetPlayerFactionType();
		if (Talents == null)
		{
			switch (_factionType)
			{
			case ChooseFactionType.FactionType_FactionMika:
				Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Wildlanders");
				break;
			case ChooseFactionType.FactionType_FactionChar:
				Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_Necromas");
				break;
			case ChooseFactionType.FactionType_FactionSuzn:
				Talents = ResourceLoadHelper.Load<TalentCollection>("Data/Talents/Talents_BeastMasters");
				break;
			}
		}
		if (Talents == null)
		{
			Debug.LogError("Something went wrong while trying to load the default talents");
		}
		foreach (Talent talent in Talents.Talents)
		{
			if (talent.Phase == 0)
			{
				CompleteAIPhase(0, talent.TalentName);
				break;
			}
		}
	}

	public Talent GetBlueTalent()
	{
		int num = AtPhase();
		foreach (Talent talent in Talents.Talents)
		{
			// Phase 0 is never returned. If no talent matches the current phase, for example when
			// AtPhase gives -1, the result is null.
			if (talent.Phase == num && talent.IsBlueTalent && num != 0)
			{
				return talent;
			}
		}
		return null;
	}

	public Talent GetRedTalent()
	{
		int num = AtPhase();
		foreach (Talent talent in Talents.Talents)
		{
			if (talent.Phase == num && !talent.IsBlueTalent && num != 0)
			{
				return talent;
			}
		}
		return null;
	}

	private void TargetCompleteResearch(WarpartyPlayer targetPlayer, string id)
	{
		TargetRPC("PUNTargetCompleteResearch", targetPlayer, id);
	}

	[Photon.Pun.PunRPC]
	protected void PUNTargetCompleteResearch(string id)
	{
		// Only the settlement flags are set here. Phase flags change only through
		// CompleteResearchCheck.
		if (id == SettlementUpgradeResearches[0].sResearchID)
		{
			CompletedSettlementOneResearch = true;
		}
		if (id == SettlementUpgradeResearches[1].sResearchID)
		{
			CompletedSettlementTwoResearch = true;
		}
	}

	public void CompleteResearchCheck(string id, WarpartyPlayer p)
	{
		// Events from researches completed by other players are ignored.
		if (p != _owner)
		{
			return;
		}
		if (id == PhaseResearches[0].sResearchID)
		{
			CompletedPhaseOneResearch = true;
		}
		if (id == PhaseResearches[1].sResearchID)
		{
			CompletedPhaseTwoResearch = true;
		}
		if (id == PhaseResearches[2].sResearchID)
		{
			CompletedPhaseThreeResearch = true;
		}
		if (id == SettlementUpgradeResearches[0].sResearchID)
		{
			CompletedSettlementOneResearch = true;
		}
		if (id == SettlementUpgradeResearches[1].sResearchID)
		{
			CompletedSettlementTwoResearch = true;
		}
	}

	public void ResetTalentsManager()
	{
		CompletedPhaseOneResearch = false;
		CompletedPhaseTwoResearch = false;
		CompletedPhaseThreeResearch = false;
		CompletedSettlementOneResearch = false;
		CompletedSettlementTwoResearch = false;
	}

	/// <summary>
	/// Phase 1 is open until its research is done. Phases 2 and 3 open only once the matching
	/// settlement upgrade is finished. For example, with phase one done and settlement one not
	/// done, the check falls through and gives -1, unless settlement two is done and phase three is
	/// not.
	/// </summary>
	public int AtPhase()
	{
		if (!CompletedPhaseOneResearch)
		{
			return 1;
		}
		if (!CompletedPhaseTwoResearch && CompletedSettlementOneResearch)
		{
			return 2;
		}
		if (!CompletedPhaseThreeResearch && CompletedSettlementTwoResearch)
		{
			return 3;
		}
		return -1;
	}

	public void CompletePhase(int phase, string talentName)
	{
		Debug.Log("Completing phase " + phase + " with talent " + talentName);
		// A pick with the same phase and name that is already recorded makes this a no-op.
		foreach (SaveGame.TalentSave completedTalent in completedTalents)
		{
			if (completedTalent.phase == phase && completedTalent.talentName == talentName)
			{
				return;
			}
		}
		if (!isServer)
		{
			UnityAnalyticsDataManager.Instance.AddToTalentList(talentName);
			// Every talent with a matching name is researched, not only the first one.
			for (int j = 0; j < Talents.Talents.Count; j++)
			{
				if (Talents.Talents[j].TalentName == talentName)
				{
					CmdResearchAbility(j, phase, _factionType);
					foreach (BaseConstructionAbility researchAbility in Talents.Talents[j].ResearchAbilities)
					{
						// When loading a save, or in a campaign that does not spawn the chieftain,
						// abilities whose name contains "GameStart" are skipped so start-of-game
						// effects are not applied again.
						if ((GameState.loadFromSave || (GameState.campaignMode && CampaignObjectiveManager.Instance != null && !CampaignObjectiveManager.Instance.SpawnChieftain)) && researchAbility.name.Contains("GameStart"))
						{
							continue;
						}
						researchAbility.ClientEndConstruct(Owner, Settlement);
					}
				}
			}
			if (phase >= 2)
			{
				ChieftainUpgradeResearch.ClientEndConstruct(Owner, Settlement);
			}
			if (phase > 0)
			{
				// Phase numbers start at 1, so phase 1 completes PhaseResearches[0].
				Owner.oResearchComponent.CompleteResearch(PhaseResearches[phase - 1]);
			}
		}
		else
		{
			for (int i = 0; i < Talents.Talents.Count; i++)
			{
				if (Talents.Talents[i].TalentName == talentName)
				{
					CmdResearchAbility(i, phase, _factionType);
					break;
				}
			}
		}
		SaveGame.TalentSave talentSave = new SaveGame.TalentSave();
		talentSave.phase = phase;
		talentSave.talentName = talentName;
		// The pick goes to the command handler for recording and broadcast. It is also applied
		// locally right away. On the server the local call adds nothing, because PUNRpcPickTalent
		// skips the server.
		Command("PUNCmdPickTalent", talentSave);
		talentSave = new SaveGame.TalentSave();
		talentSave.phase = phase;
		talentSave.talentName = talentName;
		PUNRpcPickTalent(talentSave);
		EventTalentPicked.Invoke(_owner);
	}

	[Photon.Pun.PunRPC]
	private void PUNCmdPickTalent(SaveGame.TalentSave talentSave)
	{
		// Duplicates are detected by talent name only, and phase is not compared. The broadcast to
		// peers happens even when the pick was already recorded.
		if (!completedTalents.Any((SaveGame.TalentSave ts) => (talentSave.talentName == ts.talentName)))
		{
			completedTalents.Add(talentSave);
			EventTalentPicked.Invoke(_owner);
		}
		RPC("PUNRpcPickTalent", talentSave);
	}

	[Photon.Pun.PunRPC]
	private void PUNRpcPickTalent(SaveGame.TalentSave talentSave)
	{
		// The server is skipped because PUNCmdPickTalent has already added the pick there.
		if (!isServer && !completedTalents.Any((SaveGame.TalentSave ts) => (talentSave.talentName == ts.talentName)))
		{
			completedTalents.Add(talentSave);
			EventTalentPicked.Invoke(_owner);
		}
	}

	/// <summary>
	/// If no talent has this name, the ref arguments are left unchanged. Talents with phase 0 or
	/// below are reported as NEUTRAL.
	/// </summary>
	public void GetTalentDetails(string talentName, ref string talentDescription, ref Sprite talentSprite, ref TalentType talentType)
	{
		foreach (Talent talent in Talents.Talents)
		{
			if (talent.TalentName == talentName)
			{
				talentDescription = talent.TalentDescription;
				talentSprite = talent.TalentImage;
				if (talent.Phase <= 0)
				{
					talentType = TalentType.NEUTRAL;
				}
				else
				{
					talentType = (talent.IsBlueTalent ? TalentType.BLUE : TalentType.RED);
				}
				break;
			}
		}
	}

	public void CompleteAIPhase(int phase, string talentName)
	{
		foreach (SaveGame.TalentSave completedTalent in completedTalents)
		{
			if (completedTalent.phase == phase && completedTalent.talentName == talentName)
			{
				return;
			}
		}
		for (int i = 0; i < Talents.Talents.Count; i++)
		{
			if (Talents.Talents[i].TalentName == talentName)
			{
				CmdResearchAbility(i, phase, _factionType);
			}
		}
		// The list is changed directly here, not through PUNCmdPickTalent, so the only check
		// against duplicates is the phase-and-name test above.
		List<SaveGame.TalentSave> list = completedTalents;

		SaveGame.TalentSave talentSave = new SaveGame.TalentSave();
		talentSave.phase = phase;
		talentSave.talentName = talentName;
		list.Add(talentSave);
		talentSave = new SaveGame.TalentSave();
		talentSave.phase = phase;
		talentSave.talentName = talentName;
		RPC("PUNRpcPickTalent", talentSave);
		EventTalentPicked.Invoke(_owner);
	}

	private void TargetAlertAboutUpgrade(WarpartyPlayer targetPlayer, string playerName, Color playerColor)
	{
		TargetRPC("PUNTargetAlertAboutUpgrade", targetPlayer, playerName, playerColor);
	}

	[Photon.Pun.PunRPC]
	protected void PUNTargetAlertAboutUpgrade(string playerName, Color playerColor)
	{
		AlertManager.Instance.ShowAlert(AlertManager.AlertType.PlayerUpgraded, null, Owner.playerName, string.Empty);
	}

	private void CmdResearchAbility(int i, int phase, ChooseFactionType factionType)
	{
		Command("PUNCmdResearchAbility", i, phase, factionType);
	}

	[Photon.Pun.PunRPC]
	protected void PUNCmdResearchAbility(int i, int phase, ChooseFactionType factionType)
	{
		// Rejects an index outside the talent list, and any phase above the number of phase
		// researches. Together these keep PhaseResearches[phase - 1] in range later on.
		if (Talents == null || i < 0 || i >= Talents.Talents.Count || phase > PhaseResearches.Count)
		{
			return;
		}
		StartCoroutine(ResearchAbility(i, phase, factionType));
	}

	private System.Collections.IEnumerator ResearchAbility(int i, int phase, ChooseFactionType factionType)
	{
		// Build-order registering stays off while the research abilities are constructed. It is
		// turned back on at the end.
		Owner.ChangeAllowBuildOrderRegistering(false);
		// Waits one frame at a time until the owner has a settlement, because the constructions
		// below need one.
		while (!Settlement)
		{
			yield return new WaitForEndOfFrame();
		}
		foreach (WarpartyPlayer allGamePlayer in WarpartyPlayer.AllGamePlayers)
		{
			// Only human teammates are alerted, and only for phase 2 and above.
			if (allGamePlayer != Owner && allGamePlayer.GetComponent<HumanPlayer>() != null && allGamePlayer.iTeamID == Owner.iTeamID && phase > 1)
			{
				TargetAlertAboutUpgrade(allGamePlayer.connectionToClient, Owner.playerName, Owner.cPlayerColor);
			}
		}
		if (phase >= 2)
		{
			ChieftainUpgradeResearch.ServerEndConstruct(Owner, Settlement);
		}
		foreach (BaseConstructionAbility researchAbility in Talents.Talents[i].ResearchAbilities)
		{
			// Uses the same "GameStart" skip rule as the client path in CompletePhase, so both
			// sides construct the same set of abilities.
			if ((GameState.loadFromSave || (GameState.campaignMode && CampaignObjectiveManager.Instance != null && !CampaignObjectiveManager.Instance.SpawnChieftain)) && researchAbility.name.Contains("GameStart"))
			{
				continue;
			}
			researchAbility.ServerEndConstruct(Owner, Settlement);
		}
		if (phase > 0)
		{
			Owner.oResearchComponent.CompleteResearch(PhaseResearches[phase - 1]);
		}
		Owner.ChangeAllowBuildOrderRegistering(true);
	}
}
