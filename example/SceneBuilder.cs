// Stand-in for the game's Unity scene: every object that the scripts find by name, with blank placeholder art and silent clips.
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// How many level images LoadMaps reads; file i.png fills slot i.
    /// </summary>
    public const int MapCount = 16;

    // MAPS/0.png to MAPS/15.png, 64 by 64, bottom row first as Unity imports them; a missing image is blank.
    public static Texture2D[] LoadMaps(string folder)
    {
        var maps = new Texture2D[MapCount];
        for (int i = 0; i < MapCount; i++)
        {
            // Each slot gets a 64 by 64 texture before the file is checked, so no slot is ever
            // null.
            maps[i] = new Texture2D(Constant.MAP_SIZE, Constant.MAP_SIZE);
            string path = Path.Combine(folder, i + ".png");
            if (!File.Exists(path)) continue;
            // StbImageSharp gives four bytes per pixel, red, green, blue, alpha, with the top row
            // first.
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            // Only the part that fits is copied: a larger image keeps its bottom-left 64 by 64
            // corner and a smaller one leaves the rest blank.
            for (int y = 0; y < Math.Min(image.Height, Constant.MAP_SIZE); y++)
            {
                for (int x = 0; x < Math.Min(image.Width, Constant.MAP_SIZE); x++)
                {
                    // Flips rows and uses the image's own width as stride: in a 64 by 64 image,
                    // texture row 0 reads image row 63, from byte (63 * 64 + x) * 4.
                    int at = ((image.Height - 1 - y) * image.Width + x) * 4;
                    // The Color32 converts to Color, each byte divided by 255.
                    maps[i].SetPixel(x, y, new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]));
                }
            }
        }
        return maps;
    }

    public static void Build(Texture2D[] maps)
    {
        // Must come before any object is made, since every GameObject constructor adds the object
        // to PlayerLoop.roots and AddComponent adds each MonoBehaviour to PlayerLoop.behaviours.
        PlayerLoop.Reset();
        // A null parent leaves the object a scene root; every child below is attached with
        // SetParent to the object Ui returned.
        Ui("LoadingScreen", null, typeof(RawImage));

        GameObject menu = Ui("Menu", null);
        GameObject mainMenu = Ui("MainMenu", menu);
        Ui("VersionReadout", mainMenu, typeof(Text));
        Ui("CreditReadout", mainMenu, typeof(Text));
        Spinner("MainBookSpinner", mainMenu);
        GameObject optionsMenu = Ui("OptionsMenu", menu);
        // Each name gets "Readout" appended, giving twelve Text objects such as SoundVolumeReadout
        // under OptionsMenu.
        foreach (string readout in new[] { "SoundVolume", "MusicVolume", "ShowCrosshair", "CullEnemies", "ShowShadows", "SimpleShaders", "MouseSensitivity", "DpadTurnSpeed", "DpadStatic", "DpadSide", "DpadSize", "DpadOpacity" })
        {
            Ui(readout + "Readout", optionsMenu, typeof(Text));
        }
        Spinner("OptionsBookSpinner", optionsMenu);
        GameObject helpMenu = Ui("HelpMenu", menu);
        Ui("HelpText", helpMenu, typeof(Text));
        Ui("CreditsText", helpMenu, typeof(Text));
        Spinner("HelpBookSpinner", helpMenu);

        GameObject hud = Ui("HUD", null);
        Ui("HealthBar", hud, typeof(RawImage));
        Ui("HealthCount", hud, typeof(Text));
        Ui("HealthCountBackup", hud, typeof(Text));
        Ui("SelectorIcon", hud, typeof(RawImage));
        // Ui returns what it made, so the inner call's object becomes the parent: KeyCount sits
        // under KeyIcon, which sits under HUD; the same holds for PotionCount and Arrow.
        Ui("KeyCount", Ui("KeyIcon", hud, typeof(RawImage)), typeof(Text));
        Ui("PotionCount", Ui("PotionIcon", hud, typeof(RawImage)), typeof(Text));
        Ui("WandIcon", hud, typeof(RawImage));
        Ui("Item", hud, typeof(RawImage));
        Ui("Arrow", Ui("ItemMap", hud, typeof(RawImage)), typeof(RawImage));
        Ui("ItemLabel", hud, typeof(Text));
        Ui("PickupVignette", hud, typeof(RawImage));
        Ui("HurtVignette", hud, typeof(RawImage));
        Ui("PromptLabel", hud, typeof(Text));
        Ui("Crosshair", hud, typeof(RawImage));

        GameObject transition = Ui("Transition", null);
        // GetComponent<Text> finds the Text that Ui just added; each transition line gets its
        // colour here.
        Ui("TransitionTitle", transition, typeof(Text)).GetComponent<Text>().color = new Color(0.5f, 0f, 0f);
        Ui("TransitionTop", transition, typeof(Text)).GetComponent<Text>().color = new Color(0.5f, 0.25f, 0f);
        Ui("TransitionBottom", transition, typeof(Text)).GetComponent<Text>().color = new Color(0.5f, 0f, 0f);
        Ui("Stats", null, typeof(Text));
        GameObject dpad = Ui("Dpad", null, typeof(RawImage));
        // The four direction buttons are children of Dpad, so while Dpad is inactive they are not
        // active in the hierarchy either.
        foreach (string button in new[] { "UpButton", "DownButton", "LeftButton", "RightButton" }) Ui(button, dpad, typeof(RawImage));
        Ui("DummyDpad", null, typeof(RawImage));
        GameObject consoleBackground = Ui("ConsoleBackground", null, typeof(RawImage));
        // The history label and the input field both sit under ConsoleBackground; ConsoleHandler
        // is given them below.
        Text consoleHistory = Ui("ConsoleHistory", consoleBackground, typeof(Text)).GetComponent<Text>();
        GameObject consoleInput = Ui("ConsoleInput", consoleBackground, typeof(InputField));
        // Starts inactive, so neither GameObject.Find nor FindObjectsOfType sees it and Host's
        // "type" step changes nothing until a script activates it.
        consoleInput.SetActive(false);

        // The world, in the order the scripts need: the transition, then the player, before the game handler.
        transition.AddComponent<TransitionHandler>();
        // The CharacterController and AudioSource are added in the constructor, so they are on the
        // player before PlayerHandler is.
        var player = new GameObject("PlayerHandler", typeof(CharacterController), typeof(AudioSource));
        CharacterController body = player.GetComponent<CharacterController>();
        body.radius = 2f;
        body.height = 6.1f;
        var playerHandler = player.AddComponent<PlayerHandler>();
        // Ten blank 64 by 64 item pictures; the numbers below are plain settings, filled in as an
        // editor would.
        playerHandler.itemImages = Enumerable.Range(0, 10).Select(_ => (Texture)new Texture2D(64, 64)).ToArray();
        playerHandler.itemIconsX = 960;
        playerHandler.itemIconWidth = 64;
        playerHandler.healthBarWidth = 256;
        playerHandler.itemBobExtent = 16;
        // The light is a child of the player object.
        new GameObject("Glow", typeof(Light)).transform.SetParent(player.transform);
        new GameObject("CameraHandler", typeof(Camera), typeof(AudioSource), typeof(CameraHandler));
        var world = new GameObject("WorldHandler", typeof(MeshFilter), typeof(MeshCollider), typeof(AudioSource), typeof(WorldHandler));
        // The world gets the textures from LoadMaps, one per level.
        world.GetComponent<WorldHandler>().maps = maps;
        new GameObject("SpawnPoint");
        // Slabs are centred at (320, 320) and 640 wide, so they span 0 to 640 on x and z, 64
        // blocks of 10; the floor's top is at -5 + 5 = 0 and the ceiling's underside at 15 - 5 =
        // 10, one block above it.
        Slab("Ceiling", 15f);
        Slab("FloorStone", -5f);
        Slab("FloorCarpet", -5f);
        var console = new GameObject("ConsoleHandler").AddComponent<ConsoleHandler>();
        // The console parts made above are handed over here, with the panel's open position and a
        // closed position 400 higher.
        console.consoleBackground = consoleBackground.GetComponent<RectTransform>();
        console.consoleHistoryLabel = consoleHistory;
        console.console = consoleInput.GetComponent<InputField>();
        console.consoleOpenPosition = new Vector2(0f, 0f);
        console.consoleClosedPosition = new Vector2(0f, 400f);
        var game = new GameObject("GameHandler", typeof(AudioSource)).AddComponent<GameHandler>();
        game.menuSpinnerX = -200;
        game.menuSpinnerY = 60;
        game.menuItemHeight = 40;
        var store = new GameObject("PrefabStore").AddComponent<PrefabStore>();
        // Sound clips last 0.5 seconds and music 30, each at the index of its constant.
        store.sounds = Clips("SND_", 0.5f);
        store.music = Clips("MUSIC_", 30f);
        // Seven slots filled by constant index; a slot left unset stays null and is skipped when
        // the prefabs become assets.
        store.prefabs = new GameObject[7];
        store.prefabs[Constant.GO_WALL] = Block("DynamicWall");
        store.prefabs[Constant.GO_WINDOW] = Block("WindowWall");
        store.prefabs[Constant.GO_ENTRANCE] = Block("OpenDoor");
        // A prop is a 10-unit box collider with a billboard Sprite child.
        var prop = new GameObject("Prop", typeof(BoxCollider));
        prop.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
        new GameObject("Sprite", typeof(MeshRenderer), typeof(Billboard)).transform.SetParent(prop.transform);
        store.prefabs[Constant.GO_OBJECT] = prop;
        // The enemy and its Sprite child both go on ENEMY_LAYER; only the Sprite carries the 4 by
        // 8 by 4 box.
        var enemy = new GameObject("Enemy", typeof(EnemyHandler), typeof(AudioSource), typeof(CharacterController)) { layer = Constant.ENEMY_LAYER };
        enemy.GetComponent<CharacterController>().radius = 2f;
        enemy.GetComponent<CharacterController>().height = 6f;
        var sprite = new GameObject("Sprite", typeof(MeshRenderer), typeof(Billboard), typeof(BoxCollider)) { layer = Constant.ENEMY_LAYER };
        sprite.GetComponent<BoxCollider>().size = new Vector3(4f, 8f, 4f);
        sprite.transform.SetParent(enemy.transform);
        store.prefabs[Constant.GO_ENEMY] = enemy;
        // Projectiles have a trigger box 1.5 units on a side and a texture sheet of 4 frames in
        // one row, with an interval of 0.05.
        var projectile = new GameObject("Projectile", typeof(ProjectileHandler), typeof(MeshRenderer), typeof(BoxCollider), typeof(CycleUv));
        projectile.GetComponent<CycleUv>().xSegments = 4;
        projectile.GetComponent<CycleUv>().ySegments = 1;
        projectile.GetComponent<CycleUv>().interval = 0.05f;
        projectile.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
        projectile.GetComponent<BoxCollider>().isTrigger = true;
        store.prefabs[Constant.GO_PROJECTILE] = projectile;
        // Runs only after every prefab and its children are built.
        foreach (GameObject asset in store.prefabs.Where(p => p != null)) PlayerLoop.MakeAsset(asset);
        // The window walls share their prefab's material, which scrolls.
        var scroll = world.AddComponent<ScrollTexture>();
        scroll.rateU = 0.1f;
        // Reading sharedMaterial creates the prefab's material if it has none; Instantiate's
        // shallow copies carry the same reference, so scrolling it moves every window wall that
        // has not asked for a material of its own.
        scroll.mat = store.prefabs[Constant.GO_WINDOW].GetComponent<MeshRenderer>().sharedMaterial;
    }

    // A book spinner: its RawImage steps through a sheet of 4 by 2 frames.
    static void Spinner(string name, GameObject parent)
    {
        // Ui adds the RawImage before CycleUiTexture, so both sit on the one object; the sheet's 4
        // by 2 frames use an interval of 0.1.
        var cycle = Ui(name, parent, typeof(RawImage), typeof(CycleUiTexture)).GetComponent<CycleUiTexture>();
        cycle.xSegments = 4;
        cycle.ySegments = 2;
        cycle.interval = 0.1f;
    }

    static GameObject Ui(string name, GameObject parent, params Type[] components)
    {
        // RectTransform goes first so the GameObject constructor makes it the transform; the
        // constructor then skips transform types when adding the rest.
        var made = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        if (parent != null) made.transform.SetParent(parent.transform);
        return made;
    }

    // A level-sized slab (floor or ceiling) of 64 by 64 tiles, 10 thick.
    static void Slab(string name, float height)
    {
        var slab = new GameObject(name, typeof(MeshRenderer), typeof(BoxCollider));
        slab.transform.position = new Vector3(320f, height, 320f);
        slab.GetComponent<BoxCollider>().size = new Vector3(640f, 10f, 640f);
    }

    // A tile-sized block: 10 by 10 by 10.
    static GameObject Block(string name)
    {
        var block = new GameObject(name, typeof(MeshRenderer), typeof(BoxCollider));
        block.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
        return block;
    }

    // Silent clips named after the constants, indexed by their values.
    static AudioClip[] Clips(string prefix, float seconds)
    {
        // Public int fields of Constant whose names start with the prefix; at least one must
        // match, as Max throws on an empty list.
        var named = typeof(Constant).GetFields().Where(f => f.Name.StartsWith(prefix) && f.FieldType == typeof(int)).ToList();
        // Sized by the largest value, so with fields 0, 1 and 5 the array has 6 slots and slots 2
        // to 4 stay null.
        var clips = new AudioClip[named.Max(f => (int)f.GetValue(null)) + 1];
        // seconds * 44100 samples at 44100 Hz, so AudioClip.length gives the seconds back: 0.5
        // becomes 22050 samples and length 0.5.
        foreach (var field in named) clips[(int)field.GetValue(null)] = AudioClip.Create(field.Name, (int)(seconds * 44100), 1, 44100, false);
        return clips;
    }
}
