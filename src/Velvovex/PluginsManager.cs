/*
 * Ties AdServer to the frame loop. Start passes ServerAddress and ApplicationCode to
 * AdServer.Init, so both fields must be set before the first frame. Each Update gives the frame
 * time to the plugin and to the time-interval counter, and 1 or 0 to the tap counter. Quitting
 * calls AdServer.Stop.
 */
using UnityEngine;

namespace Velvovex
{
    /// <summary>
    /// The scene object that starts the plugins and drives them each frame.
    /// </summary>
    public class PluginsManager : MonoBehaviour
    {
        public static PluginsManager Instance { get; private set; }

        public string ServerAddress;
        public int ApplicationCode;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            AdServer.Init(ServerAddress, ApplicationCode);
        }

        void Update()
        {
            AdServer.UpdatePlugin(Time.deltaTime);
            AdServer.UpdateTimeIntervalInterstitial(Time.deltaTime);
            AdServer.UpdateTapIntervalInterstitial(Input.GetMouseButtonDown(0) ? 1 : 0);
        }

        void OnApplicationQuit()
        {
            AdServer.Stop();
        }

        public T AddCustomManager<T>() where T : MonoBehaviour, new()
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }
    }
}
