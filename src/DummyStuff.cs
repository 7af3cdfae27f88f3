/*
 * Holds process-wide shared state: service base URLs, the current match's GameData (filled by the
 * client or server bootstrap), and serializable shapes for JSON exchanged with the services.
 * isMaster compares the stored owner id with the local user id, so it is only meaningful after
 * GameData has been filled. DummyData supplies fixed test values for running without a real bet.
 */
using UnityEngine;

public static class Constants
{
    /// <summary>
    /// Each base URL ends with a slash, because callers append paths such as "fetchBet?address="
    /// directly.
    /// </summary>
    public static string VALIDATOR_URL_PROD = "https://validator.wagerplay.example/";
    public static string VALIDATOR_URL_DEV = "https://validatordev.wagerplay.example/";
    public static string MATCHMAKER_URL = "https://matchmaker.wagerplay.example/";
    public static string API_URL = "https://api.wagerplay.example/v1/";
}


public static class GameData
{
    public static string id = "";
    public static string ownerId = "";
    public static string joinerId = "";
    public static string address = "";
    /// <summary>
    /// Overwritten by the matchmaker response on the client and by the -port argument on the
    /// server.
    /// </summary>
    public static int port = 5000;
    public static string user_id = "";
    public static string pubkey = "";
    public static int wager = 0;
    public static bool isDev = false;
    public static Bet betData;
    public static bool isMaster
    {
        get
        {
            // This is a plain string comparison: the client fills both values from the page URL,
            // and the server fills them from the bet's owner and owner_id fields.
            return ownerId == user_id;
        }
    }
    // get bet data before connecting to server for testing purposes to imitate game kickstarter
    public static void DummyData(int user_id = 1)
    {
        address = "DevWalletAddress1111111111111111111111111111";
        // set id as bubbles
        id = "bubbles";
        // set ownerId as 1
        ownerId = "1";
        // set joinerId as 2
        joinerId = "2";
        // set user_id as 1
        GameData.user_id = user_id.ToString();
        // pubkey is the same as user_id
        pubkey = user_id.ToString();
        // set wager as 100
        wager = 100;
    }

}

/// <summary>
/// JsonUtility needs [Serializable] and public fields whose names match the JSON keys exactly.
/// </summary>
[System.Serializable]
public class UserProfile
{
    public string id;
    public string username;
    public string bio;
    public string x_profile_url;
}

[System.Serializable]
public class Leaderboard
{
    public string master;
    public string client;
}

[System.Serializable]
public class Submission
{
    public string gameAddress;
    public string game_id;
    public string playerType;
    public string username;
    public string winner;
    public int score;
    public Leaderboard leaderboard;
    public string publicKey;
    public int wager;
}

[System.Serializable]
public class Bet
{
    public string id;
    public string address;
    public string owner;
    public string owner_id;
    public string joiner;
    public string joiner_id;
    /// <summary>
    /// Stored as a float here; the server bootstrap truncates it into the int GameData.wager, so
    /// 2.9 becomes 2.
    /// </summary>
    public float wager;
}
