/*
 * A lazily created singleton that keeps a running score and a throw count. AddScore adds to the
 * score and calls UpdateScoreUI, whose body is empty. Reset sets both counts back to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager
{
    private int score = 0;
    private int throws = 0;

    public static ScoreManager instance;

    public static ScoreManager GetInstance()
    {
        if (instance == null)
            instance = new ScoreManager();
        return instance;
    }

    public void UpdateScoreUI()
    {
    }

    public void AddScore(int score)
    {
        this.score += score;
        UpdateScoreUI();
    }

    public int GetScore()
    {
        return score;
    }

    public void AddThrows()
    {
        this.throws++;
    }

    public int GetThrows()
    {
        return this.throws;
    }

    public void Reset()
    {
        this.score = 0;
        this.throws = 0;
        UpdateScoreUI();
    }
}
