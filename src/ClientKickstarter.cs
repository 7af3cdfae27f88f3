/*
 * Starts the browser client of a networked match. Normally it reads the address, the player ids
 * and a dev flag from the page URL into GameData, asks the matchmaker for the server port, points
 * the web-socket transport at it and starts the Mirror client. It then fills in both players'
 * names and avatars and keeps the loading screen up until the client connects or times out. In
 * test mode, dummy GameData is used, and a watcher reloads the first scene if no NetPlayer exists
 * after ten seconds. At the end it colors the two frames by which side is local and shows a helper
 * screen for three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI; 
using UnityEngine.Networking;
using System;

public class ClientKickstarter : MonoBehaviour
{
    public bool start_on_dummy;
    public const string GAME_NAME = "walls";
    public GameObject loadingScreen, helperScreen;
    public TMP_Text txtLoadingStatus;
    public Image masterImage, clientImage;
    public TMP_Text masterNameTxt, clientNameTxt;
    public Image masterFrame, clientFrame;
    public Color playerColor = Color.green;
    public Color enemyColor = Color.red;

    private bool isReconnecting;
    private const float RECONNECT_DELAY = 3f;
    /// <summary>
    /// With a limit of 1, the retry loop runs a single attempt, and the "Reconnecting" status is
    /// shown only for larger limits.
    /// </summary>
    private const int MAX_RECONNECT_ATTEMPTS = 1;
    private int reconnectAttempts = 0;

    private void Start()
    {
        if (start_on_dummy)
        {
            StartCoroutine(startTest());
            StartCoroutine(CoroutineKickstarterWatcher());
        }
        else
        {
            // Parameters missing from the URL come back as null from GetQueryParam.
            string url = Application.absoluteURL;
            GameData.address = GetQueryParam(url, "address");
            GameData.ownerId = GetQueryParam(url, "ownerId");
            GameData.joinerId = GetQueryParam(url, "joinerId");
            GameData.user_id = GetQueryParam(url, "user_id");
            // Any value other than exactly "true", including a missing one, leaves dev mode off.
            GameData.isDev = GetQueryParam(url, "isDev") == "true";
            StartCoroutine(CoroutineUpdateGameData());
        }
    }

    private void Update()
    {
    }

    private IEnumerator startTest(int user_id = 1)
    {
        // The response body is expected to be the bare port number, and int.Parse throws on
        // anything else, which ends this coroutine before the client starts.
        WWW www = new WWW(Constants.MATCHMAKER_URL + "getGamePort?address=" + GameData.address + "&gameName=" + GAME_NAME + "&isDev=" + (GameData.isDev ? "true" : "false"));
        yield return www;
        Debug.Log("test port: " + www.text);
        GameData.port = int.Parse(www.text);
        // The dummy ids are filled before StartClient, so GameData is complete by the time the
        // client connects.
        GameData.DummyData(user_id);
        NetworkManager.singleton.StartClient();
    }

    private IEnumerator CoroutineKickstarterWatcher()
    {
        yield return new WaitForSeconds(10);

        // Finding any NetPlayer is the only success test; reloading scene 0 restarts the whole
        // bootstrap, including this watcher.
        if (FindObjectsOfType<NetPlayer>().Length == 0)
        {
            txtLoadingStatus.text = "Connection failed. Retrying...";
            yield return new WaitForSeconds(RECONNECT_DELAY);

            SceneManager.LoadScene(0);
        }
        else
        {
            loadingScreen.SetActive(false);
        }
    }

    private IEnumerator CoroutineUpdateGameData()
    {
        loadingScreen.SetActive(true);
        txtLoadingStatus.text = "Connecting...";
        reconnectAttempts = 0;
        // Only the host is set here; the port comes from the matchmaker response below.
        NetworkManager.singleton.networkAddress = "api.wagerplay.example";
        
        while(reconnectAttempts < MAX_RECONNECT_ATTEMPTS)
        {
            WWW www = new WWW(Constants.MATCHMAKER_URL + "getGamePort?address=" + GameData.address + "&gameName=" + GAME_NAME + "&isDev=" + (GameData.isDev ? "true" : "false"));
            yield return www;
            Debug.Log("getGamePort: " + www.text);

            if(string.IsNullOrEmpty(www.error))
            {
                GameData.port = int.Parse(www.text);
                // The transport port must be set before StartClient, because the client connects
                // with the transport's current settings.
                NetworkManager.singleton.GetComponent<SimpleWebTransport>().port = (ushort)GameData.port;
                NetworkManager.singleton.StartClient();

                UnityWebRequest ownerDataReq = UnityWebRequest.Get(Constants.API_URL + "get_user_by_id.php?id=" + GameData.ownerId);
                UnityWebRequest joinerDataReq = UnityWebRequest.Get(Constants.API_URL + "get_user_by_id.php?id=" + GameData.joinerId);
                // The joiner request is sent only after the owner request finishes, and the client
                // is already connecting in the meantime.
                yield return ownerDataReq.SendWebRequest();
                yield return joinerDataReq.SendWebRequest();
                if (ownerDataReq.result != UnityWebRequest.Result.Success || joinerDataReq.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Error fetching data: " + ownerDataReq.error + ", " + joinerDataReq.error);
                    // Breaking leaves the retry loop outright, so a profile failure skips the
                    // connection wait and goes straight to hiding the loading screen.
                    break;
                }
                try
                {
                    // JsonUtility maps JSON keys onto UserProfile fields by name, so the field
                    // names must match the API's keys exactly.
                    UserProfile ownerProfile = JsonUtility.FromJson<UserProfile>(ownerDataReq.downloadHandler.text);
                    UserProfile joinerProfile = JsonUtility.FromJson<UserProfile>(joinerDataReq.downloadHandler.text);
                    masterNameTxt.text = ownerProfile.username;
                    clientNameTxt.text = joinerProfile.username;
                    // The image loads run as separate coroutines that are not awaited, and each
                    // sets its sprite whenever its download completes.
                    StartCoroutine(LoadProfileImage(ownerProfile.x_profile_url, masterImage));
                    StartCoroutine(LoadProfileImage(joinerProfile.x_profile_url, clientImage));
                } catch (Exception e)
                {
                    Debug.LogError("Error fetching data: " + e.Message);
                    break;
                }

                yield return new WaitForSeconds(3);

                // Example: if the wait starts at Time.time 12.0, the loop gives up on the first
                // frame where Time.time exceeds 22.0.
                float connectionTimeout = 10f; // 10 seconds
                float startTime = Time.time;
                while (!NetworkClient.isConnected)
                {
                    if (Time.time - startTime > connectionTimeout)
                    {
                        txtLoadingStatus.text = "Connection failed. Please try again later.";
                        break;
                    }
                    yield return null;
                }
            }
            else
            {
                txtLoadingStatus.text = "Server error 500";
            }
            
            // A failed port request and a connection timeout are counted the same way; with the
            // current limit, reconnectAttempts becomes 1 and the loop ends without waiting.
            if (!NetworkClient.isConnected)
            {
                reconnectAttempts++;

                if (reconnectAttempts < MAX_RECONNECT_ATTEMPTS)
                {
                    txtLoadingStatus.text = $"Reconnecting... Attempt {reconnectAttempts}/{MAX_RECONNECT_ATTEMPTS}";
                    yield return new WaitForSeconds(RECONNECT_DELAY);
                }
            }
            else
            {
                break;
            }
        }
        // Reached after a connection, a timeout, a break or exhausted attempts, so the loading
        // screen is hidden in every case.
        loadingScreen.SetActive(false);
        // if masterFrame is not null
        if (masterFrame != null)
        {
            // if the player is the master, set the color to the player color, otherwise set it to the enemy color
            if (GameData.isMaster)
            {
                masterFrame.color = playerColor;
                clientFrame.color = enemyColor;
            } else
            {
                masterFrame.color = enemyColor;
                clientFrame.color = playerColor;
            }
        }
        if (helperScreen != null)
        {
            helperScreen.SetActive(true);
        }
        yield return new WaitForSeconds(3);
        if (helperScreen != null)
        {
            helperScreen.SetActive(false);
        }
    }

    private IEnumerator LoadProfileImage(string url, Image imageComponent)
    {
        UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(url);
        yield return imageRequest.SendWebRequest();

        if (imageRequest.result == UnityWebRequest.Result.Success)
        {
            // The rect covers the whole downloaded texture, and the pivot at 0.5, 0.5 centres the
            // sprite.
            Texture2D texture = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            imageComponent.sprite = sprite;
        }
        else
        {
            Debug.LogError("Error loading image from " + url + ": " + imageRequest.error);
        }
    }

    private string GetQueryParam(string url, string key)
    {
        // Example: for "page?address=abc&isDev=true", the key "isDev" splits into the pairs
        // "address=abc" and "isDev=true" and returns "true". Values are not URL-decoded, and a
        // pair whose value contains '=' has more than two parts, so it is skipped.
        if (!url.Contains("?"))
            return null;

        // Only the text between the first and second '?' is searched.
        var pairs = url.Split('?')[1].Split('&');
        foreach (var pair in pairs)
        {
            var kv = pair.Split('=');
            if (kv.Length == 2 && kv[0] == key)
                return kv[1];
        }
        return null;
    }
}
