/*
 * Provides one asset of UI values: icon and portrait lookups, the font, the uppercase switch,
 * health, energy and resource bar colours, button label styles per state, damage label motion and
 * colours, hex colours for skill info text, skill button tints and message fade times.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "UISettings", menuName = "Data/UI Settings", order = 1)]
public class UISettings : ScriptableObject
{
	[Header("Iconography")]
	public TextIcon[] texticons;

	[Header("Dialogs")]
	public Portrait[] portraits;

	public TMP_FontAsset fontAsset;
	[Header("General")]
	public bool AllInterfaceInUppercase = true;


	[Header("Floating bar settings")]
	public HPColourSettings AlliedHPBarSettings = new HPColourSettings { HPBackgroundColor = Color.black, HPColor = Color.green, HPShieldColor = Color.white };
	public HPColourSettings EnemyHPBarSettings = new HPColourSettings { HPBackgroundColor = Color.black, HPColor = Color.red, HPShieldColor = Color.white };
	public HPColourSettings NeutralHPBarSettings = new HPColourSettings { HPBackgroundColor = Color.black, HPColor = Color.cyan, HPShieldColor = Color.white };
	public Color energyBarColor = Color.blue;
	public Color energyBarBackgroundColor = Color.white;
	public Color resourceBarColor = Color.yellow;
	public Color resourceBarBackgroundColor = Color.white;

	[Header("Button Style")]
	public Color labelNormalColor = Color.white;
	public Color labelHoveredColor = Color.white;
	public Color labelPressedColor = Color.white;
	public Color labelDisabledColor = Color.white;
	public Color labelActiveColor = Color.white;

	public Color labelOutlineNormalColor = Color.white;
	public Color labelOutlineHoveredColor = Color.white;
	public Color labelOutlinePressedColor = Color.white;
	public Color labelOutlineDisabledColor = Color.white;
	public Color labelOutlineActiveColor = Color.white;

	public Vector2 labelOutlineNormalSize = Vector2.one;
	public Vector2 labelOutlineHoveredSize = Vector2.one;
	public Vector2 labelOutlinePressedSize = Vector2.one;
	public Vector2 labelOutlineDisabledSize = Vector2.one;
	public Vector2 labelOutlineActiveSize = Vector2.one;

	[Header("Damage Labels")]
	public float damageLabelLifeTime = 0.5f;
	public float damageLabelTranslationSpeed = 10;
	/// <summary>
	/// Damage labels move along this direction at the translation speed for their lifetime.
	/// </summary>
	public Vector3 damageLabelTranslationDirection = Vector3.up;
	public Color damageLabelColor = Color.white;
	public Color damageLabelOutlineColor = Color.white;
	public Color healingLabelColor = Color.white;
	public Color healingLabelOutlineColor = Color.white;
	public Color critDamageLabelColor = Color.white;
	public Color critDamageLabelOutlineColor = Color.white;

	[Header("Skill info panels")]
	public string skillInfoRedColorHex = "9D1616FF";
	public string skillInfoWhiteColorHex = "FFFFFFFF";
	public string skillInfoLightBlueHex = "92A2C6FF";
	public string skillInfoBlueColorHex = "708ED0FF";
	public string skillInfoBrownColorHex = "D5BD80FF";
	public string skillInfoGreenColorHex = "8AE311FF";
	public string skillInfoYellowColorHex = "FFCF90FF";
	public string skillInfoOrangeColorHex = "D88517FF";

	[Header("Bottom Player Skill Buttons")]
	public Color bottomSkillReadyPulseColor = new Color(1.0f, 0.92941177f, 0.0f, 1.0f);
	public Color bottomSkillCooldownColor = new Color(1.0f, 0.52156866f, 0.52156866f, 1.0f);
	public Color bottomSkillDisabledColor = new Color(0.49803922f, 0.49803922f, 0.49803922f, 1.0f);

	public float messageFadeInTime = 0.2f;
	public float messageFadeOutTime = 0.2f;

	/// <summary>
	/// Serializable, so that arrays of these structs can be edited in the inspector.
	/// </summary>
	[System.Serializable]
	public struct Portrait
	{
		public SpeakerType speaker;
		public Sprite image;
	}

	[System.Serializable]
	public struct TextIcon
	{
		public string code;
		public Sprite image;
	}

	[System.Serializable]
	public struct HPColourSettings
	{
		public Color HPColor;
		public Color HPShieldColor;
		public Color HPBackgroundColor;
	}
}
