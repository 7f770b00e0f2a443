/*
 * Runs an in-game text console. The backtick or tilde key toggles it; on touch screens holding
 * both top corners opens it, and while it is open a fresh touch in either top corner closes it.
 * While open it keeps the input field focused, sends the trimmed text to GameHandler.GiveCommand
 * on Return, and lets Up and Down step through the fixed-size history that Give fills by
 * scrolling. TickleConsole brings the input field and GameState.canMove in line with
 * GameState.usingConsole, and every frame the background panel slides toward its open or closed
 * position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleHandler : MonoBehaviour {

    /// <summary>
    /// Anchored positions the background eases toward in Update.
    /// </summary>
    public Vector2 consoleOpenPosition;
    public Vector2 consoleClosedPosition;

    public RectTransform consoleBackground;

    public Text consoleHistoryLabel;

    public InputField console;

    /// <summary>
    /// An index into consoleHistory. It starts at CONSOLE_HISTORY_LINES and is reset to it after a
    /// send, so the first Up press lands on the newest line.
    /// </summary>
    private byte lastCommandIndex = Constant.CONSOLE_HISTORY_LINES;
    
    /// <summary>
    /// Oldest line at index 0, newest at the last index; slots stay null until Give fills them.
    /// </summary>
    private string[] consoleHistory;

    private Touch mouseTouch;

    private GameHandler gameHandler;

    // Start is called before the first frame update
    private void Start() {
        consoleHistory = new string[Constant.CONSOLE_HISTORY_LINES];
        gameHandler = GameObject.Find("GameHandler").GetComponent<GameHandler>();
    }

    // Update is called once per frame
    private void Update() {
        bool backtick = Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote);
        bool returnKey = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        List<Touch> currentTouches = new();

        foreach (Touch touch in Input.touches) {
            currentTouches.Add(touch);
        }

        if (backtick) {
            ToggleConsole();
        }

        bool isTouchingTopLeftCorner = false;
        bool isTouchingTopRightCorner = false;

        foreach (Touch touch in currentTouches) {
            switch (touch.phase) {
                case TouchPhase.Began:
                    // A new touch in either top corner square of CONSOLE_CATCHMENT_AREA (32 px)
                    // toggles only while the console is open, so a single tap can close it but
                    // never open it.
                    if (GameState.usingConsole && ((touch.position.x < Constant.CONSOLE_CATCHMENT_AREA) || (touch.position.x > Screen.width - Constant.CONSOLE_CATCHMENT_AREA)) && (touch.position.y > Screen.height - Constant.CONSOLE_CATCHMENT_AREA)) {
                        ToggleConsole();
                    }
                    
                    break;

                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    // One touch sets at most one corner flag, so opening by touch needs two
                    // fingers held at once.
                    if ((touch.position.x < Constant.CONSOLE_CATCHMENT_AREA) && (touch.position.y > Screen.height - Constant.CONSOLE_CATCHMENT_AREA)) {
                        isTouchingTopLeftCorner = true;
                    } else if ((touch.position.x > Screen.width - Constant.CONSOLE_CATCHMENT_AREA) && (touch.position.y > Screen.height - Constant.CONSOLE_CATCHMENT_AREA)) {
                        isTouchingTopRightCorner = true;
                    }
                    
                    break;
            }
        }

        // This sets rather than toggles, so holding both corners keeps it open; TickleConsole
        // still runs on each such frame and clears the field each time.
        if (isTouchingTopLeftCorner && isTouchingTopRightCorner) {
            GameState.usingConsole = true;
            TickleConsole();
        }

        // A disabled or hidden field forces the flag off, so usingConsole follows the field once
        // TickleConsole has closed it.
        if (!console.interactable || !console.IsActive()) {
            GameState.usingConsole = false;
        }

        if (GameState.usingConsole) {
            console.ActivateInputField();
            console.MoveTextEnd(false);

            if (returnKey) {
                SendCommand();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                // From the reset value 13 the first press shows slot 12, the newest; at 0 further
                // presses keep showing the oldest slot.
                if (lastCommandIndex > 0) {
                    lastCommandIndex--;
                }
                
                console.text = consoleHistory[lastCommandIndex];
            }

            // Down stops at slot 12, so after two Ups (index 11) one Down returns to 12 and the
            // index never climbs back to 13.
            if (Input.GetKeyDown(KeyCode.DownArrow) && (lastCommandIndex < Constant.CONSOLE_HISTORY_LINES - 1)) {
                lastCommandIndex++;
                console.text = consoleHistory[lastCommandIndex];
            }
        }

        // The factor deltaTime × 4 moves the panel a share of the remaining gap each frame, about
        // 0.067 at 60 fps, so it eases in and slows near the target.
        consoleBackground.anchoredPosition = Vector2.Lerp(consoleBackground.anchoredPosition, GameState.usingConsole ? consoleOpenPosition : consoleClosedPosition, Time.deltaTime * Constant.CONSOLE_MOVE_SPEED);
    }

    public void SendCommand() {
        gameHandler.GiveCommand(console.text.Trim());
        console.text = "";
        console.ActivateInputField();
        // Back to 13 so the next Up starts again at the newest slot.
        lastCommandIndex = Constant.CONSOLE_HISTORY_LINES;
    }

    public void ToggleConsole() {
        GameState.usingConsole = !GameState.usingConsole;
        TickleConsole();
    }

    public void Say(string line) {
        Give("> " + line);
    }

    public void Give(string line) {
        // Shifts every line down one slot, dropping slot 0, to free the last slot for the new
        // line.
        for (int i = 0; i < Constant.CONSOLE_HISTORY_LINES - 1; i++) {
            consoleHistory[i] = consoleHistory[i + 1];
        }

        consoleHistory[Constant.CONSOLE_HISTORY_LINES - 1] = line;
        // The label is rebuilt from all 13 slots on every call; a null slot adds just "\n", since
        // concatenating null in C# gives an empty string.
        consoleHistoryLabel.text = "";
        
        foreach (string text in consoleHistory) {
            consoleHistoryLabel.text += text + "\n";
        }
    }

    /// <summary>
    /// Opening blocks player movement and clears and focuses the field; closing restores movement
    /// and deactivates and hides the field, which Update then reads as closed.
    /// </summary>
    public void TickleConsole() {
        if (GameState.usingConsole) {
            GameState.canMove = false;
            
            console.gameObject.SetActive(true);
            console.ActivateInputField();
            console.text = "";
            console.interactable = true;
            console.Select();
            console.ActivateInputField();

            return;
        }

        GameState.canMove = true;
        
        console.text = "";
        console.interactable = false;
        console.DeactivateInputField();
        console.gameObject.SetActive(false);
    }

}
