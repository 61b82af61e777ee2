/*
 * Shows a row of slot indicators at an entity's health bar, with the first N slots filled in. Init
 * gathers each interactor's Foreground and Background images and starts with none filled;
 * SetActiveInteractors then sets how many are filled. Each Update parents the UI under the health
 * bar and positions it there. The UI is shown only for visible entities seen by allies or
 * observers, and only when the setting, the input button or mouse hover asks for it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;

public class UIResourceNodeInteractorManager : MonoBehaviour
{
    public GameObject[] oInteractorArr;
    public BaseEntity eBaseEntity;

    private System.Collections.Generic.List<Interactor> lInteractors = new System.Collections.Generic.List<Interactor>();
    Vector3 vTargetLocation;
    RectTransform rRectTransform;
    Vector3 vWorldSpaceOffsetToUse;
    public Vector3 _UIScale;
    Quaternion _UIRotation;

    /// <summary>
    /// Images are matched by exact child name, so an interactor lacking such children keeps those
    /// fields null.
    /// </summary>
    private class Interactor
    {
        public GameObject parentObj;
        public Image Background;
        public Image Foreground;
    }

    /// <summary>
    /// Starts true so that the first ToggleInteractorUI(false) actually hides the images.
    /// </summary>
    private bool _wasSelected = true;

    public void Init(BaseEntity baseEntity, Vector3 worldSpaceOffsetToUse, float uIScale)
    {
        rRectTransform = this.transform.GetComponent<RectTransform>();
        vWorldSpaceOffsetToUse = worldSpaceOffsetToUse;
        eBaseEntity = baseEntity;
        _UIScale = new Vector3(uIScale, uIScale, uIScale);
        _UIRotation = new Quaternion(0, 0, 0, 1);

        foreach (GameObject obj in oInteractorArr)
        {
            if (obj == null)
                continue;

            Interactor tmpInteractor = new Interactor();
            tmpInteractor.parentObj = obj;
            Image[] componentsInChildren = obj.GetComponentsInChildren<Image>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                // Get The UI Images that we will update with the current resource gathered
                if (componentsInChildren[i].name == "Foreground")
                    tmpInteractor.Foreground = componentsInChildren[i];

                if (componentsInChildren[i].name == "Background")
                    tmpInteractor.Background = componentsInChildren[i];
            }
            lInteractors.Add(tmpInteractor);
        }

        rRectTransform.localScale = new Vector3(uIScale, uIScale, uIScale);
        SetActiveInteractors(0);
    }

    /// <summary>
    /// Example: with 4 interactors and amount 2, slots 0 and 1 show their foreground while slots 2
    /// and 3 hide it. An amount of 0 hides all of them.
    /// </summary>
    public void SetActiveInteractors(int amount)
    {
        for (int i = 0; i < lInteractors.Count; i++)
        {
            if (lInteractors[i] == null || lInteractors[i].Foreground == null)
                continue;

            if (i < amount)
            {
                lInteractors[i].Foreground.enabled = true;
            }
            else
            {
                lInteractors[i].Foreground.enabled = false;
            }
        }
    }

    public void ToggleInteractorUI(bool selected)
    {
        // Acts only when the state changes, so calling it every frame costs nothing while the
        // state holds. Hiding deactivates the foreground objects, while SetActiveInteractors only
        // toggles the image's enabled flag.
        if(_wasSelected != selected)
        {
            _wasSelected = selected;

            for (int i = 0; i < lInteractors.Count; i++)
            {
                if (lInteractors[i] == null)
                    continue;

                lInteractors[i].Background.enabled = selected;
                lInteractors[i].Foreground.gameObject.SetActive(selected);
            }
        }
    }

    void Update()
    {
        // ReferenceEquals tests for a true null reference, not Unity's destroyed-object equality.
        if (object.ReferenceEquals(eBaseEntity, null) || object.ReferenceEquals(eBaseEntity.GetOwner(), null) || (GameState.campaignMode && CampaignDialog.IsPlayingCutsceneDialog))
        {
            ToggleInteractorUI(false);  return;
        }

        // Observers and spectators skip the allegiance check and see every entity.
        if (WarpartyPlayer.Local && WarpartyPlayer.Local.viewType != HumanPlayer.ViewType.OBSERVER_SPECTATOR)
        {
            // dont show this for the enemy team or another player's units, it gets spammy
            if (!eBaseEntity.IsAllied(WarpartyPlayer.Local))
            {
                ToggleInteractorUI(false);
                return;
            }
        }

        if (eBaseEntity != null && eBaseEntity.UIComponent != null && eBaseEntity.UIComponent.GetHealthBar() != null)
        {
            // The UI is reparented each frame to follow the health bar. Without a health bar,
            // nothing further is updated.
            this.gameObject.transform.SetParent(eBaseEntity.UIComponent.GetHealthBar().transform);
        }
        else
        {
            return;
        }


        if(eBaseEntity)
        {
            rRectTransform.position = eBaseEntity.UIComponent.GetHealthBar().GetRectTransform().position + vWorldSpaceOffsetToUse;
        }

        // check for the player requesting to show interactors, if he is hovering over the resource and is visible
        if ((SettingsSave.Instance.showVillagerSlots || InputController.Instance.GetButton("ShowInteractorIndicators") || (WarpartyPlayer.Local && WarpartyPlayer.Local.oMouseOverTargets.Contains(eBaseEntity))) && eBaseEntity.bIsVisible)
        {
            ToggleInteractorUI(true);
        }
        else
        {
            ToggleInteractorUI(false);
            return;
        }

        // Re-applies Init's uniform scale and identity rotation whenever they drift, for example
        // after reparenting.
        if (this.transform.rotation != _UIRotation || this.transform.localScale != _UIScale)
        {
            this.transform.rotation = _UIRotation;
            this.transform.localScale = _UIScale;
        }
    }
}
