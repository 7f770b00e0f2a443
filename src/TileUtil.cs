using UnityEngine;

public class TileUtil
{
	/// <summary>
	/// Maps a packed level-image colour to a tile id; negative ids use the lower half of the atlas,
	/// and any unlisted colour gives 0.
	/// </summary>
	public static int GetTileFromColour(uint colour)
	{
		int result;
		switch (colour)
		{
		case 4278190208u:
			result = -4;
			break;
		case 4278190335u:
			result = 10;
			break;
		case 4278206528u:
			result = 15;
			break;
		case 4278206592u:
			result = -16;
			break;
		case 4278222848u:
			result = 12;
			break;
		case 4278222976u:
			result = -14;
			break;
		case 4278223103u:
			result = 14;
			break;
		case 4278255360u:
			result = 20;
			break;
		case 4278255488u:
			result = -2;
			break;
		case 4278255615u:
			result = 17;
			break;
		case 4278255873u:
			result = -18;
			break;
		case 4282400832u:
			result = 2;
			break;
		case 4282400896u:
			result = -8;
			break;
		case 4282417216u:
			result = 21;
			break;
		case 4282449919u:
			result = 23;
			break;
		case 4286578688u:
			result = 3;
			break;
		case 4286578816u:
			result = -13;
			break;
		case 4286595072u:
			result = 8;
			break;
		case 4286595136u:
			result = 22;
			break;
		case 4286595200u:
			result = -6;
			break;
		case 4286595327u:
			result = 7;
			break;
		case 4286611456u:
			result = 5;
			break;
		case 4286611584u:
			result = -12;
			break;
		case 4286611648u:
			result = 27;
			break;
		case 4286611711u:
			result = 4;
			break;
		case 4286627968u:
			result = 26;
			break;
		case 4286628032u:
			result = -10;
			break;
		case 4286644096u:
			result = -7;
			break;
		case 4286644223u:
			result = 18;
			break;
		case 4290805888u:
			result = 25;
			break;
		case 4290822272u:
			result = -5;
			break;
		case 4290822336u:
			result = 16;
			break;
		case 4294901760u:
			result = 19;
			break;
		case 4294901888u:
			result = -9;
			break;
		case 4294902015u:
			result = 13;
			break;
		case 4294918272u:
			result = -3;
			break;
		case 4294934592u:
			result = 11;
			break;
		case 4294934656u:
			result = -15;
			break;
		case 4294967040u:
			result = -11;
			break;
		case 4294967168u:
			result = -1;
			break;
		case 4294967295u:
			result = 1;
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	/// <summary>
	/// Atlas is an 8 by 8 grid of 0.125 cells; positive tiles fill the first half, negated tiles
	/// start at v 0.5, e.g. tile -9 gives (0.125, 0.625).
	/// </summary>
	public static Vector2 GetTileUv(int tile)
	{
		// Tile 0 falls to the negative branch and gets (0, 0.5).
		bool flag = tile > 0;
		Vector2 result;
		if (flag)
		{
			result = new Vector2((float)(tile % 8) * 0.125f, (float)(tile / 8) * 0.125f);
		}
		else
		{
			result = new Vector2((float)(-tile % 8) * 0.125f, (float)(-tile / 8) * 0.125f + 0.5f);
		}
		return result;
	}

	/// <summary>
	/// Colour for the map view; anything not listed, including unknown ids, draws as wall.
	/// </summary>
	public static Color GetColourFromTile(int tile)
	{
		Color result;
		switch (tile)
		{
		case -17:
		case -10:
		case -7:
		case -6:
		case -5:
		case -4:
			result = Constant.OBJECT_COLOUR;
			break;
		case -16:
		case -15:
		case -14:
		case -13:
		case -12:
		case -11:
		case -3:
		case -2:
		case -1:
		case 0:
			result = Constant.INVISIBLE_COLOUR;
			break;
		case -9:
		case 11:
			result = Constant.WINDOW_COLOUR;
			break;
		case 3:
			result = Constant.WOODEN_DOOR_COLOUR;
			break;
		case 10:
		case 14:
		case 15:
			result = Constant.LEVEL_BOUND_COLOUR;
			break;
		default:
			result = Constant.WALL_COLOUR;
			break;
		}
		return result;
	}

	/// <summary>
	/// Only -18 blocks among non-positive tiles; positive tiles block except 3 to 9 and 21.
	/// </summary>
	public static bool TileIsSolid(int tile)
	{
		bool result;
		if (tile != -18)
		{
			if (tile <= 0)
			{
				result = false;
			}
			else
			{
				result = ((tile < 3 || tile > 9) && tile != 21);
			}
		}
		else
		{
			result = true;
		}
		return result;
	}
}
