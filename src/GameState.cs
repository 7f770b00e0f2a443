/*
 * Holds the game's shared, mutable state as static fields, so any class reads and writes them
 * without a reference; ConsoleHandler sets usingConsole and canMove, and CameraHandler reads
 * cameraLocked and showCrosshair.
 */
using UnityEngine;

public class GameState {

    /// <summary>
    /// Only these two and enemyAttackingPlayer get explicit start values; every other field begins
    /// at its C# default, false, 0 or null.
    /// </summary>
    public static int gameState = Constant.STATE_LOAD;
    public static int menuState = Constant.MENU_STATE_MAIN;
    
    public static bool android;
    public static bool flash;
    public static bool keyLock;
    public static bool usingConsole;
    public static bool hasStarted;
    public static bool runGame;

    public static bool debug; // Debug mode.
    public static bool clip; // Wall-clip.
    public static bool god; // God mode.
    public static bool target; // Target mode.
    public static bool fly; // Fly mode.
    public static bool mouseLook;
    public static bool canJump;
    public static bool canMove;
    public static bool cameraLocked;
    public static bool hasWand;
    public static bool showCrosshair;
    public static bool showShadows;
    public static bool cullEnemies;
    public static bool simpleShaders;
    public static bool dpadStatic;
    public static bool dpadSide;

    public static int levelNumber;
    public static int health;
    public static int item;
    public static int keys;
    public static int potions;
    public static int seconds;
    public static int soundVolume;
    public static int musicVolume;
    public static int mouseSensitivity;
    /// <summary>
    /// Starts at INVALID (-1) rather than the default 0.
    /// </summary>
    public static int enemyAttackingPlayer = Constant.INVALID;
    public static int dpadTurnSpeed;
    public static int dpadSize;
    public static int dpadOpacity;

    public static float dpadDistance;

    public static string playerName;
    
    public static Language language;

    public static CursorLockMode cursorState;

}
