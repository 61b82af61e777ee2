/*
 * Opens and positions a tooltip panel for the UI element it sits on. Pointer enter and the select
 * events record hover, and HoverEffect then creates an InfoTextPanel when the tooltip type and the
 * player's tooltip settings allow it and hands it the stored message. Update keeps the panel near
 * this element and closes it whenever the trigger is inactive or out of use. CloseInfoPanel drops
 * the panel, so each new hover builds a fresh one. The message comes from Init, either already
 * formatted or built from a coloured name and description.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InfoPanelTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
{
	/// <summary>
	/// The type decides whether a settings switch gates the tooltip (UI and game types) and which
	/// panel layout is used (main menu and pick faction types).
	/// </summary>
	public enum ToolTipType
	{
		TTT_UI_TOOL_TIP,
		TTT_GAME_TOOL_TIP,
		TTT_PERMANENT,			//for the UI we need a tooltip that doesn't open or close with the menu, but stays open until you click on it
		TTT_MAIN_MENU,
        TTT_PICK_FACTION,
    };
    
    public InfoTextPanel infoTextPanel;

    [HideInInspector]
    public bool IsInUse = true;

	protected string message;
	protected bool bHasMouseHover;
    protected bool bIsActive;

	public ToolTipType Type;
    [HideInInspector] public bool IsActionButton = false;
    public  bool ShouldAdjustRight = false;
    [HideInInspector] 
    public bool UpdatePosition = true;

    //used for build system button hover support
    public string InfoPanelTitle = string.Empty;
    public string InfoPanelBody = string.Empty;

    void Start()
    {
        // Title and body set in the inspector are language keys: with only a body the message is
        // the translated body alone, with both they are formatted as name and description.
        if (!string.IsNullOrEmpty(InfoPanelBody))
        {
            if(!string.IsNullOrEmpty(InfoPanelTitle))
            {
                Debug.Log("InfopanelAwake: " + InfoPanelTitle + "  +  " + InfoPanelBody);
                Init(Language.Get(InfoPanelTitle), Language.Get(InfoPanelBody), Type);
            }
            else
            {                
                Init(Language.Get(InfoPanelBody), Type);
            }
        }                           
    }

    public bool HasMouseHover()
    {
        return bHasMouseHover;
    }

	//used for unit panel buttons
    public void Init(string name, string description, ToolTipType type)
    {
        Init(FormatNameAndDescription(name, description), type);
    }

    public void Init(string formattedMessage, ToolTipType type)
    {
        message = formattedMessage;
        Type = type;
    }

    /// <summary>
    /// The new message is stored even when no panel is open, so the next hover shows it.
    /// </summary>
    public void UpdateText(string message)
    {
        this.message = message;
        if(infoTextPanel != null)
            infoTextPanel.UpdateText(message, this.Type == ToolTipType.TTT_MAIN_MENU, this.Type == ToolTipType.TTT_PICK_FACTION);
    }
    
    public void UpdateType(ToolTipType type)
    {
        this.Type = type;
    }

	public void OnSelect(BaseEventData eventData)
	{
		bHasMouseHover = true;
	}

	public void OnDeselect(BaseEventData eventData)
	{
		bHasMouseHover = false;
        CloseInfoPanel();
    }

	public void OnPointerEnter(PointerEventData eventData)
    {
		bHasMouseHover = true;
        // Hover is recorded before the IsInUse check, so the flag stays correct while the trigger
        // is out of use.
        if(IsInUse == false)
            return;
        HoverEffect();        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        bHasMouseHover = false;
        if (IsInUse == false)
            return;
        CloseInfoPanel();
    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        HoverEffect();
    }

    public void ForceOpenPopupPanel()
    {
        HoverEffect();
    }

	public void SetLocationOfMainMenuToolTip(Vector3 position)
	{
        if(infoTextPanel != null)
            infoTextPanel.SetPosition(position);
	}

    protected void Update()
    {
        // Pick faction tooltips are neither moved nor closed automatically here.
        if(Type == ToolTipType.TTT_PICK_FACTION)
        {
            return;
        }

        if (infoTextPanel != null)
        {            
            //if the infopanel shouldn't update (blocking action) (infoPanel information will come at the end of the receive event ANYWAY!)
            if (UpdatePosition && !IsActionButton) 
            {
                Vector3 position = transform.position;
                if (ShouldAdjustRight)
                    position.x += Screen.width / 6.7f;
                // y is kept between 0 and the screen height minus one and a half times the text
                // height from GetHeightByLines; x is kept within the screen width.
                position.y = Mathf.Clamp(position.y, 0, Screen.height - infoTextPanel.GetHeightByLines() * 1.5f);
                position.x = Mathf.Clamp(position.x, 0, Screen.width);

                Vector3 pos = transform.position;
                // For elements in the upper half of the screen the panel is never placed above the
                // mouse.
                if (pos.y > Screen.height / 2f)
                {
                    position.y = Mathf.Clamp(position.y, 0, Input.mousePosition.y);
                }

                infoTextPanel.SetPosition(position);
            }

            //if the infopanel should correctly blocking while reciving information from *Can you build here* string etc.
            if (IsActionButton)
            {
                // Action buttons have their panel put back on the anchor point every frame instead
                // of following the element.
                infoTextPanel.ResetPosition();
            }
           
            // This runs every frame, so clearing bIsActive or IsInUse closes an open panel on the
            // next Update.
            if(bIsActive == false || IsInUse == false)
                CloseInfoPanel();
        }
    }

	protected void HoverEffect()
	{
		// UI and game tooltips open only when their setting is on; permanent, main menu and pick
		// faction tooltips always open.
		if((Type == ToolTipType.TTT_UI_TOOL_TIP && SettingsSave.Instance.ShowUIToolTips) || 
           (SettingsSave.Instance.ShowGameToolTips && Type == ToolTipType.TTT_GAME_TOOL_TIP) ||            
           (Type == ToolTipType.TTT_PERMANENT || Type == ToolTipType.TTT_MAIN_MENU || Type == ToolTipType.TTT_PICK_FACTION))
        {
            bIsActive = true;
            // The InfoTextPanel constructor opens the panel, so the first hover after a close
            // builds and opens a new one.
            if (infoTextPanel == null)
				infoTextPanel = new InfoTextPanel();   
            
			if(Type == ToolTipType.TTT_MAIN_MENU)
			{
				infoTextPanel.SetUpMainMenuToolTip();
			}
            if (Type == ToolTipType.TTT_PICK_FACTION)
            {
                infoTextPanel.SetUpPickFactionToolTip();
            }

            infoTextPanel.UpdateText(message, this.Type == ToolTipType.TTT_MAIN_MENU, this.Type == ToolTipType.TTT_PICK_FACTION);
        }        
	}

    protected void OnDisable()
    {
        CloseInfoPanel();
    }

    protected void OnDestroy()
    {
        CloseInfoPanel();
    }

    public void CloseInfoPanel()
    {
        if (infoTextPanel != null)
        {
            // bIsActive is cleared only when a panel existed, and the reference is dropped so
            // HoverEffect creates a fresh panel next time.
            bIsActive = false;
            infoTextPanel.Close();
            infoTextPanel = null;
        }
    }

    public void SetActive(bool active)
    {
        // Only a change does anything; turning active while the pointer or selection is on the
        // element reopens the panel at once.
        if (active != bIsActive)
        {
            bIsActive = active;
            if (bIsActive == true && bHasMouseHover)
            {
                HoverEffect();
            }
        }
    }

    protected string FormatNameAndDescription(string name, string description)
    {
        // Utility.sb is a shared builder and is emptied first. The result is
        // "<color=#X>name</color>\n<color=#Y>description</color>", with X and Y the orange and
        // yellow hexes from Data.UISettings, and InfoTextPanel.GetCleanString strips these tags
        // again when it counts lines.
        Utility.sb.Length = 0;
        Utility.sb.Append("<color=#").Append(Data.UISettings.skillInfoOrangeColorHex).Append(">").Append(name).Append("</color>\n");
        Utility.sb.Append("<color=#").Append(Data.UISettings.skillInfoYellowColorHex).Append(">").Append(description).Append("</color>");
        return Utility.sb.ToString();
    }
}
