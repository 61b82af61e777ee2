// Stand-in for Rewired (input system): actions, input behaviors, map categories and layouts.

using System.Globalization;
using System.Xml.Linq;

namespace Rewired
{
	public class InputAction
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public string positiveDescriptiveName { get; internal set; }
		public string negativeDescriptiveName { get; internal set; }
		public InputActionType type { get; internal set; }
		public int categoryId { get; internal set; }
		public int behaviorId { get; internal set; }
		public bool userAssignable { get; internal set; }
	}

	public class InputMapCategory
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public bool userAssignable { get; internal set; }
	}

	public class InputLayout
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
	}

	/// <summary>
	/// Per-player input settings. Each player holds its own copies, which save to and load from XML.
	/// </summary>
	public class InputBehavior
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public float mouseXYAxisSensitivity { get; set; } = 1f;
		public float buttonDeadZone { get; set; }
		public float buttonDoubleClickSpeed { get; set; } = 0.3f;

		public string ToXmlString()
		{
			XElement e = new XElement("InputBehavior",
				new XAttribute("id", id),
				new XAttribute("name", name ?? string.Empty),
				new XAttribute("mouseXYAxisSensitivity", mouseXYAxisSensitivity.ToString(CultureInfo.InvariantCulture)),
				new XAttribute("buttonDeadZone", buttonDeadZone.ToString(CultureInfo.InvariantCulture)),
				new XAttribute("buttonDoubleClickSpeed", buttonDoubleClickSpeed.ToString(CultureInfo.InvariantCulture)));
			return e.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Reads the values written by ToXmlString. Returns false (and changes nothing) when the text
		/// is not an InputBehavior element for this behavior's id.
		/// </summary>
		public bool ImportXmlString(string xmlString)
		{
			if (string.IsNullOrEmpty(xmlString))
			{
				return false;
			}
			XElement e;
			try
			{
				e = XElement.Parse(xmlString);
			}
			catch (System.Xml.XmlException)
			{
				return false;
			}
			if (e.Name.LocalName != "InputBehavior" || (int?)e.Attribute("id") != id)
			{
				return false;
			}
			mouseXYAxisSensitivity = ReadFloat(e, "mouseXYAxisSensitivity", mouseXYAxisSensitivity);
			buttonDeadZone = ReadFloat(e, "buttonDeadZone", buttonDeadZone);
			buttonDoubleClickSpeed = ReadFloat(e, "buttonDoubleClickSpeed", buttonDoubleClickSpeed);
			return true;
		}

		private static float ReadFloat(XElement e, string attribute, float fallback)
		{
			XAttribute a = e.Attribute(attribute);
			float value;
			if (a != null && float.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return fallback;
		}
	}
}
