/*
 * A single on-screen alert line that fills in its localised text, picks its colour and counts its
 * own age each frame. AlertManager moves it and reads that age to fade and expire it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertMessage : MonoBehaviour
{
    public AlertManager.AlertType AlertType { get; private set; }
    public bool CanHaveMultipleInstances;
    public float startTime = 0;
    public float DelayTime;

    public Color warningColor;
    public Color defaultColor;

    public TextMeshProUGUI text;
    private RectTransform rectTransform;
    /// <summary>
    /// Shared by all instances; found once by name and then reused.
    /// </summary>
    private static Transform parent = null;

    private void Awake()
    {
        // If the group is missing, the parent stays null, the message is left at the scene root
        // and the next instance searches again.
        if (parent == null)
        {
            GameObject alertGroupGO = GameObject.Find("AlertMessageGroup");
            if (alertGroupGO)
            {
                parent = alertGroupGO.transform;
            }
            else
            {
                Debug.LogWarning("AlertMessage: Did not find alertGroupGO");
            }
        }

        transform.SetParent(parent);
    }

    // Update is called once per frame
    void Update()
    {
        // Adds scaled frame time, so this holds the seconds since the message appeared rather than
        // a start time.
        startTime += Time.deltaTime;
    }

    public void Init(string message, AlertMessageData.ColorType colorType, AlertManager.AlertType alertType, bool canHaveMultipleInstances = true, float delayTime = 0, string playerName = "", string extraMessage = "")
    {
        this.DelayTime = delayTime;
        this.AlertType = alertType;
        this.CanHaveMultipleInstances = canHaveMultipleInstances;
        // Cached here rather than in Awake, so UpdatePosition works only after Init.
        rectTransform = GetComponent<RectTransform>();
        string processedMessage = message;
        // For example, "[Player] upgraded" with playerName "Blue" becomes "Blue upgraded"; a text
        // without the tag is left unchanged.
        string playerNameTag = "[Player]";
        if (processedMessage.Contains(playerNameTag))
        {
            processedMessage = processedMessage.Replace(playerNameTag, playerName);
        }
        string extraMesageTag = "[Extra]";
        if (processedMessage.Contains(extraMesageTag))
        {
            processedMessage = processedMessage.Replace(extraMesageTag, extraMessage);
        }
        text.text = processedMessage;
        transform.localScale = Vector3.one;
        // Every type other than Warning uses defaultColor.
        if (colorType == AlertMessageData.ColorType.Warning)
        {
            text.color = warningColor;
        }
        else
        {
            text.color = defaultColor;
        }
    }

    public void UpdatePosition(Vector2 newPosition)
    {
        rectTransform.anchoredPosition = newPosition;
    }
}
