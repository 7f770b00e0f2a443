/*
 * Collects the game's fixed values in one place: ids for menu entries, game states, tiles, items,
 * sounds and music tracks, plus tuning numbers for movement, timing, the d-pad and the UI. Other
 * classes read them directly; CameraHandler uses PROMPT_TIMEOUT and SND_PROMPT, and ConsoleHandler
 * sizes its history and catchment corners from the CONSOLE_ values. Several entries are derived
 * from others by arithmetic and must be changed together, such as the half and quarter sizes, the
 * sheet tile size and the squared d-pad distances.
 */
using UnityEngine;

/// <summary>
/// Holds only const and static readonly members, so nothing here needs an instance.
/// </summary>
public class Constant {

    public const string VERSION = "v2.00";
    public const string CREDIT = "Alex Sample © 2023";
    /// <summary>
    /// Each of these two strings packs two commands separated by ';'.
    /// </summary>
    public const string START_COMMAND = "map 0;mouse";
    public const string NEW_GAME_COMMAND = "resettimer;map 1";
    
    /// <summary>
    /// These are bools, matching the bool type of GameState.dpadSide, so left is false and right is
    /// true.
    /// </summary>
    public const bool DPAD_LEFT = false;
    public const bool DPAD_RIGHT = true;

    /// <summary>
    /// Values for GameState.menuState, which starts at MENU_STATE_MAIN.
    /// </summary>
    public const int MENU_STATE_MAIN = 0;
    public const int MENU_STATE_OPTIONS = 1;
    public const int MENU_STATE_HELP = 2;

    public const int MENU_NEW_GAME = 0;
    public const int MENU_LOAD_GAME = 1;
    public const int MENU_OPTIONS = 2;
    public const int MENU_HELP = 3;
    public const int MENU_QUIT = 4;
    
    public const int MENU_DO_STUFF = 0;
    public const int MENU_BACK = 1;

    /// <summary>
    /// Limit pairs for the option settings; the defaults below fall inside them, e.g. sensitivity 5
    /// within 1 to 25 and turn speed 100 within 10 to 500.
    /// </summary>
    public const int MIN_VOLUME = 0;
    public const int MAX_VOLUME = 100;
    public const int MIN_MOUSE_SENSITIVITY = 1;
    public const int MAX_MOUSE_SENSITIVITY = 25;
    public const int MIN_DPAD_TURN_SPEED = 10;
    public const int MAX_DPAD_TURN_SPEED = 500;
    public const int MIN_DPAD_OPACITY = 0;
    public const int MAX_DPAD_OPACITY = 100;

    public const int DEFAULT_MOUSE_SENSITIVITY = 5;
    public const int DEFAULT_DPAD_TURN_SPEED = 100;
    /// <summary>
    /// Equal to DPAD_SIZE_MEDIUM (1).
    /// </summary>
    public const int DEFAULT_DPAD_SIZE = 1;
    
    /// <summary>
    /// Values for GameState.gameState, which starts at STATE_LOAD.
    /// </summary>
    public const int STATE_QUIT = 0;
    public const int STATE_LOAD = 1;
    public const int STATE_MENU = 2;
    public const int STATE_PAUSED = 3;
    public const int STATE_GAME = 4;
    public const int STATE_NEW = 5;
    public const int STATE_END = 6;

    /// <summary>
    /// INVALID (-1) is the start value of GameState.enemyAttackingPlayer; NOTHING (0) is the one
    /// code that neither tile range below uses.
    /// </summary>
    public const int INVALID = -1;
    public const int NOTHING = 0;

    public const int MAP_SIZE = 64;
    public const int CARPET_MOD = 5;
    public const int MAX_POTIONS = 40;
    public const int FIST_DAMAGE = 1;
    public const int PROJECTILE_DAMAGE = 5;
    public const int ENEMY_LAYER = 6;
    public const int MAX_PROJECTILES = 8;

    public const int APRIL = 4;
    public const int FOOLS_DAY = 1;
    public const int FIRST_LEVEL = 1;
    public const int MIN_REVEAL_DISTANCE = 1;
    public const int MAX_REVEAL_DISTANCE = 15;
    public const int REVEAL_FOV = 90;
    /// <summary>
    /// REVEAL_FOV / 2; change both together.
    /// </summary>
    public const int HALF_REVEAL_FOV = 45;

    /// <summary>
    /// One below ushort.MaxValue (65535).
    /// </summary>
    public const int MAX_RLE = 65534;

    /// <summary>
    /// ConsoleHandler keeps this many history slots and uses the value as the start and reset point
    /// of its byte lastCommandIndex, so it must stay below 256.
    /// </summary>
    public const int CONSOLE_HISTORY_LINES = 13;
    /// <summary>
    /// Side, in screen pixels, of the square at each top corner where ConsoleHandler listens for
    /// touches.
    /// </summary>
    public const int CONSOLE_CATCHMENT_AREA = 32;

    /// <summary>
    /// Values for GameState.dpadSize, named to pair with the DPAD_DIMENSIONS_ scales and SQUARED_
    /// distances below.
    /// </summary>
    public const int DPAD_SIZE_SMALL = 0;
    public const int DPAD_SIZE_MEDIUM = 1;
    public const int DPAD_SIZE_LARGE = 2;

    public const int GO_WALL = 1;
    public const int GO_OBJECT = 2;
    public const int GO_ENEMY = 3;
    public const int GO_WINDOW = 4;
    public const int GO_PROJECTILE = 5;
    public const int GO_ENTRANCE = 6;

    /// <summary>
    /// Indices into PrefabStore.sounds, as CameraHandler.PlaySound shows with SND_PROMPT; they
    /// start at 1, and SND_SHOOT (32) needs the array to hold at least 33 clips.
    /// </summary>
    public const int SND_GRAB = 1;
    public const int SND_PROMPT = 2;
    public const int SND_SWING = 3;
    public const int SND_PAUNCH = 4;
    public const int SND_CLICK = 5;
    public const int SND_DOOR = 6;
    public const int SND_NONO = 7;
    public const int SND_HURT = 8;
    public const int SND_POTION = 9;
    public const int SND_EERIE = 10;
    /// <summary>
    /// Each creature has four sounds in the fixed order agro, die, hit, walk, so each group starts
    /// 4 above the one before, from 11 up to 27.
    /// </summary>
    public const int SND_BAT_AGRO = 11;
    public const int SND_BAT_DIE = 12;
    public const int SND_BAT_HIT = 13;
    public const int SND_BAT_WALK = 14;
    public const int SND_OGRE_AGRO = 15;
    public const int SND_OGRE_DIE = 16;
    public const int SND_OGRE_HIT = 17;
    public const int SND_OGRE_WALK = 18;
    public const int SND_GHOSTIE_AGRO = 19;
    public const int SND_GHOSTIE_DIE = 20;
    public const int SND_GHOSTIE_HIT = 21;
    public const int SND_GHOSTIE_WALK = 22;
    public const int SND_SNAKE_AGRO = 23;
    public const int SND_SNAKE_DIE = 24;
    public const int SND_SNAKE_HIT = 25;
    public const int SND_SNAKE_WALK = 26;
    public const int SND_DEMON_AGRO = 27;
    public const int SND_DEMON_DIE = 28;
    public const int SND_DEMON_HIT = 29;
    public const int SND_DEMON_WALK = 30;
    public const int SND_DIE = 31;
    public const int SND_SHOOT = 32;

    /// <summary>
    /// Track ids also start at 1.
    /// </summary>
    public const int MUSIC_TITLE = 1;
    public const int MUSIC_DONE = 2;
    public const int MUSIC_GOTK = 3;
    public const int MUSIC_WIZARD = 4;
    public const int MUSIC_BOSS = 5;
    
    public const int ITEM_FIST = 0;
    public const int ITEM_KEY = 1;
    public const int ITEM_POTION = 2;
    public const int ITEM_WAND = 3;
    public const int ITEM_MAP = 4;

    /// <summary>
    /// Tile codes for walls and doors are positive, from 1 to 27.
    /// </summary>
    public const int TILE_STONE_WALL = 1;
    public const int TILE_TORCH_WALL = 2;
    public const int TILE_WOODEN_DOOR = 3;
    public const int TILE_METAL_DOOR_1 = 4;
    public const int TILE_SWITCH_1_UP = 5;
    public const int TILE_SWITCH_1_DOWN = 6;
    public const int TILE_METAL_DOOR_2 = 7;
    public const int TILE_SWITCH_2_UP = 8;
    public const int TILE_SWITCH_2_DOWN = 9;
    public const int TILE_OPEN_DOOR = 10;
    public const int TILE_WINDOW_WALL = 11;
    public const int TILE_SLIME_WALL = 12;
    public const int TILE_MYSTIC_WALL = 13;
    public const int TILE_NEXT_LEVEL = 14;
    public const int TILE_PREVIOUS_LEVEL = 15;
    public const int TILE_BLOOD_WALL = 16;
    public const int TILE_END_MESSAGE_WALL = 17;
    public const int TILE_WARNING_WALL = 18;
    public const int TILE_KING_MESSAGE_WALL = 19;
    public const int TILE_RINA_MESSAGE_WALL = 20;
    public const int TILE_STATUE_WALL = 21;
    public const int TILE_WATER_WALL = 22;
    public const int TILE_DOPEFISH_WALL = 23;
    public const int TILE_SCORCHED_WALL = 24;
    public const int TILE_PICTURE1 = 25;
    public const int TILE_PICTURE2 = 26;
    public const int TILE_PICTURE3 = 27;
    
    /// <summary>
    /// Object and creature tile codes are negative, from -1 to -18, so 0 falls outside both ranges.
    /// </summary>
    public const int TILE_KEY = -1;
    public const int TILE_POTION = -2;
    public const int TILE_WAND = -3;
    public const int TILE_STATUE = -4;
    public const int TILE_CAULDRON = -5;
    public const int TILE_PAINT_CAN = -6;
    public const int TILE_SLIME = -7;
    public const int TILE_RINA = -8;
    public const int TILE_SECRET_WALL = -9;
    public const int TILE_PILLAR = -10;
    public const int TILE_SPAWN = -11;
    public const int TILE_BAT = -12;
    public const int TILE_OGRE = -13;
    public const int TILE_GHOSTIE = -14;
    public const int TILE_SNAKE = -15;
    public const int TILE_DEMON = -16;
    public const int TILE_PUNCHED_STATUE = -17;
    public const int TILE_OUTSIDE_MAP = -18;

    /// <summary>
    /// With 8 tiles across, one tile spans 1 / 8 = 0.125 of the sheet, the value of
    /// SHEET_TILE_SIZE.
    /// </summary>
    public const int TILES_ACROSS_SHEET = 8;
    public const int KILL_HEALTH = 250;
    public const int HAPPY_HEALTH = 100;
    public const int MAX_HEALTH = 100;
    public const int POTION_HEALTH = 10;
    public const int BACKUP_HEALTH = 15;

    public const float MENU_FLY_SPEED = 20.0f;
    public const float MENU_ANGLE_SPEED = 25.0f;
    
    public const float MENU_FLY_EXTENT_FROM = 0.0f;
    public const float MENU_FLY_EXTENT_TO = 480.0f;
    public const float MENU_ANGLE_EXTENT = 15.0f;
    
    public const float TRANSITION_TIMEOUT = 2.0f;
    public const float TRANSITION_FADE_TIMEOUT = 2.0f;
    public const float TRANSITION_FADE_AMOUNT = 2.0f;
    
    public const float PLAYER_STAND_HEIGHT = 3.05f;
    
    /// <summary>
    /// Seconds, since CameraHandler counts it down with Time.deltaTime; a prompt stays up 3 s after
    /// its last Prompt call.
    /// </summary>
    public const float PROMPT_TIMEOUT = 3.0f;
    public const float PROMPT_CHECK_TIMEOUT = 0.5f;
    
    public const float ENEMY_SEE_TIMEOUT = 0.25f;
    public const float ENEMY_WALK_SOUND_TIMEOUT = 0.4f;
    public const float ENEMY_WALK_FRAME_TIMEOUT = 0.2f;
    public const float ENEMY_ATTACK_TIMEOUT = 0.5f;
    public const float ENEMY_HURT_TIMEOUT = 0.1f;
    public const float ENEMY_MOVE_CHECK_TIMEOUT = 0.1f;
    public const float EERIE_TIMEOUT = 1.0f;
    public const float ENEMY_CLEANUP_TIMEOUT = 0.25f;
    
    public const float MIN_ENEMY_DISTANCE = 1.5f;

    public const float WALK_SPEED = 30.0f;
    public const float RUN_SPEED = 40.0f;
    public const float SWIM_SPEED = 0.1f;
    public const float JUMP_POWER = 100.0f;
    public const float SWIM_UP_POWER = 14.0f;
    public const float SWIM_DOWN_POWER = 10.0f;
    public const float GROUND_STICKYNESS = -10.0f;
    public const float GRAVITY_MULTIPLIER = 50.0f;
    
    public const float MAP_BOUND = 1280.0f;
    
    public const float GLOW_WIBBLE_SPEED = 100.0f;
    public const float GLOW_WIBBLE_X = 0.5f;
    public const float GLOW_WIBBLE_Y = 0.25f;
    public const float GLOW_HEIGHT = 3.0f;
    
    public const float FIST_DISTANCE = 7.5f;
    public const float FIST_FRAME_TIMEOUT = 0.12f;
    public const float KEY_FRAME_TIMEOUT = 0.12f;
    public const float POTION_FRAME_TIMEOUT = 0.5f;
    public const float WAND_FRAME_TIMEOUT = 0.25f;
    
    public const float PICKUP_VIGNETTE_FADE_RATE = 2.0f;
    public const float HURT_VIGNETTE_FADE_RATE = 5.0f;

    public const float MIN_MOVEMENT = 0.05f;
    public const float ITEM_BOB_SPEED = 1000.0f;
    public const float ENEMY_MIN_DISTANCE = 7.0f;
    public const float ENEMY_STICK_DISTANCE = 5.0f;
    public const float PROJECTILE_SPEED = 70.0f;
    public const float UI_MAP_SCALE = 5.5f;
    /// <summary>
    /// UI_MAP_SCALE / 2 (5.5 / 2 = 2.75).
    /// </summary>
    public const float HALF_UI_MAP_SCALE = 2.75f;
    /// <summary>
    /// Multiplied by Time.deltaTime to form the Lerp factor that slides the console panel.
    /// </summary>
    public const float CONSOLE_MOVE_SPEED = 4f;

    /// <summary>
    /// Squares of 25, 37.5 and 50, in the same 0.5 : 0.75 : 1 ratio as the DPAD_DIMENSIONS_ scales;
    /// a squared distance can be compared against them without taking a square root.
    /// </summary>
    public const float SQUARED_SMALL_DPAD_DISTANCE = 625f;
    public const float SQUARED_MEDIUM_DPAD_DISTANCE = 1406.25f;
    public const float SQUARED_LARGE_DPAD_DISTANCE = 2500f;

    public const float DPAD_TIMEOUT = 10f;
    public const float ITEM_BAR_HEIGHT = 64f;
    public const float DPAD_BLEED = 22.5f;

    /// <summary>
    /// HALF_TILE_SIZE and QUARTER_TILE_SIZE are TILE_SIZE / 2 and / 4, and HALF_TILE_OFFSET repeats
    /// the half size on each axis, so all of these must follow any change to TILE_SIZE.
    /// </summary>
    public const float TILE_SIZE = 10.0f;
    public const float HALF_TILE_SIZE = 5.0f;
    public const float QUARTER_TILE_SIZE = 2.5f;
    public const float SHEET_TILE_SIZE = 0.125f;
    public const float FLOAT_BLOAT = 100.0f;
    public const float DEAD_EYE_ANGLE = 85.0f;

    /// <summary>
    /// Mathf.Deg2Rad is itself a const, so this can be const; multiplying degrees by it gives
    /// radians.
    /// </summary>
    public const float RAD_VALF = Mathf.Deg2Rad;

    /// <summary>
    /// Vector2, Vector3 and Color are structs, which C# can't declare const, hence static readonly.
    /// The UV x offsets are whole sheet tiles: 0.125 is 1 × SHEET_TILE_SIZE, 0.75 is 6 × and 0.875
    /// is 7 ×.
    /// </summary>
    public static readonly Vector2 ENEMY_WALK_UV = new(0.125f, 0.0f);
    public static readonly Vector2 ENEMY_HURT_UV = new(0.750f, 0.0f);
    public static readonly Vector2 ENEMY_DEAD_UV = new(0.875f, 0.0f);
    
    public static readonly Vector3 EYE_OFFSET = new(0.0f, 2.0f, 0.0f);
    public static readonly Vector3 DEAD_EYE_OFFSET = new(0.0f, -2.0f, 0.0f);
    public static readonly Vector3 HALF_TILE_OFFSET = new(5.0f, 5.0f, 5.0f);
    public static readonly Vector3 OFF_SCREEN_3D = new(-1000.0f, -1000.0f, -1000.0f);
    public static readonly Vector3 OFF_SCREEN_2D = new(0.0f, 1024.0f, 0.0f);
    public static readonly Vector3 DPAD_DIMENSIONS_SMALL = new(0.5f, 0.5f, 1.0f);
    public static readonly Vector3 DPAD_DIMENSIONS_MEDIUM = new(0.75f, 0.75f, 1.0f);
    public static readonly Vector3 DPAD_DIMENSIONS_LARGE = new(1.0f, 1.0f, 1.0f);

    /// <summary>
    /// INVISIBLE_COLOUR has alpha 0, while VISIBLE_COLOUR is opaque white, which leaves a tinted UI
    /// texture such as the crosshair at its own colours.
    /// </summary>
    public static readonly Color INVISIBLE_COLOUR = new(0.0f, 0.0f, 0.0f, 0.0f);
    public static readonly Color VISIBLE_COLOUR = new(1.0f, 1.0f, 1.0f, 1.0f);
    public static readonly Color GOD_HEALTH_COLOUR = new(1.0f, 1.0f, 0.0f, 1.0f);

    public static readonly Color OBJECT_COLOUR = new(0.5f, 0.5f, 0.0f, 1.0f);
    public static readonly Color WALL_COLOUR = new(0.75f, 0.75f, 0.75f, 1.0f);
    public static readonly Color WINDOW_COLOUR = new(0.5f, 0.5f, 0.5f, 1.0f);
    public static readonly Color WOODEN_DOOR_COLOUR = new(0.5f, 0.25f, 0.0f, 1.0f);
    public static readonly Color LEVEL_BOUND_COLOUR = new(0.75f, 0.5f, 0.0f, 1.0f);

}
