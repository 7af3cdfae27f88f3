/*
 * Picks one of two layouts for this UI element at start. In portrait, where width is less than
 * height, it copies position, size and scale from the mobileLayout rect; otherwise it restores the
 * values captured in Awake.
 */
using UnityEngine;

public class MobileLayoutChanger : MonoBehaviour
{
    public RectTransform mobileLayout;
    private RectTransform rectTransform;
    private Vector2 originalSize;
    private Vector3 originalScale;
    private Vector2 originalPosition;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        originalSize = rectTransform.sizeDelta;
        originalScale = rectTransform.localScale;
        // These are captured in Awake, before Start moves anything, so the else branch restores
        // the scene's own layout; the world position is stored as a Vector2, which drops z.
        originalPosition = rectTransform.position;
    }

    // Start is called before the first frame update
    void Start()
    {
        // A square screen counts as landscape, and because this runs only once, the layout matches
        // the screen shape at start.
        if (Screen.width < Screen.height)  // Screen is in portrait orientation
        {
            Debug.Log("Changing " + gameObject.name + " to mobile layout");
            rectTransform.position = mobileLayout.position;
            rectTransform.sizeDelta = mobileLayout.sizeDelta;
            rectTransform.localScale = mobileLayout.localScale;

        } else
        {
            rectTransform.position = originalPosition;
            rectTransform.sizeDelta = originalSize;
            rectTransform.localScale = originalScale;
        }

    }
}
