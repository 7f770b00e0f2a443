/*
 * Drives the camera and its on-screen prompt: each frame it copies the player's eye position and
 * angles onto the transform while GameState.cameraLocked is set, and counts down a timer that
 * blanks the prompt label when it runs out. Start finds the sound source, prefab store, player
 * handler, prompt label and crosshair by object name, so those objects must exist before any other
 * method runs. Other code shows prompts, recolours or hides the crosshair, and places the camera
 * directly when it is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraHandler : MonoBehaviour {

    /// <summary>
    /// Seconds left before the prompt clears; Prompt refills it to PROMPT_TIMEOUT (3 s).
    /// </summary>
    private float promptTick;
    
    /// <summary>
    /// Prompt text as given, still holding '^' marks, so a repeat of the same text can be
    /// recognised.
    /// </summary>
    private string lastPromptText;

    private AudioSource sounder;

    private Text promptLabel;
    private RawImage crosshair;

    private PrefabStore prefabStore;
    
    private PlayerHandler playerHandler;

    // Start is called before the first frame update
    private void Start() {
        sounder = GetComponent<AudioSource>();
        prefabStore = GameObject.Find("PrefabStore").GetComponent<PrefabStore>();
        playerHandler = GameObject.Find("PlayerHandler").GetComponent<PlayerHandler>();
        promptLabel = GameObject.Find("PromptLabel").GetComponent<Text>();
        crosshair = GameObject.Find("Crosshair").GetComponent<RawImage>();
    }

    // Update is called once per frame
    private void Update() {
        HandlePositioning();
        HandleTimers();
    }

    private void HandlePositioning() {
        if (GameState.cameraLocked) {
            transform.localPosition = playerHandler.GetEyePosition();
            transform.localEulerAngles = playerHandler.GetEyeAngles();
        }
    }
    
    private void HandleTimers() {
        if (promptTick <= 0.0f) {
            // Once the timer is at or below zero this runs on every frame, not just once, keeping
            // the label blank.
            promptLabel.text = lastPromptText = "";
           return;
        }

        promptTick -= Time.deltaTime;
    }

    public void Prompt(string text, bool audibly) {
        // The same text again only restarts the 3 s timer, with no label rewrite and no sound.
        if (text.Equals(lastPromptText)) {
            promptTick = Constant.PROMPT_TIMEOUT;
            return;
        }

        // Each '^' becomes a line break on screen, while lastPromptText keeps the '^' form for the
        // comparison above.
        promptLabel.text = (lastPromptText = text).Replace("^", "\n");
        promptTick = Constant.PROMPT_TIMEOUT;

        if (audibly) {
            PlaySound(Constant.SND_PROMPT);
        }
    }

    public void ClearPrompt() {
        promptLabel.text = lastPromptText = "";
    }

    private void PlaySound(int index) {
        sounder.PlayOneShot(prefabStore.sounds[index]);
    }

    public void Position(Vector3 newPosition) {
        transform.localPosition = newPosition;
    }

    public void SetAngles(Vector3 newEulerAngles) {
        transform.localEulerAngles = newEulerAngles;
    }

    public void ColourCrosshair(Color newColour) {
        crosshair.color = newColour;
    }

    /// <summary>
    /// Forces the eye sync outside Update, still only when the camera is locked.
    /// </summary>
    public void Tickle() {
        HandlePositioning();
    }

    public void TickleCrosshair() {
        crosshair.gameObject.SetActive(GameState.showCrosshair);
    }

}
