/*
 * Converts packed colour values into tile codes, and tile codes into sheet UVs, display colours
 * and solidity. GetTileFromColour turns an exact value into a tile constant. GetTileUv places that
 * tile on the texture sheet, GetColourFromTile picks its colour, and TileIsSolid decides whether
 * it blocks. Positive codes take different paths from codes at or below zero in both the UV and
 * solidity checks.
 */
using UnityEngine;

public class TileUtil
{
	/// <summary>
	/// Only exact matches count. Any value not listed, even one differing in a single bit, yields
	/// 0, which GetColourFromTile shows as INVISIBLE_COLOUR.
	/// </summary>
	public static int GetTileFromColour(uint colour)
	{
		int result;
		switch (colour)
		{
		case 4278190208u:
			result = Constant.TILE_STATUE;
			break;
		case 4278190335u:
			result = Constant.TILE_OPEN_DOOR;
			break;
		case 4278206528u:
			result = Constant.TILE_PREVIOUS_LEVEL;
			break;
		case 4278206592u:
			result = Constant.TILE_DEMON;
			break;
		case 4278222848u:
			result = Constant.TILE_SLIME_WALL;
			break;
		case 4278222976u:
			result = Constant.TILE_GHOSTIE;
			break;
		case 4278223103u:
			result = Constant.TILE_NEXT_LEVEL;
			break;
		case 4278255360u:
			result = Constant.TILE_RINA_MESSAGE_WALL;
			break;
		case 4278255488u:
			result = Constant.TILE_POTION;
			break;
		case 4278255615u:
			result = Constant.TILE_END_MESSAGE_WALL;
			break;
		case 4278255873u:
			result = Constant.TILE_OUTSIDE_MAP;
			break;
		case 4282400832u:
			result = Constant.TILE_TORCH_WALL;
			break;
		case 4282400896u:
			result = Constant.TILE_RINA;
			break;
		case 4282417216u:
			result = Constant.TILE_STATUE_WALL;
			break;
		case 4282449919u:
			result = Constant.TILE_DOPEFISH_WALL;
			break;
		case 4286578688u:
			result = Constant.TILE_WOODEN_DOOR;
			break;
		case 4286578816u:
			result = Constant.TILE_OGRE;
			break;
		case 4286595072u:
			result = Constant.TILE_SWITCH_2_UP;
			break;
		case 4286595136u:
			result = Constant.TILE_WATER_WALL;
			break;
		case 4286595200u:
			result = Constant.TILE_PAINT_CAN;
			break;
		case 4286595327u:
			result = Constant.TILE_METAL_DOOR_2;
			break;
		case 4286611456u:
			result = Constant.TILE_SWITCH_1_UP;
			break;
		case 4286611584u:
			result = Constant.TILE_BAT;
			break;
		case 4286611648u:
			result = Constant.TILE_PICTURE3;
			break;
		case 4286611711u:
			result = Constant.TILE_METAL_DOOR_1;
			break;
		case 4286627968u:
			result = Constant.TILE_PICTURE2;
			break;
		case 4286628032u:
			result = Constant.TILE_PILLAR;
			break;
		case 4286644096u:
			result = Constant.TILE_SLIME;
			break;
		case 4286644223u:
			result = Constant.TILE_WARNING_WALL;
			break;
		case 4290805888u:
			result = Constant.TILE_PICTURE1;
			break;
		case 4290822272u:
			result = Constant.TILE_CAULDRON;
			break;
		case 4290822336u:
			result = Constant.TILE_BLOOD_WALL;
			break;
		case 4294901760u:
			result = Constant.TILE_KING_MESSAGE_WALL;
			break;
		case 4294901888u:
			result = Constant.TILE_SECRET_WALL;
			break;
		case 4294902015u:
			result = Constant.TILE_MYSTIC_WALL;
			break;
		case 4294918272u:
			result = Constant.TILE_WAND;
			break;
		case 4294934592u:
			result = Constant.TILE_WINDOW_WALL;
			break;
		case 4294934656u:
			result = Constant.TILE_SNAKE;
			break;
		case 4294967040u:
			result = Constant.TILE_SPAWN;
			break;
		case 4294967168u:
			result = Constant.TILE_KEY;
			break;
		case 4294967295u:
			result = Constant.TILE_STONE_WALL;
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	/// <summary>
	/// Positive codes index the sheet row by row. The column is tile modulo TILES_ACROSS_SHEET and
	/// the row is tile divided by it, each scaled by SHEET_TILE_SIZE. With an integer count of 8
	/// across, tile 10 gives column 2, row 1.
	/// </summary>
	public static Vector2 GetTileUv(int tile)
	{
		Vector2 result;
		if (tile > 0)
		{
			result = new Vector2(tile % Constant.TILES_ACROSS_SHEET * Constant.SHEET_TILE_SIZE, tile / Constant.TILES_ACROSS_SHEET * Constant.SHEET_TILE_SIZE);
		}
		else
		{
			// Zero and negative codes use the same layout on their magnitude, shifted by 0.5 in v.
			// For example, tile 0 lands at (0, 0.5).
			result = new Vector2(-tile % Constant.TILES_ACROSS_SHEET * Constant.SHEET_TILE_SIZE, -tile / Constant.TILES_ACROSS_SHEET * Constant.SHEET_TILE_SIZE + 0.5f);
		}
		return result;
	}

	/// <summary>
	/// The TILE_* values in this switch must be compile-time constants. Tile 0 and the nine
	/// constants listed with it get INVISIBLE_COLOUR. Any code not listed, TILE_OUTSIDE_MAP
	/// included, falls to WALL_COLOUR.
	/// </summary>
	public static Color GetColourFromTile(int tile)
	{
		Color result;
		switch (tile)
		{
		case Constant.TILE_PUNCHED_STATUE:
		case Constant.TILE_PILLAR:
		case Constant.TILE_SLIME:
		case Constant.TILE_PAINT_CAN:
		case Constant.TILE_CAULDRON:
		case Constant.TILE_STATUE:
			result = Constant.OBJECT_COLOUR;
			break;
		case Constant.TILE_DEMON:
		case Constant.TILE_SNAKE:
		case Constant.TILE_GHOSTIE:
		case Constant.TILE_OGRE:
		case Constant.TILE_BAT:
		case Constant.TILE_SPAWN:
		case Constant.TILE_WAND:
		case Constant.TILE_POTION:
		case Constant.TILE_KEY:
		case 0:
			result = Constant.INVISIBLE_COLOUR;
			break;
		case Constant.TILE_SECRET_WALL:
		case Constant.TILE_WINDOW_WALL:
			result = Constant.WINDOW_COLOUR;
			break;
		case Constant.TILE_WOODEN_DOOR:
			result = Constant.WOODEN_DOOR_COLOUR;
			break;
		case Constant.TILE_OPEN_DOOR:
		case Constant.TILE_NEXT_LEVEL:
		case Constant.TILE_PREVIOUS_LEVEL:
			result = Constant.LEVEL_BOUND_COLOUR;
			break;
		default:
			result = Constant.WALL_COLOUR;
			break;
		}
		return result;
	}

	/// <summary>
	/// TILE_OUTSIDE_MAP is tested first, so it blocks whatever its value. Otherwise codes at or
	/// below zero never block. Positive codes block unless they lie in TILE_WOODEN_DOOR through
	/// TILE_SWITCH_2_DOWN inclusive or equal TILE_STATUE_WALL.
	/// </summary>
	public static bool TileIsSolid(int tile)
	{
		bool result;
		if (tile != Constant.TILE_OUTSIDE_MAP)
		{
			if (tile <= 0)
			{
				result = false;
			}
			else
			{
				result = ((tile < Constant.TILE_WOODEN_DOOR || tile > Constant.TILE_SWITCH_2_DOWN) && tile != Constant.TILE_STATUE_WALL);
			}
		}
		else
		{
			result = true;
		}
		return result;
	}
}
