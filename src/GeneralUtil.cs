using UnityEngine;

public class GeneralUtil
{
	public static float ATanFull(float adjacent, float opposite)
	{
		return 180f + Mathf.Atan2(adjacent, opposite) / 0.017453292f;
	}

	/// <summary>
	/// Shows only units from the largest non-zero one down, e.g. 3725 gives "1h 2m 5s" and 59 gives
	/// "59s".
	/// </summary>
	public static string StringifyTimePlayed(int totalSeconds)
	{
		int num = totalSeconds / 86400;
		int num2 = totalSeconds % 86400;
		int num3 = num2 / 3600;
		int num4 = num2 % 3600;
		int num5 = num4 / 60;
		int num6 = num4 % 60;
		bool flag = num > 0;
		string result;
		if (flag)
		{
			result = string.Concat(new string[]
			{
				num.ToString(),
				"d ",
				num3.ToString(),
				"h ",
				num5.ToString(),
				"m ",
				num6.ToString(),
				"s"
			});
		}
		else
		{
			bool flag2 = num3 > 0;
			if (flag2)
			{
				result = string.Concat(new string[]
				{
					num3.ToString(),
					"h ",
					num5.ToString(),
					"m ",
					num6.ToString(),
					"s"
				});
			}
			else
			{
				bool flag3 = num5 > 0;
				if (flag3)
				{
					result = num5.ToString() + "m " + num6.ToString() + "s";
				}
				else
				{
					result = num6.ToString() + "s";
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Any size other than 1 or 2, including out-of-range values, reads as small.
	/// </summary>
	public static string GetDpadSizeReadout(int size)
	{
		bool flag = size == 2;
		string result;
		if (flag)
		{
			result = GameState.language.GetText("large");
		}
		else
		{
			bool flag2 = size == 1;
			if (flag2)
			{
				result = GameState.language.GetText("medium");
			}
			else
			{
				result = GameState.language.GetText("small");
			}
		}
		return result;
	}
}
