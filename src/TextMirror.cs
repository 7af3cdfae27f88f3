/*
 * Copies the source text into this object's TMP_Text every frame, so the copy follows the source
 * with no event wiring; the target is looked up once in Start.
 */
using UnityEngine;
using TMPro;

public class TextMirror : MonoBehaviour
{
    public TMP_Text source;
    private TMP_Text target;

    void Start()
    {
        target = GetComponent<TMP_Text>();
    }

    void Update()
    {
        target.text = source.text;
    }
}
