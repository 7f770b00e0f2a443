/*
 * Tests the menus, options, pausing, saving on quit, music and level cards through the Play
 * harness. Run drives clicks, keys and waits, Command runs console lines, and the tests check the
 * scene, GameState and PlayerPrefs. Restart starts a fresh game while PlayerPrefs are kept, so
 * options saved before it come back after it. Host.Quit shows whether the game asked to quit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartUpShowsTheMenuOnTheTitleMap()
    {
        using var g = new Play();
        Assert.Null(Play.Find("LoadingScreen"));
        Assert.Equal(0, GameState.levelNumber);
        string screen = g.Screen();
        Assert.Contains("VersionReadout: v2.00", screen);
        Assert.Contains("CreditReadout: ", screen);
        Assert.Contains("♪ MUSIC_TITLE", g.Out.ToString());
        float z = Play.Player.position.z;
        g.Run("wait 1");
        // The player moves about 20 units a second on the title map even with no input.
        Assert.InRange(Play.Player.position.z - z, 19f, 21f);
    }

    [Fact]
    public void MainMenuKeysMoveOneItemAPressAndWrap()
    {
        using var g = new Play();
        RectTransform spinner = Play.Get<RectTransform>("MainBookSpinner");
        // Items sit 40 apart from 60 down to -100. S goes 60 to 20, two Ups go to 60 and then wrap
        // to -100, and S wraps back to 60.
        g.Run("press S");
        Assert.Equal(20f, spinner.anchoredPosition.y);
        g.Run("press UpArrow", "press UpArrow");
        Assert.Equal(-100f, spinner.anchoredPosition.y);
        g.Run("press S");
        Assert.Equal(60f, spinner.anchoredPosition.y);
        // The mouse line and the half-second hold each step one item, so the spinner ends at -20,
        // two below the top item.
        g.Run("mouse 0 0 -0.1", "wait 0.1", "hold S 0.5");
        Assert.Equal(-20f, spinner.anchoredPosition.y);
        g.Run("press Return");
        Assert.NotNull(Play.Find("OptionsMenu"));
        Assert.Null(Play.Find("MainMenu"));
    }

    [Fact]
    public void ClickingTheMenuChoosesTheItemAndHidesTheSpinners()
    {
        using var g = new Play();
        GameObject spinner = Play.Find("MainBookSpinner");
        // Across these tests, item 0 starts a new game, 2 opens options, 3 opens help and 4 quits.
        g.Run("click GameHandler.ClickMainMenuItem 3");
        Assert.NotNull(Play.Find("HelpMenu"));
        g.Run("click GameHandler.ClickHelpMenuItem");
        Assert.NotNull(Play.Find("MainMenu"));
        // A click hides the spinners and the next key brings them back.
        Assert.False(spinner.activeSelf);
        g.Run("press S");
        Assert.True(spinner.activeSelf);
    }

    [Fact]
    public void NewGameWaitsOnTheIntroThenShowsTheLevelCardThenPlays()
    {
        using var g = new Play();
        g.Run("wait 2", "click GameHandler.ClickMainMenuItem 0", "wait 3");
        Assert.Contains("TransitionTop: Hero needed!", g.Screen());
        Assert.Contains("TransitionBottom: You have chosen to undertake this task.", g.Screen());
        // Space skips the intro, and the level card then holds the state at paused for about 2.6
        // more seconds.
        g.Run("press Space", "wait 0.6");
        Assert.Contains("TransitionTop: Level 1", g.Screen());
        Assert.Equal(Constant.STATE_PAUSED, GameState.gameState);
        g.Run("wait 2.6");
        Assert.Equal(Constant.STATE_GAME, GameState.gameState);
        Assert.Contains("HealthCount: 100", g.Screen());
        Assert.InRange(GameState.seconds, 0, 3);
    }

    [Fact]
    public void OptionsChangeClampToggleApplySaveAndComeBackAfterARestart()
    {
        using var g = new Play();
        g.Run("click GameHandler.ClickMainMenuItem 2");
        // The options menu shows twelve readout lines.
        Assert.Equal(12, g.Screen().Split('\n').Count(l => l.Contains("Readout: ")));
        int mark = g.Mark();
        // Sound goes from 100 to 70, and music is clamped at 100 even though 50 is added.
        g.Run("click GameHandler.ChangeOption soundVolume,-30", "click GameHandler.ChangeOption musicVolume,50");
        Assert.Contains("♪ SND_CLICK", g.Since(mark));
        Assert.DoesNotContain("SND_PAUNCH", g.Since(mark));
        Assert.Equal("Sound volume: 70", Play.Text("SoundVolumeReadout"));
        Assert.Equal("Music volume: 100", Play.Text("MusicVolumeReadout"));
        // Source volumes are the settings divided by 100: 70 gives 0.7 and 100 gives 1.
        Assert.Equal(0.7f, Play.Get<AudioSource>("PlayerHandler").volume, 3);
        Assert.Equal(1f, Play.Get<AudioSource>("GameHandler").volume, 3);
        // dpadSize,-5 is clamped to the smallest size, and each of the other two options is
        // toggled by its step of 1.
        g.Command("option showShadows,1").Command("option dpadSize,-5").Command("option showCrosshair,1");
        Assert.Equal(LightShadows.None, Play.Get<Light>("Glow").shadows);
        Assert.Equal("Dpad size: Small", Play.Text("DpadSizeReadout"));
        Assert.Equal(625f, GameState.dpadDistance);
        Assert.Equal("Show crosshair: off", Play.Text("ShowCrosshairReadout"));
        g.Run("press Return");
        Assert.NotNull(Play.Find("MainMenu"));
        // After the restart only PlayerPrefs carry the options, so these readouts prove that they
        // were saved.
        g.Restart();
        g.Run("click GameHandler.ClickMainMenuItem 2");
        Assert.Equal("Sound volume: 70", Play.Text("SoundVolumeReadout"));
        Assert.Equal("Dpad size: Small", Play.Text("DpadSizeReadout"));
        g.Run("press Return").NewGame();
        Assert.Null(Play.Find("Crosshair"));
    }

    [Fact]
    public void HelpShowsThePcHelpAndCreditsAndEscapeGoesBack()
    {
        using var g = new Play();
        g.Run("click GameHandler.ClickMainMenuItem 3");
        string screen = g.Screen();
        Assert.Contains("HelpText: Use WASD to move and the mouse to aim.", screen);
        Assert.Contains("CreditsText: Programming & design by Jane Roe", screen);
        g.Run("press Escape");
        Assert.NotNull(Play.Find("MainMenu"));
        Assert.Null(Play.Find("HelpMenu"));
    }

    [Fact]
    public void QuitFromTheMenuEndsWithoutSaving()
    {
        using var g = new Play();
        g.Run("click GameHandler.ClickMainMenuItem 4");
        Assert.True(g.Host.Quit);
        Assert.Null(Play.Find("WorldHandler"));
        // Quitting from the menu writes no version key, so nothing was saved.
        Assert.Null(PlayerPrefs.GetString("version", null));
    }

    [Fact]
    public void PauseAndQuitInALevelSave()
    {
        using var g = new Play(".S");
        g.NewGame().Run("pause");
        Assert.Equal(1, PlayerPrefs.GetInt("levelNumber", 0));
        Assert.Equal(15f, PlayerPrefs.GetFloat("playerPositionX", 0f));
        // The quit save holds keys 1 and health 90 after the two impulse commands.
        g.Command("impulse 1;impulse 11").Command("quit");
        Assert.True(g.Host.Quit);
        Assert.Equal(1, PlayerPrefs.GetInt("keys", 0));
        // What was there before the teardown, not the torn-down world.
        Assert.Equal(15f, PlayerPrefs.GetFloat("playerPositionX", 0f));
        Assert.Equal(90, PlayerPrefs.GetInt("health", 0));
    }

    [Fact]
    public void EscapePausesPlayAndEscapeInTheMenuResumes()
    {
        using var g = new Play();
        // Escape during play opens the main menu and stops the game, and a second Escape resumes
        // play with the HUD back.
        g.NewGame().Run("press Escape");
        Assert.Equal(Constant.STATE_MENU, GameState.gameState);
        Assert.NotNull(Play.Find("MainMenu"));
        Assert.False(GameState.runGame);
        g.Run("press Escape");
        Assert.Equal(Constant.STATE_GAME, GameState.gameState);
        Assert.NotNull(Play.Find("HUD"));
    }

    [Fact]
    public void MusicFollowsTheStateAndTheLevelAndStartsAgainWhenFinished()
    {
        using var g = new Play();
        g.Run("wait 31");
        // The title track is heard twice within 31 seconds, so it starts again once it ends.
        Assert.Equal(2, g.Out.ToString().Split("♪ MUSIC_TITLE").Length - 1);
        int mark = g.Mark();
        g.Run("click GameHandler.ClickMainMenuItem 0", "wait 0.1");
        Assert.Contains("♪ MUSIC_DONE", g.Since(mark));
        // Each Space skips the intro or the level card, and level 1's track follows.
        g.Run("press Space", "wait 0.6", "press Space", "wait 0.6");
        Assert.Contains("♪ MUSIC_GOTK", g.Since(mark));
        g.Command("map 5");
        Assert.Contains("♪ MUSIC_WIZARD", g.Since(mark));
        g.Command("map 10");
        Assert.Contains("♪ MUSIC_BOSS", g.Since(mark));
    }

    [Fact]
    public void ACardFadesAfterItsCountdownOrAtOnceOnAKey()
    {
        using var g = new Play();
        // The console stays open: closing it is a key, and a key skips the card.
        g.Run("press BackQuote", "type map 1", "press Return", "wait 2.1");
        Assert.Equal(Constant.STATE_PAUSED, GameState.gameState);
        // At 2.1 seconds the card is part way through its fade, with alpha strictly between 0 and
        // 1.
        Assert.InRange(Play.Get<Text>("TransitionTop").color.a, 0.01f, 0.99f);
        g.Run("wait 0.5");
        Assert.Equal(Constant.STATE_GAME, GameState.gameState);
        // Space skips the level 2 card, so play resumes within 0.6 seconds.
        g.Run("type map 2", "press Return", "press Space", "wait 0.6");
        Assert.Equal(Constant.STATE_GAME, GameState.gameState);
        // A card started while another fades starts unfaded: the outro waits for its key.
        g.Run("type map 3", "press Return", "type end", "press Return", "wait 1");
        Assert.Equal(Constant.STATE_END, GameState.gameState);
        Assert.Equal(1f, Play.Get<Text>("TransitionTitle").color.a);
    }

    [Fact]
    public void TimePlayedCountsASecondASecond()
    {
        using var g = new Play();
        g.Run("wait 3").Command("stats");
        Assert.Contains("Time: 3s", Play.Text("Stats"));
        // 90061 = 86400 + 3600 + 60 + 1 gives one of each unit. Leading zero units are dropped, as
        // in 120, but an inner zero stays, as in 3605.
        Assert.Equal("1d 1h 1m 1s", GeneralUtil.StringifyTimePlayed(90061));
        Assert.Equal("1h 0m 5s", GeneralUtil.StringifyTimePlayed(3605));
        Assert.Equal("2m 0s", GeneralUtil.StringifyTimePlayed(120));
    }
}
