/*
 * Holds the scene's status and score texts, game-over screen and both bubble counters, publishing
 * itself as instance in Awake.
 */
using TMPro;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public GameOverScreen gameOverScreen;
    public TMP_Text statusText;
    public TMP_Text masterScoreText, clientScoreText;
    public BubbleCounter masterBubbleCounter, clientBubbleCounter;

    void Awake()
    {
        instance = this;
    }
}
