/*
 * Makes the CanvasGroup's alpha pulse between minOpacity and maxOpacity along a sine wave, with
 * one full cycle every 2π / speed seconds (about 6.28 s at speed 1).
 */
using UnityEngine;

public class CanvasGroupBlinker : MonoBehaviour
{
    public float maxOpacity = 1.0f;
    public float minOpacity = 0.5f;
    public float speed = 1.0f;
    private CanvasGroup canvasGroup;
    private float timer;

    void Awake()
    {
        // A CanvasGroup must be on the same object, because Update writes to it every frame.
        canvasGroup = GetComponent<CanvasGroup>();   
    }

    void Update()
    {
        timer += Time.deltaTime;
        float t = (Mathf.Sin(timer * speed) + 1) * 0.5f; // Sine wave between 0 and 1
        canvasGroup.alpha = Mathf.Lerp(minOpacity, maxOpacity, t);
    }
}
