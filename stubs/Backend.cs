// Stand-in for the wager services (matchmaker, API, validator): an HttpListener on 127.0.0.1 at a free port,
// answering from backend.json and from the results that finalize records. Start() returns its base URL.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

/// <summary>
/// Start loads the data once, takes a port the OS picks via a briefly opened TcpListener, and
/// serves requests one by one on a background thread. A finalize with gameAddress, winnerPublicKey
/// and a known bet is kept in results for get_game_completed; unanswered requests get 404, a
/// rejected finalize 400.
/// </summary>
public static class Backend
{
    public static readonly Dictionary<string, NameValueCollection> results = new Dictionary<string, NameValueCollection>();
    private static string url;
    private static JsonNode data;
    private static byte[] picture;

    public static string Start()
    {
        if (url != null)
            return url;
        data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend.json")));
        picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "picture.png"));
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        return url;
    }

    private static void Answer(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        string address = query["address"] ?? "";
        byte[] body = null;
        int status = 404;
        switch (context.Request.Url.Segments[^1])
        {
            case "getGamePort":
                body = Text(data["ports"][address]);
                break;
            case "get_user_by_id.php":
                var user = data["users"][query["id"] ?? ""]?.DeepClone();
                if (user != null)
                    user["x_profile_url"] = url + "picture.png";
                body = Text(user);
                break;
            case "get_game_completed.php":
                lock (results)
                    body = Text(results.ContainsKey(address) ? "1" : "0");
                break;
            case "fetchBet":
                body = Text(data["bets"][address]);
                break;
            case "finalize":
                status = 400;
                string game = query["gameAddress"];
                if (game != null && query["winnerPublicKey"] != null && data["bets"][game] != null)
                {
                    lock (results)
                        results[game] = query;
                    Console.WriteLine("Validator finalized " + context.Request.Url.Query);
                    body = Text("ok");
                }
                break;
            case "picture.png":
                body = picture;
                break;
        }
        context.Response.StatusCode = body == null ? status : 200;
        context.Response.Close(body ?? new byte[0], false);
    }

    private static byte[] Text(object value) => value == null ? null : Encoding.UTF8.GetBytes(value.ToString());
}
