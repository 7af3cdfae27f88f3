using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForGameEnd : MonoBehaviour
{
    public GameObject[] loading;
    public GameObject[] gameEnd;

    void Start()
    {
        StartCoroutine(PollUntilGameEnd());
    }

    IEnumerator PollUntilGameEnd()
    {
        string response = "0";
        // set all loading objects to active
        SetActiveAll(loading, true);
        // set all gameEnd objects to not active
        SetActiveAll(gameEnd, false);


        while (response == "0")
        {
            WWW www = new WWW(Constants.API_URL + "get_game_completed.php?address=" + GameData.address);
            yield return www;
            response = string.IsNullOrEmpty(www.error) ? www.text : "0";
            yield return new WaitForSeconds(1);
        }

        // set all loading objects to not active
        SetActiveAll(loading, false);

        // set all gameEnd objects to active
        SetActiveAll(gameEnd, true);

    }

    void SetActiveAll(GameObject[] gameObjects, bool active)
    {
        foreach (var gameObject in gameObjects)
        {
            gameObject.SetActive(active);
        }
    }
}
