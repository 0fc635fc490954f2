// Stand-in for the Unity engine's static services (Application, Time, Input, Debug, Random, Resources, WWW)
// and its frame loop, which the example host drives with RunFrame and Quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { Android, IPhonePlayer, WindowsEditor }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public static class Application
    {
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static string persistentDataPath
        {
            // Unity gives a platform-specific folder; here it is always a persistent folder under
            // the current directory.
            get { return Path.Combine(Directory.GetCurrentDirectory(), "persistent"); }
        }

        /// <summary>
        /// Settable here so the host can switch it; in Unity this property is read-only.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static RuntimePlatform platform
        {
            // Always Android here, whereas Unity reports the platform it runs on.
            get { return RuntimePlatform.Android; }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("open URL " + url);
        }

        /// <summary>One frame: Start and Update of each MonoBehaviour, then the coroutines that waited before it, then the clips.</summary>
        public static void RunFrame(float deltaTime, bool mouseButtonDown)
        {
            Time.deltaTime = deltaTime;
            Input.mouseButtonDown = mouseButtonDown;
            var waiting = coroutines.ToArray();
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (var coroutine in waiting)
                coroutine.Resume(deltaTime);
            coroutines.RemoveAll(c => c.isDone);
            foreach (var animation in components.OfType<Animation>())
                animation.Advance(deltaTime);
        }

        public static void Quit()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
                behaviour.Call("OnApplicationQuit");
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool mouseButtonDown;

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 is tracked here; any other button gives false, while Unity also
            // reports buttons 1 and 2.
            return button == 0 && mouseButtonDown;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        public static float value
        {
            get { return random.NextSingle(); }
        }
    }

    /// <summary>The resources a build packs: the files under Assets/Resources in the current folder, read as text assets.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var directory = Path.GetDirectoryName(Path.Combine("Assets", "Resources", path));
            var file = Directory.Exists(directory) ? Directory.GetFiles(directory, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    /// <summary>A web or file request; it completes in the constructor.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The request completes and blocks inside the constructor, so isDone is always true;
        /// Unity's WWW runs in the background and becomes done later.
        /// </summary>
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public string text { get; private set; } = string.Empty;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    text = File.ReadAllText(new Uri(url).LocalPath);
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                var response = client.Send(request);
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }
}
