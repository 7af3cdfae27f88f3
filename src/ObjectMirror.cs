/*
 * Each frame, the target's active state follows the source's own activeSelf flag, regardless of
 * whether the source's parents are active.
 */
using UnityEngine;

public class ObjectMirror : MonoBehaviour
{
    public Transform source;
    public Transform target;

    private void Update()
    {
        this.target.gameObject.SetActive(this.source.gameObject.activeSelf);
    }
}
