using System;
using System.Collections.Generic;

/// <summary>
/// An application version such as "1.4.2" or "1.4.2b Steam": the leading dotted number is the
/// version number, whatever follows it is the build type. Versions compare by their numbers, part
/// by part ("1.10" is newer than "1.9", a missing part counts as 0), so two builds whose strings
/// differ only in the build type are neither older nor newer than each other.
/// </summary>
public class BuildVersion
{
	#region Variables
	/// <summary>
	/// The whole string the version was made from.
	/// </summary>
	public string versionString;

	/// <summary>
	/// The dotted number at the start, e.g. "1.4.2" of "1.4.2b Steam"; empty when the string does
	/// not start with a digit.
	/// </summary>
	public string versionNumberString;

	/// <summary>
	/// What follows the number, trimmed, e.g. "b Steam".
	/// </summary>
	public string buildTypeString;

	private readonly int[] _numbers;
	#endregion

	public BuildVersion(string version)
	{
		versionString = version ?? string.Empty;
		string text = versionString.Trim();
		int end = 0;
		while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.'))
		{
			end++;
		}
		versionNumberString = text.Substring(0, end).TrimEnd('.');
		buildTypeString = text.Substring(end).Trim();

		List<int> numbers = new List<int>();
		foreach (string part in versionNumberString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int value;
			numbers.Add(int.TryParse(part, out value) ? value : 0);
		}
		_numbers = numbers.ToArray();
	}

	#region Comparing
	/// <summary>
	/// Negative when a is older than b, positive when newer, 0 when the numbers are equal.
	/// </summary>
	public static int Compare(BuildVersion a, BuildVersion b)
	{
		int count = Math.Max(a._numbers.Length, b._numbers.Length);
		for (int i = 0; i < count; i++)
		{
			int left = i < a._numbers.Length ? a._numbers[i] : 0;
			int right = i < b._numbers.Length ? b._numbers[i] : 0;
			if (left != right)
			{
				return left < right ? -1 : 1;
			}
		}
		return 0;
	}

	public static bool operator <(BuildVersion a, BuildVersion b)
	{
		return Compare(a, b) < 0;
	}

	public static bool operator >(BuildVersion a, BuildVersion b)
	{
		return Compare(a, b) > 0;
	}
	#endregion

	public override string ToString()
	{
		return versionString;
	}
}
