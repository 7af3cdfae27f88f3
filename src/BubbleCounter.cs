using System.Collections.Generic;
using UnityEngine;

public class BubbleCounter : MonoBehaviour
{
    // the bubbles now in this side's wall
    public List<GameObject> bubbles = new List<GameObject>();
}
