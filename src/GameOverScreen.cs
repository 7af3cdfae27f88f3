/*
 * A single end-of-match panel. Show reveals it with the result and a processing notice while
 * hiding the leave button, and Processed later swaps the notice for the button. Leaving sends a
 * close message with status 0 to the host page through JSBridge.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameOverScreen : MonoBehaviour
{
    public static GameOverScreen instance = null;
    public GameObject gameOverScreen;
    public TMP_Text winnerTxt;
    public GameObject processingText;
    public GameObject leaveButton;

    void Awake()
    {
        // The last instance to run Awake is the one the static refers to, and other code reaches
        // Show and Processed through it.
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // If Show were called before this Start ran, this line would hide the panel again.
        gameOverScreen.SetActive(false);
        leaveButton.GetComponent<Button>().onClick.AddListener( () => Leave());
    }

    void Leave()
    {
        JSBridge.instance.OnClose(0);
    }

    public void Show(bool won)
    {
        gameOverScreen.SetActive(true);
        this.winnerTxt.text = won ? "You Won" : "You Lost";
        this.processingText.SetActive(true);
        this.leaveButton.SetActive(false);
    }

    public void Processed()
    {
        this.processingText.SetActive(false);
        this.leaveButton.SetActive(true);
    }
}
