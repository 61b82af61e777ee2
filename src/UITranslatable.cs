/*
 * Sets a Text or TextMeshProUGUI on the same object to the localized string for languageID,
 * optionally uppercased. This happens on enable after the first second of runtime and whenever the
 * application regains focus.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITranslatable : MonoBehaviour
{
	private Text text;

	private TextMeshProUGUI textMeshPro;

	public string languageID = "Empty";

	private void OnEnable()
	{
		if (Time.realtimeSinceStartup > 1f)
		{
			UpdateText(Data.UISettings.AllInterfaceInUppercase);
		}
	}

	private IEnumerator DelayedUpdateText()
	{
		yield return null;
		UpdateText(Data.UISettings.AllInterfaceInUppercase);
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
		{
			UpdateText(Data.UISettings.AllInterfaceInUppercase);
		}
	}

	public void UpdateText(bool uppercase)
	{
		if (base.gameObject.activeInHierarchy && text == null || textMeshPro == null)
		{
			text = base.gameObject.GetComponent<Text>();
			textMeshPro = base.gameObject.GetComponent<TextMeshProUGUI>();
		}
		if ((text != null || textMeshPro != null) && Language.settings != null)
		{
			string text = Language.Get(languageID);
			if (uppercase)
			{
				text = text.ToUpper();
			}
			// A legacy Text component takes priority; the TextMeshPro component is written only
			// when no Text exists.
			if (this.text != null)
			{
				this.text.text = text;
			}
			else
			{
				textMeshPro.text = text;
			}
		}
	}
}
