/*
 * Reads the active Windows keyboard layout identifier through user32 and maps it, via a fixed
 * table, to a layout name and a Qwerty, Azerty or Dvorak type. Each lookup queries the OS afresh
 * and scans the table linearly, and codes not in the table give an empty name and Qwerty.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class KeyboardLayout
{
	[DllImport("user32.dll")]
	private static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);

	/// <summary>
	/// Fits the eight-character layout identifier plus its terminating null.
	/// </summary>
	const int KL_NAMELENGTH =
	  9;

	public enum KeyboardType
	{
		Qwerty = 0,
		Azerty = 1,
		Dvorak = 2
	};

	//Keyboard identifier, country, type
	private static string[,] countryCodes = new string[,]{
		{"0000041C","Albanian","0"},
		{"00000423","Belarusian","0"},
		{"00000402","Bulgarian","0"},
		{"0000041a","Croatian","0"},
		{"00000405","Czech","0"},
		{"00000406","Danish","0"},
		{"00000413","Dutch (Standard)","0"},
		{"00000813","Dutch (Belgian)","1"},
		{"00000409","English (United States)","0"},
		{"00000809","English (United Kingdom)","0"},
		{"00001009","English (Canadian)","0"},
		{"00001409","English (New Zealand)","0"},
		{"00000c09","English (Australian)","0"},
		{"0000040b","Finnish","0"},
		{"0000040c","French (Standard)","1"},
		{"0000080c","French (Belgian)","1"},
		{"0000100c","French (Swiss)","0"},
		{"00000c0c","French (Canadian)","0"},
		{"00000407","German (Standard)","0"},
		{"00000807","German (Swiss)","0"},
		{"00000c07","German (Austrian)","0"},
		{"00000408","Greek","0"},
		{"0000040e","Hungarian","0"},
		{"0000040f","Icelandic","0"},
		{"00001809","English (Irish)","0"},
		{"00000410","Italian (Standard)","0"},
		{"00000810","Italian (Swiss)","0"},
		{"00000414","Norwegian (Bokmal)","0"},
		{"00000814","Norwegian (Nynorsk)","0"},
		{"00000415","Polish","0"},
		{"00000816","Portuguese (Standard)","0"},
		{"00000416","Portuguese (Brazilian)","0"},
		{"00000418","Romanian","0"},
		{"00000419","Russian","0"},
		{"0000041b","Slovak","0"},
		{"00000424","Slovenian","0"},
		{"0000080a","Spanish (Mexican)","0"},
		{"0000040a","Spanish (Traditional Sort)","0"},
		{"00000c0a","Spanish (Modern Sort)","0"},
		{"0000041d","Swedish","0"},
		{"0000041f","Turkish","0"},
		{"00000409","US","0"},
		{"00010409","US-Dvorak","2"},
		{"00030409","US-Dvorak for left hand","2"},
		{"00040409","US-Dvorak for right hand","2"},
		{"00020409","US-International","0"}
	};

	public static string GetCurrentCountryCode()
	{
		string layout = string.Empty;
		try
		{
			StringBuilder name = new StringBuilder(KL_NAMELENGTH);

			// Where user32 is not available the call throws; the exception is caught below and
			// logged, and the code stays empty.
			GetKeyboardLayoutName(name);

			layout = name.ToString();
		}
		catch (Exception exe)
		{
			UnityEngine.Debug.Log(exe);
		}
		return layout;
	}

	public static string GetCurrentCountry()
	{
		string code = GetCurrentCountryCode();
		string country = string.Empty;

		// The loop has no break, so the last matching row wins: the duplicated 00000409 identifier
		// yields "US" rather than "English (United States)".
		for (int i = 0; i <= countryCodes.GetUpperBound(0); i++)
		{
			if (countryCodes[i, 0] == code)
			{
				country = countryCodes[i, 1];
			}
		}
		return country;
	}

	public static KeyboardType GetKeyboardType()
	{
		var type = KeyboardType.Qwerty;
		// An empty or unknown code matches no row, so the result stays Qwerty.
		for (int i = 0; i <= countryCodes.GetUpperBound(0); i++)
		{
			if (countryCodes[i, 0] == GetCurrentCountryCode())
			{
				// The third column holds the KeyboardType value as text, and any value other than
				// "1" or "2" leaves Qwerty.
				if (countryCodes[i, 2] == "1")
				{
					type = KeyboardType.Azerty;
				}
				else if (countryCodes[i, 2] == "2")
				{
					type = KeyboardType.Dvorak;
				}
			}
		}
		return type;
	}
}
