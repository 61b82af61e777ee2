/*
 * Builds two GUI styles on demand, a red one and a black one, each copied from the skin's box
 * style and given a 2x2 single-color texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceBar : MonoBehaviour
{
	GUIStyle resourceStyle;
	GUIStyle backStyle;
	public ResourceBar()
	{
	}

	void Awake()
	{
	}

	/// <summary>
	/// Creates each style only while its field is null, so repeated calls reuse the existing
	/// styles.
	/// </summary>
	void InitStyles()
	{
		if (resourceStyle == null)
		{
			resourceStyle = new GUIStyle(GUI.skin.box);
			resourceStyle.normal.background = MakeTex(2, 2, new Color(1f, 0f, 0f, 1f));
		}
		
		if (backStyle == null)
		{
			backStyle = new GUIStyle(GUI.skin.box);
			backStyle.normal.background = MakeTex(2, 2, new Color(0f, 0f, 0f, 1f));
		}
	}

	/// <summary>
	/// Fills a width*height array with one color and uploads it; without Apply the texture would
	/// not show the new pixels.
	/// </summary>
	Texture2D MakeTex(int width, int height, Color col)
	{
		Color[] pix = new Color[width * height];
		for (int i = 0; i < pix.Length; ++i)
		{
			pix[i] = col; 
		}
		 
		Texture2D result = new Texture2D(width, height);
		result.SetPixels(pix);
		result.Apply();
		return result;
	}
}
