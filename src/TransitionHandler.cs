/*
 * Shows a three-line title card, fades it out, then sets a new game state through GameHandler.
 * StartTransition writes the texts at full opacity and arms a countdown; Update starts the fade
 * when that countdown ends or on any key or touch, lowering alpha by TRANSITION_FADE_AMOUNT per
 * second and calling SetGameState once alpha reaches zero. Start must run first, since it finds
 * the texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransitionHandler : MonoBehaviour
{
	private bool waitForInput = false;
	private bool transitioning = false;

	private int newState;

	private float countdownTime;
	private float fadeTime;

	private float bloodRed, bloodGreen, bloodBlue;
	private float brownRed, brownGreen, brownBlue;
	private float alpha;

	private Text title;
	private Text top;
	private Text bottom;

	private GameHandler gameHandler;

	private void Start()
	{
		title = GameObject.Find("TransitionTitle").GetComponent<Text>();
		top = GameObject.Find("TransitionTop").GetComponent<Text>();
		bottom = GameObject.Find("TransitionBottom").GetComponent<Text>();
		gameHandler = GameObject.Find("GameHandler").GetComponent<GameHandler>();
		// Scene colours are stored once so the fade changes only alpha.
		bloodRed = title.color.r;
		bloodGreen = title.color.g;
		bloodBlue = title.color.b;
		brownRed = top.color.r;
		brownGreen = top.color.g;
		brownBlue = top.color.b;
	}

	private void Update()
	{
		if(transitioning)
		{
			// With waitForInput set the countdown never runs, so only a key press or touch starts
			// the fade.
			if(!waitForInput)
			{
				if(countdownTime > 0.0f)
				{
					countdownTime -= Time.deltaTime;
				}
				else
				{
					// The expired countdown re-arms fadeTime every frame, so this fade carries on
					// to zero; a fade started by input alone lasts TRANSITION_FADE_TIMEOUT seconds
					// per press.
					fadeTime = Constant.TRANSITION_FADE_TIMEOUT;
				}
			}
			if(Input.anyKeyDown || Input.touches.Length != 0)
			{
				fadeTime = Constant.TRANSITION_FADE_TIMEOUT;
			}
			if(fadeTime > 0.0f)
			{
				fadeTime -= Time.deltaTime;
				if(alpha > 0.0f)
				{
					alpha -= Constant.TRANSITION_FADE_AMOUNT * Time.deltaTime;
				}
				else
				{
					alpha = 0.0f;
				}
				title.color = new Color(bloodRed, bloodGreen, bloodBlue, alpha);
				top.color = new Color(brownRed, brownGreen, brownBlue, alpha);
				// The bottom line reuses the title's colour, not the top's.
				bottom.color = new Color(bloodRed, bloodGreen, bloodBlue, alpha);
				if(alpha <= 0.0f)
				{
					fadeTime = 0.0f;
					transitioning = false;
					gameHandler.SetGameState(newState);
				}
			}
		}
	}

	public void StartTransition(string titleText, string topText, string bottomText, bool waitForInput, int newState)
	{
		title.text = titleText;
		top.text = topText;
		bottom.text = bottomText;
		alpha = 1.0f;
		title.color = new Color(bloodRed, bloodGreen, bloodBlue, alpha);
		top.color = new Color(brownRed, brownGreen, brownBlue, alpha);
		bottom.color = new Color(bloodRed, bloodGreen, bloodBlue, alpha);
		this.waitForInput = waitForInput;
		this.newState = newState;
		countdownTime = Constant.TRANSITION_TIMEOUT;
		fadeTime = 0.0f;
		transitioning = true;
	}
}
