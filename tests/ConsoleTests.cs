/*
 * Tests the in-game console through the Play harness. Run takes scripted steps such as press,
 * type, touch, wait and click, and Command runs one console line. Each test then checks
 * Play.History, GameState fields or named scene objects. Each test makes its own Play in a using
 * block, so its scene is disposed before the next test starts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void TheConsoleOpensAndClosesByKeysAndCornersRunsKeepsAndRecallsHistory()
    {
        using var g = new Play();
        g.Run("press BackQuote");
        Assert.NotNull(Play.Find("ConsoleInput"));
        g.Run("press Escape");
        Assert.Null(Play.Find("ConsoleInput"));
        // Two fingers held 0.2 seconds at the two given corners open the console, and a short
        // touch on the right corner closes it.
        g.Run("touch 10,710 1270,710 0.2");
        Assert.True(GameState.usingConsole);
        g.Run("touch 1270,710 0.05");
        Assert.False(GameState.usingConsole);
        // A single corner held just as long does not open it, so both fingers are needed.
        g.Run("touch 10,710 0.2");
        Assert.False(GameState.usingConsole);
        // Tilde opens the console too, and this one command is all the history holds before the Up
        // presses.
        g.Run("press Tilde", "type say 0", "press Return");
        // Up past the six kept lines reaches an empty slot.
        for (int i = 0; i < 7; i++) g.Run("press UpArrow");
        InputField field = Play.Get<InputField>("ConsoleInput");
        Assert.Equal("", field.text);
        // Each say adds two lines, the command and its echoed output, so these eight overflow the
        // kept history and only the newest CONSOLE_HISTORY_LINES lines remain.
        for (int i = 1; i <= 8; i++) g.Run("type say " + i, "press Return");
        string[] lines = Play.History.TrimEnd('\n').Split('\n');
        Assert.Equal(Constant.CONSOLE_HISTORY_LINES, lines.Length);
        Assert.Equal(new[] { "say 8", "> 8" }, lines.TakeLast(2));
        // Up walks back from the newest line: the first press gives "> 8" and the second gives
        // "say 8", then Down steps forward to "> 8" again.
        g.Run("press UpArrow", "press UpArrow");
        Assert.Equal("say 8", field.text);
        g.Run("press DownArrow");
        Assert.Equal("> 8", field.text);
    }

    [Fact]
    public void SwitchesToggleAndSayTheirState()
    {
        using var g = new Play();
        g.Command("god");
        Assert.EndsWith("> Godmode on\n", Play.History);
        Assert.True(GameState.god);
        g.Command("clipping");
        Assert.EndsWith("> Clipping on\n", Play.History);
        // Targeting starts on, so its first toggle reports off, while the switches above report
        // on.
        g.Command("targeting");
        Assert.EndsWith("> Enemies targeting player off\n", Play.History);
        g.Command("gravity");
        Assert.EndsWith("> Flying on\n", Play.History);
        g.Command("mouselook");
        Assert.EndsWith("> Mouse-look on\n", Play.History);
        g.Command("canjump");
        Assert.EndsWith("> Jumping on\n", Play.History);
        // Opening the console clears canMove, and the move command sets it back while the console
        // is still open.
        g.Run("press BackQuote");
        Assert.False(GameState.canMove);
        g.Run("type move", "press Return");
        Assert.True(GameState.canMove);
        g.Run("press BackQuote");
        g.Command("unlockcamera");
        Assert.EndsWith("> Camera unlocked from player\n", Play.History);
        Assert.False(GameState.cameraLocked);
        g.Command("lockcamera");
        Assert.EndsWith("> Camera locked to player\n", Play.History);
        g.Command("crosshair");
        Assert.EndsWith("> Crosshair off\n", Play.History);
        // noclip and notarget are not aliases: the console only suggests the shorter word.
        g.Command("noclip");
        Assert.EndsWith("> Do you mean 'clip'?\n", Play.History);
        g.Command("notarget");
        Assert.EndsWith("> Do you mean 'target'?\n", Play.History);
        // God mode is still on after GOD, so the upper-case word does not toggle it.
        g.Command("GOD");
        Assert.True(GameState.god);
    }

    [Fact]
    public void CommandsWithParametersActOnTheGame()
    {
        using var g = new Play("S..", "...");
        g.NewGame();
        g.Command("name Sir Foo");
        Assert.EndsWith("> The Adventurer changed name to Sir Foo\n", Play.History);
        g.Command("say hello there;say again");
        Assert.EndsWith("> hello there\n> again\n", Play.History);
        // tp takes a column and lands at x = 10 × 2 + 5 = 25, the same spacing that puts the S of
        // ".S" at 15 in MenuTests; position reports the column back.
        g.Command("tp 2,0,0").Run("wait 0.1").Command("position");
        Assert.Equal(25f, Play.Player.position.x);
        Assert.EndsWith("> Sir Foo is at 2,0,0\n", Play.History);
        g.Command("unlockcamera;position-camera Ceiling;rotate-camera 10,20,0");
        Transform camera = Play.Find("CameraHandler").transform;
        Assert.Equal(new Vector3(320f, 15f, 320f), camera.position);
        Assert.Equal(new Vector3(10f, 20f, 0f), camera.localEulerAngles);
        g.Command("hide FloorStone");
        Assert.False(Play.Get<MeshRenderer>("FloorStone").enabled);
        g.Command("show FloorStone");
        Assert.True(Play.Get<MeshRenderer>("FloorStone").enabled);
        g.Command("destroy Ceiling");
        Assert.Null(Play.Find("Ceiling"));
        // Channels use a 0 to 255 scale: 128 reads back as 0.5, and alpha stays full when only
        // three values are given.
        g.Command("crosshair 128,0,0");
        Assert.Equal(new Color(0.5f, 0f, 0f, 1f), Play.Get<RawImage>("Crosshair").color);
        // A fourth value sets alpha, so 64 gives 0.25.
        g.Command("crosshair 0,0,0,64");
        Assert.Equal(0.25f, Play.Get<RawImage>("Crosshair").color.a);
        // sv adds the amount to the named setting, so 100 becomes 90 here, and -30 gives 70 in
        // MenuTests.
        g.Command("sv soundVolume,-10");
        Assert.Equal(90, GameState.soundVolume);
        // ^ breaks a prompt into lines and Screen prints each line under the label's name, so
        // "out" shows on a line of its own.
        g.Command("prompt Look^out");
        Assert.Contains("PromptLabel: out", g.Screen());
        g.Command("map 2");
        Assert.Equal(2, GameState.levelNumber);
        Assert.Contains("> Loaded map 2\n", Play.History);
        g.Command("setstate 2;menustate 1");
        Assert.NotNull(Play.Find("OptionsMenu"));
    }

    [Fact]
    public void OtherCommandsKillRespawnShowStatsRevealResetEndSaveAndLoad()
    {
        using var g = new Play("S..", "...");
        g.NewGame().Run("wait 1.1");
        g.Command("kill");
        Assert.Equal(0, GameState.health);
        Assert.EndsWith("> The Adventurer got bored with life\n", Play.History);
        g.Command("respawn");
        Assert.Equal(100, GameState.health);
        g.Command("stats");
        Assert.Contains(" v2.00\nMap: 1\n", Play.Text("Stats"));
        g.Command("reveal");
        Assert.EndsWith("> Map revealed\n", Play.History);
        g.Command("milk");
        // The reply is picked from a fixed set, so the test accepts any one of them.
        Assert.Contains(Play.History.TrimEnd('\n').Split('\n').Last(), new[] { "> Not right now.", "> This isn't the time to do that.", "> Maybe later.", "> Reticulating splines." });
        // resettimer, run after three seconds of play, brings the count back near zero.
        g.Run("wait 3").Command("resettimer");
        Assert.InRange(GameState.seconds, 0, 1);
        g.Command("save");
        Assert.EndsWith("> Saved\n", Play.History);
        Assert.Equal("Saved", Play.Text("PromptLabel"));
        // load restores the saved position, which is the start column at x 5, and undoes the
        // teleport.
        g.Command("tp 2,0,0;load");
        Assert.EndsWith("> Loaded\n", Play.History);
        Assert.Equal(5f, Play.Player.position.x);
        g.Command("end");
        // \d matches one digit, so the game must end in under ten seconds.
        Assert.Matches(@"> The Adventurer completed the game in \ds\n", Play.History);
        Assert.Equal(Constant.STATE_END, GameState.gameState);
    }

    [Fact]
    public void MistakesPrintTheirErrorAndChangeNothing()
    {
        using var g = new Play();
        g.Command("foo");
        Assert.EndsWith("> Invalid command or parameters\n", Play.History);
        g.Command("foo bar");
        Assert.EndsWith("> Invalid command\n", Play.History);
        g.Command("tp 1");
        Assert.EndsWith("> Invalid parameters\n", Play.History);
        g.Command("position-camera Nobody");
        Assert.EndsWith("> Could not find Nobody\n", Play.History);
        g.Command("destroy Nobody");
        Assert.EndsWith("> Could not find Nobody\n", Play.History);
        // The loading line is still printed before the failure, yet the level, the state and the
        // scene are all left as they were.
        g.Command("map x");
        Assert.EndsWith("> Loading map x\n> Could not perform command\n", Play.History);
        Assert.Equal(0, GameState.levelNumber);
        Assert.Equal(Constant.STATE_MENU, GameState.gameState);
        Assert.NotNull(Play.Find("Ceiling"));
    }

    [Fact]
    public void PromptsBreakLinesSoundUnlessSilentClearAfterThreeSecondsAndRepeatOnlyRestartTheTimer()
    {
        using var g = new Play("S");
        g.NewGame();
        // Mark and Since limit the checks to output produced after this point.
        int mark = g.Mark();
        g.Command("prompt Hi^there");
        Assert.Contains("PromptLabel: Hi\nPromptLabel: there\n", g.Screen());
        Assert.Contains("♪ SND_PROMPT", g.Since(mark));
        // A repeat with the same text two seconds in makes no sound and restarts the three-second
        // clock, so the prompt still shows at four seconds.
        g.Run("wait 2").Command("prompt Hi^there").Run("wait 2");
        Assert.Equal(1, g.Since(mark).Split("♪ SND_PROMPT").Length - 1);
        Assert.Equal("Hi\nthere", Play.Text("PromptLabel"));
        // This is 3.1 seconds after the repeat, so the prompt has cleared.
        g.Run("wait 1.1");
        Assert.Equal("", Play.Text("PromptLabel"));
        mark = g.Mark();
        g.Command("prompt-silent Hush");
        Assert.Equal("Hush", Play.Text("PromptLabel"));
        Assert.DoesNotContain("♪", g.Since(mark));
    }
}
