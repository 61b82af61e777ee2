/*
 * Shows one effect's icon: its sprite, a hidden cooldown label and a tooltip built from the
 * effect's name and description. SetVisible switches the icon image and the cooldown label
 * together.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityEffectIcon : MonoBehaviour
{
    public int index;
    public bool visible;
    public Text cooldownLabel;
    public InfoPanelTrigger infoPanelTrigger;
    //Getters

    public EntityEffect EntityEffect { get; private set; }

    public void Init(EntityEffect entityEffect)
    {
        EntityEffect = entityEffect;
        SetVisible(true);
        GetComponent<Image>().sprite = entityEffect.oUISprite;

        if (entityEffect.fLifeTime <= 0) // passive
            cooldownLabel.gameObject.SetActive(false);

        cooldownLabel.gameObject.SetActive(false);
        infoPanelTrigger.Init(entityEffect.sName, entityEffect.sDescription, InfoPanelTrigger.ToolTipType.TTT_UI_TOOL_TIP);
    }

    void Update()
    {
    }

    public void SetVisible(bool state)
    {
        visible = state;
        // The Image lookup is null-checked, but cooldownLabel is used directly, so it must be
        // assigned.
        if (GetComponent<Image>() != null)
            GetComponent<Image>().enabled = state;
        cooldownLabel.enabled = state;
    }
}
