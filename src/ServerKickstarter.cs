/*
 * Starts the dedicated game server. It parses "-name value" command-line pairs, sets the
 * web-socket transport port and the dev flag, then fetches the bet for the given address from the
 * dev or production validator. It copies the bet's ids and wager into GameData and only then calls
 * StartServer, so GameData is filled before any client connects. Without a port argument it falls
 * back to port 5000 in dev mode with a default address, and if the bet cannot be parsed it falls
 * back to DummyData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;

public class ServerKickstarter : MonoBehaviour
{
    void Start()
    {
        Debug.Log("Starting server with arguments: " + string.Join(" ", Environment.GetCommandLineArgs()));
        // Get command line arguments
        string[] args = Environment.GetCommandLineArgs();
        // Parse arguments
        Dictionary<string, string> arguments = new Dictionary<string, string>();
        // Stopping one short of the end keeps args[i + 1] in range, so a flag given as the last
        // argument is ignored. Example: "game -port 7777 -isDev true" yields port=7777 and
        // isDev=true.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i].StartsWith("-"))
            {
                arguments[args[i].Substring(1)] = args[i + 1];
            }
        }

        // Defaults apply only when port is missing; if port is given but address or isDev is not,
        // a lookup below throws, and the catch logs it without starting the server.
        if (!arguments.ContainsKey("port"))
        {
            arguments["port"] = "5000";
            arguments["address"] = "DefaultBetAddress111111111111111111111111111";
            arguments["isDev"] = "true";
        }

        // Any parse error or missing key lands in the catch, so the server is not started. A port
        // over 65535 is not rejected: the ushort cast keeps the low 16 bits, so 70000 becomes 4464
        // for the transport while GameData.port keeps 70000.
        try
        {
            // Get port from arguments or set default port
            NetworkManager.singleton.GetComponent<SimpleWebTransport>().port = (ushort) int.Parse(arguments["port"]);
            GameData.port = int.Parse(arguments["port"]);
            GameData.isDev = arguments["isDev"] == "true";
            if (GameData.isDev)
            {
                Debug.Log("Starting server in dev mode");
            }
            StartCoroutine(CoroutineUpdateGameData(arguments["address"]));
        }
        catch (Exception e)
        {
            Debug.LogError("Error starting server, please check the arguments: " + e.Message);
        }
    }

    private IEnumerator CoroutineUpdateGameData(string address)
    {
        GameData.address = address;
        string baseUrl = GameData.isDev ? Constants.VALIDATOR_URL_DEV : Constants.VALIDATOR_URL_PROD;
        // The address is appended to the query string without escaping.
        string url = baseUrl + "fetchBet?address=" + address;
        WWW www = new WWW(url);
        yield return www;
        Debug.Log(url);
        Debug.Log("bet: " + www.text);

        try
        {
            // Malformed JSON throws here and falls through to the DummyData branch below.
            Bet betData = JsonUtility.FromJson<Bet>(www.text);
            GameData.betData = betData;
            GameData.id = betData.id;
            GameData.ownerId = betData.owner;
            GameData.joinerId = betData.joiner;
            // On the server, user_id comes from owner_id while ownerId comes from owner, so
            // isMaster compares those two bet fields.
            GameData.user_id = betData.owner_id;
            GameData.pubkey = betData.owner;
            // The cast truncates toward zero, so 99.9 becomes 99.
            GameData.wager = (int)betData.wager;
            Debug.Log("GameData: " +
                GameData.id + " " +
                GameData.ownerId + " " +
                GameData.joinerId + " " +
                GameData.user_id + " " +
                GameData.pubkey + " " +
                GameData.wager);
        }
        catch (Exception e)
        {
            Debug.LogError("Error updating game data: " + e.Message + ", using dummy data");
            // DummyData also replaces GameData.address with its fixed test value, so the address
            // given on the command line is dropped.
            GameData.DummyData();
        }

        // Start the server
        NetworkManager.singleton.StartServer();
    }
}
