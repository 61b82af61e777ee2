/*
 * A pooled slot in the multi-selection panel that shows one entity's portrait and health fill.
 * Init with an entity binds the slot, makes it visible and marks it active, while Init(false)
 * drops the link and hides the slot by setting its renderers' alpha to zero, leaving the
 * GameObject's active state alone. While active, Update refreshes the health bar every tenth
 * frame. A click reports a new selection list back to the owning SelectionInfoBox.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SelectionIcon : MonoBehaviour {
    public BaseEntity linkedEntity { get; private set; }
    public bool IsActive = false;
    public Button btn;
    public Image icon;
    public Image hpBar;
    public RectTransform rectTransform;

    private EntityHealthComponent entityHealthComp;
    private SelectionInfoBox infoBox;

    //used for soldier quick groups
    public GroupSelectionButton groupSelectBtn; 
    
    public void Init(BaseEntity baseEntity, SelectionInfoBox infoBox) {
        this.infoBox = infoBox; 
        // A missing entity turns the slot into an empty, invisible one instead of binding it.
        if (!baseEntity) {
            Init(false);
            return;
        }

        linkedEntity = baseEntity;

        if (baseEntity != null) {
            entityHealthComp = baseEntity.HealthComponent;
        } else {
            Debug.LogWarning("Missing entity for Selection Icon " + transform.name);
        }

        EntityUIComponent oUIComponent = baseEntity.UIComponent;
        if (oUIComponent != null) {
            icon.sprite = oUIComponent.portrait;
        }

        // The slot is reused from a pool, so old listeners are cleared first; otherwise each Init
        // would add another OnClick call per click.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnClick);

        // Init(false) drops alpha to zero, so a reused slot has to be made visible again here.
        SetAlpha(1);
        // IsActive is still false here when the slot was cleared before, so this call returns
        // early and the bar is first filled by Update within ten frames.
        UpdateHPBar();
        
        IsActive = true;
        gameObject.SetActive(IsActive);
    }

    /// <summary>
    /// The button listener and the cached health component are kept; OnClick and Update return
    /// early while IsActive is false.
    /// </summary>
    public void Init(bool isActive) {
        IsActive = isActive;
        linkedEntity = null;
        SetAlpha(0);
    }

    /// <summary>
    /// Fades this object and every child renderer together, so the portrait, HP bar and button
    /// appear or vanish as one; only 0 and 1 are passed in.
    /// </summary>
    void SetAlpha(int alpha) {
        GetComponent<CanvasRenderer>().SetAlpha(alpha);
        CanvasRenderer[] renderers = GetComponentsInChildren<CanvasRenderer>();
        foreach (CanvasRenderer r in renderers) {
            r.SetAlpha(alpha);
        }
    }

    private void UpdateHPBar() {
        if (!IsActive) {
            return;
        }
        hpBar.fillAmount = entityHealthComp.GetHealth() / entityHealthComp.GetMaxHealth();
    }

    private void Update() {
        if (!IsActive) {
            return;
        }

        // Throttles the refresh to frames 10, 20, 30 and so on.
        if (Time.frameCount % 10 == 0) {
            if (entityHealthComp != null) {
                UpdateHPBar();
            }
        }
    }

    void OnClick() {
        if (!IsActive) {
            return;
        }

        // With left shift held, the current local selection is copied and this entity removed from
        // it, so a click deselects just this unit; otherwise the selection narrows to this entity
        // alone.
        if (Input.GetKey(KeyCode.LeftShift)) {
            List<BaseEntity> tList = new List<BaseEntity>();
            tList.AddRange(WarpartyPlayer.Local.oSelected);
            tList.Remove(linkedEntity);
            infoBox.UpdateSelectionGroup(tList);
        } else {
            List<BaseEntity> tList = new List<BaseEntity>();
            tList.Add(linkedEntity);
            infoBox.UpdateSelectionGroup(tList);
        }
    }
}
