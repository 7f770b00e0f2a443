/*
 * Static helpers for an angle in degrees, a compact play-time string and a localised label for the
 * dpad size setting.
 */
using UnityEngine;

public class GeneralUtil
{
	/// <summary>
	/// Atan2 gives radians in (-π, π]; dividing by Deg2Rad gives degrees and adding 180 shifts the
	/// result into (0, 360]. Adjacent is passed as Atan2's first argument.
	/// </summary>
	public static float ATanFull(float adjacent, float opposite)
	{
		return 180f + Mathf.Atan2(adjacent, opposite) / Mathf.Deg2Rad;
	}

	/// <summary>
	/// Leading zero units are dropped but inner ones kept: 90061 gives "1d 1h 1m 1s", while 3605
	/// gives "1h 0m 5s".
	/// </summary>
	public static string StringifyTimePlayed(int totalSeconds)
	{
		int days = totalSeconds / 86400;
		int secondsOfDay = totalSeconds % 86400;
		int hours = secondsOfDay / 3600;
		int secondsOfHour = secondsOfDay % 3600;
		int minutes = secondsOfHour / 60;
		int seconds = secondsOfHour % 60;
		string result;
		if (days > 0)
		{
			result = days + "d " + hours + "h " + minutes + "m " + seconds + "s";
		}
		else if (hours > 0)
		{
			result = hours + "h " + minutes + "m " + seconds + "s";
		}
		else if (minutes > 0)
		{
			result = minutes + "m " + seconds + "s";
		}
		else
		{
			result = seconds + "s";
		}
		return result;
	}

	public static string GetDpadSizeReadout(int size)
	{
		string result;
		if (size == Constant.DPAD_SIZE_LARGE)
		{
			result = GameState.language.GetText("large");
		}
		else if (size == Constant.DPAD_SIZE_MEDIUM)
		{
			result = GameState.language.GetText("medium");
		}
		else
		{
			// Any size other than large or medium reads as small.
			result = GameState.language.GetText("small");
		}
		return result;
	}
}
