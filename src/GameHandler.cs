/*
 * Runs the game's top-level flow as a Unity component. Start gathers scene objects by name,
 * applies default state and stored options, and each frame Update dispatches on
 * GameState.gameState to run the title menu, pause, play, transitions and music. A text command
 * interpreter sits at the centre: loading, map changes and the startup, new-game and end sequences
 * are issued as console commands through GiveCommand and ParseCommand. These change the shared
 * static GameState and call the player, camera, world and console handlers. Options and saved
 * games live in PlayerPrefs under keys that each save and load pair must keep in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameHandler : MonoBehaviour
{

    // Unity IDE
    public int menuSpinnerX;
    public int menuSpinnerY;
    public int menuItemHeight;

    // Variables
    private bool loaded;
    /// <summary>
    /// Input flags sampled each frame by HandleMenuInteraction and HandleGame. clickingMenu records
    /// that the last selection came from a click; Update compares it with lastClickingMenu and
    /// toggles the spinners only when it changes.
    /// </summary>
    private bool inputChoose, inputEscape, clickingMenu, lastClickingMenu;
    /// <summary>
    /// menuChoice is the highlighted main-menu item and lastMenuChoice the value the spinner was
    /// last placed for. music is the track index chosen this call and lastMusic the one chosen
    /// before; both index prefabStore.music.
    /// </summary>
    private int menuChoice, lastMenuChoice, music, lastMusic;
    /// <summary>
    /// Title flythrough state: menuCameraZ is the player's z while the title menu shows,
    /// menuAngleCycler a phase in degrees and menuAngle the yaw derived from it. inputMoveY holds
    /// the summed vertical and scroll input.
    /// </summary>
    private float menuAngle, menuAngleCycler, menuCameraZ, inputMoveY;

    // UI
    private GameObject menu, mainMenu, optionsMenu, helpMenu, hud, transition, stats, dpad, dummyDpad;
    private RectTransform mainBookSpinner, optionsBookSpinner, helpBookSpinner;
    private AudioSource musicPlayer;
    /// <summary>
    /// Snapshot of the scene's AudioSources, taken by UpdateAudioSources. Sources created later are
    /// missing until it is retaken, and entries can be destroyed in the meantime, hence the null
    /// check in TickleAudioVolume.
    /// </summary>
    private AudioSource[] allAudioSources;
    private Text versionReadout, creditReadout, helpText, creditsText, statsLabel;
    private Text soundVolumeReadout, musicVolumeReadout, showCrosshairReadout, cullEnemiesReadout, showShadowsReadout;
    private Text simpleShadersReadout, mouseSensitivityReadout, dpadTurnSpeedReadout, dpadStaticReadout, dpadSideReadout;
    private Text dpadSizeReadout, dpadOpacityReadout;
    private RawImage dpadImage, dummyDpadImage;
    private Light playerGlow;

    // Scripts
    private PlayerHandler playerHandler;
    private PrefabStore prefabStore;
    private CameraHandler cameraHandler;
    private ConsoleHandler consoleHandler;
    private WorldHandler worldHandler;
    private TransitionHandler transitionHandler;

    // Initialisation
    private void Start()
    {
        // Touches are also reported as mouse input, so the click handlers serve touch screens too.
        // android is forced false before LoadOptions reads it for the cullEnemies default and
        // before SetMenuState uses it to pick which readouts to hide.
        GameState.android = false;
        Input.simulateMouseWithTouches = true;

        // GameObject.Find returns only active objects whose name matches exactly, so each of these
        // must exist and be active when Start runs; a missing one leaves a null that throws on
        // first use. Stats is found here before SetDefaultGameState hides it.
        menu = GameObject.Find("Menu");
        mainMenu = GameObject.Find("MainMenu");
        optionsMenu = GameObject.Find("OptionsMenu");
        helpMenu = GameObject.Find("HelpMenu");
        helpText = GameObject.Find("HelpText").GetComponent<Text>();
        creditsText = GameObject.Find("CreditsText").GetComponent<Text>();
        hud = GameObject.Find("HUD");
        transition = GameObject.Find("Transition");
        stats = GameObject.Find("Stats");
        statsLabel = stats.GetComponent<Text>();
        versionReadout = GameObject.Find("VersionReadout").GetComponent<Text>();
        creditReadout = GameObject.Find("CreditReadout").GetComponent<Text>();
        soundVolumeReadout = GameObject.Find("SoundVolumeReadout").GetComponent<Text>();
        musicVolumeReadout = GameObject.Find("MusicVolumeReadout").GetComponent<Text>();
        showCrosshairReadout = GameObject.Find("ShowCrosshairReadout").GetComponent<Text>();
        cullEnemiesReadout = GameObject.Find("CullEnemiesReadout").GetComponent<Text>();
        showShadowsReadout = GameObject.Find("ShowShadowsReadout").GetComponent<Text>();
        simpleShadersReadout = GameObject.Find("SimpleShadersReadout").GetComponent<Text>();
        mouseSensitivityReadout = GameObject.Find("MouseSensitivityReadout").GetComponent<Text>();
        dpadTurnSpeedReadout = GameObject.Find("DpadTurnSpeedReadout").GetComponent<Text>();
        dpadStaticReadout = GameObject.Find("DpadStaticReadout").GetComponent<Text>();
        dpadSideReadout = GameObject.Find("DpadSideReadout").GetComponent<Text>();
        dpadSizeReadout = GameObject.Find("DpadSizeReadout").GetComponent<Text>();
        dpadOpacityReadout = GameObject.Find("DpadOpacityReadout").GetComponent<Text>();
        dpad = GameObject.Find("Dpad");
        dpadImage = dpad.GetComponent<RawImage>();
        dummyDpad = GameObject.Find("DummyDpad");
        dummyDpadImage = dummyDpad.GetComponent<RawImage>();
        // The music source is the AudioSource on this same object. UpdateAudioSources picks it up
        // as well, which is why TickleAudioVolume sets its volume last.
        musicPlayer = GetComponent<AudioSource>();
        mainBookSpinner = GameObject.Find("MainBookSpinner").GetComponent<RectTransform>();
        optionsBookSpinner = GameObject.Find("OptionsBookSpinner").GetComponent<RectTransform>();
        helpBookSpinner = GameObject.Find("HelpBookSpinner").GetComponent<RectTransform>();
        playerGlow = GameObject.Find("Glow").GetComponent<Light>();
        playerHandler = GameObject.Find("PlayerHandler").GetComponent<PlayerHandler>();
        prefabStore = GameObject.Find("PrefabStore").GetComponent<PrefabStore>();
        cameraHandler = GameObject.Find("CameraHandler").GetComponent<CameraHandler>();
        consoleHandler = GameObject.Find("ConsoleHandler").GetComponent<ConsoleHandler>();
        worldHandler = GameObject.Find("WorldHandler").GetComponent<WorldHandler>();
        transitionHandler = transition.GetComponent<TransitionHandler>();

        // Starts outside any valid choice, so the first main-menu pass repositions the spinner
        // unless SetMenuState has already synced it.
        lastMenuChoice = -1;

        // Order matters here. SetDefaultGameState calls playerHandler, which is assigned above.
        // UpdateAudioSources must fill allAudioSources before LoadOptions, because LoadOptions
        // ends in TickleOptions, which loops over that array.
        SetDefaultGameState();
        UpdateAudioSources();
        LoadOptions();
        // AddSecond is invoked by its name as a string, so renaming the method stops the clock
        // without any error. The first tick comes after one second, then one every second in every
        // game state.
        InvokeRepeating("AddSecond", 1.0f, 1.0f);
    }

    // Set the default game state
    private void SetDefaultGameState()
    {
        // Resets the session's flags, counters and language to their starting values. Movement
        // stays off and the camera locked until a state change or command enables them. The player
        // handler's item and health displays are refreshed from the new values, and the stats
        // panel starts hidden.
        GameState.playerName = "The Adventurer";
        GameState.debug = false;
        GameState.clip = false;
        GameState.god = false;
        GameState.target = true;
        GameState.fly = false;
        GameState.mouseLook = true;
        GameState.canJump = false;
        GameState.canMove = false;
        GameState.cameraLocked = true;
        GameState.showCrosshair = true;
        GameState.health = Constant.MAX_HEALTH;
        GameState.keys = 0;
        GameState.potions = 0;
        GameState.hasWand = false;
        // The language object must be set before any GetText call, since every text this class
        // builds goes through GameState.language.
        GameState.language = new LanguageEnGb();
        playerHandler.TickleItems();
        playerHandler.TickleHealth();
        stats.SetActive(false);
    }

    // Adds a second to the clock
    private void AddSecond()
    {
        // Called once a second by InvokeRepeating from Start. The count keeps running in the menu
        // and while paused; it is saved, restored, cleared by the resettimer command and shown in
        // the stats text.
        GameState.seconds++;
    }

    // Set the gameState
    public void SetGameState(int newState)
    {
        // Whichever state the first call selects, it removes the loading screen; the loaded flag
        // keeps later calls from searching for it again.
        if (!loaded)
        {
            Destroy(GameObject.Find("LoadingScreen"));
            loaded = true;
        }
        // The version and credit readouts are rewritten on every state change.
        versionReadout.text = Constant.VERSION;
        creditReadout.text = "Galnomex Zalreria © 2023";
        GameState.gameState = newState;
        // Switches on the value just stored. After a case runs, GameState.gameState can differ
        // from newState because some cases call SetGameState again: STATE_NEW ends in
        // STATE_PAUSED.
        switch (GameState.gameState)
        {
            // Any value without its own case lands here, so an unmatched number passed by the
            // setstate command also quits.
            default: // Quitting
                // Saves before the teardown, by the same rule as OnApplicationQuit.
                if (GameState.levelNumber > 0)
                {
                    SaveGame();
                }
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                GameState.runGame = GameState.canMove = false;
                // DestroyMap runs while the world handler still exists; its object is destroyed
                // afterwards together with the other handlers, the menu and the HUD.
                worldHandler.DestroyMap();
                Destroy(worldHandler.gameObject);
                Destroy(cameraHandler.gameObject);
                Destroy(playerHandler.gameObject);
                Destroy(consoleHandler.gameObject);
                Destroy(menu);
                Destroy(hud);
                Application.Quit();
                break;
            case Constant.STATE_MENU: // Main Menu
                // The lock mode is also stored in GameState.cursorState, because during play
                // Update copies that field to Cursor.lockState every frame. Going back to the game
                // therefore keeps the cursor free until something sets cursorState to Locked.
                Cursor.lockState = CursorLockMode.None;
                GameState.cursorState = CursorLockMode.None;
                Cursor.visible = true;
                // The menu always opens on the main page, and SetMenuState resets the choice to
                // the first item.
                menu.SetActive(true);
                hud.SetActive(false);
                transition.SetActive(false);
                dpad.SetActive(false);
                SetMenuState(Constant.MENU_STATE_MAIN);
                GameState.runGame = GameState.canMove = false;
                break;
            case Constant.STATE_PAUSED: // Paused
                // Transition visibility is left alone here, so the new-game and map paths can
                // switch to this state and then show their transition.
                menu.SetActive(false);
                hud.SetActive(false);
                dpad.SetActive(false);
                GameState.runGame = GameState.canMove = false;
                break;
            case Constant.STATE_GAME: // Playing
                // TickleDpad reapplies the dpad's size and opacity; the Dpad object itself is not
                // activated in this case.
                menu.SetActive(false);
                hud.SetActive(true);
                transition.SetActive(false);
                TickleDpad();
                GameState.runGame = GameState.canMove = true;
                break;
            case Constant.STATE_NEW: // New game
                // The new-game command runs first, so any level change it makes shows in the level
                // caption built below. The nested SetGameState then stops play and hides the menu
                // and HUD, and the transition is given STATE_GAME as its final argument.
                GiveCommand(Constant.NEW_GAME_COMMAND);
                SetGameState(Constant.STATE_PAUSED);
                dpad.SetActive(false);
                transition.SetActive(true);
                transitionHandler.StartTransition("", GameState.language.GetText("level") + " " + GameState.levelNumber, "", false, Constant.STATE_GAME);
                break;
            case Constant.STATE_END:
                // hasStarted is cleared so the menu goes back to the title flythrough and title
                // music. START_COMMAND then runs as it does at startup.
                GameState.hasStarted = GameState.canMove = GameState.runGame = false;
                GiveCommand(Constant.START_COMMAND);
                dpad.SetActive(false);
                transition.SetActive(true);
                // The outro uses the joke text keys when the local date's month and day equal
                // Constant.APRIL and Constant.FOOLS_DAY, and the usual keys otherwise. The
                // transition is given STATE_MENU as its final argument.
                System.DateTime timeNow = System.DateTime.Now;
                var isAprilFoolsDayModeActive = timeNow.Month == Constant.APRIL && timeNow.Day == Constant.FOOLS_DAY;
                transitionHandler.StartTransition(
                    GameState.language.GetText(isAprilFoolsDayModeActive ? "outroTitleJoke" : "outroTitle"),
                    GameState.language.GetText(isAprilFoolsDayModeActive ? "outroTopJoke" : "outroTop"),
                    "",
                    true,
                    Constant.STATE_MENU
                );
                break;
            // Nothing happens on entry; Update handles STATE_LOAD on the next frame.
            case Constant.STATE_LOAD: // Loading
                break;
        }
    }

    // Set the menu state
    public void SetMenuState(int newState)
    {
        // Hides all three pages, then shows the requested one; an unknown state leaves none
        // visible. The help and credit text is rebuilt each time the help page opens, with the
        // Android or PC help text chosen by the platform flag.
        GameState.menuState = newState;
        mainMenu.SetActive(false);
        optionsMenu.SetActive(false);
        helpMenu.SetActive(false);
        switch (GameState.menuState)
        {
            case Constant.MENU_STATE_MAIN:
                mainMenu.SetActive(true);
                break;
            case Constant.MENU_STATE_OPTIONS:
                optionsMenu.SetActive(true);
                break;
            case Constant.MENU_STATE_HELP:
                helpMenu.SetActive(true);
                helpText.text = GameState.language.GetText(GameState.android ? "androidHelp" : "pcHelp");
                creditsText.text = GameState.language.GetText("credits");
                break;
        }
        // The choice resets to 0, which puts the spinner at menuSpinnerY. lastMenuChoice is synced
        // at the end, so the next HandleMainMenuInteraction sees no change and does not clear
        // clickingMenu.
        menuChoice = 0;
        mainBookSpinner.anchoredPosition = new Vector3(menuSpinnerX, menuSpinnerY - (menuChoice * menuItemHeight), 0.0f);
        // Readouts for controls the platform lacks are moved off screen: mouse sensitivity on
        // Android, the five dpad readouts elsewhere. Nothing in this class moves them back.
        if (GameState.android)
        {
            mouseSensitivityReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
        }
        else
        {
            dpadTurnSpeedReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
            dpadSizeReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
            dpadSideReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
            dpadStaticReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
            dpadOpacityReadout.rectTransform.anchoredPosition = Constant.OFF_SCREEN_2D;
        }
        lastMenuChoice = menuChoice;
    }

    // Updates the game state
    private void Update()
    {
        // Per-frame dispatch on the current state; several branches only keep the music and the
        // stats text up to date.
        switch (GameState.gameState)
        {
            // Startup path: START_COMMAND runs before the switch to the menu, so a loading screen
            // that is still up is removed only after the command finishes. Because the state then
            // becomes STATE_MENU, this branch runs once each time STATE_LOAD is entered.
            case Constant.STATE_LOAD:
                GiveCommand(Constant.START_COMMAND);
                SetGameState(Constant.STATE_MENU);
                UpdateStats();
                break;
            case Constant.STATE_MENU:
                // The flythrough runs only before a game has started. After that the menu acts as
                // a pause screen, and the player stays where the game left it.
                if (!GameState.hasStarted)
                {
                    HandleMenuMovement();
                }
                // Menu input is read on every menu frame, whether or not a game has started.
                HandleMenuInteraction();
                HandleMusic();
                UpdateStats();
                break;
            case Constant.STATE_PAUSED:
                HandleMusic();
                UpdateStats();
                break;
            case Constant.STATE_GAME:
                // HandleGame and music run only while runGame is set; the stats text updates
                // either way.
                if (GameState.runGame)
                {
                    HandleGame();
                    HandleMusic();
                }
                UpdateStats();
                // mouseLook is recomputed from cursorState on every frame of play, and the cursor
                // is hidden while it is locked, so cursorState is the field to change to lock or
                // free the mouse.
                GameState.mouseLook = GameState.cursorState == CursorLockMode.Locked;
                Cursor.lockState = GameState.cursorState;
                Cursor.visible = !GameState.mouseLook;
                break;
            case Constant.STATE_NEW:
            case Constant.STATE_END:
                HandleMusic();
                break;
        }
        // Spinners are shown for keyboard use and hidden after a click. The toggle runs only when
        // clickingMenu changes, and it does so in every game state.
        if (lastClickingMenu != clickingMenu)
        {
            mainBookSpinner.gameObject.SetActive(!clickingMenu);
            optionsBookSpinner.gameObject.SetActive(!clickingMenu);
            helpBookSpinner.gameObject.SetActive(!clickingMenu);
            lastClickingMenu = clickingMenu;
        }
    }

    // Handult user interaction with the menu
    private void HandleMenuInteraction()
    {
        // The vertical axis and the scroll wheel are summed into one value; Space, Return and
        // keypad Enter all count as choose.
        inputMoveY = Input.GetAxis("Vertical") + Input.GetAxis("Mouse ScrollWheel");
        inputChoose = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        inputEscape = Input.GetKeyDown(KeyCode.Escape);
        // While the console is open the menu pages ignore keys, except Escape below, which closes
        // the console.
        if (!GameState.usingConsole)
        {
            switch (GameState.menuState)
            {
                case Constant.MENU_STATE_MAIN:
                    HandleMainMenuInteraction();
                    break;
                case Constant.MENU_STATE_OPTIONS:
                    HandleOptionsMenuInteraction();
                    break;
                case Constant.MENU_STATE_HELP:
                    HandleHelpMenuInteraction();
                    break;
            }
            // keyLock is released only when the input is back inside the dead zone between
            // -MIN_MOVEMENT and MIN_MOVEMENT. A held key or a long scroll therefore moves the
            // selection one step per push.
            if (inputMoveY > -Constant.MIN_MOVEMENT && inputMoveY < Constant.MIN_MOVEMENT)
            {
                GameState.keyLock = false;
            }
            if (!GameState.hasStarted)
            {
                music = Constant.MUSIC_TITLE;
            }
            // F9 loads the saved game from any menu page.
            if (Input.GetKeyDown(KeyCode.F9))
            {
                GiveCommand("load");
            }
        }
        // Escape closes the console first. Otherwise it resumes a started game, or, before a game
        // has started, returns from the options or help page to the main page. On the title's main
        // page it does nothing.
        if (inputEscape)
        {
            if (GameState.usingConsole)
            {
                consoleHandler.ToggleConsole();
            }
            else if (GameState.hasStarted)
            {
                SetGameState(Constant.STATE_GAME);
            }
            else
            {
                switch (GameState.menuState)
                {
                    case Constant.MENU_STATE_OPTIONS:
                        ChooseOptionsMenuItem();
                        break;
                    case Constant.MENU_STATE_HELP:
                        ChooseHelpMenuItem();
                        break;
                }
            }
        }
    }

    // Handle the user movement/selection through the main menu
    private void HandleMainMenuInteraction()
    {
        // Positive input moves up to the previous item and negative input down to the next,
        // wrapping at both ends. Up from MENU_NEW_GAME goes to MENU_QUIT, and down from MENU_QUIT
        // goes to MENU_NEW_GAME. Each move sets keyLock until the input settles.
        if (!GameState.keyLock)
        {
            if (inputMoveY > Constant.MIN_MOVEMENT)
            {
                if (menuChoice <= Constant.MENU_NEW_GAME)
                {
                    menuChoice = Constant.MENU_QUIT;
                }
                else
                {
                    menuChoice--;
                }
                GameState.keyLock = true;
            }
            else if (inputMoveY < -Constant.MIN_MOVEMENT)
            {
                if (menuChoice >= Constant.MENU_QUIT)
                {
                    menuChoice = Constant.MENU_NEW_GAME;
                }
                else
                {
                    menuChoice++;
                }
                GameState.keyLock = true;
            }
            // Keyboard movement clears clickingMenu, so Update shows the spinners again; the
            // spinner moves only when the choice has changed.
            if (menuChoice != lastMenuChoice)
            {
                clickingMenu = false;
                mainBookSpinner.anchoredPosition = new Vector3(menuSpinnerX, menuSpinnerY - (menuChoice * menuItemHeight), 0.0f);
                lastMenuChoice = menuChoice;
            }
        }
        // Choose still acts while keyLock is set, because it comes from key-down presses and not
        // from the axis.
        if (inputChoose)
        {
            ChooseMainMenuItem(menuChoice);
        }
    }

    // Handle interaction with the options menu
    private void HandleOptionsMenuInteraction()
    {
        // Any choose key leaves the options page; the option values change through the public
        // ChangeOption.
        if (inputChoose)
        {
            ChooseOptionsMenuItem();
        }
    }

    // Handle interaction with the help menu
    private void HandleHelpMenuInteraction()
    {
        if (inputChoose)
        {
            ChooseHelpMenuItem();
        }
    }

    // Choose the item from the main menu
    private void ChooseMainMenuItem(int choice)
    {
        // Shared by keyboard choose and mouse clicks; an unmatched choice does nothing.
        switch (choice)
        {
            case Constant.MENU_NEW_GAME: // THE ADVENTURE BEGINS
                // New game assigns the state directly instead of calling SetGameState, so the
                // STATE_NEW case and its new-game command do not run here, and meanwhile Update
                // only plays MUSIC_DONE for this state. hasStarted is set so that Escape from the
                // menu resumes play.
                GameState.gameState = Constant.STATE_NEW;
                transition.SetActive(true);
                transitionHandler.StartTransition("", GameState.language.GetText("introTop"), GameState.language.GetText("introBottom"), true, Constant.STATE_NEW);
                GameState.hasStarted = true;
                break;
            case Constant.MENU_LOAD_GAME: // LOAD
                // Same path as F9 and the load console command.
                GiveCommand("load");
                break;
            case Constant.MENU_OPTIONS: // OPTIONS
                SetMenuState(Constant.MENU_STATE_OPTIONS);
                break;
            case Constant.MENU_HELP: // HELP
                SetMenuState(Constant.MENU_STATE_HELP);
                break;
            case Constant.MENU_QUIT: // QUIT
                SetGameState(Constant.STATE_QUIT);
                break;
        }
    }

    // Choose the item from the options menu
    private void ChooseOptionsMenuItem()
    {
        // Both subpages return to the main page, where SetMenuState resets the choice to the first
        // item.
        SetMenuState(Constant.MENU_STATE_MAIN);
    }

    // Choose the item from the help menu
    private void ChooseHelpMenuItem()
    {
        SetMenuState(Constant.MENU_STATE_MAIN);
    }

    // Clicked an option from the main menu
    public void ClickMainMenuItem(int choice)
    {
        // Click handlers set clickingMenu before choosing, so Update hides the spinners; keyboard
        // movement on the main menu clears it again.
        clickingMenu = true;
        ChooseMainMenuItem(choice);
    }

    // Clicked an option from the options menu
    public void ClickOptionMenuItem()
    {
        clickingMenu = true;
        ChooseOptionsMenuItem();
    }

    // Clicked an option from the help menu
    public void ClickHelpMenuItem()
    {
        clickingMenu = true;
        ChooseHelpMenuItem();
    }

    // Handle movement of the main menu
    private void HandleMenuMovement()
    {
        // The player's z advances MENU_FLY_SPEED units per second and jumps back to
        // MENU_FLY_EXTENT_FROM once past MENU_FLY_EXTENT_TO, which loops the flythrough.
        menuCameraZ += Constant.MENU_FLY_SPEED * Time.deltaTime;
        if (menuCameraZ > Constant.MENU_FLY_EXTENT_TO)
        {
            menuCameraZ = Constant.MENU_FLY_EXTENT_FROM;
        }
        // The phase in degrees wraps at 360, and its sine scales the yaw between
        // -MENU_ANGLE_EXTENT and MENU_ANGLE_EXTENT. At 90 degrees the yaw equals the extent, at
        // 270 its negative, and at 0 and 180 it is 0.
        menuAngleCycler += Constant.MENU_ANGLE_SPEED * Time.deltaTime;
        if (menuAngleCycler > 360)
        {
            menuAngleCycler -= 360;
        }
        menuAngle = Constant.MENU_ANGLE_EXTENT * Mathf.Sin(menuAngleCycler * Mathf.Deg2Rad);
        // Only z changes; x and y keep the player's current values, and the yaw is applied through
        // SetAngles.
        playerHandler.transform.position = new Vector3(playerHandler.transform.position.x, playerHandler.transform.position.y, menuCameraZ);
        playerHandler.SetAngles(new Vector3(0, menuAngle, 0));
    }

    // Handles the game loop
    private void HandleGame()
    {
        // Escape closes the console if it is open and otherwise opens the menu. When hasStarted is
        // set, Escape in the menu returns to the game.
        inputEscape = Input.GetKeyDown(KeyCode.Escape);
        if (inputEscape)
        {
            if (GameState.usingConsole)
            {
                consoleHandler.ToggleConsole();
            }
            else
            {
                SetGameState(Constant.STATE_MENU);
            }
        }
    }

    // Play some music
    private void HandleMusic()
    {
        // Picks the track for the current state: title music before a game starts, MUSIC_DONE
        // during the new-game and end transitions, and the level music otherwise.
        switch (GameState.gameState)
        {
            case Constant.STATE_MENU:
                if (GameState.hasStarted)
                {
                    HandleGotkMusic();
                }
                else
                {
                    music = Constant.MUSIC_TITLE;
                }
                break;
            case Constant.STATE_NEW:
            case Constant.STATE_END:
                music = Constant.MUSIC_DONE;
                break;
            default:
                HandleGotkMusic();
                break;
        }
        // Tracks play through PlayOneShot, which does not loop, so a finished track starts again
        // on the next call. A changed choice stops the current track first. music indexes
        // prefabStore.music.
        if (musicPlayer.isPlaying)
        {
            if (music != lastMusic)
            {
                musicPlayer.Stop();
                musicPlayer.PlayOneShot(prefabStore.music[music]);
            }
        }
        else
        {
            musicPlayer.PlayOneShot(prefabStore.music[music]);
        }
        // Storing this call's choice is what lets the next call detect a change.
        lastMusic = music;
    }

    // Pick the music for the game world
    private void HandleGotkMusic()
    {
        // Level 5 gets MUSIC_WIZARD, levels 10 and 15 get MUSIC_BOSS, and any other level gets
        // MUSIC_GOTK.
        if (GameState.levelNumber == 5)
        {
            music = Constant.MUSIC_WIZARD;
            return;
        }
        if (GameState.levelNumber == 10 || GameState.levelNumber == 15)
        {
            music = Constant.MUSIC_BOSS;
            return;
        }
        music = Constant.MUSIC_GOTK;
    }

    // Console commands
    public bool GiveCommand(string command)
    {
        // Echoes the trimmed text to the console, then runs it. The result is true when the
        // command succeeded, or, for a chained command, when every part did.
        consoleHandler.Give(command.Trim());
        return ParseCommand(command.Trim());
    }

    // Silent command output
    public bool GiveCommandSilently(string command)
    {
        // Echoes only in debug mode. ParseCommand sends each part of a chained command through
        // here, so the parts are shown one by one only while debugging.
        if (GameState.debug)
        {
            consoleHandler.Give(command.Trim());
        }
        return ParseCommand(command.Trim());
    }

    // Parse a command if one has been given
    private bool ParseCommand(string consoleText)
    {
        // Support multiple commands via semicolons
        if (consoleText.Contains(";"))
        {
            // Every part runs even after one has failed, and the result is false if any part
            // failed. For example, "god;fly" toggles both and returns true, while "god;" runs god
            // but its empty trailing part fails, so it returns false.
            bool success = true;
            foreach (string command in consoleText.Split(';'))
            {
                if (!GiveCommandSilently(command))
                {
                    success = false;
                }
            }
            return success;
        }
        // Standalone commands
        var hasParameters = false;
        // Exceptions from the handlers are caught below. An IndexOutOfRangeException, such as "tp
        // 3,4" reading a missing third value, reports errorParameters. Any other exception, such
        // as int.Parse failing on "map abc", is logged and reports errorExecute. Both cases return
        // false, as empty text does.
        try
        {
            if (consoleText.Length > 0)
            {
                string command = consoleText;
                // The command word is the text before the first space, lowercased only when
                // parameters follow; a bare command is matched exactly as typed, so it must
                // already be lowercase. For example, "say Hi there" gives the command "say" and,
                // later, the parameters "Hi there".
                if (consoleText.Contains(" "))
                {
                    hasParameters = true;
                    command = consoleText.Substring(0, consoleText.IndexOf(' ')).ToLower();
                }
                // First pass, for commands that need no parameters. Most of them still match when
                // parameters follow and simply ignore them; crosshair and position break out
                // instead, so their parameter forms reach the second switch.
                switch (command)
                {
                    case "debug":
                        GameState.debug = !GameState.debug;
                        consoleHandler.Say(GameState.language.GetText("debug") + " " + GameState.language.GetBoolean(GameState.debug));
                        return true;
                    case "kill":
                        playerHandler.Hurt(Constant.KILL_HEALTH);
                        consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("suicide"));
                        return true;
                    // noclip and notarget only print a warning text and change nothing.
                    case "noclip":
                        consoleHandler.Say(GameState.language.GetText("warnClip"));
                        return true;
                    case "notarget":
                        consoleHandler.Say(GameState.language.GetText("warnTarget"));
                        return true;
                    case "clip":
                    case "clipping":
                        GameState.clip = !GameState.clip;
                        playerHandler.TickleController();
                        consoleHandler.Say(GameState.language.GetText("clipping") + " " + GameState.language.GetBoolean(GameState.clip));
                        return true;
                    case "god":
                    case "godmode":
                        GameState.god = !GameState.god;
                        playerHandler.TickleHealth();
                        consoleHandler.Say(GameState.language.GetText("godmode") + " " + GameState.language.GetBoolean(GameState.god));
                        return true;
                    case "target":
                    case "targeting":
                        GameState.target = !GameState.target;
                        consoleHandler.Say(GameState.language.GetText("targeting") + " " + GameState.language.GetBoolean(GameState.target));
                        return true;
                    case "gravity":
                    case "fly":
                    case "flying":
                        GameState.fly = !GameState.fly;
                        consoleHandler.Say(GameState.language.GetText("flying") + " " + GameState.language.GetBoolean(GameState.fly));
                        return true;
                    case "mouse":
                    case "mouselook":
                        GameState.mouseLook = !GameState.mouseLook;
                        consoleHandler.Say(GameState.language.GetText("mouseLook") + " " + GameState.language.GetBoolean(GameState.mouseLook));
                        return true;
                    case "jump":
                    case "canjump":
                        GameState.canJump = !GameState.canJump;
                        consoleHandler.Say(GameState.language.GetText("canJump") + " " + GameState.language.GetBoolean(GameState.canJump));
                        return true;
                    case "move":
                    case "canmove":
                        GameState.canMove = !GameState.canMove;
                        consoleHandler.Say(GameState.language.GetText("canMove") + " " + GameState.language.GetBoolean(GameState.canMove));
                        return true;
                    // lockcamera and unlockcamera set the flag to a fixed value instead of
                    // toggling it.
                    case "lockcamera":
                        GameState.cameraLocked = true;
                        cameraHandler.Tickle();
                        consoleHandler.Say(GameState.language.GetText("cameraLocked"));
                        return true;
                    case "unlockcamera":
                        GameState.cameraLocked = false;
                        cameraHandler.Tickle();
                        consoleHandler.Say(GameState.language.GetText("cameraUnlocked"));
                        return true;
                    case "crosshair":
                        if (!hasParameters)
                        {
                            GameState.showCrosshair = !GameState.showCrosshair;
                            cameraHandler.TickleCrosshair();
                            consoleHandler.Say(GameState.language.GetText("crosshair") + " " + GameState.language.GetBoolean(GameState.showCrosshair));
                            return true;
                        }
                        break;
                    case "position":
                        if (!hasParameters)
                        {
                            consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("isAt") + " " + playerHandler.GetTileX() + "," + playerHandler.GetTileY() + "," + playerHandler.GetTileZ());
                            return true;
                        }
                        break;
                    case "respawn":
                    case "spawn":
                        playerHandler.Spawn();
                        consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("respawned"));
                        return true;
                    case "stats":
                    case "statistics":
                        // Flips the panel based on whether it is currently active; UpdateStats
                        // rebuilds its text.
                        stats.SetActive(!stats.activeInHierarchy);
                        return true;
                    case "save":
                        // Writes the save immediately in any state, including level 0, which
                        // SaveGame stores as FIRST_LEVEL.
                        SaveGame();
                        cameraHandler.Prompt(GameState.language.GetText("saved"), false);
                        consoleHandler.Say(GameState.language.GetText("saved"));
                        return true;
                    case "load":
                    case "reload":
                        LoadGame();
                        consoleHandler.Say(GameState.language.GetText("loaded"));
                        return true;
                    case "end":
                        // The completion message is built before the END state runs START_COMMAND.
                        consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("completedIn") + " " + GeneralUtil.StringifyTimePlayed(GameState.seconds));
                        SetGameState(Constant.STATE_END);
                        return true;
                    case "milk":
                        // Random.Range with int bounds excludes the upper bound, so one of four
                        // text keys is picked, with a suffix from 0 to 3.
                        consoleHandler.Say(GameState.language.GetText("milk" + Random.Range(0, 4)));
                        return true;
                    case "reveal":
                    case "revealmap":
                    case "revealall":
                        playerHandler.RevealMap();
                        consoleHandler.Say(GameState.language.GetText("revealAll"));
                        return true;
                    case "resettimer":
                        GameState.seconds = 0;
                        consoleHandler.Say(GameState.language.GetText("timerReset"));
                        return true;
                    case "quit":
                    case "exit":
                        // The message is shown before quitting because the quit state destroys the
                        // console handler's object.
                        consoleHandler.Say(GameState.language.GetText("quitting"));
                        SetGameState(Constant.STATE_QUIT);
                        return true;
                }
                // No parameterless command matched. A bare word is an error at this point;
                // otherwise the text after the first space becomes the parameters for the second
                // switch.
                if (!hasParameters)
                {
                    consoleHandler.Say(GameState.language.GetText("errorCommandOrParameters"));
                    return false;
                }
                string parameters = consoleText.Substring(consoleText.IndexOf(' ') + 1);
                switch (command)
                {
                    case "impulse":
                        // Parameters must parse as an integer; a FormatException ends in
                        // errorExecute.
                        return Impulse(parameters);
                    case "name":
                        string previousName = GameState.playerName;
                        GameState.playerName = parameters;
                        consoleHandler.Say(previousName + " " + GameState.language.GetText("changedName") + " " + GameState.playerName);
                        return true;
                    case "say":
                        consoleHandler.Say(parameters);
                        return true;
                    case "prompt":
                        cameraHandler.Prompt(parameters, true);
                        consoleHandler.Say(GameState.language.GetText("prompted") + " " + GameState.playerName);
                        return true;
                    case "prompt-silent":
                        cameraHandler.Prompt(parameters, false);
                        consoleHandler.Say(GameState.language.GetText("prompted") + " " + GameState.playerName + " " + GameState.language.GetText("silently"));
                        return true;
                    case "map":
                        // Sets the level, loads it, and refreshes the audio sources, the player
                        // and the camera prompt. The level transition is skipped during startup
                        // loading and the end sequence; in any other state play pauses and the
                        // transition is given STATE_GAME.
                        consoleHandler.Say(GameState.language.GetText("loadingMap") + " " + parameters);
                        GameState.levelNumber = int.Parse(parameters);
                        worldHandler.LoadMap(GameState.levelNumber);
                        consoleHandler.Say(GameState.language.GetText("loadedMap") + " " + parameters);
                        // Retakes the AudioSource snapshot so that volume settings reach the
                        // sources present after the load.
                        UpdateAudioSources();
                        playerHandler.Tickle();
                        cameraHandler.ClearPrompt();
                        if (GameState.gameState != Constant.STATE_LOAD && GameState.gameState != Constant.STATE_END)
                        {
                            SetGameState(Constant.STATE_PAUSED);
                            transition.SetActive(true);
                            transitionHandler.StartTransition("", GameState.language.GetText("level") + " " + GameState.levelNumber, "", false, Constant.STATE_GAME);
                        }
                        return true;
                    case "state":
                    case "setstate":
                    case "gamestate":
                    case "setgamestate":
                        // Any number is accepted; a value without a case in SetGameState quits the
                        // application.
                        SetGameState(int.Parse(parameters));
                        return true;
                    case "menustate":
                    case "setmenustate":
                        SetMenuState(int.Parse(parameters));
                        return true;
                    case "teleport":
                    case "tele":
                    case "tp":
                    case "port":
                    case "position":
                        // Expects three comma-separated integers: "tp 2,0,5" places the player at
                        // tile 2,0,5. Fewer values throw IndexOutOfRangeException, which is
                        // reported as errorParameters.
                        string[] tilePosition = parameters.Split(',');
                        playerHandler.PositionAtTile(new Vector3(int.Parse(tilePosition[0]), int.Parse(tilePosition[1]), int.Parse(tilePosition[2])));
                        consoleHandler.Say(GameState.language.GetText("positioned") + " " + GameState.playerName + " " + GameState.language.GetText("at") + " " + parameters);
                        return true;
                    case "crosshair":
                        // Integer components are divided by 256, so "255,128,0" gives about 0.996,
                        // 0.5 and 0 with alpha 1. Any count other than three reads a fourth value
                        // as alpha, so two values throw an index error, and values after the
                        // fourth are ignored.
                        string[] colourInformation = parameters.Split(',');
                        if (colourInformation.Length == 3)
                        {
                            cameraHandler.ColourCrosshair(new Color(int.Parse(colourInformation[0]) / 256f, int.Parse(colourInformation[1]) / 256f, int.Parse(colourInformation[2]) / 256f, 1f));
                        }
                        else
                        {
                            cameraHandler.ColourCrosshair(new Color(int.Parse(colourInformation[0]) / 256f, int.Parse(colourInformation[1]) / 256f, int.Parse(colourInformation[2]) / 256f, int.Parse(colourInformation[3]) / 256f));
                        }
                        consoleHandler.Say(GameState.language.GetText("coloured") + " " + GameState.playerName + GameState.language.GetText("crosshairChange") + " " + parameters);
                        return true;
                    case "position-camera":
                        GameObject target;
                        // The literal text null selects no object and reports errorNoTarget, as
                        // does a name GameObject.Find cannot resolve. The command returns true in
                        // both cases.
                        if (parameters == "null")
                        {
                            target = null;
                        }
                        else
                        {
                            target = GameObject.Find(parameters);
                        }
                        if (target == null)
                        {
                            consoleHandler.Say(GameState.language.GetText("errorNoTarget") + " " + parameters);
                        }
                        else
                        {
                            cameraHandler.Position(target.transform.position);
                        }
                        return true;
                    case "rotate-camera":
                        string[] angles = parameters.Split(',');
                        cameraHandler.SetAngles(new Vector3(int.Parse(angles[0]), int.Parse(angles[1]), int.Parse(angles[2])));
                        return true;
                    case "destroy":
                        // Like position-camera, destroy, show and hide report errorNoTarget for a
                        // missing object but still return true.
                        GameObject destroyTarget = GameObject.Find(parameters);
                        if (destroyTarget == null)
                        {
                            consoleHandler.Say(GameState.language.GetText("errorNoTarget") + " " + parameters);
                        }
                        else
                        {
                            Destroy(destroyTarget);
                        }
                        return true;
                    case "show":
                        // The null-conditional gives null when no object is found, and a missing
                        // MeshRenderer also compares equal to null; both report errorNoTarget.
                        MeshRenderer showTarget = GameObject.Find(parameters)?.GetComponent<MeshRenderer>();
                        if (showTarget == null)
                        {
                            consoleHandler.Say(GameState.language.GetText("errorNoTarget") + " " + parameters);
                        }
                        else
                        {
                            showTarget.enabled = true;
                        }
                        return true;
                    case "hide":
                        MeshRenderer hideTarget = GameObject.Find(parameters)?.GetComponent<MeshRenderer>();
                        if (hideTarget == null)
                        {
                            consoleHandler.Say(GameState.language.GetText("errorNoTarget") + " " + parameters);
                        }
                        else
                        {
                            hideTarget.enabled = false;
                        }
                        return true;
                    case "setvalue":
                    case "sv":
                    case "option":
                        // Takes key,increment, for example "sv musicVolume,-10", the same format
                        // the public ChangeOption accepts.
                        string[] changeOptions = parameters.Split(',');
                        ChangeOption(changeOptions[0], int.Parse(changeOptions[1]));
                        return true;
                    default:
                        consoleHandler.Say(GameState.language.GetText("errorCommand"));
                        return false;
                }
            }
        }
        catch (System.IndexOutOfRangeException)
        {
            consoleHandler.Say(GameState.language.GetText("errorParameters"));
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
            consoleHandler.Say(GameState.language.GetText("errorExecute"));
        }
        return false;
    }

    // Get an item
    public bool Impulse(string impulse)
    {
        // Converts text to an impulse number; a non-numeric string throws FormatException to the
        // caller.
        return Impulse(int.Parse(impulse));
    }
    public bool Impulse(int impulse)
    {
        // Numbers 1 to 3 grant a key, a potion or the wand; 4 to 6 use one; 9 grants everything;
        // 10 to 13 hurt by 5, 10, 15 and 20. 7, 8 and any other value return false.
        switch (impulse)
        {
            case 1: // Key
                consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("getKey"));
                GameState.keys++;
                playerHandler.GiveItem();
                break;
            case 2: // Potion
                consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("getPotion"));
                GameState.potions++;
                playerHandler.GiveItem();
                break;
            case 3: // Wand
                consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("getWand"));
                GameState.hasWand = true;
                playerHandler.GiveItem();
                break;
            case 4: // Use key
                // Using an item only adjusts the count, with no lower bound applied here, so
                // callers are expected to check that one is held.
                GameState.keys--;
                playerHandler.TickleItems();
                break;
            case 5: // Use potion
                GameState.potions--;
                playerHandler.TickleItems();
                break;
            case 6: // Use wand
                GameState.hasWand = false;
                break;
            case 9: // Everything
                consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("getEverything"));
                // The key count is set to a fixed 99, while potions use Constant.MAX_POTIONS.
                GameState.keys = 99;
                GameState.potions = Constant.MAX_POTIONS;
                GameState.hasWand = true;
                playerHandler.GiveItem();
                break;
            case 10: // Small hurt
                playerHandler.Hurt(5);
                return true;
            case 11: // Medium hurt
                playerHandler.Hurt(10);
                return true;
            case 12: // Large hurt
                playerHandler.Hurt(15);
                return true;
            case 13: // Huge hurt
                playerHandler.Hurt(20);
                return true;
            default:
                return false;
        }
        // Every known impulse reports success; an unknown one returned false above.
        return true;
    }

    // Update the statistics
    private void UpdateStats()
    {
        // Rebuilt on every frame in most states, whether or not the panel is visible. It shows the
        // level, the world position, the tile coordinates and the formatted play time.
        statsLabel.text = "Gauntlet of the King v2.00\nMap: " + GameState.levelNumber +
            "\nReal: " + playerHandler.transform.position.x + "," + playerHandler.transform.position.y + "," + playerHandler.transform.position.z +
            "\nTile: " + playerHandler.GetTileX() + "," + playerHandler.GetTileY() + "," + playerHandler.GetTileZ() +
            "\nTime: " + GeneralUtil.StringifyTimePlayed(GameState.seconds) + "\n";
    }

    // Save the game to PlayerPrefs
    private void SaveGame()
    {
        // General State
        PlayerPrefs.SetString("version", Constant.VERSION);
        // Each key written here has a matching read in LoadGame; renaming only one side loses that
        // value on load.
        PlayerPrefs.SetInt("seconds", GameState.seconds);
        // A level below FIRST_LEVEL, such as 0, is saved as FIRST_LEVEL, so a loaded game never
        // starts before the first level.
        PlayerPrefs.SetInt("levelNumber", (GameState.levelNumber >= Constant.FIRST_LEVEL) ? (GameState.levelNumber) : Constant.FIRST_LEVEL);
        // Location
        PlayerPrefs.SetFloat("playerPositionX", playerHandler.transform.position.x);
        PlayerPrefs.SetFloat("playerPositionY", playerHandler.transform.position.y);
        PlayerPrefs.SetFloat("playerPositionZ", playerHandler.transform.position.z);
        // Only the X and Y of the eye angles are stored; LoadGame rebuilds the rotation with Z 0.
        PlayerPrefs.SetFloat("playerAngleX", playerHandler.GetEyeAngles().x);
        PlayerPrefs.SetFloat("playerAngleY", playerHandler.GetEyeAngles().y);
        // Playing
        PlayerPrefs.SetInt("health", GameState.health);
        PlayerPrefs.SetInt("keys", GameState.keys);
        PlayerPrefs.SetInt("potions", GameState.potions);
        PlayerPrefs.SetInt("hasWand", (GameState.hasWand) ? 1 : 0);
        PlayerPrefs.SetInt("item", GameState.item);
        // Maps
        PlayerPrefs.SetString("enemies", worldHandler.SerialiseEnemies());
        PlayerPrefs.SetString("removedTiles", worldHandler.GetRemovedTiles());
        PlayerPrefs.SetString("mapTiles", playerHandler.SerialiseMap());
    }

    // Load the game from PlayerPrefs
    private void LoadGame()
    {
        // hasStarted is set first, so afterwards the menu acts as a pause screen and Escape
        // resumes play.
        GameState.hasStarted = true;
        // Version
        string version = PlayerPrefs.GetString("version", Constant.VERSION);
        if (!version.Equals(Constant.VERSION))
        {
            consoleHandler.Say(GameState.language.GetText("versionMismatch") + ": " + version + " vs " + Constant.VERSION);
        }
        // General State
        GameState.seconds = PlayerPrefs.GetInt("seconds", 0);
        GameState.levelNumber = PlayerPrefs.GetInt("levelNumber", Constant.FIRST_LEVEL);
        // The map is loaded through the console command before anything else is restored, so
        // position, angles, enemies and tiles are applied to the loaded map. With no save, the
        // level falls back to FIRST_LEVEL.
        GiveCommand("map " + GameState.levelNumber);
        // Location
        float playerPositionX = PlayerPrefs.GetFloat("playerPositionX", -1.0f);
        float playerPositionY = PlayerPrefs.GetFloat("playerPositionY", -1.0f);
        float playerPositionZ = PlayerPrefs.GetFloat("playerPositionZ", -1.0f);
        if (playerPositionX > -1.0f && playerPositionZ > -1.0f)
        {
            playerHandler.Position(new Vector3(playerPositionX, playerPositionY, playerPositionZ));
        }
        // Angles follow the same rule: both must exceed -1 to be applied.
        float playerAngleX = PlayerPrefs.GetFloat("playerAngleX", -1.0f);
        float playerAngleY = PlayerPrefs.GetFloat("playerAngleY", -1.0f);
        if (playerAngleX > -1.0f && playerAngleY > -1.0f)
        {
            playerHandler.SetAngles(new Vector3(playerAngleX, playerAngleY, 0));
        }
        // Playing
        GameState.health = PlayerPrefs.GetInt("health", Constant.MAX_HEALTH);
        GameState.keys = PlayerPrefs.GetInt("keys", 0);
        GameState.potions = PlayerPrefs.GetInt("potions", 0);
        GameState.hasWand = (PlayerPrefs.GetInt("hasWand", 0) == 1) ? true : false;
        GameState.item = PlayerPrefs.GetInt("item", 0);
        // Maps
        worldHandler.DeserialiseEnemies(PlayerPrefs.GetString("enemies", ""));
        worldHandler.DeserialiseRemovedTiles(PlayerPrefs.GetString("removedTiles", ""));
        playerHandler.DeserialiseMap(PlayerPrefs.GetString("mapTiles", ""));
        // Tickle refreshes the player once every value has been restored.
        playerHandler.Tickle();
    }

    // Change an option
    public void ChangeOption(string parameters)
    {
        // Public form for a single "key,increment" string. Text without a comma throws
        // IndexOutOfRangeException and a non-numeric increment throws FormatException; neither is
        // caught here.
        string[] change = parameters.Split(',');
        string key = change[0];
        int increment = int.Parse(change[1]);
        ChangeOption(key, increment);
    }
    private void ChangeOption(string key, int increment)
    {
        // Numeric options add the increment and clamp to their range. For example, a sound volume
        // of 95 plus 10 is 105, which is cut to MAX_VOLUME whenever that is below 105. Boolean
        // options flip and ignore the increment.
        switch (key)
        {
            case "soundVolume":
                GameState.soundVolume += increment;
                if (GameState.soundVolume < Constant.MIN_VOLUME)
                {
                    GameState.soundVolume = Constant.MIN_VOLUME;
                }
                if (GameState.soundVolume > Constant.MAX_VOLUME)
                {
                    GameState.soundVolume = Constant.MAX_VOLUME;
                }
                break;
            case "musicVolume":
                GameState.musicVolume += increment;
                if (GameState.musicVolume < Constant.MIN_VOLUME)
                {
                    GameState.musicVolume = Constant.MIN_VOLUME;
                }
                if (GameState.musicVolume > Constant.MAX_VOLUME)
                {
                    GameState.musicVolume = Constant.MAX_VOLUME;
                }
                break;
            case "showCrosshair":
                GameState.showCrosshair = !GameState.showCrosshair;
                break;
            case "showShadows":
                GameState.showShadows = !GameState.showShadows;
                break;
            case "cullEnemies":
                GameState.cullEnemies = !GameState.cullEnemies;
                break;
            case "simpleShaders":
                GameState.simpleShaders = !GameState.simpleShaders;
                break;
            case "mouseSensitivity":
                GameState.mouseSensitivity += increment;
                if (GameState.mouseSensitivity < Constant.MIN_MOUSE_SENSITIVITY)
                {
                    GameState.mouseSensitivity = Constant.MIN_MOUSE_SENSITIVITY;
                }
                if (GameState.mouseSensitivity > Constant.MAX_MOUSE_SENSITIVITY)
                {
                    GameState.mouseSensitivity = Constant.MAX_MOUSE_SENSITIVITY;
                }
                break;
            case "dpadTurnSpeed":
                GameState.dpadTurnSpeed += increment;
                if (GameState.dpadTurnSpeed < Constant.MIN_DPAD_TURN_SPEED)
                {
                    GameState.dpadTurnSpeed = Constant.MIN_DPAD_TURN_SPEED;
                }
                if (GameState.dpadTurnSpeed > Constant.MAX_DPAD_TURN_SPEED)
                {
                    GameState.dpadTurnSpeed = Constant.MAX_DPAD_TURN_SPEED;
                }
                break;
            case "dpadStatic":
                GameState.dpadStatic = !GameState.dpadStatic;
                break;
            case "dpadSide":
                GameState.dpadSide = !GameState.dpadSide;
                break;
            case "dpadSize":
                GameState.dpadSize += increment;
                // dpadSize is clamped between DPAD_SIZE_SMALL and DPAD_SIZE_LARGE; TickleDpad
                // treats any value other than small or medium as large.
                if (GameState.dpadSize < Constant.DPAD_SIZE_SMALL)
                {
                    GameState.dpadSize = Constant.DPAD_SIZE_SMALL;
                }
                if (GameState.dpadSize > Constant.DPAD_SIZE_LARGE)
                {
                    GameState.dpadSize = Constant.DPAD_SIZE_LARGE;
                }
                break;
            case "dpadOpacity":
                GameState.dpadOpacity += increment;
                if (GameState.dpadOpacity < Constant.MIN_DPAD_OPACITY)
                {
                    GameState.dpadOpacity = Constant.MIN_DPAD_OPACITY;
                }
                if (GameState.dpadOpacity > Constant.MAX_DPAD_OPACITY)
                {
                    GameState.dpadOpacity = Constant.MAX_DPAD_OPACITY;
                }
                break;
            default:
                // An unknown key only logs a warning; the click, refresh and save below still run.
                Debug.LogWarning("Invalid key: " + key);
                break;
        }
        // Every change plays the click sound, refreshes and applies all options, then writes them
        // all to PlayerPrefs.
        playerHandler.PlaySound(Constant.SND_CLICK);
        TickleOptions();
        SaveOptions();
    }

    // Save the options
    private void SaveOptions()
    {
        // Keys must match LoadOptions. Mouse sensitivity is stored under mouseSpeed, and booleans
        // are stored as 1 or 0.
        PlayerPrefs.SetInt("soundVolume", GameState.soundVolume);
        PlayerPrefs.SetInt("musicVolume", GameState.musicVolume);
        PlayerPrefs.SetInt("showCrosshair", (GameState.showCrosshair) ? 1 : 0);
        PlayerPrefs.SetInt("cullEnemies", (GameState.cullEnemies) ? 1 : 0);
        PlayerPrefs.SetInt("showShadows", (GameState.showShadows) ? 1 : 0);
        PlayerPrefs.SetInt("simpleShaders", (GameState.simpleShaders) ? 1 : 0);
        PlayerPrefs.SetInt("mouseSpeed", GameState.mouseSensitivity);
        PlayerPrefs.SetInt("dpadTurnSpeed", GameState.dpadTurnSpeed);
        PlayerPrefs.SetInt("dpadStatic", (GameState.dpadStatic) ? 1 : 0);
        PlayerPrefs.SetInt("dpadSide", (GameState.dpadSide) ? 1 : 0);
        PlayerPrefs.SetInt("dpadSize", GameState.dpadSize);
        PlayerPrefs.SetInt("dpadOpacity", GameState.dpadOpacity);
    }

    // Load the options
    private void LoadOptions()
    {
        // Each value falls back to a default when absent: volumes 100, dpad opacity 30, crosshair
        // and shadows on, and enemy culling on only for Android. Values are not clamped on load,
        // unlike in ChangeOption.
        GameState.soundVolume = PlayerPrefs.GetInt("soundVolume", 100);
        GameState.musicVolume = PlayerPrefs.GetInt("musicVolume", 100);
        GameState.showCrosshair = (PlayerPrefs.GetInt("showCrosshair", 1) == 1) ? true : false;
        GameState.cullEnemies = (PlayerPrefs.GetInt("cullEnemies", (GameState.android) ? 1 : 0) == 1) ? true : false;
        GameState.showShadows = (PlayerPrefs.GetInt("showShadows", 1) == 1) ? true : false;
        GameState.simpleShaders = (PlayerPrefs.GetInt("simpleShaders", 0) == 1) ? true : false;
        GameState.mouseSensitivity = PlayerPrefs.GetInt("mouseSpeed", Constant.DEFAULT_MOUSE_SENSITIVITY);
        GameState.dpadTurnSpeed = PlayerPrefs.GetInt("dpadTurnSpeed", Constant.DEFAULT_DPAD_TURN_SPEED);
        GameState.dpadStatic = (PlayerPrefs.GetInt("dpadStatic", 0) == 1) ? true : false;
        GameState.dpadSide = (PlayerPrefs.GetInt("dpadSide", 1) == 1) ? true : false;
        GameState.dpadSize = PlayerPrefs.GetInt("dpadSize", Constant.DEFAULT_DPAD_SIZE);
        GameState.dpadOpacity = PlayerPrefs.GetInt("dpadOpacity", 30);
        // Applying readouts, shadows, volume and dpad here puts the stored options into effect at
        // startup.
        TickleOptions();
    }

    // Updates the list of all active sound sources
    private void UpdateAudioSources()
    {
        // Finds the sources present at the moment of the call; it runs at startup and after each
        // map load.
        allAudioSources = FindObjectsOfType<AudioSource>();
    }

    // Ensure option readouts are correct
    public void TickleOptions()
    {
        // Rewrites every option readout in the current language, including the readouts moved off
        // screen.
        soundVolumeReadout.text = GameState.language.GetText("soundVolume") + ": " + GameState.soundVolume;
        musicVolumeReadout.text = GameState.language.GetText("musicVolume") + ": " + GameState.musicVolume;
        showCrosshairReadout.text = GameState.language.GetText("showCrosshair") + ": " + GameState.language.GetBoolean(GameState.showCrosshair);
        cullEnemiesReadout.text = GameState.language.GetText("cullEnemies") + ": " + GameState.language.GetBoolean(GameState.cullEnemies);
        showShadowsReadout.text = GameState.language.GetText("showShadows") + ": " + GameState.language.GetBoolean(GameState.showShadows);
        simpleShadersReadout.text = GameState.language.GetText("simpleShaders") + ": " + GameState.language.GetBoolean(GameState.simpleShaders);
        mouseSensitivityReadout.text = GameState.language.GetText("mouseSensitivity") + ": " + GameState.mouseSensitivity;
        dpadTurnSpeedReadout.text = GameState.language.GetText("dpadTurnSpeed") + ": " + GameState.dpadTurnSpeed;
        dpadStaticReadout.text = GameState.language.GetText("dpadStatic") + ": " + GameState.language.GetBoolean(GameState.dpadStatic);
        dpadSideReadout.text = GameState.language.GetText("dpadSide") + ": " + GameState.language.GetText(GameState.dpadSide ? "right" : "left");
        dpadSizeReadout.text = GameState.language.GetText("dpadSize") + ": " + GeneralUtil.GetDpadSizeReadout(GameState.dpadSize);
        dpadOpacityReadout.text = GameState.language.GetText("dpadOpacity") + ": " + GameState.dpadOpacity;
        // Shadows from the player's glow light are hard when enabled and none otherwise.
        playerGlow.shadows = (GameState.showShadows) ? LightShadows.Hard : LightShadows.None;
        TickleAudioVolume();
        TickleDpad();
        // An exception from the crosshair refresh is discarded, so the method still returns
        // normally; the other refreshes have already run above.
        try
        {
            cameraHandler.TickleCrosshair();
        }
        catch (System.Exception)
        {
        }
    }

    // Ensure dpad is correct
    public void TickleDpad()
    {
        // The size selects the scale of both dpads and the squared distance stored in
        // GameState.dpadDistance; any value other than small or medium gets the large settings.
        switch (GameState.dpadSize)
        {
            case Constant.DPAD_SIZE_SMALL: // Small
                dpad.transform.localScale = Constant.DPAD_DIMENSIONS_SMALL;
                dummyDpad.transform.localScale = Constant.DPAD_DIMENSIONS_SMALL;
                GameState.dpadDistance = Constant.SQUARED_SMALL_DPAD_DISTANCE;
                break;
            case Constant.DPAD_SIZE_MEDIUM: // Medium
                dpad.transform.localScale = Constant.DPAD_DIMENSIONS_MEDIUM;
                dummyDpad.transform.localScale = Constant.DPAD_DIMENSIONS_MEDIUM;
                GameState.dpadDistance = Constant.SQUARED_MEDIUM_DPAD_DISTANCE;
                break;
            default: // Large
                dpad.transform.localScale = Constant.DPAD_DIMENSIONS_LARGE;
                dummyDpad.transform.localScale = Constant.DPAD_DIMENSIONS_LARGE;
                GameState.dpadDistance = Constant.SQUARED_LARGE_DPAD_DISTANCE;
                break;
        }
        // Opacity is a percentage, so 30 gives an alpha of 0.3.
        dpadImage.color = new Color(1, 1, 1, GameState.dpadOpacity / 100f);
        dummyDpadImage.color = new Color(1, 1, 1, GameState.dpadOpacity / 100f);
        // The dummy dpad is shown only on Android.
        dummyDpad.SetActive(GameState.android);
    }

    // Update the audio sources
    private void TickleAudioVolume()
    {
        // Volumes are percentages: 100 gives 1.0 and 50 gives 0.5. Destroyed sources in the
        // snapshot compare equal to null and are skipped. The music player is one of the
        // snapshot's sources, so its music volume is set after the loop to override the sound
        // volume.
        foreach (AudioSource source in allAudioSources)
        {
            if (source != null)
            {
                source.volume = GameState.soundVolume / 100.0f;
            }
        }
        musicPlayer.volume = GameState.musicVolume / 100.0f;
    }

    // On pause
    private void OnApplicationPause(bool paused)
    {
        // Saves when the application is paused, such as a mobile app going to the background, but
        // not while on level 0 or below. Resuming does nothing.
        if (paused && GameState.levelNumber > 0)
        {
            SaveGame();
        }
    }

    // Save on app quit
    private void OnApplicationQuit()
    {
        // Same rule as on pause: quitting from the title map does not overwrite the save. After the
        // quit state has torn the world down, it has saved already.
        if (GameState.levelNumber > 0 && worldHandler != null)
        {
            SaveGame();
        }
    }
}
