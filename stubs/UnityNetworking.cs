// Stand-in for UnityEngine.Networking and UnityEngine.SceneManagement: a request is made for real (synchronously) when sent,
// so a yield on it resumes next frame; a scene load is only logged, the host has no scenes to load.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result { Success, ProtocolError }

        internal string url;
        public Result result;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

        public UnityWebRequest SendWebRequest()
        {
            (downloadHandler.data, error) = Http.Get(url);
            result = error == null ? Result.Success : Result.ProtocolError;
            return this;
        }
    }

    public class DownloadHandler
    {
        public byte[] data;
        public string text => Encoding.UTF8.GetString(data);
    }

    // the picture's size read from its PNG header
    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture => new Texture2D(BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)));
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string url) => new UnityWebRequest { url = url, downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Debug.Log("LoadScene " + sceneBuildIndex);
    }
}
