using UnityEngine;
using Mirror;

public class DestroyAfterTime : MonoBehaviour
{
    public float timer = 2.0f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
