// The host's part of a match, played in the real game by Unity (the server build, the WebGL page) and the players:
// builds the scene, runs frames until the server is started, lets the opponent's client join as the other user of the bet,
// starts this player's page at -url and plays the taps read from standard input ("SECONDS ACTION") until Application.Quit.
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string url = args[Array.IndexOf(args, "-url") + 1];
        var taps = Console.In.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .OrderBy(tap => Number(tap[0])).ToList();

        Scene.Build();
        while (!NetworkServer.active)
            Engine.Frame();

        string me = HttpUtility.ParseQueryString(new Uri(url).Query)["user_id"];
        GameData.ownerId = GameData.betData.owner_id;
        GameData.user_id = me == GameData.betData.owner_id ? GameData.betData.joiner_id : GameData.betData.owner_id;
        NetworkManager.singleton.StartClient();
        NetPlayer opponent = UnityEngine.Object.FindObjectsOfType<NetPlayer>()[0];
        Engine.Frame();

        Application.absoluteURL = url;
        Scene.page.SetActive(true);
        while (!Application.quit)
        {
            Engine.Frame();
            for (; taps.Count > 0 && Number(taps[0][0]) <= Time.time; taps.RemoveAt(0))
                Play(taps[0], opponent);
        }
    }

    private static void Play(string[] tap, NetPlayer opponent)
    {
        Debug.Log("Tap: " + string.Join(" ", tap));
        switch (tap[1])
        {
            case "left":
                Press(Scene.buttons.btnLeft);
                break;
            case "right":
                Press(Scene.buttons.btnRight);
                break;
            case "up":
                Press(Scene.buttons.btnUp);
                break;
            case "swap":
                (GameData.isMaster ? Shooter.master : Shooter.client).swapButton.onClick.Invoke();
                break;
            case "leave":
                if (Scene.gameOver.leaveButton.activeSelf)
                    Scene.gameOver.leaveButton.GetComponent<Button>().onClick.Invoke();
                break;
            case "opponent":
                opponent.RequestShoot(Number(tap[2]));
                break;
        }
    }

    private static void Press(EventTrigger button)
    {
        button.OnPointerDown(new PointerEventData());
        button.OnPointerUp(new PointerEventData());
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
