/*
 * Builds the Menu, Game and HighScore scenes in code and registers each builder under its scene
 * name. The engine runs a builder while a scene loads and holds Awake back until the builder
 * returns, so every script field filled here is set before any script wakes. Each builder starts
 * with Begin, then makes objects through Make, Label, Panel, Piece and Helper. Parts are reached
 * by child index (Host.Drag takes child 0 of a slot or helper entry), so the order of Make calls
 * under a parent matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the three scenes in code, with the objects, child order and field values the scripts read.
/// Art is blank placeholder sprites named after what they show; sound is placeholder clips.
/// </summary>
public static class Scenes
{
    /// <summary>The panels of the loaded scene, which show lists while they are open.</summary>
    public static readonly List<GameObject> panels = new List<GameObject>();
    /// <summary>
    /// Never cleared, so a name maps to one Sprite object for the whole run, across scene loads and
    /// engine resets.
    /// </summary>
    static readonly Dictionary<string, Sprite> art = new Dictionary<string, Sprite>();

    public static void Register()
    {
        Engine.AddScene("Menu", Menu);
        Engine.AddScene("Game", Game);
        // Engine finds scenes by exact name or by position in this list, so the order Menu, Game,
        // HighScore gives the indexes 0, 1 and 2.
        Engine.AddScene("HighScore 480x800", HighScore);
    }

    static Sprite Art(string name)
    {
        if (!art.TryGetValue(name, out Sprite sprite))
            art[name] = sprite = new Sprite { name = name };
        return sprite;
    }

    /// <summary>
    /// Unlike Art, each call makes a new clip, so two clips with one name are different objects.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static GameObject Make(string name, GameObject parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        // With worldPositionStays false, the new object sits at its parent's position with a local
        // position of zero. A null parent makes it a root, which the engine wakes once the builder
        // returns.
        go.transform.SetParent(parent?.transform, false);
        return go;
    }

    static GameObject Label(string name, GameObject parent, string text)
    {
        GameObject go = Make(name, parent, typeof(Text));
        go.GetComponent<Text>().text = text;
        return go;
    }

    static GameObject Panel(string name, GameObject parent, params Type[] types)
    {
        GameObject go = Make(name, parent, types);
        // Panels start inactive, so their scripts stay unawoken and GameObject.Find cannot see
        // them or their children until something opens them.
        go.SetActive(false);
        panels.Add(go);
        return go;
    }

    static GameObject Piece(string name, GameObject parent, string sprite, params Type[] types)
    {
        // Every piece has a SpriteRenderer, which Host.SpriteName reads, and a BoxCollider2D. A
        // null sprite leaves the renderer empty, and the piece then prints as a dot.
        GameObject go = Make(name, parent, new[] { typeof(SpriteRenderer), typeof(BoxCollider2D) }.Concat(types).ToArray());
        go.GetComponent<SpriteRenderer>().sprite = sprite == null ? null : Art(sprite);
        return go;
    }

    static void Begin()
    {
        panels.Clear();
        Make("Main Camera", null, typeof(Camera)).tag = "MainCamera";
    }

    /// <summary>
    /// For example, Sprites("tree", 7) gives tree0 to tree6, in that order.
    /// </summary>
    static List<Sprite> Sprites(string prefix, int count) => Enumerable.Range(0, count).Select(i => Art(prefix + i)).ToList();

    /// <summary>Setting: child 0 holds at 1 to 3 a button each, whose child 0 Image, shown while enabled, marks sound off, music off, grid on.</summary>
    static GameObject Setting(GameObject parent)
    {
        GameObject setting = Panel("Setting", parent, typeof(Animator));
        GameObject box = Make("SettingBox", setting);
        Label("SettingTitle", box, "Settings");
        foreach (string name in new[] { "SoundOff", "MusicOff", "GridOn" })
        {
            GameObject button = Make(name + "Button", box, typeof(Button));
            Image mark = Make(name, button, typeof(Image)).GetComponent<Image>();
            mark.sprite = Art("mark");
            // Each loop pass declares its own mark, so each button toggles only its own mark.
            button.GetComponent<Button>().onClick.AddListener(() => mark.enabled = !mark.enabled);
        }
        return setting;
    }

    static void Menu()
    {
        Begin();
        GameObject sound = Make("Sound", null, typeof(SoundManager));
        var sources = sound.GetComponent<SoundManager>();
        // The first AudioSource added is the effects source and the second is the music source, so
        // GetComponent<AudioSource> would return the effects one.
        sources.efxSource = (AudioSource)sound.AddComponent(typeof(AudioSource));
        sources.musicSource = (AudioSource)sound.AddComponent(typeof(AudioSource));

        GameObject ui = Make("Menu", null, typeof(MenuManager));
        var menu = ui.GetComponent<MenuManager>();
        menu.Setting = Setting(ui);
        menu.SelectedGame = Make("SelectedGame", ui, typeof(Animator));
        menu.ExitPanel = Panel("ExitPanel", ui);
        Label("ExitQuestion", menu.ExitPanel, "Exit the game?");
        GameObject[] saves = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Each save slot has children in this order: Frame holding the Preview image, then
            // Shade, then the Label.
            saves[i] = Make("ImageSave" + (i + 1), menu.SelectedGame);
            Make("Preview" + (i + 1), Make("Frame" + (i + 1), saves[i]), typeof(Image));
            Make("Shade" + (i + 1), saves[i]);
            Label("Label" + (i + 1), saves[i], "Game " + (i + 1));
        }
        menu.ImageSave1 = saves[0];
        menu.ImageSave2 = saves[1];
        menu.ImageSave3 = saves[2];
        menu.Music = new[] { Clip("menu music") };
        menu.Sound = new AudioClip[0];
        menu.SoundUI = new[] { Clip("tap"), Clip("click") };
    }

    static void Game()
    {
        Begin();
        GameObject game = Make("Game", null, typeof(BroadGame), typeof(UIManager), typeof(AdvertisementManager), typeof(Share));
        var board = game.GetComponent<BroadGame>();
        var ui = game.GetComponent<UIManager>();
        // Set here, before AdvertisementManager.Awake runs, because Awake loads the first ad with
        // this id.
        game.GetComponent<AdvertisementManager>().rewardAdUnitId = "rewarded video";

        GameObject prefabs = Make("Prefabs", null);
        // An inactive root keeps the prefab pieces out of play: their scripts never wake and Find
        // skips them. Copies made from them are new roots and so are live, unless the prefab
        // itself was set inactive, as coin and fruit are.
        prefabs.SetActive(false);
        board.item = Piece("Item", prefabs, null, typeof(ItemScript));
        board.item.tag = "Player";
        var cell = board.item.GetComponent<ItemScript>();
        cell.prefSmoke = Piece("Smoke", prefabs, "smoke");
        // Add and Group are children of the prefab, so when the item is copied the engine points
        // each copy's fields at that copy's own children.
        cell.Add = Make("Add", board.item, typeof(Text), typeof(Animator));
        cell.Group = Make("Group", board.item, typeof(Text), typeof(Animator));
        board.itemClick = Piece("ItemClick", prefabs, null, typeof(SlotScript));
        board.coin = Piece("FlyingCoin", prefabs, "coin");
        board.fruit = Piece("FlyingFruit", prefabs, "fruit");
        board.coin.SetActive(false);
        board.fruit.SetActive(false);
        board.itemSpriteTrees = Sprites("tree", 7);
        board.itemSpriteStone = Sprites("stone", 7);
        board.itemSpriteItem = Sprites("item", 4);
        board.music = Clip("game music");
        board.sound = new[] { Clip("new piece"), Clip("merge") };
        // The grid renderer gets the very Sprite object in ui.grids, because Art returns one per
        // name.
        ui.grids = Art("grid");
        board.grid = Make("Grid", null, typeof(SpriteRenderer));
        board.grid.GetComponent<SpriteRenderer>().sprite = ui.grids;

        GameObject canvas = Make("UI", null);
        ui.coin = Label("Gold", canvas, "0");
        ui.food = Label("Food", canvas, "0");
        ui.score = Label("Score", canvas, "0");
        ui.move = Label("Move", canvas, "0");
        foreach (GameObject counter in new[] { ui.coin, ui.food })
            Make(counter.name + "Add", counter, typeof(Text), typeof(Animator));
        ui.bottom = Make("Bottom", canvas);
        // World positions add up through parents, so the slots land at (-1, -3.5) and (1, -3.5),
        // below the board.
        ui.bottom.transform.localPosition = new Vector3(0, -3.5f);
        board.itemSlotLeft = Make("SlotLeft", ui.bottom);
        board.itemSlotLeft.transform.localPosition = new Vector3(-1, 0);
        board.itemSlotRight = Make("SlotRight", ui.bottom);
        board.itemSlotRight.transform.localPosition = new Vector3(1, 0);
        ui.treeAndRock = Label("TreeAndRockButton", canvas, "Trees and rocks");
        ui.magic = Label("MagicButton", canvas, "Magic");

        ui.treeAndMagicPanel = Panel("TreeAndRockPanel", canvas);
        ui.HelpTrees = new List<GameObject>();
        foreach (var (type, level, cost) in new[] { (Data.Types.Wood, 1, 10), (Data.Types.Wood, 2, 25), (Data.Types.Stone, 1, 10), (Data.Types.Stone, 2, 25) })
            ui.HelpTrees.Add(Helper(ui.treeAndMagicPanel, (type == Data.Types.Wood ? "tree" : "stone") + level, type, level, cost + " food"));
        ui.magicPanel = Panel("MagicPanel", canvas);
        ui.HelpMagic = new List<GameObject>();
        foreach (var (level, cost) in new[] { (0, 5), (1, 10), (2, 20) })
            ui.HelpMagic.Add(Helper(ui.magicPanel, "magic" + level, Data.Types.Other, level, cost + " gold"));

        ui.Setting = Setting(canvas);
        ui.MainMenu = Panel("MainMenu", canvas, typeof(Animator));
        Label("QuitQuestion", ui.MainMenu, "Quit this game?");
        ui.GameOver = Panel("GameOver", canvas);
        GameObject box = Make("GameOverBox", ui.GameOver);
        Label("GameOverTitle", box, "Game over");
        Make("GameOverShade", box);
        GameObject results = Make("Results", box);
        foreach (string name in new[] { "ScoreLabel", "FoodLabel", "GoldLabel", "TotalLabel", "ScoreValue", "FoodValue", "GoldValue", "TotalValue", "NewBest", "BestValue" })
            Label(name, results, name.EndsWith("Label") ? name.Replace("Label", "") : name == "NewBest" ? "New best!" : "");
        board.rewardPopup = Panel("RewardPopup", canvas);
        Label("RewardQuestion", board.rewardPopup, "Watch a video for 100 gold?");
        board.rewardFailPopup = Panel("RewardFailPopup", canvas);
        Label("RewardFailText", board.rewardFailPopup, "No video to watch now.");
    }

    /// <summary>A helper entry: child 0 the piece to drag, child 1's child 0 its price, "COST food" or "COST gold".</summary>
    static GameObject Helper(GameObject panel, string sprite, Data.Types type, int level, string price)
    {
        GameObject entry = Make("Help" + char.ToUpper(sprite[0]) + sprite.Substring(1), panel);
        // Child 0 of the entry is the piece, and child 1 is the tag that holds the price label.
        var slot = Piece(entry.name + "Piece", entry, sprite, typeof(SlotScript)).GetComponent<SlotScript>();
        slot.type = type;
        slot.level = level;
        Label(entry.name + "Price", Make(entry.name + "Tag", entry), price);
        return entry;
    }

    static void HighScore()
    {
        Begin();
        GameObject root = Make("HighScore", null, typeof(HighScore));
        var scores = root.GetComponent<HighScore>();
        scores._manhinh = ManHinh.x800x480;
        scores.Content = Make("Content", root, typeof(RectTransform)).GetComponent<RectTransform>();
        GameObject prefabs = Make("Prefabs", root);
        // Unlike in Game, these prefabs sit under the root, so the row template stays inactive
        // while the rest of the scene is live.
        prefabs.SetActive(false);
        scores.ItemPlayer = Make("ItemPlayer", prefabs, typeof(RectTransform), typeof(Image));
        // With this size, the template's rect spans -220 to 220 across and -25 to 25 up, 440 by
        // 50.
        scores.ItemPlayer.GetComponent<RectTransform>().sizeDelta = new Vector2(440, 50);
        foreach (string name in new[] { "Stage", "Name", "Score" })
            Label(name, scores.ItemPlayer, "");
        scores.ButtonLoad = Make("Load", root, typeof(Button));
        scores.ButtonLoad.SetActive(false);
        scores.btnNext = Make("Next", root, typeof(Button)).GetComponent<Button>();
        scores.btnPrev = Make("Prev", root, typeof(Button)).GetComponent<Button>();
        scores.btnOk = Make("OK", root, typeof(Button)).GetComponent<Button>();
        scores.message = Label("Message", root, "").GetComponent<Text>();
    }
}
