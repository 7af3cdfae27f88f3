// The scene that Unity would load, built from the game's own classes with their inspector fields wired.
using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Static fields hold the objects that Program reaches after Build returns, so Build must run
/// before they are read and before the first Engine.Frame.
/// </summary>
public static class Scene
{
    public static GameObject page; // this player's web page, started by the host
    /// <summary>
    /// The four EventTriggers that Program.Press taps for left, right and up.
    /// </summary>
    public static ButtonSet buttons;
    public static GameOverScreen gameOver;
    public static WaitForGameEnd waitForGameEnd;

    public static void Build()
    {
        // Clears the scene list, coroutines, time, the quit flag and both network flags, so a
        // second Build in one process starts empty.
        Engine.Reset();
        // a new load of the game: its statics start afresh
        NetGameManager.instance = null;
        NetPlayer.localPlayer = null;
        // Shooter.Start adds its handlers to these static events with +=, so without this reset
        // the shooters of an earlier Build would still answer each tap.
        ButtonSet.OnLeft = ButtonSet.OnRight = ButtonSet.OnUp = ButtonSet.OnDown = null;
        // All four service addresses point at the one local Backend; a later Build gets the same
        // address, because Backend.Start returns the running one.
        Constants.MATCHMAKER_URL = Constants.API_URL = Constants.VALIDATOR_URL_DEV = Constants.VALIDATOR_URL_PROD = Backend.Start();

        var player = new GameObject("Player");
        // Inactive, so NetPlayer's Awake does not run on the prefab, and FindObjectsOfType and
        // Engine.Frame skip it; StartClient's copy is active and is woken.
        player.SetActive(false);
        player.AddComponent<NetPlayer>();
        var network = new GameObject("NetworkManager");
        network.AddComponent<SimpleWebTransport>();
        network.AddComponent<NetworkManager>().playerPrefab = player;
        New<ServerKickstarter>("ServerKickstarter");
        New<NetGameManager>("NetGameManager");
        New<JSBridge>("JSBridge");

        var sfx = New<SFXManager>("SFXManager");
        sfx.audioSource = sfx.gameObject.AddComponent<AudioSource>();
        sfx.crunchSfx = new AudioClip { name = "crunch" };
        sfx.deathSfx = new AudioClip { name = "death" };
        sfx.turnSfx = new AudioClip { name = "turn" };

        gameOver = New<GameOverScreen>("GameOverScreen");
        gameOver.gameOverScreen = new GameObject("GameOverPanel");
        gameOver.winnerTxt = New<TMP_Text>("Winner");
        gameOver.processingText = new GameObject("Processing");
        gameOver.leaveButton = New<Button>("Leave").gameObject;

        var manager = New<GameManager>("GameManager");
        manager.gameOverScreen = gameOver;
        manager.statusText = New<TMP_Text>("Status");
        manager.masterScoreText = New<TMP_Text>("MasterScore");
        manager.clientScoreText = New<TMP_Text>("ClientScore");
        manager.masterBubbleCounter = New<BubbleCounter>("MasterBubbles");
        manager.clientBubbleCounter = New<BubbleCounter>("ClientBubbles");
        // Each counter exists before its shooter, since Shooter.Start adds a bubble object to
        // counter.bubbles for every cell it fills.
        AddShooter(PlayerType.Master, manager.masterBubbleCounter);
        AddShooter(PlayerType.Client, manager.clientBubbleCounter);

        buttons = New<ButtonSet>("ButtonSet");
        buttons.btnUp = New<EventTrigger>("Up");
        buttons.btnLeft = New<EventTrigger>("Left");
        buttons.btnRight = New<EventTrigger>("Right");
        buttons.btnDown = New<EventTrigger>("Down");

        waitForGameEnd = New<WaitForGameEnd>("WaitForGameEnd");
        waitForGameEnd.loading = new[] { new GameObject("WaitingForResult") };
        waitForGameEnd.gameEnd = new[] { new GameObject("Result") };

        // The page stays inactive, so ClientKickstarter gets no Awake or Start until Program
        // activates it after the client has joined.
        page = new GameObject("Page");
        page.SetActive(false);
        var client = page.AddComponent<ClientKickstarter>();
        client.loadingScreen = new GameObject("LoadingScreen");
        client.helperScreen = new GameObject("HelperScreen");
        client.txtLoadingStatus = New<TMP_Text>("LoadingStatus");
        client.masterImage = New<Image>("MasterImage");
        client.clientImage = New<Image>("ClientImage");
        client.masterNameTxt = New<TMP_Text>("MasterName");
        client.clientNameTxt = New<TMP_Text>("ClientName");
        client.masterFrame = New<Image>("MasterFrame");
        client.clientFrame = New<Image>("ClientFrame");
    }

    private static void AddShooter(PlayerType side, BubbleCounter counter)
    {
        var obj = new GameObject(side + "Shooter");
        // Kept inactive while side is set, because Awake picks master or client from side; woken
        // at once, both shooters would see the default Master and fill Shooter.master.
        obj.SetActive(false);
        var shooter = obj.AddComponent<Shooter>();
        shooter.side = side;
        shooter.counter = counter;
        shooter.swapButton = New<Button>(side + "Swap");
        obj.SetActive(true);
    }

    /// <summary>
    /// The object is active, so the new component's Awake runs inside this call, before the caller
    /// sets any of its fields.
    /// </summary>
    private static T New<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }
}
