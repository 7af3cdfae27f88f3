/*
 * Sends a message to the embedding web page by calling the page's sendMessageToReact function with
 * a small JSON string.
 */
using UnityEngine;

public class JSBridge : MonoBehaviour
{
    public static JSBridge instance;

    void Awake()
    {
        instance = this;
    }

    public void OnClose(int status) {
        // The status is an int, so it is written unquoted, e.g. {"type": "gameClose", "status":
        // 0}.
        string data = "{\"type\": \"gameClose\", \"status\": " + status + "}";
        Application.ExternalCall("sendMessageToReact", data);
    }
}
