// Stand-in for the Unity engine (UnityEngine): only the members the game calls, no renderer, physics or audio.
// The host (the example, the tests) builds the scene from code and runs it one frame at a time with Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Components come in the order their objects were made, and only each object's own active
        /// flag is checked; Unity gives no set order.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();

        public static void Destroy(Object obj)
        {
            // Only a GameObject is removed, and at once; any other Object, a component included,
            // is ignored, while Unity destroys components too and delays destruction until after
            // the current update.
            if (obj is GameObject g && GameObject.scene.Remove(g))
                g.destroyed = true;
        }

        /// <summary>
        /// A shallow copy, so lists and other reference fields are shared with the original, while
        /// Unity's Instantiate gives the copy its own serialized lists.
        /// </summary>
        internal Object Clone() => (Object)MemberwiseClone();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            scene.Add(this);
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        internal bool live => activeSelf && !destroyed;

        // Awake runs when a component is added to an active object, or when its object is first activated
        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (var b in components.OfType<MonoBehaviour>().Where(b => activeSelf && !b.awoken).ToList())
            {
                b.awoken = true;
                Engine.Call(b, "Awake");
            }
        }

        private Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            SetActive(activeSelf);
            return component;
        }

        // Instantiate: an active copy of this object with copies of its components
        internal GameObject Copy()
        {
            // The copy is always active, even when the source is inactive, while Unity's
            // Instantiate keeps the source's active state.
            var copy = new GameObject(name);
            foreach (var component in components.Skip(1))
                copy.Add((Component)component.Clone());
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log("Sound: " + clip?.name);
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot are ignored; Unity keeps them in the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0, 1, 0);
        public static Color red => new Color(1, 0, 0);
    }

    public class HideInInspector : Attribute { }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed and writable here; Unity's deltaTime is read-only and measured each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float time;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static string absoluteURL = "";
        public static bool quit; // set by Quit, read by the host

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quit = true;
        }

        /// <summary>
        /// Only logged; in a WebGL build Unity calls the page's JavaScript function.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args) =>
            Debug.Log("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes; Unity reports the real screen or window.
        /// </summary>
        public static int width = 1280, height = 720;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        /// <summary>
        /// Math.Clamp throws when min is greater than max, where Unity's Mathf.Clamp returns
        /// without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random(1); // seeded: a run repeats
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WWW
    {
        public string text, error;

        public WWW(string url)
        {
            (byte[] data, string failure) = Http.Get(url);
            text = System.Text.Encoding.UTF8.GetString(data);
            error = failure;
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
    }

    // the real request, made at once; a yield on it resumes next frame
    internal static class Http
    {
        private static readonly HttpClient client = new HttpClient();

        internal static (byte[], string) Get(string url)
        {
            try
            {
                var response = client.GetAsync(url).GetAwaiter().GetResult();
                var data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                return (data, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                return (new byte[0], e.Message);
            }
        }
    }

    // The host's frame step: Start, Update, then the coroutines that are due; Time.time adds up Time.deltaTime.
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public int frame;
            public float wakeAt;
        }

        private static readonly List<Routine> routines = new List<Routine>();

        public static void Reset()
        {
            GameObject.scene.Clear();
            routines.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Application.quit = false;
            Application.absoluteURL = "";
            Mirror.NetworkServer.active = false;
            Mirror.NetworkClient.isConnected = false;
        }

        public static void Frame()
        {
            Time.frameCount++;
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.started && b.gameObject.live))
                Call(b, "Update");
            // A coroutine whose object is inactive is only skipped and resumes on reactivation,
            // while Unity stops a behaviour's coroutines when its object is deactivated.
            foreach (var r in routines.ToList())
                if (r.owner.gameObject.live && r.frame < Time.frameCount && Time.time >= r.wakeAt)
                    Step(r);
            routines.RemoveAll(r => r.stack.Count == 0 || r.owner.gameObject.destroyed);
            Time.time += Time.deltaTime;
        }

        private static List<MonoBehaviour> Behaviours() =>
            GameObject.scene.Where(g => g.live).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
        }

        // runs a coroutine to its next yield: a nested IEnumerator runs first, WaitForSeconds waits, anything else waits a frame
        private static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                var e = r.stack.Peek();
                try
                {
                    if (!e.MoveNext())
                    {
                        r.stack.Pop();
                        continue;
                    }
                }
                catch (Exception x)
                {
                    Debug.LogException(x);
                    r.stack.Clear();
                    return;
                }
                if (e.Current is IEnumerator inner)
                {
                    r.stack.Push(inner);
                    continue;
                }
                r.frame = Time.frameCount;
                r.wakeAt = e.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            try
            {
                b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            }
            catch (TargetInvocationException x)
            {
                Debug.LogException(x.InnerException);
            }
        }
    }
}
