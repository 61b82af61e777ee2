using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tooltip window whose height is estimated from character count rather than measured text layout.
/// </summary>
public class InfoTextPanel : UIWindow
{
	public static Transform AnchorPoint;

    private bool bIsOpen = false;
    private Transform windowRoot;
    private RectTransform _rectTransform;
    private TextMeshProUGUI textMesh;
    private string _message = null;
    private bool _isWindowActive = false;
    private float _fontHeight = 13.4f;
    private float _marge = 3f;
    private int _charsPerLine = 41;

    public bool IsOpen
    {
        get { return bIsOpen; }
        private set { bIsOpen = value; }
    }

    public InfoTextPanel()
    {
        Open();
    }

	/// <summary>
	/// Get the gameobjects and components for the anchorpoint and the InfoBox
	/// </summary>
    public override void Open()
    {
        // UIWindow.Open runs from the constructor, so every new instance looks up the window
        // objects again.
        IsOpen = true;
        
        base.Open();        
        // Shorter assumed line lengths for these languages make the height estimate count more
        // wrapped lines.
        if ((Language.CurrentLanguage() == LanguageCode.RU) || (Language.CurrentLanguage() == LanguageCode.BG))
        {
            _charsPerLine = 20;
        }
        else if(Language.CurrentLanguage() == LanguageCode.DE)
        {
            _charsPerLine = 17;
        }

        windowRoot = UIManager.Instance.ActivateMenu("PlayerUI", true).transform.Find("BottomUIPanel").Find("BottomTooltipInfoBox");
        AnchorPoint = UIManager.Instance.ActivateMenu("PlayerUI", true).transform.Find("BottomUIPanel").Find("AnchorPoint");
        textMesh = UIManager.Instance.FindTextMeshProUGUI(windowRoot, "ItemInfo");
        _rectTransform = windowRoot.GetComponent<RectTransform>();
    }

    private void SetWindowActive(bool active)
    {
        if (_isWindowActive == active)
            return;
        _isWindowActive = active;
        windowRoot.gameObject.SetActive(_isWindowActive);
    }

	/// <summary>
	/// If main menu stick to it where main menu located
	/// </summary>
	/// <param name="message"></param>
	/// <param name="isMainMenu"></param>
    public void UpdateText(string message, bool isMainMenu, bool isPickFaction)
    {
        _message = message;

        if (isPickFaction)
        {
            // Menu tooltips write to Frame/Text under their own root, not to the cached textMesh.
            windowRoot.Find("Frame").Find("Text").GetComponent<TextMeshProUGUI>().text = message;
        }
        else if(isMainMenu)
        {
            windowRoot.Find("Frame").Find("Text").GetComponent<TextMeshProUGUI>().text = message;
        }
        else
        {
            textMesh.text = message;
        }
        
        UpdateContent();
    }

    public float GetHeight()
    {
        return _rectTransform.GetHeight();
    }

    public float GetWidth()
    {
        return _rectTransform.GetWidth();
    }

	//if tooltip is located in mainmenu like start game or stat tooltip etc.
	public void SetUpMainMenuToolTip()
	{
		windowRoot = UIManager.Instance.FindWindowRoot("InfoTextPanel");
		_rectTransform = windowRoot.Find("Frame").GetComponent<RectTransform>();
		UIManager.Instance.ActivateMenu("PlayerUI", false);
	}

    public void SetUpPickFactionToolTip()
    {
        windowRoot = UIManager.Instance.FindWindowRoot("InfoTextPanel_Menu");
        _rectTransform = windowRoot.Find("Frame").GetComponent<RectTransform>();
        UIManager.Instance.ActivateMenu("PlayerUI", false);
    }

    /// <summary>
    /// Makes sure that panel doesn't go off screen
    /// </summary>
    /// <param name="position"></param>
    public void SetPosition(Vector3 position)
    {
        _rectTransform.SetPositionAndRotation(position, new Quaternion(0,0,0,0));
        Rect newPosition = RectTransformToScreenSpace(_rectTransform);
        Vector2 positionCheck = newPosition.position;
        // If the panel's screen top plus its height and 3 px margin reaches the screen height, it
        // snaps to anchored y 0.
        if (Mathf.Abs(positionCheck.y) + (GetHeight() + _marge) >= UnityEngine.Screen.height)
        {
            _rectTransform.anchoredPosition = new Vector3(_rectTransform.anchoredPosition.x, 0);
        }
    }

    /// <summary>
    /// If RectTransform.position doesn't work with two panels you rather want to use our rect as a Rect object, hence the
    /// conversion math.
    /// </summary>
    /// <param name="transform"></param>
    /// <returns></returns>
    public Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        // Screen-space y is flipped from the top edge, following Screen.height minus position.
        return new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
    }

    /// <summary>
    /// Ressets the position so it is in line with the BottomTooltipInfoBox in our layout if no tooltips are open
    /// </summary>
    public void ResetPosition()
    {
        _rectTransform.SetPositionAndRotation(AnchorPoint.position, new Quaternion(0, 0, 0, 0));
    }

    public override void Close()
    {
        IsOpen = false;
        windowRoot.gameObject.SetActive(false);
        base.Close();
    }

    public void UpdateContent()
    {        
        // Empty or null text hides the window instead of sizing it to zero.
        if (_message == null || _message == string.Empty)
        {
            SetWindowActive(false);
            return;
        }

        SetWindowActive(true);

        _rectTransform.SetHeight(GetHeightByLines());
        
        base.Update();
    }

    /// <summary>
    /// Calculates the height with the subtracted string by how many lines there are in the textMesh.
    /// </summary>
    /// <returns></returns>
    public int GetHeightByLines()
    {
        // Tags are stripped so only visible characters count toward line length.
        string cleanString = GetCleanString(_message);

        if (string.IsNullOrEmpty(cleanString))
            return 0;

        int count = 0;
        string[] arrayString = cleanString.Split('\n');

        // Loop through all the new lines.
        foreach (string newStringLines in arrayString)
        {            
            //if the string is longer than the margin, count every line it wraps into
            if(newStringLines.Length > _charsPerLine)
            {
                // Wrapped lines are rounded up: 90 characters at 41 per line gives 3 lines.
                count += Mathf.CeilToInt((float)newStringLines.Length / _charsPerLine);
            }
            else
            {
                count++;
            }
        }
        
        //hack : there seems to be some issue with lines fitting to a certain amount in the textbox, so one extra line is added for this language
        if(Language.CurrentLanguage() == LanguageCode.DE)
        {
            count++;
        }

        // Example: 3 lines with spacing 0 gives 3 * 13.4 = 40.2, truncated to 40.
        return (int)(count * _fontHeight + (count * textMesh.lineSpacing));
    }

    /// <summary>
    /// Change the string so we can be able to use length!
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private string GetCleanString(string message)
    {
        // Without UI settings the message counts as empty, so the height becomes 0 and the window
        // stays as it was.
        if(Data.UISettings != null && !string.IsNullOrEmpty(message))
        {
            message = message.Replace("<color=#" + Data.UISettings.skillInfoOrangeColorHex + ">", string.Empty);
            message = message.Replace("<color=#" + Data.UISettings.skillInfoRedColorHex + ">", string.Empty);
            message = message.Replace("<color=#" + Data.UISettings.skillInfoYellowColorHex + ">", string.Empty);
            message = message.Replace("<color=#" + Data.UISettings.skillInfoGreenColorHex + ">", string.Empty);
            message = message.Replace("<color=#" + Data.UISettings.skillInfoBrownColorHex + ">", string.Empty);
            message = message.Replace("</color>", string.Empty);
            // A sprite tag plus four spaces is counted as a single character.
            message = message.Replace("<sprite=0>    ", " ");
            message = message.Replace("<sprite=1>    ", " ");
            message = message.Replace("<sprite=2>    ", " ");
            message = message.Replace("<sprite=3>    ", " ");
            message = message.Replace("<sprite=4>    ", " ");
        }
        else
        {
            message = string.Empty;
        }
        return message;
    }    
}
