using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Lazy singleton that is not a UIWindow. The first access to Instance activates the menu, which
/// makes it visible.
/// </summary>
public class NotificationWindow
{
	private static NotificationWindow _instance;

	GameObject menuRoot;
	Transform textOutputArea;

	/// <summary>
	/// Indexed by (int)MessageType, so the entries must stay in the same order as the enum.
	/// </summary>
	string[] hexColors = new string[] 
	{
		"FFFFFFFF", // Normal White
		"CE4141FF", // Warning red
	};

	string speakerHexColor = "E2BC1AFF";

	public enum MessageType
	{
		Normal,
		Warning
	}

	List<GameObject> cacheMessages = new List<GameObject>();

	NotificationWindow()
	{
		menuRoot = UIManager.Instance.ActivateMenu("NotificationWindow", true);
		textOutputArea = menuRoot.transform.FindDeepChild("TextOutputArea").transform; // The content area for generated text
	}

	public static NotificationWindow Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new NotificationWindow();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Every message fades after 8 seconds at speed 1, replacing the 120 second default in
	/// AddNewLine.
	/// </summary>
	public void AddMessage(string message, MessageType messageType, string speakerName = "")
	{
		Show();
		AddNewLine(message, speakerName, hexColors[(int)messageType], true, 8.0f, 1.0f);		
	}

	public void Hide()
    {
        UIManager.Instance.ActivateMenu("NotificationWindow", false);
    }

	public void Show()
	{
		UIManager.Instance.ActivateMenu("NotificationWindow", true);
	}

	public void ClearAndHide()
	{
		// Clean up the cache, any remaining messages
		foreach (GameObject message in cacheMessages)
		{
			// The cache holds every line ever added, including ones that ChatLine has already
			// faded out.
			GameObject.Destroy(message);
		}    
		cacheMessages.Clear();
		Hide();    
	}

	void AddNewLine(string message, string speakerName, string colorHex, bool fade = true, float lifeTime = 120.0f, float speed = 1.0f)
	{
		// Create a new Text UI in the area of our text
		GameObject tempGameObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/MatchSearchOutputLine")) as GameObject;

		// Set the text of this Text UI to be the same as the text we got from the textinput
		tempGameObject.GetComponent<TextMeshProUGUI>().text = FormatMessage(message, speakerName, colorHex);

		// Recalculate the layout of the new line
		tempGameObject.GetComponent<LayoutElement>().CalculateLayoutInputVertical();
		tempGameObject.GetComponent<LayoutElement>().CalculateLayoutInputHorizontal();

		if (fade)
		{
			tempGameObject.GetComponent<ChatLine>().FadeOutAndDestroy(lifeTime, speed);
		}

		// Give it the right parent / spawn
		tempGameObject.transform.SetParent(textOutputArea, false);

		cacheMessages.Add(tempGameObject);
	}

	string FormatMessage(string message, string speakerName, string hexColor)
	{
		// Example: message "Ready", speaker "Host", Normal type gives "<color=#E2BC1AFF>Host:
		// </color><color=#FFFFFFFF>Ready</color>". An empty speaker leaves out the prefix.
		string returnStr = "<color=#" + hexColor + ">" + message + "</color>";
		if (speakerName.Length > 0)
		{
			returnStr = "<color=#" + speakerHexColor + ">" + speakerName + ": </color>" + returnStr;
		}
		return returnStr;
	}
}
