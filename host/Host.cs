/*
 * Drives the game from typed lines instead of a player. Start resets the engine, reopens the score
 * server on the given port, points the game's three score URLs at it, registers the built scenes
 * and runs one frame so Menu is live. Main then feeds each console line to Execute. Execute acts
 * on live objects and runs one frame after every command except show and wait. Show prints a text
 * picture of the screen.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: the engine's host part. It starts the score server stand-in, builds the scenes, loads
/// Menu and turns typed lines into the player's input.
/// </summary>
public static class Host
{
    public const string Help = @"Commands:
  send OBJECT METHOD [ARG]   what a button wired to that method does
  click OBJECT               press that object's button
  drag OBJECT ROW COLUMN     drag the piece held by OBJECT (SlotLeft, SlotRight, a helper entry) onto a cell
  drag OBJECT off            drag it and let go off the board
  key escape                 press a key
  wait SECONDS               let that much game time run
  show                       print the screen
  quit";

    /// <summary>
    /// Null when the server failed to start; Stop then does nothing.
    /// </summary>
    static ScoreServer server;

    public static void Start(string dataFolder, int port)
    {
        // Reset comes first so that a second Start begins with no objects or scenes; Stop then
        // frees the port held by any earlier server.
        Engine.Reset();
        Stop();
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        try
        {
            server = new ScoreServer(port, dataFolder);
        }
        catch (Exception e)
        {
            server = null;
            Console.WriteLine("The score server could not start on port " + port + ": " + e.Message);
        }
        Global.url_up = Local(Global.url_up, port);
        Global.url_top = Local(Global.url_top, port);
        Global.url_get = Local(Global.url_get, port);
        Scenes.Register();
        SceneManager.LoadScene("Menu");
        // This frame builds the pending Menu scene and runs Awake, Start and a first Update on it
        // before the first command.
        Engine.Frame();
    }

    public static void Stop() => server?.Stop();

    /// <summary>The same URL on the score server stand-in on this machine.</summary>
    static string Local(string url, int port) => "http://127.0.0.1:" + port + url.Substring(url.IndexOf('/', url.IndexOf("//") + 2));

    /// <summary>Runs one typed line; false once the game has ended.</summary>
    public static bool Execute(string line)
    {
        // An empty line leaves command null and falls through to the help text.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = w.FirstOrDefault();
        if (command == "quit")
            return false;
        // Since && binds tighter than ||, drag takes either OBJECT off or a row and a column on
        // the board. send joins the remaining words into one argument, so that argument may hold
        // spaces.
        if (command == "show")
            Show();
        else if (command == "wait" && w.Length == 2 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            Engine.Run(seconds);
        else if (command == "send" && w.Length >= 3)
            Find(w[1])?.SendMessage(w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null);
        else if (command == "click" && w.Length == 2)
            Find(w[1])?.GetComponent<Button>()?.onClick.Invoke();
        else if (command == "drag" && (w.Length == 3 && w[2] == "off" || w.Length == 4 && OnBoard(w[2], Data.Rows) && OnBoard(w[3], Data.Columns)))
            Drag(Find(w[1]), w);
        else if (command == "key" && w.Length == 2 && Enum.TryParse(w[1], true, out KeyCode key))
            Engine.Press(key);
        else
        {
            Console.WriteLine(Help);
            return true;
        }
        // Acting commands get one frame so their effects land: new objects start, delayed destroys
        // happen, and a pressed key is seen by one Update before it is cleared.
        if (command != "show" && command != "wait")
            Engine.Frame();
        return !Engine.quit;
    }

    static bool OnBoard(string number, int size) => int.TryParse(number, out int n) && n >= 0 && n < size;

    static GameObject Find(string name)
    {
        // Only objects live in the hierarchy are found, so the buttons of a closed panel cannot be
        // clicked until the panel opens.
        GameObject go = GameObject.Find(name);
        if (go == null)
            Console.WriteLine("Nothing live is named " + name + ".");
        return go;
    }

    /// <summary>Mouse down on the piece, the trigger of the cell it is dropped on (as the physics would), mouse up.</summary>
    static void Drag(GameObject holder, string[] w)
    {
        if (holder == null || holder.transform.childCount == 0)
            return;
        GameObject piece = holder.transform.GetChild(0).gameObject;
        // As in a real drag, the trigger tells the piece its cell before mouse up; with off no
        // trigger is sent.
        Engine.SendMouse(piece, "OnMouseDown");
        if (w[2] != "off")
            Engine.SendMouse(piece, "OnTriggerEnter2D", Cell(int.Parse(w[2]), int.Parse(w[3])).GetComponent<Collider2D>());
        Engine.SendMouse(piece, "OnMouseUp");
    }

    public static GameObject Cell(int row, int column)
    {
        Transform grid = BroadGame.instance.grid.transform;
        // The last match in child order wins; no match throws.
        return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).gameObject)
            .Last(c => c.GetComponent<ItemScript>().Row == row && c.GetComponent<ItemScript>().Column == column);
    }

    /// <summary>
    /// Empty cells print as a dot.
    /// </summary>
    public static string SpriteName(GameObject go) => go.GetComponent<SpriteRenderer>().sprite?.name ?? ".";

    /// <summary>Prints the texts, the open panels, the pictures shown, the music and mutes, the grid, the board and the two slot pieces.</summary>
    static void Show()
    {
        var live = Engine.Live.ToList();
        // Texts with no parent print one per line; texts under a parent share a line, for example
        // Results: ScoreLabel=Score, FoodLabel=Food.
        foreach (var group in live.Where(o => o.GetComponent<Text>() is Text t && t.enabled && t.text != "").GroupBy(o => o.transform.parent))
            Console.WriteLine(group.Key == null
                ? string.Join("\n", group.Select(o => o.name + ": " + o.GetComponent<Text>().text))
                : group.Key.gameObject.name + ": " + string.Join(", ", group.Select(o => o.name + "=" + o.GetComponent<Text>().text)));
        Console.WriteLine("open: " + string.Join(", ", Scenes.panels.Where(p => p.activeInHierarchy).Select(p => p.name)));
        Console.WriteLine("buttons: " + string.Join(", ", live.Where(o => o.GetComponent<Button>() != null).Select(o => o.name)));
        foreach (GameObject go in live.Where(o => o.GetComponent<Animator>()?.state != null))
            Console.WriteLine(go.name + " plays " + go.GetComponent<Animator>().state);
        foreach (GameObject go in live.Where(o => o.GetComponent<Image>() is Image image && image.enabled && image.sprite != null))
            Console.WriteLine(go.name + " shows a picture");
        AudioSource music = SoundManager.instance.musicSource, effects = SoundManager.instance.efxSource;
        Console.WriteLine("music: " + (music.isPlaying ? music.clip.name : "none") + (music.mute ? " (muted)" : "") + ", effects" + (effects.mute ? " muted" : " on"));
        // The rest needs the Game scene.
        if (BroadGame.instance == null)
            return;
        Console.WriteLine("grid: " + (BroadGame.instance.grid.GetComponent<SpriteRenderer>().sprite?.name ?? "none"));
        for (int row = 0; row < Data.Rows; row++)
            Console.WriteLine(string.Join(" ", Enumerable.Range(0, Data.Columns).Select(column => SpriteName(Cell(row, column)).PadRight(6))));
        foreach (GameObject slot in new[] { BroadGame.instance.itemSlotLeft, BroadGame.instance.itemSlotRight }.Where(s => s.activeInHierarchy))
            Console.WriteLine(slot.name + ": " + (slot.transform.childCount > 0 && slot.transform.GetChild(0).gameObject.activeSelf ? SpriteName(slot.transform.GetChild(0).gameObject) : "(coming)"));
    }

    public static void Main(string[] args)
    {
        string data = "data";
        int port = 8091;
        // Options are read in pairs: a lone last word is ignored, and a port that is not a number
        // throws.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data")
                data = args[i + 1];
            else if (args[i] == "--port")
                port = int.Parse(args[i + 1]);
        }
        Start(data, port);
        Console.WriteLine(Help);
        string line;
        // Stops on quit, at the end of input or when Engine.quit is set.
        while (!Engine.quit && (line = Console.ReadLine()) != null && Execute(line))
        {
        }
        Stop();
    }
}
