/*
 * Runs the match flow for a two-player networked game. Each frame the server counts NetPlayer
 * objects to start a countdown, to notice a missing or departed opponent, to run the match clock
 * and to pick a winner. Every instance shows the score difference. Scores come from how many
 * bubbles remain in each side's counter. Status text is set on the server and pushed to clients by
 * RPC. GameOver acts only once: it shows the result screen on clients, reports the result to a
 * validator URL, and quits the application ten seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class NetGameManager : NetworkBehaviour
{
    /// <summary>
    /// Seconds a lone player waits for an opponent before winning by abandonment.
    /// </summary>
    public const int WAITING_TIME = 120;
    /// <summary>
    /// Length of play in seconds, counted from the end of the countdown.
    /// </summary>
    public const int GAME_TIME = 180;
    /// <summary>
    /// Bubbles each side starts with; a side's score is this minus the bubbles still in its
    /// counter.
    /// </summary>
    private const int TOTAL_BUBBLES = 77;
    /// <summary>
    /// Set by the first Awake; later instances leave it unchanged.
    /// </summary>
    public static NetGameManager instance;

    private GameManager gameManager;

    private float waitingTimer = WAITING_TIME;

    [SyncVar] public bool gameStarted = false;

    /// <summary>
    /// Becomes true when the countdown finishes. It gates the match clock, and it makes a departure
    /// a win for the remaining player instead of a return to waiting.
    /// </summary>
    [SyncVar] public bool playerSpawned = false;

    private float gameTimer = 0;

    [SyncVar] public int masterScore;
    [SyncVar] public int clientScore;

    private PlayerType winner;
    /// <summary>
    /// Guard so the game-over path runs once, however many end conditions fire.
    /// </summary>
    private bool gameOver = false;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Start()
    {
        gameManager = GameManager.instance;
    }

    void Update()
    {
        // Match logic runs only on the server; the score display below runs on every instance.
        if (isServer)
        {
            UpdateServer();
        }

        if (gameManager != null)
        {
            // Example: master 30 and client 25 show "+5" and "-5", and equal scores show "+0" on
            // both. The leader's font eases toward 60, the other toward 36.
            int masterDif = masterScore - clientScore;
            int clientDif = clientScore - masterScore;

            gameManager.masterScoreText.text = (masterDif >= 0 ? "+" : "") + masterDif;
            gameManager.clientScoreText.text = (clientDif >= 0 ? "+" : "") + clientDif;
            gameManager.masterScoreText.fontSize =
                Mathf.Lerp(gameManager.masterScoreText.fontSize, (masterDif > 0 ? 60 : 36), Time.deltaTime * 10);
            gameManager.clientScoreText.fontSize =
                Mathf.Lerp(gameManager.clientScoreText.fontSize, (clientDif > 0 ? 60 : 36), Time.deltaTime * 10);
        }
    }

    private void UpdateServer()
    {
        NetPlayer[] players = FindObjectsOfType<NetPlayer>();

        if (!gameStarted)
        {
            //enough players to start the game
            if (players.Length > 1)
            {
                // Set locally and by RPC, then the countdown starts; the countdown checks the
                // player count itself and stops if one leaves.
                gameStarted = true;
                RpcSetGameStarted(true);
                StartCoroutine(StartGame());
            }
            else if (players.Length == 1)
            {
                if (waitingTimer > 0)
                {
                    waitingTimer -= Time.deltaTime;
                    SetStatusText("Waiting for another player...\nRemaining time: " +
                                  waitingTimer.ToString("F0") + " seconds");
                }
                else
                {
                    SetStatusText("Opponent abandoned the game");
                    // With no opponent after the wait, the only present player wins.
                    GameOver(players[0].playerType);
                }
            }
        }
        else
        {
            if (players.Length == 1)
            {
                // After the countdown, a departure hands the win to the remaining player; during
                // the countdown the server falls back to waiting.
                if (playerSpawned)
                {
                    SetStatusText("Opponent left the game");
                    GameOver(players[0].playerType);
                }
                else
                {
                    gameStarted = false;
                    SetStatusText("Waiting for another player...");
                }
            }

            if (playerSpawned && !gameOver)
            {
                // Advances only while playing, and the remaining time is shown each frame.
                gameTimer += Time.deltaTime;

                SetStatusText("Time remaining: " + (GAME_TIME - gameTimer).ToString("F0") + " seconds");

                //wait for the game timer to finish
                
                if (gameTimer >= GAME_TIME)
                {
                    // At time-out the higher score wins; a tie goes to Client.
                    if (masterScore > clientScore)
                        GameOver(PlayerType.Master);
                    else
                        GameOver(PlayerType.Client);
                }

                //check victory condition
                if (gameTimer > 15)
                {
                    // An early finish counts only after 15 seconds of play; clearing all 77
                    // bubbles ends the game at once.
                    if (masterScore >= TOTAL_BUBBLES)
                    {
                        GameOver(PlayerType.Master);
                    }
                    else if (clientScore >= TOTAL_BUBBLES)
                    {
                        GameOver(PlayerType.Client);
                    }
                }
            }
        }
        if (gameManager != null)
        {
            // Scores are recomputed at the end of the frame, so the checks above use last frame's
            // values. Example: 50 bubbles left on master gives 77 - 50 = 27.
            masterScore =
                TOTAL_BUBBLES - gameManager.masterBubbleCounter.bubbles.Count;
            clientScore =
                TOTAL_BUBBLES - gameManager.clientBubbleCounter.bubbles.Count;
        }
    }

    [ClientRpc]
    private void RpcSetStatusText(string text)
    {
        if (gameManager != null)
        {
            gameManager.statusText.text = text;
        }
    }

    public IEnumerator StartGame()
    {
        NetPlayer[] players = FindObjectsOfType<NetPlayer>();

        int counter = 10; //10 second countdown

        while (counter > 0)
        {
            // Players are re-counted each second so the countdown stops if the opponent leaves;
            // playerSpawned then stays false.
            if (FindObjectsOfType<NetPlayer>().Length <= 1)
                yield break; //break if player leaves

            SetStatusText("Game starts in " + counter);
            yield return new WaitForSeconds(1);
            counter--;
        }

        SetStatusText("Game Started");

        // Starts the match clock in UpdateServer.
        playerSpawned = true;

        yield return new WaitForSeconds(1);

        // Clears the banner one second after the start message.
        SetStatusText("");
    }

    private void SetStatusText(string text)
    {
        // Clients do nothing here; only the server sets the text and broadcasts it.
        if (!isServer)
        {
            return;
        }

        //on the server, apply the text to the server version
        if (gameManager != null)
        {
            gameManager.statusText.text = text;
        }

        //also on the clients, put the text in using a self-defined RPC
        RpcSetStatusText(text);
    }

    [ClientRpc]
    private void RpcSetGameStarted(bool isStarted)
    {
        gameStarted = isStarted;
    }

    public void GameOver(NetPlayer player)
    {
        // Records the winner, then defers to the PlayerType overload.
        winner = player.playerType;

        GameOver(winner);
    }

    public void GameOver(PlayerType winner)
    {
        // Later calls from other end conditions are ignored.
        if (gameOver)
            return;

        // Master is announced as Player 1 and Client as Player 2.
        SetStatusText("Player " + (winner == PlayerType.Master ? "1" : "2") + " wins!");
        Debug.Log("Game Over " + winner);

        gameOver = true;

        string winnerKey = (winner == PlayerType.Master ? "master" : "client");

        // Reporting runs on the calling instance, while the RPC shows the result screen on
        // clients.
        StartCoroutine(CoroutineGameOver(winnerKey));

        RpcGameOver(winnerKey);
    }

    [ClientRpc]
    private void RpcGameOver(string winnerKey)
    {
        // Each client compares the winning key with its own role, so the two sides see opposite
        // results.
        bool isWinner = (winnerKey == "master" && GameData.isMaster) || (winnerKey == "client" && !GameData.isMaster);
        GameManager.instance.gameOverScreen.Show(isWinner);

        Debug.Log("Game Over " + winnerKey);
    }

    private IEnumerator CoroutineGameOver(string winnerKey)  //winnerKey != playerType
    {
        // Master maps to the bet's owner fields and Client to the joiner fields; the loser is the
        // other side.
        string winnerPublicKey = winnerKey == "master" ? GameData.betData.owner : GameData.betData.joiner;
        string winner_id = winnerKey == "master" ? GameData.betData.owner_id : GameData.betData.joiner_id;

        //finalize game data
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("gameAddress", GameData.address);
        data.Add("winnerPublicKey", winnerPublicKey);
        data.Add("winnerUsername", winner_id);
        // The wager is scaled by 100000000 before sending, so 2 becomes 200000000.
        data.Add("wager", (GameData.betData.wager * 100000000).ToString());
        data.Add("game_id", GameData.betData.id.ToString());
        data.Add("loserUsername", winnerKey == "master" ? GameData.betData.joiner_id : GameData.betData.owner_id);
        data.Add("masterScore", masterScore.ToString());
        data.Add("clientScore", clientScore.ToString());
        data.Add("masterId", GameData.betData.owner_id);
        data.Add("clientId", GameData.betData.joiner_id);

        // Each value is URL-escaped and joined with &, and the trailing & is trimmed, giving for
        // example ?a=1&b=2.
        String query = "?";
        foreach (KeyValuePair<string, string> pr in data)
        {
            query += pr.Key + "=" + WWW.EscapeURL(pr.Value) + "&";
        }

        query = query.TrimEnd('&');

        // GameData.isDev picks the dev or prod validator base, and the finalize path is appended
        // to it.
        string url = ((GameData.isDev ? Constants.VALIDATOR_URL_DEV : Constants.VALIDATOR_URL_PROD) + "finalize" + query);
        Debug.Log("Finalizing game on " + url);

        WWW www = new WWW(url);
        yield return www;

        // Clients are told the result was processed only on success; on failure the error is only
        // logged.
        if (www.error == null)
        {
            RpcProcessed();
        }
        else
        {
            Debug.LogError("Finalizing game failed: " + www.error);
        }

        Debug.Log("Processed game, quitting in 10 seconds...");

        // Quits ten seconds later whether or not the request succeeded.
        yield return new WaitForSeconds(10);

        Application.Quit();
    }

    [ClientRpc]
    private void RpcProcessed()
    {
        GameManager.instance.gameOverScreen.Processed();
    }
}
