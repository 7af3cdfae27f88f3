// Stand-in for Mirror (Mirror, Mirror.SimpleWeb): one process holds the server and its clients.
// [Command] and [ClientRpc] methods run where they are called, [SyncVar] fields are plain fields,
// a client connects only to a server of this process that listens on the transport's port.
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : System.Attribute { }

    public class CommandAttribute : System.Attribute { }

    public class ClientRpcAttribute : System.Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
    }

    public static class NetworkServer
    {
        internal static int port;
        public static bool active { get; internal set; }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public static class NetworkClient
    {
        public static bool isConnected { get; internal set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost"; // kept, never looked up
        public GameObject playerPrefab;

        private void Awake()
        {
            singleton = this;
        }

        public void StartServer()
        {
            NetworkServer.port = GetComponent<SimpleWeb.SimpleWebTransport>().port;
            NetworkServer.active = true;
            Debug.Log("Server listening on port " + NetworkServer.port);
        }

        // makes a copy of playerPrefab as this client's own player
        public void StartClient()
        {
            int port = GetComponent<SimpleWeb.SimpleWebTransport>().port;
            NetworkClient.isConnected = NetworkServer.active && NetworkServer.port == port;
            Debug.Log((NetworkClient.isConnected ? "Client connected to port " : "Client found no server on port ") + port);
            if (NetworkClient.isConnected)
                playerPrefab.Copy().GetComponent<NetworkBehaviour>().isLocalPlayer = true;
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Component
    {
        public ushort port = 7778;
    }
}
