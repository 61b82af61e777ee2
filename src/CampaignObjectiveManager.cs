/*
 * Keeps the scene's campaign objectives and connects them to the objectives window and to the
 * local player's victory. Start opens the window and collects every active CampaignObjective in
 * the scene. Update then asks the window to redraw each frame and checks the victory condition.
 * The getters and the Send methods both treat an objective as live when at least one of its items
 * isn't inactive. Recruit, kill and research events are forwarded only to live objectives, once
 * each.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class CampaignObjectiveManager : MonoBehaviour
{
    [Header("Base Rules")]
    public bool VictoryOnLastObjectiveComplete;
    public bool WildDinosAttackSage;
    public bool SpawnChieftain;
    public bool VictoryOnAllSettlementsKilled;
    bool _hadSettlementAtAnyPoint;
    public bool PlayerLoseWithoutBuildings = true;

    [Header("Objectives")]
    List<CampaignObjective> _campaignObjectiveList = new List<CampaignObjective>();
    List<CampaignObjective> _mainObjectiveItems = new List<CampaignObjective>();
    List<CampaignObjective> _optionalObjectiveItems = new List<CampaignObjective>();

    public static CampaignObjectiveManager Instance;

    public void Restart()
    {
        foreach (var objective in _campaignObjectiveList)
        {
            objective.Restart();
        }
    }

    /// <summary>
    /// Returns a shared list that is cleared and refilled on every call, so a caller must be done
    /// with it before calling again. An objective is added once, as soon as any of its items is
    /// active, failed or completed.
    /// </summary>
    public List<CampaignObjective> GetMainCampaignObjectives()
    {
        _mainObjectiveItems.Clear();

        foreach (var objective in _campaignObjectiveList)
        {
            if(objective.CurrentObjectiveType == CampaignObjective.ObjectiveType.OT_Main 
                && objective.CampaignObjectiveItemsList.Count > 0)
            {
                foreach (var item in objective.CampaignObjectiveItemsList)
                {
                    if(item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                    {
                        _mainObjectiveItems.Add(objective);
                        break;
                    }
                }
            }
        }

        return _mainObjectiveItems;
    }

    /// <summary>
    /// Same filter as GetMainCampaignObjectives, applied to optional objectives and using its own
    /// reused list.
    /// </summary>
    public List<CampaignObjective> GetOptionalCampaignObjectives()
    {
        _optionalObjectiveItems.Clear();

        foreach (var objective in _campaignObjectiveList)
        {
            if(objective.CurrentObjectiveType == CampaignObjective.ObjectiveType.OT_Optional 
                && objective.CampaignObjectiveItemsList.Count > 0)
            {
                foreach (var item in objective.CampaignObjectiveItemsList)
                {
                    if(item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                    {
                        _optionalObjectiveItems.Add(objective);
                        break;
                    }
                }
            }
        }

        return _optionalObjectiveItems;
    }

    private void Start()
    {
        // The window is opened before objectives are gathered. FindObjectsOfType returns only
        // active objects, so objectives disabled at this point are never tracked.
        CampaignObjectiveWindow.Instance.Open();
        _campaignObjectiveList.AddRange(FindObjectsOfType<CampaignObjective>());
    }

    private void Update()
    {
        CampaignObjectiveWindow.Instance.FormatText();

        // Victory fires when this object has no children. That relies on finished objectives being
        // removed from under the manager; it fires once, while the local player is still playing.
        if(VictoryOnLastObjectiveComplete && WarpartyPlayer.Local && transform.childCount == 0 && WarpartyPlayer.Local.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing)
        {
            WarpartyPlayer.Local.SetVictorious();
        }
    }

    private void Awake()
    {
        // A second manager logs an error and leaves Instance pointing at the first one.
        if (Instance)
        {
            Debug.LogError("More than one CampaignObjectiveManager present in scene");
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void SendRecruitToActiveCampaignObjectives(BaseEntity unit)
    {
        // The break stops at the first live item, so each live objective receives the recruit
        // exactly once, however many items it has.
        foreach(var objective in _campaignObjectiveList)
        {
            foreach (var item in objective.CampaignObjectiveItemsList)
            {
                if(item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                {
                    objective.RecruitEntity(unit);
                    break;
                }
            }
        }
    }

    public void SendKillToActiveCampaignObjectives(BaseEntity unit)
    {
        // Forwards kills once per live objective, in the same way as recruits.
        foreach (var objective in _campaignObjectiveList)
        {
            foreach (var item in objective.CampaignObjectiveItemsList)
            {
                if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                {
                    objective.KillEntity(unit);
                    break;
                }
            }
        }
    }

    public void SendResearchCompleteToActiveCampaignObjectives(ResearchContainer researchBase, WarpartyPlayer completingPlayer)
    {
        // Forwards research completion together with the completing player, once per live
        // objective.
        foreach (var objective in _campaignObjectiveList)
        {
            foreach (var item in objective.CampaignObjectiveItemsList)
            {
                if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                {
                    objective.CompleteResearch(researchBase, completingPlayer);
                    break;
                }
            }
        }
    }
}
