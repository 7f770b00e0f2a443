/*
 * End-to-end tests that each build a small level from rows of characters through Play, drive the
 * running game with scripted key, mouse, click and console steps, then check scene objects,
 * GameState statics, UI text and the sound lines printed to the host output. Each test holds its
 * Play in a using declaration, so the host is closed and the temporary PlayerPrefs file deleted
 * when the test ends. Positions asserted below follow the layout: the first row given is the north
 * edge, and the assertions expect a tile at image column x and row y (counted from the bottom)
 * centred at world x*10+5, z = y*10+5.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Takes the first enemy FindObjectsOfType returns; the levels where it is used hold a single
    /// enemy.
    /// </summary>
    static EnemyHandler Enemy => Play.All<EnemyHandler>().First();
    /// <summary>
    /// Reads the main texture offset of the first child MeshRenderer's material, where a sprite's
    /// current animation frame shows, so the fist test can compare it with ENEMY_HURT_UV.
    /// </summary>
    static Vector2 Offset(Component c) => c.GetComponentInChildren<MeshRenderer>().material.GetTextureOffset("_MainTex");

    [Fact]
    public void ALevelImageBuildsWallsAsOneMeshObjectsAndASpawnFacingAwayFromTheEntrance()
    {
        // Four rows of six: S is at column 3 of the third row from the top, image cell (3,1), and
        // the entrance E directly below it makes the spawn face north.
        using var g = new Play(
            "#..W.b",
            "...D.t",
            "##.S.k",
            "...E..");
        g.NewGame();
        // Ten quads of two triangles with three indices each, all in the one mesh on WorldHandler.
        Assert.Equal(10 * 2 * 3, Play.Get<MeshFilter>("WorldHandler").mesh.triangles.Length);
        // GetTile takes image coordinates: the D in the second row from the top, column 3, lands
        // at y = 4 - 1 - 1 = 2, and 3 is the value Play.Tiles gives D.
        Assert.Equal(3, Play.World.GetTile(3, 2));
        Assert.NotNull(Play.Find("DynamicWall(Clone)"));
        Assert.NotNull(Play.Find("WindowWall(Clone)"));
        Assert.Equal(Constant.ENEMY_LAYER, Play.Find("Enemy(Clone)").layer);
        var props = Play.All<BoxCollider>().Where(b => b.name == "Prop(Clone)").ToList();
        // Two Prop(Clone) colliders are expected, the first disabled and the second enabled, in
        // FindObjectsOfType order.
        Assert.Equal(new[] { false, true }, props.Select(p => p.enabled));
        // Cell (3,1) at ten units per tile gives x = 35, z = 15; 3.05 is the standing height
        // asserted throughout.
        Assert.Equal(new Vector3(35f, 3.05f, 15f), Play.Player.position);
        Assert.Equal(0f, Play.Player.localEulerAngles.y);
        Assert.NotNull(Play.Find("FloorStone"));
        // Level 5 puts E east of S, so after map 5 the spawn must face west (270) and the stone
        // floor must be replaced by carpet, not joined by it.
        g.Level(5, ".SE");
        g.Command("map 5");
        Assert.Equal(270f, Play.Player.localEulerAngles.y);
        Assert.NotNull(Play.Find("FloorCarpet"));
        Assert.Null(Play.Find("FloorStone"));
    }

    [Fact]
    public void WalkingRunningTurningAndWallsThatBlock()
    {
        // A walled room: S starts at image row 1 (z = 15) with open floor up to the north wall at
        // image row 5 (z 50 to 60).
        using var g = new Play(
            "#####",
            "#...#",
            "#...#",
            "#...#",
            "#.S.#",
            "#####");
        g.NewGame().Run("hold W 0.5");
        // Half a second of walking from z = 15 is expected to cover about 15 units.
        Assert.InRange(Play.Player.position.z, 29f, 31f);
        g.Run("hold W LeftShift 0.25");
        // A quarter second with LeftShift held adds about 10 more, faster per second than walking.
        Assert.InRange(Play.Player.position.z, 39f, 41f);
        g.Run("hold W 1");
        // A full second would reach the wall, so the player must stop between 47 and 48.01, short
        // of its face at 50, still at standing height.
        Assert.InRange(Play.Player.position.z, 47f, 48.01f);
        Assert.Equal(3.05f, Play.Player.position.y, 2);
        // A mouse x of 18 is a quarter turn to 90 degrees (east); 0.2 s of walking then moves x
        // from 25 to about 31.
        g.Run("mouse 18 0", "hold W 0.2");
        Assert.Equal(90f, Play.Player.localEulerAngles.y, 2);
        Assert.InRange(Play.Player.position.x, 30f, 32f);
    }

    [Fact]
    public void JumpingFlyingClippingAndFallingOutOfTheMap()
    {
        using var g = new Play(
            "#####",
            "#.S.#",
            "#####");
        // Space does not lift the player until the jump console command is given.
        g.NewGame().Run("press Space");
        Assert.Equal(3.05f, Play.Player.position.y, 2);
        g.Command("jump").Run("press Space");
        Assert.True(Play.Player.position.y > 4f);
        // Two seconds are enough for the player to be back near the floor.
        g.Run("wait 2");
        Assert.InRange(Play.Player.position.y, 3.05f, 3.5f);
        // fly lets held Space climb and held LeftControl descend, the descent ending near floor
        // height.
        g.Command("fly").Run("hold Space 0.3");
        Assert.True(Play.Player.position.y > 5f);
        g.Run("hold LeftControl 1");
        Assert.InRange(Play.Player.position.y, 3.05f, 3.5f);
        // With fly off and clip on, the player walks through the north wall row (z 20 to 30).
        g.Command("fly").Command("clip").Run("hold W 1");
        Assert.True(Play.Player.position.z > 30f);
        // Teleporting outside the map with clipping off makes the player fall; three seconds later
        // the history reports it and the player is back at the spawn (25, 15).
        g.Command("clip").Command("tp -5,0,-5").Run("wait 3");
        Assert.Contains("> The Adventurer fell out the map\n", Play.History);
        Assert.Equal(new Vector3(25f, 3.05f, 15f), Play.Player.position);
    }

    [Fact]
    public void WalkingOntoPickupsTakesThemForGood()
    {
        // One column: S at image row 0, the key at row 2, the potion at row 4 and the wand at row
        // 6, met in that order walking north.
        using var g = new Play("w", ".", "p", ".", "k", ".", "S");
        g.NewGame();
        // Marked before moving so Since returns only the sounds printed from here on.
        int mark = g.Mark();
        g.Run("hold W 0.6");
        Assert.Equal(1, GameState.keys);
        Assert.Contains("> The Adventurer picked up a key\n", Play.History);
        Assert.Contains("KeyCount: 1", g.Screen());
        Assert.Contains("♪ SND_GRAB", g.Since(mark));
        Assert.True(Play.Get<RawImage>("PickupVignette").color.a > 0f);
        // Another 1.5 s reaches the potion and the wand.
        g.Run("hold W 1.5");
        Assert.Equal(1, GameState.potions);
        Assert.True(GameState.hasWand);
        // The potion's tile is cleared, and save then load must bring neither it nor any pickup
        // prop back.
        Assert.Equal(0, Play.World.GetTile(0, 4));
        g.Command("save").Command("load");
        Assert.Equal(0, Play.World.GetTile(0, 4));
        Assert.Equal(0, Play.All<Transform>().Count(t => t.name == "Prop(Clone)"));
    }

    [Fact]
    public void APotionStaysOnTheFloorWhileFortyAreHeld()
    {
        using var g = new Play("p", "S");
        // With forty potions held, as the final assertion expects, walking onto the potion north
        // of S leaves its tile and the count unchanged.
        g.NewGame().Command("impulse 9").Run("hold W 0.3");
        Assert.Equal(Constant.TILE_POTION, Play.World.GetTile(0, 1));
        Assert.Equal(40, GameState.potions);
    }

    [Fact]
    public void ItemsAreSelectedByKeysWheelAndClicksAndPotionsHeal()
    {
        using var g = new Play("S");
        // Item indices are zero-based: Alpha2 selects 1.
        g.NewGame().Run("press Alpha2");
        Assert.Equal(1, GameState.item);
        // A wheel step of -1 moves on to item 2; the later +1 moves back before the click selects
        // 4, which shows ItemMap.
        g.Run("mouse 0 0 -1");
        Assert.Equal(2, GameState.item);
        g.Run("mouse 0 0 1", "click PlayerHandler.ClickItem 4");
        Assert.Equal(4, GameState.item);
        Assert.NotNull(Play.Find("ItemMap"));
        int mark = g.Mark();
        // Alpha3 selects the potion and Mouse0 uses one; health is expected at 90 afterwards.
        g.Command("impulse 2;impulse 2;impulse 2;impulse 13").Run("press Alpha3", "press Mouse0");
        Assert.Equal(90, GameState.health);
        Assert.Contains("♪ SND_POTION", g.Since(mark));
        // Uses are spaced 0.6 s apart; after two more, health is expected capped at 100 with one
        // potion left.
        g.Run("wait 0.6", "press Mouse0", "wait 0.6", "press Mouse0");
        Assert.Equal(100, GameState.health);
        Assert.Equal(1, GameState.potions);
        // Using the last potion empties the count and drops the selection back to item 0.
        g.Command("impulse 10").Run("press Mouse0");
        Assert.Equal(0, GameState.potions);
        Assert.Equal(0, GameState.item);
    }

    [Fact]
    public void TheFistHurtsAnEnemyByOneAndSwingsAtAirAndCorpses()
    {
        // The bat starts two tiles north, out of reach, so the first punch only swings.
        using var g = new Play(".b.", "...", ".S.");
        g.NewGame();
        int mark = g.Mark();
        g.Run("press Mouse0");
        Assert.Contains("♪ SND_SWING", g.Since(mark));
        // The wait lets the bat come close, as the agro test checks, before the punch lands.
        g.Run("wait 1.5");
        mark = g.Mark();
        g.Run("press Mouse0");
        Assert.Equal(1, Enemy.GetHealth());
        Assert.Contains("♪ SND_PAUNCH", g.Since(mark));
        Assert.Equal(Constant.ENEMY_HURT_UV, Offset(Enemy));
        // After a 0.2 s pause the second punch takes the remaining 1 health.
        g.Run("wait 0.2", "press Mouse0");
        Assert.False(Enemy.IsAlive());
        Assert.Contains("♪ SND_BAT_DIE", g.Since(mark));
        mark = g.Mark();
        // Punching the corpse counts as a swing at air, and the bat leaves no key.
        g.Run("wait 0.2", "press Mouse0");
        Assert.Contains("♪ SND_SWING", g.Since(mark));
        Assert.Equal(0, GameState.keys);
    }

    [Fact]
    public void AWoodenDoorOpensWithAKeySelectedAndOtherwisePrompts()
    {
        // The door is directly north of S, so the first click reaches it while no key is held.
        using var g = new Play(".", "D", "S");
        g.NewGame();
        int mark = g.Mark();
        g.Run("press Mouse0");
        Assert.Contains("♪ SND_NONO", g.Since(mark));
        Assert.Equal("I need a key to get through here", Play.Text("PromptLabel"));
        // With a key given and item 1 selected, the click opens the door, uses up the key and
        // resets the selection to 0.
        g.Command("impulse 1").Run("press Alpha2", "wait 0.2", "press Mouse0");
        Assert.Equal(0, Play.World.GetTile(0, 1));
        Assert.Equal(0, GameState.keys);
        Assert.Equal(0, GameState.item);
        Assert.Contains("♪ SND_DOOR", g.Since(mark));
        // The opened cell at z 10 to 20 no longer blocks walking north.
        g.Run("hold W 1");
        Assert.True(Play.Player.position.z > 20f);
    }

    [Fact]
    public void ASwitchFlipsAndOpensEveryDoorOfItsPair()
    {
        // S faces the switch at (1,1); both M tiles, at image row 2 in columns 0 and 3, open on
        // one click.
        using var g = new Play("M..M", "./..", ".S..");
        g.NewGame().Run("press Mouse0");
        Assert.Equal(0, Play.World.GetTile(0, 2));
        Assert.Equal(0, Play.World.GetTile(3, 2));
        // The count of DynamicWall(Clone) must stay at one after save and load, so opened doors
        // are not rebuilt.
        Assert.Equal(1, Play.All<Transform>().Count(t => t.name == "DynamicWall(Clone)"));
        g.Command("save").Command("load");
        Assert.Equal(1, Play.All<Transform>().Count(t => t.name == "DynamicWall(Clone)"));
    }

    [Fact]
    public void StatueWallsGoOnceEveryStatueIsPunched()
    {
        // Two statues, north of S at (0,1) and east at (1,0), guard the statue wall T at (0,2).
        using var g = new Play("T..", "t..", "St.");
        g.NewGame().Run("press Mouse0", "wait 0.2");
        Assert.Equal(Constant.TILE_STATUE_WALL, Play.World.GetTile(0, 2));
        // The quarter turn faces the east statue; only after both are punched is T cleared.
        g.Run("mouse 18 0", "press Mouse0", "wait 0.2");
        Assert.Equal(0, Play.World.GetTile(0, 2));
    }

    [Fact]
    public void TheExitPromptsThenLoadsTheNextLevelAndSaves()
    {
        // After the level card, looking at the exit shows the prompt; a click moves to level 2 and
        // writes it to PlayerPrefs.
        using var g = new Play("X", "S");
        g.NewGame().Run("wait 0.6");
        Assert.Equal("↑\nNext level", Play.Text("PromptLabel"));
        g.Run("press Mouse0");
        Assert.Equal(2, GameState.levelNumber);
        Assert.Equal(2, PlayerPrefs.GetInt("levelNumber", 0));
    }

    [Fact]
    public void TheEntranceAndTheDopefishWallPrompt()
    {
        // F is north of S and E south; a mouse x of 36 is a half turn from one to the other.
        using var g = new Play("F", "S", "E");
        g.NewGame().Run("press Mouse0");
        Assert.Equal("The Dopefish Lives!", Play.Text("PromptLabel"));
        g.Run("mouse 36 0", "wait 0.2", "press Mouse0");
        Assert.Equal("No turning back now", Play.Text("PromptLabel"));
    }

    [Fact]
    public void TheWandShootsProjectilesThatHurtByFiveOrStopAtAWall()
    {
        // Only the last row is four wide, putting a wall at (3,0) east of S and the enemy o at
        // (0,3), three tiles north.
        using var g = new Play(".", "o", ".", ".", "S..#");
        // target toggles targeting off so the enemy stays put; Alpha4 selects the wand.
        g.NewGame().Command("target;impulse 3").Run("press Alpha4");
        int mark = g.Mark();
        g.Run("press Mouse0", "wait 0.6");
        Assert.Contains("♪ SND_SHOOT", g.Since(mark));
        Assert.Equal(5, Enemy.GetHealth());
        // Taken before the second shot, so projectile objects exist before they are fired; index 1
        // is the one expected to fly next.
        ProjectileHandler second = Play.All<ProjectileHandler>()[1];
        g.Run("mouse 18 0", "press Mouse0", "wait 0.1");
        // Fired east from x = 5, after 0.1 s it is in flight between x 6 and 25, short of the wall
        // at x 30.
        Assert.InRange(second.transform.position.x, 6f, 25f);
        g.Run("wait 0.5");
        // Stopping at the wall parks it back at OFF_SCREEN_3D.
        Assert.Equal(Constant.OFF_SCREEN_3D, second.transform.localPosition);
    }

    [Fact]
    public void AnEnemyThatSeesThePlayerAgrosChasesAndAttacksEveryHalfSecond()
    {
        using var g = new Play(".b.", "...", ".S.");
        g.NewGame().Run("wait 1.5");
        Assert.Contains("♪ SND_BAT_AGRO", g.Out.ToString());
        // The bat is expected 5 units from a point 5 - 3.05 above the player, so hovering at
        // height 5.
        Assert.Equal(5f, Vector3.Distance(Enemy.transform.position, Play.Player.position + new Vector3(0f, 5f - 3.05f, 0f)), 1);
        int health = GameState.health, frames = 0;
        var hits = new System.Collections.Generic.List<int>();
        // Steps one frame at a time, noting the frame of each health drop; every drop must be
        // exactly 5.
        while (hits.Count < 3)
        {
            g.Host.Frames(1);
            frames++;
            if (GameState.health != health) hits.Add(frames);
            if (GameState.health != health) Assert.Equal(5, health - GameState.health);
            health = GameState.health;
        }
        // Only the gap between the second and third hits is checked: 30 or 31 frames.
        Assert.InRange(hits[2] - hits[1], 30, 31);
        // god keeps the player alive while two punches kill the bat; the corpse loses its
        // CharacterController, so walking north passes it.
        g.Command("god").Run("press Mouse0", "wait 0.2", "press Mouse0");
        Assert.Null(Enemy.GetComponent<CharacterController>());
        g.Run("hold W 1");
        Assert.True(Play.Player.position.z > Enemy.transform.position.z);
    }

    [Fact]
    public void AnEnemyAgrosOnlyWithAClearLineAndTargetingOn()
    {
        // One bat is behind a full wall row, the o in open floor two tiles south; only one agros,
        // in FindObjectsOfType order.
        using var g = new Play(".b.", "###", ".S.", "...", ".o.");
        g.NewGame().Run("wait 1");
        Assert.Equal(new[] { true, false }, Play.All<EnemyHandler>().Select(e => e.IsAgrod()));
        g.Level(2, ".b.", "...", ".S.");
        // With targeting toggled off the bat in plain sight stays calm; toggled on again, it agros
        // within half a second.
        g.Command("map 2;target").Run("wait 1");
        Assert.False(Enemy.IsAgrod());
        g.Command("target").Run("wait 0.5");
        Assert.True(Enemy.IsAgrod());
    }

    [Fact]
    public void TheToughestEnemiesLeaveAKey()
    {
        using var g = new Play(".s.", "...", ".S.");
        // Targeting off keeps the s still while 50 spaced punches kill it; its key is taken at
        // once.
        g.NewGame().Command("target").Run("hold W 0.2");
        for (int i = 0; i < 50; i++) g.Run("press Mouse0", "wait 0.1");
        Assert.False(Enemy.IsAlive());
        Assert.Equal(1, GameState.keys);
        Assert.Contains("> The Adventurer picked up a key\n", Play.History);
        // A corpse brought back by a load can't be hurt again and blocks nothing.
        g.Command("save").Command("load").Run("wait 2.6", "press Mouse0", "wait 0.6", "hold W 1");
        // The key count staying at 1 shows the reloaded corpse yields no second key.
        Assert.Equal(1, GameState.keys);
        Assert.True(Play.Player.position.z > Enemy.transform.position.z);
    }

    [Fact]
    public void HurtingShowsTheBarAndCountsGodModeAndDeathWhichAClickReloads()
    {
        using var g = new Play("S");
        // Saved first, so the click after death has a save to reload.
        g.NewGame().Command("save");
        int mark = g.Mark();
        g.Command("impulse 11");
        Assert.Equal("90", Play.Text("HealthCount"));
        // The bar's x moves as health falls; -25.6 is the value expected at 90.
        Assert.Equal(-25.6f, Play.Get<RectTransform>("HealthBar").anchoredPosition.x, 3);
        Assert.True(Play.Get<RawImage>("HurtVignette").color.a > 0f);
        Assert.Contains("♪ SND_HURT", g.Since(mark));
        // Lower health removes HealthCount and shows the count in HealthCountBackup instead; god
        // shows 999 there.
        g.Command("impulse 13;impulse 13;impulse 13;impulse 13");
        Assert.Null(Play.Find("HealthCount"));
        Assert.Equal("10", Play.Text("HealthCountBackup"));
        g.Command("god");
        Assert.Equal("999", Play.Text("HealthCountBackup"));
        g.Command("god").Command("kill").Run("wait 0.1");
        Assert.Contains("♪ SND_DIE", g.Since(mark));
        // Once dead, the camera is expected 2 units below the player's position and rolled 85
        // degrees.
        Transform camera = Play.Find("CameraHandler").transform;
        Assert.Equal(Play.Player.position.y - 2f, camera.position.y, 3);
        Assert.Equal(85f, camera.localEulerAngles.z, 3);
        // The click reloads the save from the start of the test, at full health.
        g.Run("press Mouse0");
        Assert.Equal(100, GameState.health);
        Assert.EndsWith("> Loaded\n", Play.History);
        g.Run("wait 2.6").Command("kill;respawn");
        Assert.Equal("100", Play.Text("HealthCount"));
        g.Command("impulse 11;tp 0,0,0");
        Assert.Equal("100", Play.Text("HealthCount"));
    }

    [Fact]
    public void TheMapItemRevealsAroundAndAheadAndRevealShowsAll()
    {
        // Seven rows: S at (2,3), walls at (2,6) three tiles north and (2,0) three south.
        using var g = new Play("..#..", ".....", ".....", "..S..", ".....", ".....", "..#..");
        // A wall written straight into the level image at (63,63), far from the player, so only
        // reveal can show it.
        g.Maps[1].SetPixel(63, 63, Play.Colour(1));
        g.NewGame().Run("press Alpha5", "wait 0.1");
        var map = (Texture2D)Play.Get<RawImage>("ItemMap").material.GetTexture("_MainTex");
        // The map item reveals the wall ahead but not the one behind.
        Assert.Equal(Constant.WALL_COLOUR, map.GetPixel(2, 6));
        Assert.Equal(Constant.INVISIBLE_COLOUR, map.GetPixel(2, 0));
        Assert.Equal(new Vector2(13.75f, 19.25f), Play.Get<RectTransform>("Arrow").anchoredPosition);
        g.Run("mouse 18 0");
        // A yaw of 90 rotates the arrow to 270 about z.
        Assert.Equal(270f, Play.Get<RectTransform>("Arrow").localEulerAngles.z, 2);
        g.Command("reveal");
        Assert.Equal(Constant.WALL_COLOUR, map.GetPixel(2, 0));
        Assert.Equal(Constant.WALL_COLOUR, map.GetPixel(63, 63));
    }

    [Fact]
    public void ASaveComesBackOnTheRebuiltLevelAfterARestart()
    {
        // S at (0,0), the key one north, the ogre o at (0,3) and a wall at (0,5).
        using var g = new Play("#..", "...", "o..", "...", "k..", "S..");
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma, which the save must not split on
        // 0.4 s north takes the key; the wait lets the ogre approach.
        g.NewGame().Run("hold W 0.4", "wait 1");
        for (int i = 0; i < 10; i++) g.Run("press Mouse0", "wait 0.1");
        // Nudged to a fractional x so the saved position must read back exactly under the German
        // culture.
        Enemy.transform.position += new Vector3(0.25f, 0f, 0f);
        // Hurt, turned east and saved with F5; the values read next are what the restart must
        // restore.
        g.Command("impulse 11").Run("mouse 18 0", "wait 0.1", "press F5");
        Vector3 position = Play.Player.position, ogre = Enemy.transform.position;
        int health = GameState.health;
        Assert.InRange(health, 1, 99);
        Assert.False(Enemy.IsAlive());
        // Restart resets GameState statics like a new process but keeps the same PlayerPrefs file,
        // so main menu item 1 can load the save.
        g.Restart();
        g.Run("click GameHandler.ClickMainMenuItem 1");
        Assert.Equal(1, GameState.levelNumber);
        Assert.Equal(position, Play.Player.position);
        Assert.Equal(90f, Play.Player.localEulerAngles.y, 2);
        Assert.Equal(health, GameState.health);
        Assert.Equal(1, GameState.keys);
        Assert.Equal(0, Play.World.GetTile(0, 1));
        Assert.True(Enemy.IsAgrod());
        Assert.False(Enemy.IsAlive());
        Assert.Equal(ogre, Enemy.transform.position);
        // After the load, the wall at (0,5) is expected to show on the map.
        g.Run("wait 2.6", "press Alpha5");
        var map = (Texture2D)Play.Get<RawImage>("ItemMap").material.GetTexture("_MainTex");
        Assert.Equal(Constant.WALL_COLOUR, map.GetPixel(0, 5));
        // A different stored version makes the F9 load report both versions in the history.
        PlayerPrefs.SetString("version", "v1.00");
        g.Run("wait 3", "press F9");
        Assert.Contains("> Loaded data is from a different version: v1.00 vs v2.00\n", Play.History);
    }

    [Fact]
    public void HittingRinaEndsTheGameWithTheOutroThenTheMenu()
    {
        // R is directly north of S, so the first click hits it.
        using var g = new Play("R", "S");
        g.NewGame().Run("press Mouse0");
        Assert.Contains("completed the game in", Play.History);
        // The outro title has another text on April 1, so the expectation follows today's date.
        bool joke = DateTime.Now.Month == 4 && DateTime.Now.Day == 1;
        Assert.Equal(joke ? "CONGLATURATION !!!" : "Congratulations!", Play.Text("TransitionTitle"));
        Assert.Contains("♪ MUSIC_DONE", g.Out.ToString());
        g.Run("wait 3");
        Assert.Equal(Constant.STATE_END, GameState.gameState);
        // After the outro, Space leads back to the main menu and resets the level number to 0.
        g.Run("press Space", "wait 0.6");
        Assert.NotNull(Play.Find("MainMenu"));
        Assert.Equal(0, GameState.levelNumber);
    }

    [Fact]
    public void CorpsesPiledCloseAreCulledAndTheEerieSoundPlaysByChance()
    {
        // Three bats in the top row, all killed at once with targeting off.
        using var g = new Play("bbb", "...", "S..");
        g.NewGame().Command("target");
        EnemyHandler[] bats = Play.All<EnemyHandler>();
        // Moves the second corpse one unit from the first so that pair lies close together.
        bats[1].transform.position = bats[0].transform.position + new Vector3(1f, 0f, 0f);
        foreach (EnemyHandler bat in bats) bat.SetHealth(0);
        g.Run("wait 1");
        // With culling off every corpse stays active; after cullEnemies is set to 1, the first of
        // the close pair is deactivated and the distant third stays.
        Assert.Equal(3, bats.Count(b => b.gameObject.activeSelf));
        g.Command("option cullEnemies,1").Run("wait 1");
        Assert.Equal(new[] { false, true, true }, bats.Select(b => b.gameObject.activeSelf));
        // 200 seconds give the chance-based eerie sound room to play at least once.
        g.Run("wait 200");
        Assert.Contains("♪ SND_EERIE", g.Out.ToString());
    }

    [Fact]
    public void SpritesTurnToFaceTheCameraAboutTheVerticalAxis()
    {
        using var g = new Play("c.", "..", "S.");
        // After the teleport the sprite must turn about y only, to 270, with no pitch about x.
        g.NewGame().Command("tp 1,0,2").Run("wait 0.1");
        Vector3 angles = Play.Find("Sprite").transform.localEulerAngles;
        Assert.Equal(270f, angles.y, 2);
        Assert.Equal(0f, angles.x, 2);
    }
}
