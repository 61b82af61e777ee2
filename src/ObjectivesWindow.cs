/*
 * Keeps one lazily created window that renders the current objectives as a single TextMeshPro
 * rich-text string. FormatText reads ObjectivesManager's main and optional lists. It keeps entries
 * that are neither hidden nor completed-and-outdated, adds their matching children indented, and
 * puts a header only on a section with at least one entry. Show and Hide just toggle the menu,
 * leaving the window open and the label reference in place.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObjectivesWindow : UIWindow
{
    static ObjectivesWindow _instance;

    GameObject menuRoot;
    TextMeshProUGUI textLabel;

    string whiteHexColorFull = "#FFFFFFFF";

    ObjectivesWindow()
    {
        Open();
    }

    /// <summary>
    /// The first access constructs the window, which opens it at once.
    /// </summary>
    public static ObjectivesWindow Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ObjectivesWindow();
            }

            return _instance;
        }
    }

    public override void Open()
    {
        base.Open();
        menuRoot = UIManager.Instance.ActivateMenu("ObjectivesWindow", true);
        // Transform.Find with a plain name searches only direct children, so the label must sit
        // directly under the menu root.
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

    public void FormatText()
    {
        // Without a manager the method returns early, and the label keeps its previous text.
        if (ObjectivesManager.Instance==null)
        {
            return;
        }

        string objectivesText = string.Empty;

        bool mainObjectivesAvailable = false;

        foreach (Objective o in ObjectivesManager.Instance.aMainObjectives)
        {
            // Top-level entries are also filtered by type. Children are checked only for state and
            // visibility and are not null-checked.
            if (o != null && o.eObjectiveType == EObjectiveType.EOT_Objective && 
                o.eObjectiveState != ObjectiveState.Hidden && !o.CompletedAndOutdated)
            {
                mainObjectivesAvailable = true;
                AddObjectiveLineToContent(o, ref objectivesText, false);

                foreach (Objective sb in o.aChildObjectives)
                {
                    if (sb.eObjectiveState!=ObjectiveState.Hidden && !sb.CompletedAndOutdated)
                    {
                        AddObjectiveLineToContent(sb, ref objectivesText, true);
                    }
                }
            }
        }

        // Deal with the headers
        if (mainObjectivesAvailable)
        {
            // Joining "<" with the field gives a "<#FFFFFFFF>" colour tag, which the "</color>"
            // that follows closes.
            objectivesText = "<size=125%><" + whiteHexColorFull + ">- Main objectives</color></size>" +
                "<line-height=1.5em>\n</line-height>" +
                objectivesText;
        }

        // Optional Objectives
        bool optionalObjectivesAvailable = false;
        string optionalObjectivesText = string.Empty;

        foreach (Objective o in ObjectivesManager.Instance.aOptionalObjectives)
        {
            if (o != null && o.eObjectiveType == EObjectiveType.EOT_OptionalObjective && 
                o.eObjectiveState != ObjectiveState.Hidden && !o.CompletedAndOutdated)
            {
                AddObjectiveLineToContent(o, ref optionalObjectivesText, false);
                optionalObjectivesAvailable = true;

                foreach (Objective sb in o.aChildObjectives)
                {
                    if (sb.eObjectiveState!=ObjectiveState.Hidden && !sb.CompletedAndOutdated)
                    {
                        AddObjectiveLineToContent(sb, ref optionalObjectivesText, true);
                    }
                }
            }
        }
        if (optionalObjectivesAvailable)
        {
            // The short leading line spaces the bonus header away from whatever comes before it.
            optionalObjectivesText = "<line-height=0.6em>\n</line-height> - <size=125%><" + whiteHexColorFull + ">Bonus Objectives</color></size>" +
                "<line-height=1.5em>\n</line-height>" +
                optionalObjectivesText;
        }

        textLabel.text = objectivesText + optionalObjectivesText;
    }

    void AddObjectiveLineToContent(Objective o, ref string content, bool isSubObjective) 
    {
        string hexColorToUse = whiteHexColorFull;
        // Completed entries get the "on" checkbox sprite and strikethrough, while every other
        // state gets the "off" sprite and plain text.
        string checkBoxSprite = o.eObjectiveState == ObjectiveState.Completed ? "checkbox2_on" : "checkbox2_off";
        string completedTagOpen = o.eObjectiveState == ObjectiveState.Completed ? "<s>" : string.Empty; // Strike through
        string completedTagClose = o.eObjectiveState == ObjectiveState.Completed ? "</s>" : string.Empty; // Strike through

        // Sub-objectives sit further right with smaller text. For example, a completed child
        // becomes <pos=35><size=88%><sprite name=checkbox2_on></size>
        // <size=80%><s><#FFFFFFFF>text</color></s></size> followed by a newline.
        string posTag = !isSubObjective ? "<pos=20>" : "<pos=35>";
        string fontSizeTagCheckBox = !isSubObjective ? "<size=110%>" : "<size=88%>";
        string fontSizeTagText = !isSubObjective ? "<size=100%>" : "<size=80%>";

        // Main objectives are at x 20
        // Sub objectives are at x 35
        content += posTag+fontSizeTagCheckBox+"<sprite name=" + checkBoxSprite + "></size> "+fontSizeTagText+ completedTagOpen +
            "<" + hexColorToUse + ">" + o.formattedText + "</color>" + completedTagClose + "</size>" + "\n";
        // Add the sprite and the newline
    }
}
