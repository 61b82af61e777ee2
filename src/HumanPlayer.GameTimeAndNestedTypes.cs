/*
 * Formats the match clock for display. GetGameTime reads the whole-second game time from the
 * settings manager and caches the formatted text, so TimeToString only runs when that second value
 * changes. TimeToString builds "MM:SS", or "HH:MM:SS" when hours are nonzero, in a shared
 * StringBuilder. The nested types are plain data holders and enums.
 */
using Photon.Pun;
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;
using UnityEngine.UI;

public partial class HumanPlayer : WarpartyPlayer
{
	public string GetGameTime()
	{
		int currentGameTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
		if (currentGameTime != _lastGotGameTimeSeconds)
		{
			_lastGotGameTimeSeconds = currentGameTime;
			_lastGotGameTimeString = TimeToString(currentGameTime);
		}
		return _lastGotGameTimeString;
	}

	public static string TimeToString(float time)
	{
		// The cast truncates toward zero, so 59.9 formats as "00:59".
		return TimeToString((int)time);
	}

	public static string TimeToString(int time)
	{
		// Worked example: 3725 gives seconds 5, minutes 2 and hours 1, which formats as
		// "01:02:05". Hours wrap at 24, so whole days are dropped. 125 has no hours and formats as
		// "02:05".
		int seconds = time % 60;
		time /= 60;
		int minutes = time % 60;
		time /= 60;
		int hours = time % 24;
		string leadingZero = "0";
		// The builder is static and shared, so it must be emptied before each use.
		Utility.sb.Length = 0;
		if (hours > 0)
		{
			if (hours < 10)
			{
				Utility.sb.Append(leadingZero);
			}
			Utility.sb.Append(hours).Append(':');
		}
		if (minutes < 10)
		{
			Utility.sb.Append(leadingZero);
		}
		Utility.sb.Append(minutes).Append(':');
		if (seconds < 10)
		{
			Utility.sb.Append(leadingZero);
		}
		Utility.sb.Append(seconds);
		return Utility.sb.ToString();
	}

	public static bool ShouldShowCursor = true;

	public class CameraLocationContent
	{
		public Vector3 Location;

		public bool IsSet;

		public CameraLocationMinimapIconSpawner CameraMinimapLocation;
	}

	public class SequenceLines
	{
		public GameObject CornerObject;
		public LineRenderer Line;
		public Renderer RenderComponent;
		public bool IsActive;
		public Vector3 StartPos;
		public Vector3 EndPos;
		public Color CommandColor;
	}

	public enum SoundType
	{
		nothing,
		Light,
		medium2,
		medium4,
		heavy,
		spirit
	}

	public enum ViewType
	{
		PLAYER,
		OBSERVER_POSTGAME,
		OBSERVER_SPECTATOR
	}
}
