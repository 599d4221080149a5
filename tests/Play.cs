using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host on a data folder of its own and plays typed lines through it.</summary>
public abstract class Play : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid());
    protected readonly int port;

    protected Play()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Host.Start(data, port);
    }

    public void Dispose()
    {
        Engine.Reset();
        Host.Stop();
        Directory.Delete(data, true);
    }

    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
            Host.Execute(line);
    }

    /// <summary>Plays the lines and returns what they print.</summary>
    protected static string Printed(params string[] lines)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try { Do(lines); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    protected static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static string Text(string name) => Get<Text>(name).text;
    protected static bool Open(string name) => GameObject.Find(name) != null;
    protected static ItemScript Cell(int row, int column) => Host.Cell(row, column).GetComponent<ItemScript>();
    protected static string Sprite(int row, int column) => Host.SpriteName(Host.Cell(row, column));

    /// <summary>Saves a board in slot 1 and opens it: each cell two letters, . t s i for empty, wood, stone, item, then its level.</summary>
    protected static void Board(int gold, int food, int score, params string[] rows)
    {
        var items = new List<Item>();
        for (int x = 0; x < Data.Rows; x++)
            for (int y = 0; y < Data.Columns; y++)
                items.Add(new Item { row = x, colum = y, type = ".tsi".IndexOf(rows[x][2 * y]), level = rows[x][2 * y + 1] - '0' });
        DataStorage.put("Save0", JsonMapper.ToJson(new Maps { gold = gold, food = food, score = score, items = items }));
        DataStorage.put("HasSave0", "Yes");
        Do("send Menu Save1");
    }

    /// <summary>Sets the piece a slot holds.</summary>
    protected static void Slot(string slot, Data.Types type, int level)
    {
        SlotScript piece = Get<Transform>(slot).GetChild(0).GetComponent<SlotScript>();
        piece.type = type;
        piece.level = level;
    }

    protected static List<string> Rows() => GameObject.Find("Content").transform is Transform content
        ? Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).Find("Stage").GetComponent<Text>().text).ToList() : null;

    /// <summary>Lays a file of players, ranked 1 to count, in the data folder, and starts again on it.</summary>
    protected void Players(int count, int myRank = 0)
    {
        File.WriteAllLines(Path.Combine(data, "players.txt"), Enumerable.Range(1, count).Select(rank =>
            (rank == myRank ? SystemInfo.deviceUniqueIdentifier : "mark" + rank) + "\tplayer " + rank + "\t" + (1000 - rank) + "\t"));
        Host.Start(data, port);
    }
}
