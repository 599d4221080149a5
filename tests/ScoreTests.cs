/*
 * Drives the high-score screen through the host that Play starts for each test, with a players
 * file of known size. Tests cover paging by thirty, retrying after the server is down, leaving the
 * screen, posting the stored best, and jumping to the page that holds this device.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests : Play
{
    /// <summary>
    /// Rank labels from from to to inclusive, so Ranks(31, 45) gives the fifteen strings "31" to
    /// "45", compared with each row's Stage text.
    /// </summary>
    static string[] Ranks(int from, int to) => Enumerable.Range(from, to - from + 1).Select(r => "" + r).ToArray();

    [Fact]
    public void TheLeaderboardPagesThirtyPlayersAtATime()
    {
        Players(45);
        Do("send Menu openHightScore", "wait 1");
        // With 45 players at 30 a page, the first page shows only Next and the second shows the
        // remaining 15 with only Prev.
        Assert.Equal(("30 Players", true, false), (Text("Message"), Open("Next"), Open("Prev")));
        Assert.Equal(Ranks(1, 30), Rows());
        Assert.Equal(("player 1", "999"), (Text("Name"), Text("Score")));
        Do("click Next", "wait 1");
        Assert.Equal(("15 Players", false, true), (Text("Message"), Open("Next"), Open("Prev")));
        Assert.Equal(Ranks(31, 45), Rows());
        Do("click Prev", "wait 1");
        Assert.Equal(Ranks(1, 30), Rows());
    }

    [Fact]
    public void WithTheServerDownLoadTriesAgain()
    {
        Players(3);
        Host.Stop();
        Do("send Menu openHightScore", "wait 0.5");
        Assert.Equal(("Internet connection problems! Please check again!", true), (Text("Message"), Open("Load")));
        // A ScoreServer on the same port and folder answers the retry; the finally stops it
        // because Dispose stops only the host.
        var server = new ScoreServer(port, data);
        try { Do("click Load", "wait 1"); }
        finally { server.Stop(); }
        Assert.Equal(("3 Players", false), (Text("Message"), Open("Load")));
        Assert.Equal(Ranks(1, 3), Rows());
    }

    [Fact]
    public void OkAndEscapeGoBackToTheMenu()
    {
        Do("send Menu openHightScore", "click OK");
        Assert.Equal("Menu", Engine.sceneName);
        Do("send Menu openHightScore", "key escape", "wait 0.1");
        Assert.Equal("Menu", Engine.sceneName);
    }

    [Fact]
    public void TheStoredBestIsPostedAndListedUnderPlayer()
    {
        Players(2);
        DataStorage.put("max_score", "1200");
        Do("send Menu openHightScore", "send HighScore UpHightScore", "click OK", "send Menu openHightScore", "wait 1");
        // The two listed players plus the posted best make three rows.
        Assert.Equal(Ranks(1, 3), Rows());
        Assert.Equal(("Player", "1200"), (Text("Name"), Text("Score")));
    }

    [Fact]
    public void SearchStageShowsThePageWithThisDeviceOrPageOne()
    {
        Players(45, myRank: 40);
        Do("send Menu openHightScore", "wait 1", "send HighScore SearchStage", "wait 2");
        // Rank 40 falls on page 2, ranks 31 to 45; without this device in the file, SearchStage
        // stays on page 1.
        Assert.Equal(2, Get<HighScore>("HighScore").page);
        Assert.Equal(Ranks(31, 45), Rows());

        Players(45);
        Do("send Menu openHightScore", "wait 1", "send HighScore SearchStage", "wait 2");
        Assert.Equal(1, Get<HighScore>("HighScore").page);
        Assert.Equal(Ranks(1, 30), Rows());
    }
}
