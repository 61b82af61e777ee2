/*
 * Sets up the spectator panel's background art and resource tooltips. Init picks a background
 * sprite that matches the player count and gives each resource header a permanent tooltip built
 * from localized text. SpectatorUI calls Init once, passing the number of game players.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpectatorUIWindowDetails : MonoBehaviour
{
    public Sprite PlayerSprite2;
    public Sprite PlayerSprite3;
    public Sprite PlayerSprite4;
    public Sprite PlayerSprite5;
    public Sprite PlayerSprite6;

    public InfoPanelTrigger FoodInfoPanel;
    public InfoPanelTrigger CystalInfoPanel;
    public InfoPanelTrigger PopulationInfoPanel;
    public InfoPanelTrigger WorkersInfoPanel;
    public InfoPanelTrigger ZombiesInfoPanel;
    public InfoPanelTrigger PowerInfoPanel;

    public void Init(int players)
    {
        // Counts 2 through 6 each have their own sprite; any other count, such as 1 or 7, falls
        // back to the two-player sprite.
        switch(players)
        {
            case 2:
                GetComponent<Image>().sprite = PlayerSprite2;
                break;
            case 3:
                GetComponent<Image>().sprite = PlayerSprite3;
                break;
            case 4:
                GetComponent<Image>().sprite = PlayerSprite4;
                break;
            case 5:
                GetComponent<Image>().sprite = PlayerSprite5;
                break;
            case 6:
                GetComponent<Image>().sprite = PlayerSprite6;
                break;
            default:
                GetComponent<Image>().sprite = PlayerSprite2;
                break;
        }

        // Permanent tooltips here get one localized text each, unlike the name and description
        // pair used on production rows.
        FoodInfoPanel.Init(Language.Get("FOOD_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
        CystalInfoPanel.Init(Language.Get("CRYSTAL_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
        PopulationInfoPanel.Init(Language.Get("POPULATION_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
        WorkersInfoPanel.Init(Language.Get("POPULATION_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
        ZombiesInfoPanel.Init(Language.Get("ZOMBIE_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
        PowerInfoPanel.Init(Language.Get("POWER_INFO"), InfoPanelTrigger.ToolTipType.TTT_PERMANENT);
    }
}
