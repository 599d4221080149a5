/*
 * Plays the board game end to end through Play's text commands (send, drag, wait, click, key) and
 * checks sprites, texts and stored values afterwards. Board sets up a game from gold, food and
 * score followed by six row strings, and Slot fixes the piece waiting in a slot, so a test can
 * start from a known board instead of a random one. Drags name a source and a target row and
 * column, and waits let timed effects such as merges and slot refills finish before the asserts
 * run.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BoardTests : Play
{
    /// <summary>
    /// One board row of six empty cells, each written as a type letter ('.', t for tree, s for
    /// stone, i for item) followed by its level digit.
    /// </summary>
    const string Empty = ".0.0.0.0.0.0";

    /// <summary>
    /// A helper counts as locked when the collider on its first child is disabled.
    /// </summary>
    static bool Locked(string entry) => !Get<Transform>(entry).GetChild(0).GetComponent<BoxCollider2D>().enabled;

    [Fact]
    public void ANewBoardHas36CellsByTheOddsAndTwoSlotPieces()
    {
        Do("send Menu Save1");
        Assert.Equal(36, BroadGame.instance.grid.transform.childCount);
        var cells = Enumerable.Range(0, 36).Select(i => Cell(i / 6, i % 6)).ToList();
        // Sprite names are "." for an empty cell, otherwise tree, stone or item plus the level, so
        // wood at level 1 shows "tree1".
        Assert.All(cells, c => Assert.Equal(c.Type switch { Data.Types.Empty => ".", Data.Types.Wood => "tree", Data.Types.Stone => "stone", _ => "item" }
            + (c.Type == Data.Types.Empty ? "" : c.Level), Sprite(c.Row, c.Column)));
        Assert.All(cells, c => Assert.InRange(c.Level, 0, c.Type == Data.Types.Item ? 3 : 2));
        Assert.InRange(cells.Count(c => c.Type == Data.Types.Empty), 12, 32);
        foreach (string slot in new[] { "SlotLeft", "SlotRight" })
        {
            SlotScript piece = Get<Transform>(slot).GetChild(0).GetComponent<SlotScript>();
            Assert.Contains(piece.type, new[] { Data.Types.Wood, Data.Types.Stone });
            Assert.Equal((piece.type == Data.Types.Wood ? "tree" : "stone") + piece.level, piece.GetComponent<SpriteRenderer>().sprite.name);
        }
    }

    [Fact]
    public void ADropOnAnEmptyCellIsPlacedScoredAndCountedElseThePieceGoesBack()
    {
        // Row 1 starts with a level-0 stone, so the later drop of SlotRight onto (1, 0) must be
        // refused.
        Board(0, 0, 0, Empty, "s0.0.0.0.0.0", Empty, Empty, Empty, Empty);
        Slot("SlotLeft", Data.Types.Wood, 0);
        GameObject left = Get<Transform>("SlotLeft").GetChild(0).gameObject;
        Do("drag SlotLeft 0 0");
        Assert.False(left.activeSelf);
        Do("wait 1");
        // Placing a level-0 piece scores 5 and counts one move, and after a second the slot holds
        // a piece again.
        Assert.Equal(("tree0", "5", "1", true), (Sprite(0, 0), Text("Score"), Text("Move"), left.activeSelf));

        Transform right = Get<Transform>("SlotRight").GetChild(0);
        Do("drag SlotRight 1 0", "wait 1");
        // A refused drop, whether onto an occupied cell or off the board, puts the piece back on
        // its slot and counts no move.
        Assert.Equal(right.parent.position, right.position);
        Do("drag SlotRight off", "wait 1");
        Assert.Equal(right.parent.position, right.position);
        Assert.Equal(("stone0", "1"), (Sprite(1, 0), Text("Move")));
    }

    [Fact]
    public void ThreeEqualPiecesMergeIntoTheNextLevelWithPointsAndMergesChain()
    {
        // Trace: tree0 dropped at (0, 2) beside the two tree0 cells makes tree1 there, which with
        // the tree1 cells at (1, 2) and (2, 2) chains to tree2; all four feeding cells empty and
        // the score is 5 + 40 + 60 = 105.
        Board(0, 0, 0, "t0t0.0.0.0.0", ".0.0t1.0.0.0", ".0.0t1.0.0.0", Empty, Empty, Empty);
        Slot("SlotLeft", Data.Types.Wood, 0);
        Do("drag SlotLeft 0 2", "wait 3");
        Assert.Equal(("tree2", "105"), (Sprite(0, 2), Text("Score")));
        Assert.All(new[] { (0, 0), (0, 1), (1, 2), (2, 2) }, c => Assert.Equal(Data.Types.Empty, Cell(c.Item1, c.Item2).Type));
        Do("send Game OpenMainMenu");
        // Leaving for the menu writes the game to Save0, so the merged score is read back from
        // storage.
        Assert.Equal(5 + 40 + 60, JsonMapper.ToObject<Maps>(DataStorage.get("Save0")).score);
    }

    [Fact]
    public void AfterEachMoveHighWoodPaysFoodAndHighStonePaysGold()
    {
        // Row 5 holds a stone at level 4 and a tree at level 3; after one move food reads 2 and
        // gold 3.
        Board(0, 0, 0, Empty, Empty, Empty, Empty, Empty, ".0.0.0.0s4t3");
        Do("drag SlotLeft 0 0", "wait 4");
        Assert.Equal(("2", "3"), (Text("Food"), Text("Gold")));
    }

    [Fact]
    public void TreeAndRockHelperSellsPiecesForFoodAndLocksTooDearOnes()
    {
        // With 10 food HelpTree1 is affordable and HelpTree2 is locked and drawn at half alpha.
        Board(0, 10, 0, Empty, Empty, Empty, Empty, Empty, Empty);
        Do("send Game TreeAndRockOpen");
        Assert.Equal((true, false, false), (Open("TreeAndRockPanel"), Open("Bottom"), Open("MagicButton")));
        Assert.Equal((false, true), (Locked("HelpTree1"), Locked("HelpTree2")));
        Assert.Equal(0.5f, Get<Transform>("HelpTree2").GetChild(0).GetComponent<SpriteRenderer>().color.a);
        // The locked HelpTree2 leaves (0, 1) empty, while HelpTree1 places tree1 for all 10 food,
        // which then locks it too.
        Do("drag HelpTree2 0 1", "drag HelpTree1 0 0", "wait 1");
        Assert.Equal(("tree1", ".", "0"), (Sprite(0, 0), Sprite(0, 1), Text("Food")));
        Assert.True(Locked("HelpTree1"));
        Do("send Game TreeAndRockExit");
        Assert.Equal((false, true), (Open("TreeAndRockPanel"), Open("Bottom")));
    }

    [Fact]
    public void MagicClearsSwapsAndFillsForGold()
    {
        // Trace with 50 gold: magic on empty (0, 2) costs nothing, clearing tree1 at (0, 0) costs
        // 5 and no move, turning stone2 into tree2 costs 10 and a move, and filling (0, 5) costs
        // 20 and merges with the two tree0 cells into tree1, leaving 15 gold, too little for
        // HelpMagic2.
        Board(50, 0, 0, "t1s2.0t0t0.0", Empty, Empty, Empty, Empty, Empty);
        Do("send Game MagicOpen", "drag HelpMagic0 0 2", "wait 1");
        Assert.Equal("50", Text("Gold"));
        Do("drag HelpMagic0 0 0", "wait 1");
        Assert.Equal((".", "45", "0"), (Sprite(0, 0), Text("Gold"), Text("Move")));
        Do("drag HelpMagic1 0 1", "wait 1");
        Assert.Equal(("tree2", "35", "1"), (Sprite(0, 1), Text("Gold"), Text("Move")));
        Do("drag HelpMagic2 0 5");
        Assert.Equal("tree0", Sprite(0, 5));
        Do("wait 2");
        Assert.Equal(("tree1", ".", "15"), (Sprite(0, 5), Sprite(0, 4), Text("Gold")));
        Assert.True(Locked("HelpMagic2"));
        Do("send Game MagicExit");
        Assert.False(Open("MagicPanel"));
    }

    [Fact]
    public void AFullBoardEndsTheGameWithTheTotalAndANewBestIsStoredAndPosted()
    {
        // Five full rows of items and a last row whose only gap is (5, 5), so one drop fills the
        // board.
        string[] full = Enumerable.Repeat("i0i1i2i0i1i2", 5).Append("i0i1i2i0i1.0").ToArray();
        Board(7, 3, 100, full);
        Slot("SlotLeft", Data.Types.Wood, 0);
        Do("drag SlotLeft 5 5");
        Assert.True(Open("GameOver"));
        // Total is score 105 plus food 3 plus gold 7, which is 115 and beats the stored best.
        Assert.Equal(new[] { "105", "3", "7", "115", "115" }, new[] { "ScoreValue", "FoodValue", "GoldValue", "TotalValue", "BestValue" }.Select(Text));
        Assert.True(Get<Text>("NewBest").enabled);
        Assert.Equal("115", DataStorage.get("max_score"));
        // The best score is read back through a real GET to Global.url_get with the device
        // identifier appended.
        Assert.Equal("115", new WWW(Global.url_get.Replace("{0}", "454") + SystemInfo.deviceUniqueIdentifier).text);

        Do("send Game CloseGameover");
        // Closing game over returns to the menu, marks slot 0 unsaved and stores the score.
        Assert.Equal(("Menu", "No", "115"), (Engine.sceneName, DataStorage.get("HasSave0"), DataStorage.get("Score")));
        // Replaying the same game reaches 115 again, which only equals the best, so NewBest stays
        // hidden.
        Board(7, 3, 100, full);
        Slot("SlotLeft", Data.Types.Wood, 0);
        Do("drag SlotLeft 5 5");
        Assert.False(Get<Text>("NewBest").enabled);
    }

    [Fact]
    public void MainMenuSavesTheSlotAndQuitMarksItUnsaved()
    {
        Board(20, 30, 0, Empty, Empty, Empty, Empty, Empty, Empty);
        Slot("SlotLeft", Data.Types.Stone, 1);
        // Placing stone1 at (2, 3) scores 15 and one move, and the main menu saves the game.
        Do("drag SlotLeft 2 3", "wait 1", "send Game OpenMainMenu");
        Assert.Equal("Menu", Engine.sceneName);
        Do("send Menu Save1", "wait 1");
        Assert.Equal(("stone1", "15", "1", "30", "20"), (Sprite(2, 3), Text("Score"), Text("Move"), Text("Food"), Text("Gold")));

        // After QuitYes slot 0 is unsaved, so Save1 opens a fresh board with no gold or food.
        Do("send Game QuitYes", "send Menu Save1");
        Assert.Equal(("No", "0", "0"), (DataStorage.get("HasSave0"), Text("Gold"), Text("Food")));
    }

    [Fact]
    public void AGameWithNoSlotChosenTakesNoScreenshotAndGoesBackToTheMenu()
    {
        Do("send Menu PlayGame", "key escape", "wait 0.1", "send Game OpenMainMenu");
        // Escape with no slot chosen writes no preview PNG into the data folder.
        Assert.Empty(Directory.GetFiles(data, "*.png"));
        Assert.Equal("Menu", Engine.sceneName);
    }

    [Fact]
    public void SettingsInGameTakeTheScreenshotAndContinueStoresMutesAndTheGrid()
    {
        DataStorage.put("Music", "False");
        // Save1 opens slot 0, so its escape-menu screenshot lands in Save0.png.
        Do("send Menu Save1", "key escape", "wait 0.1");
        Assert.True(File.Exists(Path.Combine(data, "Save0.png")));
        Assert.Equal((false, true, true), (Get<Image>("SoundOff").enabled, Get<Image>("MusicOff").enabled, Get<Image>("GridOn").enabled));
        Do("click GridOnButton", "click SoundOffButton", "send Game Continues");
        Assert.Equal(("False", "False", "False"), (DataStorage.get("Sound"), DataStorage.get("Music"), DataStorage.get("ShowGrid")));
        Assert.True(SoundManager.instance.musicSource.mute && SoundManager.instance.efxSource.mute);
        // With ShowGrid stored as False the grid carries no sprite.
        Assert.Null(BroadGame.instance.grid.GetComponent<SpriteRenderer>().sprite);
        Assert.False(Open("Setting"));

        Do("send Game OpenSettings", "send Game ResetGame");
        // ResetGame closes the settings popup and opens the main-menu prompt; QuitNo closes both
        // and stays in the game.
        Assert.Equal(("PopuDisable", true), (Get<Animator>("Setting").state, Open("MainMenu")));
        Do("send Game QuitNo");
        Assert.Equal((false, false, "Game"), (Open("MainMenu"), Open("Setting"), Engine.sceneName));
    }

    [Fact]
    public void ARewardedVideoGivesAHundredGold()
    {
        Do("send Menu Save1", "send Game showRewardPopup");
        Assert.Equal((true, false), (Open("RewardPopup"), Open("RewardFailPopup")));
        Do("send Game eventButtonYesReward");
        Assert.Equal("100", Text("Gold"));
    }

    [Fact]
    public void ShareWritesAPngAndHandsItToTheShareIntent()
    {
        // Printed captures console output, where the Android stub echoes the intent passed to
        // startActivity.
        string output = Printed("send Menu Save1", "send Game ShareScreenshot", "wait 0.1");
        string png = Directory.GetFiles(data, "20*.png").Single();
        // The first four bytes are the PNG file signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4));
        Assert.Contains("ACTION_SEND", output);
        Assert.Contains("file://" + png, output);
    }
}
