using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh run of the example for one test: its own PlayerPrefs file, the scene, and the host's output.
public sealed class Play : IDisposable
{
    public readonly StringWriter Out = new();
    public Host Host;
    public Texture2D[] Maps;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

    // GameState as a new process has it, read before any game code has run.
    static readonly Dictionary<FieldInfo, object> FirstState = typeof(GameState).GetFields(BindingFlags.Static | BindingFlags.Public).ToDictionary(f => f, f => f.GetValue(null));

    public Play(params string[] firstLevel)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Maps = SceneBuilder.LoadMaps(Path.GetTempPath() + "no-maps");
        if (firstLevel.Length > 0) Level(1, firstLevel);
        Start();
    }

    // As a new process would: static state back to its first values, then the scene and the first frames.
    public void Start()
    {
        foreach (var (field, value) in FirstState) field.SetValue(null, value);
        SceneBuilder.Build(Maps);
        Host = new Host(Out);
        Run("wait 0.1");
    }

    public void Restart()
    {
        Host.Close();
        Start();
    }

    // Rows of characters, the first row the top (north) of the level image; Tiles maps each character to its tile.
    public void Level(int number, params string[] rows)
    {
        for (int z = 0; z < rows.Length; z++)
        {
            for (int x = 0; x < rows[z].Length; x++) Maps[number].SetPixel(x, rows.Length - 1 - z, Colour(Tiles[rows[z][x]]));
        }
    }

    public static readonly Dictionary<char, int> Tiles = new()
    {
        ['.'] = 0, ['#'] = 1, ['D'] = 3, ['M'] = 4, ['/'] = 5, ['X'] = 14, ['E'] = 15, ['T'] = 21, ['F'] = 23, ['W'] = 11,
        ['k'] = -1, ['p'] = -2, ['w'] = -3, ['t'] = -4, ['R'] = -8, ['S'] = -11, ['b'] = -12, ['o'] = -13, ['s'] = -15, ['c'] = -5,
    };

    // The level-image colour of a tile, found through TileUtil itself.
    public static Color32 Colour(int tile)
    {
        byte[] levels = { 0x00, 0x01, 0x40, 0x80, 0xC0, 0xFF };
        foreach (byte r in levels) foreach (byte g in levels) foreach (byte b in levels)
        {
            if (TileUtil.GetTileFromColour(0xFF000000u | (uint)r << 16 | (uint)g << 8 | b) == tile) return new Color32(r, g, b, 255);
        }
        throw new ArgumentException("no colour for tile " + tile);
    }

    public Play Run(params string[] steps)
    {
        foreach (string step in steps) Host.Step(step);
        return this;
    }

    // What `show` prints now.
    public string Screen()
    {
        int from = Out.GetStringBuilder().Length;
        Host.Show();
        return Out.ToString().Substring(from);
    }

    // Everything printed since the given mark (see Mark).
    public string Since(int mark) => Out.ToString().Substring(mark);
    public int Mark() => Out.GetStringBuilder().Length;

    public Play Command(string command) => Run("press BackQuote", "type " + command, "press Return", "press BackQuote");

    // From the main menu into level 1: new game, skip the intro card, skip the level card.
    public Play NewGame() => Run("click GameHandler.ClickMainMenuItem 0", "press Space", "wait 0.6", "press Space", "wait 0.6");

    public static GameObject Find(string name) => GameObject.Find(name);
    public static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    public static string Text(string name) => Get<Text>(name).text;
    public static string History => Text("ConsoleHistory");
    public static Transform Player => Find("PlayerHandler").transform;
    public static WorldHandler World => Get<WorldHandler>("WorldHandler");
    public static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    public void Dispose()
    {
        Host.Close();
        File.Delete(prefs);
    }
}
