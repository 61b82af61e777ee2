/*
 * Keeps the scene's dialog list and a static Instance. Its Start clears the static flags
 * CampaignDialog shares, since static fields outlive the scene that set them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignDialogManager : MonoBehaviour
{
    public static CampaignDialogManager Instance;
    public List<CampaignDialog> CampaignDialogList = new List<CampaignDialog>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        CampaignDialog.IsPlayingDialog = false;
        CampaignDialog.IsPlayingCutsceneDialog = false;
        CampaignDialog.IsFading = false;
        CampaignDialog.CurrentlyPlayingDialog = null;
    }

    public void CancelAllDialogs()
    {
        // InstantStop ignores every dialog except the one playing.
        foreach (CampaignDialog campaignDialog in CampaignDialogList)
        {
            campaignDialog.InstantStop();
        }
    }
}
