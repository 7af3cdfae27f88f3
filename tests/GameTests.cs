/*
 * These tests drive a simulated engine one frame at a time to check a networked two-player bubble
 * shooter. They cover server start and the bet fetch, clients joining, the match countdown and
 * score, the grid rules in Shooter.Land and Shooter.Pop, the arrow and swap buttons, the web page
 * start and its errors, the end-of-match report, and small UI components. Most tests call
 * StartServer, then Join for each player. State such as GameData, Constants, Scene, Screen and the
 * Console streams is static and shared by every test, so parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Bet address that Page + Bet puts in the query; Backend.results is keyed by it in the match
    /// report test.
    /// </summary>
    const string Bet = "DefaultBetAddress111111111111111111111111111";
    /// <summary>
    /// Ends at "address=", so appending an address completes the query the page start reads.
    /// </summary>
    const string Page = "https://play.example/walls?ownerId=1&joinerId=2&user_id=1&isDev=true&address=";

    /// <summary>
    /// Time is simulated: the loop only ends because Engine.Frame moves Time.time forward, and zero
    /// or negative seconds run no frame.
    /// </summary>
    static void Frames(float seconds)
    {
        for (float end = Time.time + seconds; Time.time < end;)
            Engine.Frame();
    }

    // the scene with its server started (the test host's arguments give no -port: the defaults)
    static void StartServer()
    {
        Scene.Build();
        // Clears earlier match reports, so a lookup by Bet only sees this test's report.
        Backend.results.Clear();
        // A tenth of a second is enough for the server to start and fill GameData.betData, as the
        // first test asserts.
        Frames(0.1f);
    }

    /// <summary>
    /// Sets the shared owner and user ids, starts a client, runs one frame and returns the player.
    /// </summary>
    static NetPlayer Join(string userId)
    {
        GameData.ownerId = "1";
        GameData.user_id = userId;
        NetworkManager.singleton.StartClient();
        // Takes the last NetPlayer that FindObjectsOfType returns as the one this call just added.
        NetPlayer player = UnityEngine.Object.FindObjectsOfType<NetPlayer>().Last();
        Engine.Frame();
        return player;
    }

    /// <summary>
    /// Console output stays redirected after the test, so a test reads only what was written after
    /// its own call.
    /// </summary>
    static StringWriter Output()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        return output;
    }

    [Fact]
    public void ServerStartFetchesTheBetAndFallsBackToDummyData()
    {
        StartServer();
        Assert.True(NetworkServer.active);
        Assert.Equal(5000, NetworkManager.singleton.GetComponent<SimpleWebTransport>().port);
        Assert.Equal("42", GameData.betData.id);
        Assert.Equal("JoinerPublicKey222222222222222222222222222222", GameData.joinerId);

        // A second build with the validator pointed at a closed port checks the fallback:
        // GameData.address becomes the dev wallet and the server keeps running.
        Scene.Build();
        Constants.VALIDATOR_URL_DEV = "http://127.0.0.1:9/"; // nothing listens there
        Frames(0.1f);
        Assert.Equal("DevWalletAddress1111111111111111111111111111", GameData.address);
        Assert.True(NetworkServer.active);
    }

    [Fact]
    public void MatchCountsDownAndEndsWithAWinnerWhenTheTimeIsUp()
    {
        StartServer();
        Join("1");
        // With one player, the status shows the remaining waiting time.
        Frames(3);
        Assert.Contains("Remaining time", GameManager.instance.statusText.text);
        Assert.True(Shooter.master.swapButton.gameObject.activeSelf); // the master hides the opponent's swap button
        Assert.False(Shooter.client.swapButton.gameObject.activeSelf);
        Join("2");
        Frames(1.5f);
        // Ninety frames-worth of 1.5 seconds after the second join, the countdown reads 9;
        // Frames(20) then passes it and the players spawn.
        Assert.Equal("Game starts in 9", GameManager.instance.statusText.text);
        Frames(20);
        Assert.True(NetGameManager.instance.playerSpawned);
        Assert.StartsWith("Time remaining: ", GameManager.instance.statusText.text);
        Frames(NetGameManager.GAME_TIME);
        Assert.Equal("Player 2 wins!", GameManager.instance.statusText.text); // 0 to 0: the client
        Assert.Equal("You Won", Scene.gameOver.winnerTxt.text); // this screen's user is 2
    }

    [Fact]
    public void ShotThroughNetPlayerPopsAGroupAndMovesTheScore()
    {
        StartServer();
        NetPlayer master = Join("1");
        Join("2");
        Shooter shooter = Shooter.master;
        // Copies the colour of cell (5,6) into (4,6) to make a group, then sets current one below
        // that grid value so the shot matches it.
        shooter.grid[4, 6] = shooter.grid[5, 6];
        shooter.current = shooter.grid[5, 6] - 1;

        master.RequestShoot(90);
        Frames(0.1f);
        // The counter starts at 77, as the swap test shows, so 78 counts the shot bubble too. If
        // the shot and three more pop, 74 remain, popped is 4 and the score is +3 for the master
        // and -3 on the client text.
        int popped = 78 - shooter.counter.bubbles.Count;
        Assert.True(popped >= 3);
        Assert.Equal(popped - 1, NetGameManager.instance.masterScore);
        Assert.Equal("+" + (popped - 1), GameManager.instance.masterScoreText.text);
        Assert.Equal("-" + (popped - 1), GameManager.instance.clientScoreText.text);
        // The master score text grows past 36 on a change, and the pop effects are gone within 2.5
        // seconds.
        Assert.True(GameManager.instance.masterScoreText.fontSize > 36);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<DestroyAfterTime>());
        Frames(2.5f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<DestroyAfterTime>());
    }

    [Fact]
    public void ShotBouncesOffTheSidesAndSticksToABubbleOrTheTop()
    {
        // An empty 11 by 16 grid at 60 degrees lands in the top row at column 6. At 90 degrees the
        // shot meets the bubble at (5,0) and sticks below it at (5,1).
        Assert.Equal((6, 0), Shooter.Land(new int[11, 16], 60));
        var grid = new int[11, 16];
        grid[5, 0] = 1;
        Assert.Equal((5, 1), Shooter.Land(grid, 90));
    }

    [Fact]
    public void GroupOfThreePopsAndBubblesLeftHangingFall()
    {
        var grid = new int[3, 4];
        grid[0, 0] = 2;
        grid[0, 1] = grid[0, 2] = grid[0, 3] = 1;
        // Colour 1 fills (0,1) to (0,3); popping at (0,3) removes those three and drops (1,2),
        // while (0,0) has another colour and stays.
        grid[1, 2] = 3; // held only through the group
        // The result is sorted, so the order Pop returns cells in does not matter.
        Assert.Equal(new[] { (0, 1), (0, 2), (0, 3), (1, 2) }, Shooter.Pop(grid, 0, 3).OrderBy(c => c));
        Assert.Equal(2, grid[0, 0]);
        Assert.Equal(0, grid[1, 2]);

        // A group of two returns nothing and leaves the grid unchanged.
        var pair = new int[3, 4];
        pair[0, 0] = pair[0, 1] = 1;
        Assert.Empty(Shooter.Pop(pair, 0, 1));
        Assert.Equal(1, pair[0, 1]);
    }

    [Fact]
    public void ArrowsAndSwapPlayForTheLocalPlayerOnly()
    {
        StartServer();
        // User 2 joins first and user 1 last, so the shared GameData ends on user 1 and the
        // buttons drive the master.
        Join("2");
        Join("1");
        Scene.buttons.btnLeft.OnPointerDown(new PointerEventData());
        Scene.buttons.btnLeft.OnPointerUp(new PointerEventData());
        // One tap turns 90 to 95. Holding right for 0.6 seconds goes 95 to 80, three steps of 5,
        // while the client's angle stays 90.
        Assert.Equal(95f, Shooter.master.lookAngle);
        Scene.buttons.btnRight.OnPointerDown(new PointerEventData());
        Frames(0.6f); // held: repeats every buttonHoldInterval
        Scene.buttons.btnRight.OnPointerUp(new PointerEventData());
        Assert.Equal(80f, Shooter.master.lookAngle);
        Assert.Equal(90f, Shooter.client.lookAngle);

        int current = Shooter.master.current, next = Shooter.master.next;
        Shooter.master.swapButton.onClick.Invoke();
        // Swap exchanges current and next.
        Assert.Equal((next, current), (Shooter.master.current, Shooter.master.next));
        Scene.buttons.btnUp.OnPointerDown(new PointerEventData());
        Scene.buttons.btnUp.OnPointerUp(new PointerEventData());
        // Up shoots for the master only, so only the master's count moves off 77.
        Assert.NotEqual(77, Shooter.master.counter.bubbles.Count);
        Assert.Equal(77, Shooter.client.counter.bubbles.Count);
    }

    [Fact]
    public void PageStartShowsBothPlayersAndItsSide()
    {
        StartServer();
        // user_id=1 in Page puts this page on the master side, hence green on the master frame and
        // red on the client frame.
        Application.absoluteURL = Page + Bet;
        Scene.page.SetActive(true);
        var client = Scene.page.GetComponent<ClientKickstarter>();
        Frames(3.5f);
        Assert.Equal("alice", client.masterNameTxt.text);
        Assert.Equal("bob", client.clientNameTxt.text);
        Assert.Equal(1, client.clientImage.sprite.texture.width);
        Assert.False(client.loadingScreen.activeSelf);
        Assert.Equal(Color.green, client.masterFrame.color);
        Assert.Equal(Color.red, client.clientFrame.color);
        Assert.True(client.helperScreen.activeSelf);
        // The helper screen hides itself within three more seconds.
        Frames(3);
        Assert.False(client.helperScreen.activeSelf);
    }

    /// <summary>
    /// Each case gives how many seconds to wait before the status text must show that failure.
    /// </summary>
    [Theory]
    [InlineData("UnknownBetAddress", 1, "Server error 500")]
    [InlineData("ClosedPortBetAddress111111111111111111111111", 14, "Connection failed. Please try again later.")]
    public void PageStartReportsWhatFailed(string address, float seconds, string status)
    {
        StartServer();
        Application.absoluteURL = Page + address;
        Scene.page.SetActive(true);
        Frames(seconds);
        Assert.Equal(status, Scene.page.GetComponent<ClientKickstarter>().txtLoadingStatus.text);
    }

    [Fact]
    public void DummyStartConnectsAndTheWatcherHidesTheLoadingScreen()
    {
        StartServer();
        var client = Scene.page.GetComponent<ClientKickstarter>();
        // With start_on_dummy the page starts without the URL data; after 11 seconds one player
        // exists and the loading screen is hidden.
        client.start_on_dummy = true;
        Scene.page.SetActive(true);
        Frames(11);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<NetPlayer>());
        Assert.False(client.loadingScreen.activeSelf);
    }

    [Fact]
    public void MatchReportCarriesTheScoresAndLeaveTellsThePage()
    {
        StartServer();
        Join("1");
        NetPlayer client = Join("2");
        Shooter.client.current = Shooter.client.grid[5, 6] % Shooter.COLORS; // not the colour it lands on
        client.RequestShoot(90);
        Frames(0.1f);
        // The master wins. The report's master score stays 0 and the client's reads -1 after its
        // shot that popped nothing.
        NetGameManager.instance.GameOver(PlayerType.Master);
        Frames(0.1f);

        var report = Backend.results[Bet];
        Assert.Equal("OwnerPublicKey1111111111111111111111111111111", report["winnerPublicKey"]);
        Assert.Equal("50000000", report["wager"]);
        Assert.Equal(("0", "-1"), (report["masterScore"], report["clientScore"]));
        Assert.True(Scene.gameOver.leaveButton.activeSelf);
        Assert.False(Scene.gameOver.processingText.activeSelf);

        // Capture starts here, so only the leave click's message is checked; quit comes within ten
        // seconds.
        var output = Output();
        Scene.gameOver.leaveButton.GetComponent<Button>().onClick.Invoke();
        Assert.Contains("sendMessageToReact({\"type\": \"gameClose\", \"status\": 0})", output.ToString());
        Frames(10);
        Assert.True(Application.quit);
    }

    [Fact]
    public void WaitForGameEndShowsTheEndOnceTheGameIsCompleted()
    {
        StartServer();
        // The API URL is saved and restored after the failed polls, because Constants is shared
        // with later tests.
        string api = Constants.API_URL;
        Constants.API_URL = "http://127.0.0.1:9/"; // the poll fails: keep waiting
        Frames(2);
        Assert.True(Scene.waitForGameEnd.loading[0].activeSelf);
        Assert.False(Scene.waitForGameEnd.gameEnd[0].activeSelf);
        Constants.API_URL = api;
        NetGameManager.instance.GameOver(PlayerType.Master);
        Frames(3);
        Assert.False(Scene.waitForGameEnd.loading[0].activeSelf);
        Assert.True(Scene.waitForGameEnd.gameEnd[0].activeSelf);
    }

    [Fact]
    public void ExamplePlaysAMatchOrWaitsOutAWrongPage()
    {
        var output = Output();
        // Each input line is read by Program.Main while the match runs; the first run must end
        // with the validator finalizing.
        Console.SetIn(new StringReader("13 up\n14 opponent 80\n195 leave\n"));
        Program.Main(new[] { "-url", Page + Bet });
        Assert.Contains("Validator finalized", output.ToString());
        Assert.Contains("sendMessageToReact", output.ToString());

        // Empty input and an unknown address: the run reports the 500, the abandoned opponent and
        // the 400 from finalizing, then quits.
        Console.SetIn(new StringReader(""));
        Program.Main(new[] { "-url", Page + "UnknownBetAddress" });
        Assert.Contains("[LoadingStatus] Server error 500", output.ToString());
        Assert.Contains("Opponent abandoned the game", output.ToString());
        Assert.Contains("Error: Finalizing game failed: 400", output.ToString());
        Assert.True(Application.quit);
    }

    [Fact]
    public void ComponentsFollowTheirSources()
    {
        // Engine.Reset gives an empty scene without the server, for components alone.
        Engine.Reset();
        var blinker = new GameObject("Blinker");
        var group = blinker.AddComponent<CanvasGroup>();
        blinker.AddComponent<CanvasGroupBlinker>();
        var source = new GameObject("Source");
        var mirror = new GameObject("Mirror").AddComponent<ObjectMirror>();
        mirror.source = source.transform;
        mirror.target = new GameObject("Target").transform;
        var text = new GameObject("Text").AddComponent<TMP_Text>();
        var copy = new GameObject("Copy");
        copy.AddComponent<TMP_Text>();
        copy.AddComponent<TextMirror>().source = text;
        // A 400 by 800 portrait screen makes MobileLayoutChanger take the mobile rect's height of
        // 600.
        Screen.width = 400;
        Screen.height = 800;
        var mobile = new GameObject("Mobile").AddComponent<RectTransform>();
        mobile.sizeDelta = new Vector2(300, 600);
        var panel = new GameObject("Panel");
        var rect = panel.AddComponent<RectTransform>();
        panel.AddComponent<MobileLayoutChanger>().mobileLayout = mobile;

        source.SetActive(false);
        text.text = "Time remaining";
        Frames(1);
        Assert.InRange(group.alpha, 0.9f, 0.99f); // (sin 1 + 1) / 2 between 0.5 and 1
        Assert.False(mirror.target.gameObject.activeSelf);
        Assert.Equal("Time remaining", copy.GetComponent<TMP_Text>().text);
        Assert.Equal(600, rect.sizeDelta.y);
        // Restores the 1280 by 720 screen, because Screen is static and shared with later tests.
        Screen.width = 1280;
        Screen.height = 720;
    }
}
