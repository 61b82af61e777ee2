/*
 * Downloads a plain-text notice from url when the panel starts, writes it into InfoText and shows
 * the panel's four child objects, hiding them on a network or HTTP error or an empty body. Text
 * inside square brackets becomes a web link that the Panel button opens in the Steam overlay.
 * Start must run first, because it caches _infoText, which the coroutine writes to after the
 * request completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MainMenuNotificationPanel : MonoBehaviour
{
    public static MainMenuNotificationPanel Instance;
    private TextMeshProUGUI _infoText;

    public string url = "www.notice.example/message.txt";

    private void Start()
    {
        Instance = this;
        SetActive(true);
        _infoText = transform.Find("InfoText").GetComponent<TextMeshProUGUI>();
        SetNotificationText();
    }

    private IEnumerator GetText()
    {
        var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            SetActive(false);
        }
        else
        {
            if (www.downloadHandler.text == string.Empty)
            {
                SetActive(false);
                yield break;
            }
            string value = www.downloadHandler.text;
            string textValue = string.Empty;
            string WebLink = string.Empty;
            SetActive(true);

            // parse text
            if (value.Contains("["))
            {
                // Each bracket character is dropped, and the characters between brackets go to
                // both strings. For example, "Read [page] now" gives textValue "Read page now" and
                // WebLink "page". Several bracket pairs are joined into one WebLink.
                bool webLinkTime = false;
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == '[')
                    {
                        webLinkTime = true;
                        continue;
                    }
                    else if (value[i] == ']')
                    {
                        webLinkTime = false;
                        continue;
                    }
                    if (webLinkTime) WebLink += value[i];
                    textValue += value[i];
                }

                Button panelButton = UIManager.Instance.FindButton(transform, "Panel");
                // Clearing the listeners first keeps repeated SetNotificationText calls from
                // stacking up overlay handlers.
                panelButton.onClick.RemoveAllListeners();
                panelButton.onClick.AddListener(() => { SteamFriends.ActivateGameOverlayToWebPage(WebLink); });
            }
            else
            {
                Button panelButton = UIManager.Instance.FindButton(transform, "Panel");
                panelButton.onClick.RemoveAllListeners();
                // With no link, Panel is hidden again, even though SetActive(true) showed it
                // above.
                transform.Find("Panel").gameObject.SetActive(false);
                textValue = value;
            }
            _infoText.text = textValue;
        }
    }

    public void SetNotificationText()
    {
        StartCoroutine(GetText());
    }

    /// <summary>
    /// Each named child must exist, or Find returns null and this throws.
    /// </summary>
    private void SetActive(bool isActive)
    {
        transform.Find("Panel").gameObject.SetActive(isActive);
        transform.Find("InfoText").gameObject.SetActive(isActive);
        transform.Find("BackgroundPanel").gameObject.SetActive(isActive);
        transform.Find("NotificationText").gameObject.SetActive(isActive);
    }
}
