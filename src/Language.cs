/*
 * Supplies display text by key. Language wraps a key-to-string dictionary and returns the stored
 * text, or a TEXT(key) placeholder when the key is absent. LanguageEnGb fills that dictionary with
 * English entries in its constructor, so a further language is a subclass that adds the same keys.
 */
using System.Collections.Generic;

public class Language
{
	/// <summary>
	/// Filled by subclass constructors; Add throws ArgumentException on a repeated key, so each key
	/// may be added only once.
	/// </summary>
	public Dictionary<string, string> text = new Dictionary<string, string>();

	/// <summary>
	/// Example: with LanguageEnGb, GetText("level") returns "Level" and GetText("levle") returns
	/// "TEXT(levle)". A null key makes TryGetValue throw ArgumentNullException.
	/// </summary>
	public string GetText(string key)
	{
		string value;
		if(text.TryGetValue(key, out value))
		{
			return value;
		}
		return "TEXT(" + key + ")";
	}

	/// <summary>
	/// Looks up the entries keyed "true" and "false", which are on and off in LanguageEnGb. The
	/// fallback concatenates the bool itself, which formats as True or False, so an absent entry
	/// yields "TEXT(False)" rather than "TEXT(false)".
	/// </summary>
	public string GetBoolean(bool boolean)
	{
		string value;
		if(text.TryGetValue(boolean ? "true" : "false", out value))
		{
			return value;
		}
		return "TEXT(" + boolean + ")";
	}
}

/// <summary>
/// Declared without an access modifier, so it is internal to its assembly.
/// </summary>
class LanguageEnGb : Language
{
	/// <summary>
	/// Keys added here are the ones GetText resolves; any key left out falls back to the
	/// placeholder. Embedded \n characters split a text across lines.
	/// </summary>
	public LanguageEnGb()
	{
		text.Add("true", "on");
		text.Add("false", "off");
		// Separate help texts for keyboard-and-mouse and for touch controls.
		text.Add("pcHelp", "Use WASD to move and the mouse to aim.\nUse the left mouse button to use the item held.\nUse the scroll wheel or number keys to switch item.\nHold shift to run.");
		text.Add("androidHelp", "Press and hold the left side of the screen to use the dpad for movement and looking around.\nTap the right hand side of the screen to use the item held or to punch.\nSwitch items by tapping the items bar in the bottom right.\nPress the back to to open the menu.");
		text.Add("credits", "Programming & design by Jane Roe\nArtwork by John Doe & Jane Roe\nSound effects by Jane Roe\nMusic by John Doe & Alex Smith\nWith thanks to GIMP, SFXR, BFXR & FL Studio");
		text.Add("soundVolume", "Sound volume");
		text.Add("musicVolume", "Music volume");
		text.Add("showCrosshair", "Show crosshair");
		text.Add("cullEnemies", "Cull dead enemies");
		text.Add("showShadows", "Shadows");
		text.Add("simpleShaders", "Simple shaders");
		text.Add("mouseSensitivity", "Mouse speed");
		text.Add("dpadTurnSpeed", "Turn speed");
		text.Add("dpadStatic", "Static dpad");
		text.Add("dpadSide", "Dpad side");
		text.Add("dpadSize", "Dpad size");
		text.Add("dpadOpacity", "Dpad opacity");
		text.Add("left", "Left");
		text.Add("right", "Right");
		text.Add("small", "Small");
		text.Add("medium", "Medium");
		text.Add("large", "Large");
		// Intro and outro text come split into title, top and bottom parts, matching the three
		// text slots that TransitionHandler.StartTransition fills.
		text.Add("introTop", "Hero needed!\nA hero is needed to rescue the Princess.\nShe is locked somewhere inside the\nKing's castle and could be in danger");
		text.Add("introBottom", "You have chosen to undertake this task.\nFind the Princess and bring her to safety.");
		text.Add("outroTitle", "Congratulations!");
		// Each key ending in Joke is an alternate wording of the same key without that suffix.
		text.Add("outroTitleJoke", "CONGLATURATION !!!");
		text.Add("outroTop", "You found Princess Rina!\nRina tells you not to go after the King\nfor he is possessed and locked her away\nfor his own amusement.\nSo you take Rina's hand and flee the\nGauntlet of the King.");
		text.Add("outroTopJoke", "YOU HAVE COMPLETED\nA GREAT GAME.\nAND PROOVED THE JUSTICE\nOF OUR CULTURE.\nNOW GO AND REST OUR\nHERO !");
		text.Add("level", "Level");
		text.Add("previousLevelPrompt", "No turning back now");
		text.Add("noKeyPrompt", "I need a key to get through here");
		text.Add("nextLevelPrompt", "↑^Next level");
		text.Add("dopefishPrompt", "The Dopefish Lives!");
		text.Add("saved", "Saved");
		text.Add("loaded", "Loaded");
		text.Add("debug", "Debug");
		// From here on most entries are console and status messages; lowercase ones such as this
		// read as the end of a sentence that follows a name.
		text.Add("suicide", "got bored with life");
		text.Add("respawned", "respawned");
		text.Add("clipping", "Clipping");
		text.Add("godmode", "Godmode");
		text.Add("targeting", "Enemies targeting player");
		text.Add("flying", "Flying");
		text.Add("mouseLook", "Mouse-look");
		text.Add("canJump", "Jumping");
		text.Add("canMove", "Moving");
		text.Add("cameraLocked", "Camera locked to player");
		text.Add("cameraUnlocked", "Camera unlocked from player");
		text.Add("crosshair", "Crosshair");
		text.Add("revealAll", "Map revealed");
		// Four numbered variants, milk0 to milk3, so a key can be built from an index 0 to 3.
		text.Add("milk0", "Not right now.");
		text.Add("milk1", "This isn't the time to do that.");
		text.Add("milk2", "Maybe later.");
		text.Add("milk3", "Reticulating splines.");
		text.Add("quitting", "Quitting");
		text.Add("changedName", "changed name to");
		text.Add("prompted", "prompted");
		text.Add("silently", "silently");
		text.Add("loadingMap", "Loading map");
		text.Add("loadedMap", "Loaded map");
		text.Add("transitioning", "Transitioning to map");
		text.Add("transitioned", "Transitioned to map");
		text.Add("positioned", "Positioned");
		text.Add("at", "at");
		text.Add("isAt", "is at");
		text.Add("coloured", "Coloured");
		// Starts with an apostrophe-s so it attaches directly after a name.
		text.Add("crosshairChange", "'s crosshair to");
		text.Add("fellOut", "fell out the map");
		text.Add("getKey", "picked up a key");
		text.Add("getPotion", "picked up a potion");
		text.Add("getWand", "picked up a magic wand");
		text.Add("getEverything", "picked up everything");
		text.Add("timerReset", "Timer reset to 0");
		text.Add("completedIn", "completed the game in");
		text.Add("versionMismatch", "Loaded data is from a different version");
		text.Add("warnClip", "Do you mean 'clip'?");
		text.Add("warnTarget", "Do you mean 'target'?");
		text.Add("errorNoTarget", "Could not find");
		text.Add("errorCommand", "Invalid command");
		text.Add("errorCommandOrParameters", "Invalid command or parameters");
		text.Add("errorParameters", "Invalid parameters");
		text.Add("errorExecute", "Could not perform command");
	}
}
