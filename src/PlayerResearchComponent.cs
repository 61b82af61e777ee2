/*
 * Keeps one player's completed research in a dictionary keyed by research ID. CompleteResearch
 * records each ID once and fires the research's completion event. On the server it also applies
 * the research's effects to that player's matching entities and sends a completion notification to
 * the owning client, which shows an alert and plays a sound. ClearAllResearch and ApplyEffects act
 * only on the server. Clearing also sends an RPC so every client empties its own dictionary.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using static Data;
using Photon.Pun;

public class PlayerResearchComponent : WarpartyNetworkBehaviour
{
	private WarpartyPlayer m_oPlayer;
	/// <summary>
	/// The first container stored for an ID is kept, because CompleteResearch returns early for IDs
	/// already present.
	/// </summary>
	protected Dictionary<string, ResearchContainer> oCompletedResearches = new Dictionary<string, ResearchContainer>();


	/// <summary>
	/// Hands out the same dictionary instance this component updates.
	/// </summary>
	public Dictionary<string, ResearchContainer> GetCompletedResearches()
	{
		return oCompletedResearches;
	}

	/// <summary>
	/// Looks up the WarpartyPlayer on the same GameObject on first access and caches it.
	/// </summary>
	public WarpartyPlayer oPlayer
	{
		get
		{
			if (m_oPlayer == null)
			{
				m_oPlayer = GetComponent<WarpartyPlayer>();
			}
			return m_oPlayer;
		}
	}

	private void TargetCompleteResearchNotification( WarpartyPlayer targetPlayer, string buildingLanguageId)
	{ 
		TargetRPC("PUNTargetCompleteResearchNotification", targetPlayer, buildingLanguageId);
	}
	
	[PunRPC]
	protected void PUNTargetCompleteResearchNotification( string buildingLanguageId )
	{
		PlayNotification( buildingLanguageId );
	}

	private void PlayNotification( string buildingLanguageId )
	{
		string sLocalized = Language.Get(buildingLanguageId);

		// Uses the generic upgrade alert when the localized text carries the missing-name marker
		// or is empty, or when no ID was given.
		if( sLocalized.Contains( "MISSING_NAMECODE:" ) || string.IsNullOrEmpty( sLocalized ) || string.IsNullOrEmpty( buildingLanguageId ) )
		{
			AlertManager.Instance.ShowAlert( AlertManager.AlertType.UpgradeFinished );

			Debug.Log( "No language Found for this Upgrade: " + sLocalized );
		} 
		else
		{
			AlertManager.Instance.ShowAlert( AlertManager.AlertType.Finished, null, string.Empty , sLocalized);
		}
		
		// The completion sound plays for both kinds of alert.
		EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_ResearchComplete, DinoType.DT_None, PowerType.PT_None, WarpartyPlayer.Local.GetFactionType(), false, Vector3.zero);
	}


	public void CompleteResearch(ResearchContainer researchBase)
	{
		if (!researchBase)
		{
			return;
		}

		//campaign objectives send research complete to campaign objective manager, to send on to possible objective
		if (GameState.campaignMode)
        {
			CampaignObjectiveManager.Instance.SendResearchCompleteToActiveCampaignObjectives(researchBase, oPlayer);
		}

		if (oCompletedResearches.ContainsKey(researchBase.sResearchID))
		{
			return;
		}

		// don't notify on complete when loading from save
		if (!GameState.loadFromSave && isServer && researchBase.ShouldNotifyOnComplete && oPlayer != null && oPlayer is HumanPlayer)
        {
			string languageId = string.Empty;
			string entityId = string.Empty;
			Sprite img;
			Data.BuildOrderDisplayData.GetLocalizationAndIcon(FactionType.FT_None, UnitEntityType.ET_None, BuildingEntityType.ET_None, researchBase.ResearchType, out languageId, out entityId, out img);

			// The language ID from the build-order display lookup wins, and the research's own
			// languageCode is the fallback when that ID is empty.
			TargetCompleteResearchNotification(oPlayer.connectionToClient, string.IsNullOrEmpty(languageId) ? researchBase.languageCode : languageId);
		}
		// The event fires before the ID is stored, so a listener calling HasCompletedResearch for
		// this ID still gets false.
		researchBase.ResearchCompleteEvent.Invoke(researchBase.sResearchID, oPlayer);

		oCompletedResearches[researchBase.sResearchID] = researchBase;

		// apply effects, but only on the server. They are synced via the buildingentity
		if (isServer)
		{
			// Each effect is applied to every entity of this player that its filter accepts.
			foreach (ResearchContainer.researchEffectDesc researchDesc in researchBase.researchEffectDescriptions)
			{
				if (researchDesc.oEffectWhenResearched == null)
				{
					// if not set in inspector, continue
					continue;
				}

				foreach (BaseEntity entity in LevelCollectionManager.Instance.GetPlayerEntities(this.oPlayer))
				{
					if (researchDesc.oAffectedByResearch.IsAffected(oPlayer, entity))
					{
						entity.ApplyEntityEffect(researchDesc.oEffectWhenResearched, null);
					}
				
				}
			}
		}


		if (oPlayer.isLocalPlayer)
		{
			SelectionInfoUI.ShouldRefreshSelection = true;
			ActionButtonPanelUI.ShouldRefreshSelection = true;
		}
	}

	/// <summary>
	/// Empties the server's dictionary first, then broadcasts so that clients clear theirs too.
	/// </summary>
	public void ClearAllResearch()
	{
		// Used by CloneRules
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call ClearAllResearch on a non-master client");
			return;
		}

		oCompletedResearches.Clear();
		RpcClearAllResearch();
	}

	private void RpcClearAllResearch()
	{
		RPC("PUNRpcClearAllResearch");
	}

	[PunRPC]
	protected void PUNRpcClearAllResearch()
	{
		oCompletedResearches.Clear();
	}

	/// <summary>
	/// Reapplies the effects of every stored research to one entity, skipping descriptions that
	/// have no effect or whose filter rejects it. With no completed research, nothing is applied.
	/// </summary>
	public void ApplyEffects(BaseEntity entity)
	{
		// Used by CloneRules
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call ApplyEffects on a non-master client");
			return;
		}

		foreach (KeyValuePair<string, ResearchContainer> entry in oCompletedResearches)
		{
			foreach (ResearchContainer.researchEffectDesc researchDesc in entry.Value.researchEffectDescriptions)
			{
				if (researchDesc.oEffectWhenResearched == null || !researchDesc.oAffectedByResearch.IsAffected(oPlayer, entity))
				{
					continue;
				}

				entity.ApplyEntityEffect(researchDesc.oEffectWhenResearched, null);
			}
		}
	}

	public bool HasCompletedResearch(string researchID)
	{
		// Returns true only for IDs recorded by CompleteResearch and not removed since by a clear.
		return oCompletedResearches.Keys.Contains(researchID);
	}
}
