/*
 * Renders the manager's main objectives as text in a TextMeshPro label. Instance creates the
 * window on first access, and its constructor opens it. Open finds the manager, activates the
 * ObjectivesWindow menu and caches its label. FormatText, called by the manager every frame,
 * rebuilds the text and writes it only when it differs.
 */
using UnityEngine;
using TMPro;
using System.Text;

public class CampaignObjectiveWindow : UIWindow
{
    private static CampaignObjectiveWindow _instance;

    private CampaignObjectiveManager manager;
    private GameObject menuRoot;
    private TextMeshProUGUI textLabel;
    private string whiteHexColorFull = "#FFFFFFFF";

    private CampaignObjectiveWindow()
    {
        Open();
    }

    public static CampaignObjectiveWindow Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new CampaignObjectiveWindow();
            }

            return _instance;
        }
    }

    public override void Open()
    {
        base.Open();
        manager = Object.FindObjectOfType<CampaignObjectiveManager>();
        menuRoot = UIManager.Instance.ActivateMenu("ObjectivesWindow", true);
        // Expects a child named TextMeshPro under the menu root. FormatText writes to this label.
        textLabel = menuRoot.transform.Find("TextMeshPro").GetComponent<TextMeshProUGUI>();
    }

    public override void Close()
    {
        base.Close();
    }
    
    public void Hide()
    {
        UIManager.Instance.ActivateMenu("ObjectivesWindow", false);
    }

    public void Show()
    {
        UIManager.Instance.ActivateMenu("ObjectivesWindow", true);
    }

    /// <summary>
    /// Reused across frames. Setting Length to 0 empties it without a new allocation.
    /// </summary>
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    public void FormatText()
    {
        if (manager == null)
        {
            base.Open();
            return;
        }

        // Stays false when no main objective has an item beyond inactive. The label then gets
        // empty text and no heading.
        bool hasVisibleObjective = false;
        sb.Length = 0;

        foreach (var objective in manager.GetMainCampaignObjectives())
        {
            if(objective != null)
            {
                foreach (CampaignObjectiveItem item in objective.CampaignObjectiveItemsList)
                {
                    if (item.CurrentObjectiveState != CampaignObjectiveItem.ObjectiveState.OS_Inactive)
                    {
                        hasVisibleObjective = true;
                        sb.Append("<" + whiteHexColorFull + ">"
                            + objective.FormatTextAndIcons(string.Empty)
                            + "</color>" + '\n');
                        // One line per objective, however many of its items are visible.
                        break;
                    }
                }
            }
        }

        string text = sb.ToString();
        if(hasVisibleObjective)
        {
            sb.Length = 0;
            // Puts the localized OBJECTIVES heading in front of the objective lines.
            sb.Append("<size=100%><").Append(whiteHexColorFull).Append(">")
                .Append(Language.Get("OBJECTIVES"))
                .Append("</color></size>\n</line-height>")
                .Append(text);

            text = sb.ToString();
        }



        // Assigning only on change leaves the label untouched on frames where nothing moved.
        if (!textLabel.text.Equals(text))
        {
            textLabel.text = text;
        }
    }

    private void AddObjectiveLineToContent(CampaignObjective o, ref string content, bool isSubObjective)
    {
        content += "<" + whiteHexColorFull + ">"
            + o.FormatTextAndIcons(string.Empty)
            + "</color>" + '\n';
    }
}
