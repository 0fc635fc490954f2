/*
 * Loads a per-application ad configuration as JSON, wraps each entry in AdServerProperty, and uses
 * it to decide when, and through which ad networks, interstitials and a close-time more-apps
 * screen open. Init creates a coroutine host and starts LoadProperties, which parses the cached
 * local file (seeded from a packed resource), marks the class inited, waits for connectivity,
 * fetches the server copy, rewrites the cache and parses again. Per-frame calls reach UpdatePlugin
 * and the two interval updaters, all gated by PluginIsWorked and the shared isInterstitialOpened
 * and isMoreAppsOpened flags. Separate editor-side helpers fetch, pack and register entries by
 * blocking on WWW requests.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Velvovex
{
	public static class AdServer
	{
        #region Constants
        /// <summary>
        /// Prefix for plain messages; LogInfo fills {0}, so a generated packed file prints as
        /// "[AdServer] Packed file generated: " followed by the path.
        /// </summary>
        private const string LOG_FORMAT = "[AdServer] {0}";
        /// <summary>
        /// Prefix with a severity word: LogError("x") prints "[AdServer] ERROR: x" and
        /// LogWarning("x") prints "[AdServer] WARNING: x".
        /// </summary>
        private const string LOG_EW_FORMAT = "[AdServer] {0}: {1}";

        /// <summary>
        /// Reserved values of an entry's "name" field that mark system interstitials: start is
        /// shown once after loading, end gates OnCloseInterstitial, interval and tap feed the two
        /// periodic counters. Any other name is a custom interstitial for ShowInterstitial. The
        /// interval constant is also the "info" key read by scrAd_TimeInterval_interval.
        /// </summary>
        private const string SYSTEM_NAME_START_INTERSTITIAL = "start";
        private const string SYSTEM_NAME_CLOSE_INTERSTITIAL = "end";
        private const string SYSTEM_NAME_TIME_INTERVAL_INTERSTITIAL = "interval";
        private const string SYSTEM_NAME_TAP_INTERVAL_INTERSTITIAL = "tap";

        /// <summary>
        /// Top-level keys of a server reply; ParseReceivedPropertiesWithoutErrors rejects a reply
        /// that has "error" or lacks any of the other three.
        /// </summary>
        private const string RECEIVE_TAG_ERROR = "error";
        private const string RECEIVE_TAG_APP = "app";
        private const string RECEIVE_TAG_SCREEN_ADS = "screen_ads";
        private const string RECEIVE_TAG_BANNER_ADS = "banner_ads";

        /// <summary>
        /// Values for the m= query parameter of service.php: 1 fetches the whole configuration, and
        /// RegistarteOnServer sends a save code when an entry with the same name already exists and
        /// an add code when it doesn't.
        /// </summary>
        private const int API_METHOD_GET_ALL_INFO = 1;
        private const int ADMIN_API_METHOD_SAVE_SCREEN_AD = 2;
        private const int ADMIN_API_METHOD_ADD_SCREEN_AD = 3;
        private const int ADMIN_API_METHOD_SAVE_BANNER_AD = 5;
        private const int ADMIN_API_METHOD_ADD_BANNER_AD = 6;

        /// <summary>
        /// Seconds of Time.deltaTime counted in LoadPropertiesFromServer, only while
        /// PluginIsWorked, before the startup interstitial is shown from the already loaded
        /// properties instead of waiting for the server reply.
        /// </summary>
        private const float TIMEOUT_FOR_STATUP_INTERSTITIAL = 4f;
        #endregion

        #region Public Enums
        /// <summary>
        /// Bit flags combined in an entry's "type" byte; type 3 sets both 0x1 and 0x2, so
        /// ShowInterstitialWithProps builds a chain of those two networks. The member names are
        /// also the "info" keys that hold each network's weight for interval interstitials.
        /// </summary>
        public enum AdServerInterstitialType
        {
            Chartboost = 0x1,
            AdBuddiz = 0x2,
            AppSponsor = 0x4,
            AdMob = 0x8
        }

        /// <summary>
        /// Read from info.showtype: One tries the flagged networks in random order and stops when a
        /// callback reports true; Queue opens every flagged network in declaration order.
        /// </summary>
        public enum AdServerShowType
        {
            One = 0,
            Queue
        }

        /// <summary>
        /// Nine anchor positions in row-major order of a 3x3 grid, so TopLeft is 0, Center is 4 and
        /// BottomRight is 8; ban_Pivot defaults to Center.
        /// </summary>
        public enum AdServerBannerPivot
        {
            TopLeft = 0, Top, TopRight,
            Left, Center, Right,
            BottomLeft, Bottom, BottomRight
        }
        #endregion

        #region Public Structures
        /// <summary>
        /// Read-only view over one JSON object (app, screen ad or banner) parsed into a Hashtable.
        /// Each property looks up its key on every access and falls back to a default when the
        /// table is null, the key is missing or the value cannot be converted, so a
        /// default-constructed instance answers every property with its default.
        /// </summary>
        public struct AdServerProperty
        {
            #region Properties
            /// <summary>
            /// True only when "enable" converts to the integer 1; a missing or non-numeric value
            /// gives 0 and therefore false.
            /// </summary>
            public bool isEnabled
            {
                get { return GetParameter<int>("enable", 0) == 1; }
            }

            /// <summary>
            /// Reads the same "id" key as AppCode but defaults to -1, keeping a missing id apart
            /// from 0; the registration JSON includes it only when an existing entry was found.
            /// </summary>
            public int ID
            {
                get { return GetParameter<int>("id", -1); }
            }

            #region Application
            public string AppName
            {
                get { return GetParameter<string>("name", string.Empty); }
            }

            public int AppCode
            {
                get { return GetParameter<int>("id", 0); }
            }

            public int AppGroup
            {
                get { return GetParameter<int>("group", 0); }
            }

            public string AppAndroidHotLink
            {
                get { return GetParameter<string>("android_hotlink", string.Empty); }
            }

            public string AppiOSHotLink
            {
                get { return GetParameter<string>("ios_hotlink", string.Empty); }
            }
            #endregion

            #region Interstitial
            #region Base
            /// <summary>
            /// These four checks compare the entry's name with the reserved names; for any name
            /// exactly one of them or scrAd_isCustom is true.
            /// </summary>
            public bool scrAd_isStart
            {
                get { return GetParameter<string>("name", string.Empty) == SYSTEM_NAME_START_INTERSTITIAL; }
            }

            public bool scrAd_isClose
            {
                get { return GetParameter<string>("name", string.Empty) == SYSTEM_NAME_CLOSE_INTERSTITIAL; }
            }

            public bool scrAd_isTimeInterval
            {
                get { return GetParameter<string>("name", string.Empty) == SYSTEM_NAME_TIME_INTERVAL_INTERSTITIAL; }
            }

            public bool scrAd_isTapInterval
            {
                get { return GetParameter<string>("name", string.Empty) == SYSTEM_NAME_TAP_INTERVAL_INTERSTITIAL; }
            }

            public bool scrAd_isCustom
            {
                // An entry counts as custom when its name matches none of the four reserved names;
                // ShowInterstitial accepts only such entries, which keeps system entries out of
                // the on-demand path.
                get {
                    var name = GetParameter<string>("name", string.Empty);
                    return
                      name != SYSTEM_NAME_CLOSE_INTERSTITIAL
                      && name != SYSTEM_NAME_START_INTERSTITIAL
                      && name != SYSTEM_NAME_TAP_INTERVAL_INTERSTITIAL
                      && name != SYSTEM_NAME_TIME_INTERVAL_INTERSTITIAL;
                }
            }

            /// <summary>
            /// Converts "type" to a byte and casts it to the flag enum unchecked, so bits outside
            /// the four members are carried along but ignored when ShowInterstitialWithProps tests
            /// each member.
            /// </summary>
            public AdServerInterstitialType scrAd_InterstitialType
            {
                get { return (AdServerInterstitialType)GetParameter<byte>("type", 0); }
            }
            #endregion

            #region Startup
            /// <summary>
            /// Seconds ShowStartupInterstitialCoroutine waits before showing, read from the nested
            /// info.delay; 0 when info or delay is absent.
            /// </summary>
            public float scrAd_StartDelay
            {
                get { return GetParameter<float>("info", "delay", 0f); }
            }

            /// <summary>
            /// Although named for startup, ShowInterstitialWithProps reads this for every
            /// interstitial it shows, custom ones included.
            /// </summary>
            public AdServerShowType scrAd_StartShowType
            {
                get { return (AdServerShowType)GetParameter<byte>("info", "showtype", 0); }
            }
            #endregion

            #region Close & Time interval
            /// <summary>
            /// Threshold for UpdateTimeIntervalInterstitial, read from info.interval and compared
            /// with the running sum of the deltaTime values passed in; 60 when absent.
            /// </summary>
            public float scrAd_TimeInterval_interval
            {
                get { return GetParameter<float>("info", SYSTEM_NAME_TIME_INTERVAL_INTERSTITIAL, 60f); }
            }

            /// <summary>
            /// Same lookup as scrAd_Interval_Chance with the matching member, since the key is that
            /// member's name.
            /// </summary>
            [System.Obsolete("Use scrAd_Interval_Chance(type)")]
            public float scrAd_Interval_CB_Chance { 
                get { return GetParameter<int>("info", "Chartboost", 0); }
            }

            [System.Obsolete("Use scrAd_Interval_Chance(type)")]
            public float scrAd_Interval_AB_Chance {
                get { return GetParameter<int>("info", "AdBuddiz", 0); }
            }

            /// <summary>
            /// Weight of one network for interval interstitials, read from info under the enum
            /// member's name (for example info.AdMob) as an int and widened to float; a missing
            /// weight counts as 0.
            /// </summary>
            public float scrAd_Interval_Chance(AdServerInterstitialType type)
            {
                return GetParameter<int>("info", type.ToString(), 0);
            }
            #endregion

            #region Tap interval
            /// <summary>
            /// Tap threshold from info.count, default 15; UpdateTapIntervalInterstitial opens once
            /// the running total exceeds it, so with 15 and one tap per call the 16th call opens.
            /// </summary>
            public int scrAd_TapInterval_interval
            {
                get { return GetParameter<int>("info", "count", 15); }
            }
            #endregion

            #region Custom
            /// <summary>
            /// Show period from info.everycall: ShowInterstitial shows on calls whose zero-based
            /// count is a multiple of it, and on every call when it is 0 or negative.
            /// </summary>
            public int scrAd_Custom_period
            {
                get { return GetParameter<int>("info", "everycall", 0); }
            }

            public string scrAd_Custom_name
            {
                get { return GetParameter<string>("name", string.Empty); }
            }
            #endregion
            #endregion

            #region Banner
            public string ban_Custom_name
            {
                get { return GetParameter<string>("name", string.Empty); }
            }

            /// <summary>
            /// Banner shifts from shiftx and shifty, 0 when absent; the banner registration JSON
            /// writes both as 0.
            /// </summary>
            public int ban_Xoffset
            {
                get { return GetParameter<int>("shiftx", 0); }
            }

            public int ban_Yoffset
            {
                get { return GetParameter<int>("shifty", 0); }
            }

            /// <summary>
            /// The byte from "pivot" is cast to the enum; the Center default (4) applies only when
            /// the key is missing or unconvertible.
            /// </summary>
            public AdServerBannerPivot ban_Pivot
            {
                get { return (AdServerBannerPivot)GetParameter<byte>("pivot", (byte)AdServerBannerPivot.Center); }
            }
            #endregion
            #endregion

            /// <summary>
            /// Parsed JSON object behind every getter; null for a default-constructed instance.
            /// </summary>
            private Hashtable json;
            public AdServerProperty(Hashtable json)
            {
                this.json = json;
            }

            #region Parsers            
            /// <summary>
            /// Top-level lookup. Convert.ChangeType turns the stored value into T, for example a
            /// numeric 1 into int or a numeric 7 into float; any conversion exception is swallowed
            /// and yields defaultValue instead.
            /// </summary>
            T GetParameter<T>(string name, T defaultValue)
            {
                if (json == null || !json.ContainsKey(name))
                    return defaultValue;
                try
                {
                    return (T)Convert.ChangeType(json[name], typeof(T));
                }
                catch
                {
                    return defaultValue;
                }
            }

            /// <summary>
            /// Two-level lookup into json[parent][name]. If the parent value is not a Hashtable,
            /// for example the string "0", the cast throws and the catch returns defaultValue, as
            /// it also does for a failed conversion.
            /// </summary>
            T GetParameter<T>(string parent, string name, T defaultValue)
            {
                if (json == null || !json.ContainsKey(parent))
                    return defaultValue;
                try
                {
                    var p = (Hashtable)json[parent];
                    if (!p.ContainsKey(name))
                        return defaultValue;
                    return (T)Convert.ChangeType(p[name], typeof(T));
                }
                catch
                {
                    return defaultValue;
                }
            }
            #endregion
        }
        #endregion

        #region Fields        
        /// <summary>
        /// Coroutine host and event target; created once by CreateCustomManager and kept across
        /// later Init calls.
        /// </summary>
        static AdServerCustomManager customManager = null;

        #region General
        /// <summary>
        /// Path of the cached configuration: Init sets it to persistentDataPath/&lt;appCode&gt;d/_p
        /// after creating the folder, so LoadPropertesFromLocal and LoadPropertiesFromServer read
        /// and write the same file.
        /// </summary>
        static string localFile;
        #endregion

        #region Interstitials
        /// <summary>
        /// Set by the first ShowStartupInterstitialCoroutine to get past its delay; it stops
        /// UpdatePlugin from starting more startup coroutines.
        /// </summary>
        static bool startupInterstitialAlreadyOpened = false;
        /// <summary>
        /// Limits OnCloseInterstitial to opening the more-apps screen once; after that the close
        /// request is allowed.
        /// </summary>
        static bool onCloseInterstitialOpened = false;

        #region Time interval interstitial
        /// <summary>
        /// The interval entry found by ParseProperties; the _enabled flag below tells whether it
        /// exists and is also cleared while an interval interstitial is on screen.
        /// </summary>
        static AdServerProperty timeIntervalInterstitial_props;
        // time interval interstitial variables - timer
        static float timeIntervalInterstitial_timer = 0f;
        /// <summary>
        /// True when the parsed config has an interval entry and no interval interstitial is open;
        /// UpdateTapIntervalInterstitial also clears it during a tap interstitial and restores its
        /// earlier value afterwards.
        /// </summary>
        static bool timeIntervalInterstitial_enabled = false;
        #endregion

        #region Tap interval interstitial
        static AdServerProperty tapIntervalInterstitial_props;
        // tap interval interstitial variables - taps
        static int tapIntervalInterstitial_taps = 0;
        /// <summary>
        /// Mirror of the time flag for taps: set by ParseProperties when a tap entry exists,
        /// cleared during either interval interstitial and restored afterwards.
        /// </summary>
        static bool tapIntervalInterstitial_enabled = false;
        #endregion
        #endregion
        #endregion

        #region Shared Properties       
        /// <summary>
        /// Base address for the runtime server request made after Init; the editor helpers take
        /// their address as a parameter instead.
        /// </summary>
        internal static string ServerAddress
        {
            get { return _ServerAddress; }
            private set { _ServerAddress = value; }
        }
        private static string _ServerAddress;
        
        public static int ApplicationCode
        {
            get { return _ApplicationCode; }
            private set { _ApplicationCode = value; }
        }
        private static int _ApplicationCode;

        /// <summary>
        /// Set true only when LoadProperties finishes reading local properties, not when Init is
        /// called; UpdatePlugin, Stop, ExecuteHotLink and OnCloseInterstitial wait for it.
        /// </summary>
        public static bool isInited
        {
            get { return _isInited; }
            private set { _isInited = value; } 
        }
        private static bool _isInited = false;

        #region Debug
        /// <summary>
        /// DevMode selects dev=1 in the URL built by LoadPropertiesFromServer; Init resets it to
        /// false.
        /// </summary>
        internal static bool DevMode { get; set; }
        internal static bool DebugMode { get; set; }
        #endregion

        #region Interstitial
        /// <summary>
        /// Shared guard that keeps interstitials from overlapping; set just before a network is
        /// asked to open and cleared by the closing handlers.
        /// </summary>
        public static bool isInterstitialOpened
        {
            get { return _isInterstitialOpened; }
            private set { _isInterstitialOpened = value; }
        }
        private static bool _isInterstitialOpened = false;

        /// <summary>
        /// True while the more-apps screen from OnCloseInterstitial is up; both show paths and both
        /// interval updaters refuse to start while it is set.
        /// </summary>
        public static bool isMoreAppsOpened
        {
            get { return _isMoreAppsOpened; }
            private set { _isMoreAppsOpened = value; }
        }
        private static bool _isMoreAppsOpened = false;

        /// <summary>
        /// Raised by EnablePluginWork and lowered only by Init; until it is true, the startup show,
        /// both interval updaters and the startup timeout countdown do nothing.
        /// </summary>
        public static bool PluginIsWorked
        {
            get { return _PluginIsWorked; }
            private set { _PluginIsWorked = value; }
        }
        private static bool _PluginIsWorked = false;
        #endregion

        #region Scheme variables        
        /// <summary>
        /// Current parsed configuration; ParseProperties replaces all three, and ClearTemp swaps
        /// them for empty values after the editor helpers.
        /// </summary>
        internal static AdServerProperty AppProperties;
        internal static AdServerProperty[] ScreenAdsProperties;
        internal static AdServerProperty[] BannersProperties;
        #endregion

        #region Interstitial
        #region Countable interval interstitial
        /// <summary>
        /// Key = interstitialCode
        /// Value = show count
        /// </summary>
        static System.Collections.Generic.Dictionary<string, int> InterstitialShowNums = new System.Collections.Generic.Dictionary<string, int>();
        #endregion
        #endregion

        #region Receive load properties
        /// <summary>
        /// Set at the end of LoadProperties once the server attempt finishes, whether or not the
        /// reply was accepted; UpdatePlugin waits for it before the regular startup show.
        /// </summary>
        static bool DataLoadedFromServer = false;
        /// <summary>
        /// Makes AdServer_OnLoadActualParameters fire at most once per Init, from whichever comes
        /// first: being offline during the wait, the startup timeout, or the end of loading.
        /// </summary>
        static bool ActualPropertiesLoadedEvented = false;
		#endregion
        #endregion

        #region Public
        /// <summary>
        /// Exposes the coroutine host, which also receives EVENT messages; null before the first
        /// Init.
        /// </summary>
        public static AdServerCustomManager AdServerManager
        {
            get { return customManager; }
        }
        #endregion

        #region Internal
        #region Interstitial
        /// <summary>
        /// Refuses to start again once loading has set isInited, and refuses to start at all unless
        /// the plugin presence checks pass. Otherwise it resets the runtime flags, prepares the
        /// cache folder, creates the host and starts LoadProperties; the host must exist before
        /// StartCoroutine is called on it.
        /// </summary>
        internal static void Init(string serverAddress, int applicationCode)
        {
            if (isInited)
            {
                LogWarning("Duplicate initialization for AdServer. Check that.");
                return;
            }
            
            if(!AdBuddizChartboostInterstitialDummy.HasAdBuddiz)
            {
                LogError("AdBuddiz plugin not installed. AdServer shutdown.");
                return;
            }

            if (!AdBuddizChartboostInterstitialDummy.HasChartboost)
            {
                LogError("Chartboost plugin not installed. AdServer shutdown.");
                return;
            }

            if (!MoPubDummy.HasMoPubPlugin)
            {
                LogError("MoPub plugin not installed. AdServer shutdown.");
                return;
            }

            ServerAddress = serverAddress;
            ApplicationCode = applicationCode;
            isInterstitialOpened = false;

            // Each application code gets its own cache folder; for code 42 the cache file becomes
            // <persistentDataPath>/42d/_p once the suffix below is appended.
            localFile = Application.persistentDataPath + "/" + applicationCode + "d/";
            if (!Directory.Exists(localFile)) Directory.CreateDirectory(localFile);
            localFile += "_p";

            PluginIsWorked = false;

            // Both periodic kinds start enabled; callers can turn them off afterwards through the
            // properties.
            EnableShowPeriodicInterstitial = true;
            DataLoadedFromServer = false;

            ActualPropertiesLoadedEvented = false;

            DevMode = false;
            DebugMode = false;
            
            CreateCustomManager();

            customManager.StartCoroutine(LoadProperties());
        }
        
        /// <summary>
        /// Only stops the ChartBoostHelper, and only after loading has set isInited; flags and host
        /// stay as they are.
        /// </summary>
        internal static void Stop()
        {
            if (!isInited) return;

            #region Chartboost
            AdBuddizChartboostInterstitialDummy.ChartBoostHelper.Stop();
            #endregion
        }

		/// <summary>
		/// Until startupInterstitialAlreadyOpened is set, each call that passes these gates starts
		/// another startup coroutine; the recheck after each coroutine's delay lets only the first
		/// one to wake show the ad.
		/// </summary>
		internal static void UpdatePlugin(float deltaTime)
		{
            if (!isInited || !PluginIsWorked 
                || !DataLoadedFromServer || startupInterstitialAlreadyOpened
                )
                return;
		    ShowStartupInterstitial();
        }

        /// <summary>
        /// Adds deltaTime to the timer while the interval entry exists, is enabled and no interval
        /// interstitial is open, and opens one when the sum exceeds the interval. With interval 60
        /// and deltaTime 0.5, the 121st call brings the timer to 60.5 and triggers. Early returns
        /// leave the timer as it is, so paused time is not counted but the total so far is kept.
        /// </summary>
        internal static void UpdateTimeIntervalInterstitial(float deltaTime)
        {
            if (!PluginIsWorked || isInterstitialOpened || isMoreAppsOpened || !EnableShowTimePeriodicInterstitial)
                return;
            if (timeIntervalInterstitial_enabled && timeIntervalInterstitial_props.isEnabled)
            {
                timeIntervalInterstitial_timer += deltaTime;
                if (timeIntervalInterstitial_timer > timeIntervalInterstitial_props.scrAd_TimeInterval_interval)
                {
                    // Both interval kinds are suspended while this one is on screen; the close
                    // callback resets the timer, re-enables time counting and restores the tap
                    // flag to its saved value, so a tap interstitial can't open on top.
                    timeIntervalInterstitial_enabled = false;
                    LogInfo_E("Open time interval interstitial");
                    var temp_TapInterval_enabled = tapIntervalInterstitial_enabled;
                    tapIntervalInterstitial_enabled = false;
                    ShowIntervalInterstitialWithProps(timeIntervalInterstitial_props, () =>
                    {
                        timeIntervalInterstitial_timer = 0f;
                        timeIntervalInterstitial_enabled = true;
                        tapIntervalInterstitial_enabled = temp_TapInterval_enabled;
                    });
                }
            }
            else
            {
                // A disabled or missing entry holds the timer at zero, so counting starts from
                // nothing once the entry becomes active.
                timeIntervalInterstitial_timer = 0f;
            }
        }

        /// <summary>
        /// Same scheme as the time updater but counting taps: countTaps is added on each call, and
        /// the tap interstitial opens when the total exceeds scrAd_TapInterval_interval; the close
        /// callback resets the count and restores the saved time flag.
        /// </summary>
        internal static void UpdateTapIntervalInterstitial(int countTaps)
        {
            if (!PluginIsWorked || isInterstitialOpened || isMoreAppsOpened || !EnableShowTapPeriodicInterstitial)
                return;
            if (tapIntervalInterstitial_enabled && tapIntervalInterstitial_props.isEnabled)
            {
                tapIntervalInterstitial_taps += countTaps;
                if (tapIntervalInterstitial_taps > tapIntervalInterstitial_props.scrAd_TapInterval_interval)
                {
                    LogInfo_E("Open tap interval interstitial");
                    tapIntervalInterstitial_enabled = false;
                    var temp_TimeInterval_enabled = timeIntervalInterstitial_enabled;
                    timeIntervalInterstitial_enabled = false;
                    ShowIntervalInterstitialWithProps(tapIntervalInterstitial_props, () =>
                    {
                        tapIntervalInterstitial_taps = 0;
                        tapIntervalInterstitial_enabled = true;
                        timeIntervalInterstitial_enabled = temp_TimeInterval_enabled;
                    });
                }
            }
            else
            {
                tapIntervalInterstitial_taps = 0;
            }
        }
        #endregion

        #region Getters
        /// <summary>
        /// Returns a copy of the current app entry; before any parse it is a default
        /// AdServerProperty whose getters return their defaults.
        /// </summary>
        internal static AdServerProperty GetApplicationProperties()
        {
            return AppProperties;
        }
        #endregion

        #region Extensions
		/// <summary>
		/// Editor-side registration of a banner name: RegistarteOnServer fetches the config, the
		/// first lambda finds any existing entry and stores it in bannerProperty, the second builds
		/// JSON that includes its id only when found, and the third picks save (5) for an existing
		/// entry or add (6) for a new one. The entry is sent enabled, centred and unshifted in both
		/// the plain and dev_ fields.
		/// </summary>
		internal static void RegistareBannerOnServer(string BannerCode, string address, int appcode)
		{
            AdServerProperty? bannerProperty = null;
            RegistarteOnServer(address, appcode,
                () => { return (bannerProperty = FindBannerAdProperties(BannerCode)); },
                () => 
                {
                    return "{" 
                        + (bannerProperty.HasValue ? "\"id\":" + bannerProperty.Value.ID.ToString() + "," : string.Empty)
                        + "\"app\":" + appcode + ",\"name\":\"" + BannerCode + "\",\"shiftx\":0,\"shifty\":0,\"pivot\":" + (int)AdServerBannerPivot.Center + ",\"enable\":1,\"dev_shiftx\":0,\"dev_shifty\":0,\"dev_pivot\":"
                        + (int)AdServerBannerPivot.Center + ",\"dev_enable\":1}"; 
                },
                (isUpdate)=> { return isUpdate ? ADMIN_API_METHOD_SAVE_BANNER_AD : ADMIN_API_METHOD_ADD_BANNER_AD; });
		}

        /// <summary>
        /// Editor-side fetch: blocks on the server request, parses into the shared fields and
        /// copies them out, then ClearTemp replaces the shared fields with new empty values,
        /// leaving the arrays already handed out intact. All outputs stay null when the fetch or
        /// tag check fails.
        /// </summary>
        internal static void GetActualParameters(string address, 
            int appcode, 
            out AdServerProperty? app, 
            out AdServerProperty[] screenAds, 
            out AdServerProperty[] bannerAds
            )
        {
            app = null;
            screenAds = null;
            bannerAds = null;
            string content = LoadCheckedPropertiesFromServer(address, appcode);
            if (content == null)
                return;
            ParseProperties(content);
            app = AppProperties;
            screenAds = ScreenAdsProperties;
            bannerAds = BannersProperties;
            ClearTemp();
        }
        #endregion
        #endregion

        #region Public Methods
        public static void EnablePluginWork()
        {
            // Logs only on the false-to-true transition; repeated calls change nothing further.
            if (!PluginIsWorked)
                LogInfo_E("Plugin start working");
            PluginIsWorked = true;
        }

        public static void ExecuteHotLink()
        {
            // The iPhone player opens the iOS link; every other platform, the editor included,
            // opens the Android link.
            if (isInited)
                Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? AppProperties.AppiOSHotLink : AppProperties.AppAndroidHotLink);
        }

        /// <summary>
        /// Отображение цепочки из интерстишиалов
        /// </summary>
        /// <returns>true, если интерстишиалы запустились</returns>
        public static bool ShowInterstitial(string interstitialCode, Action OnClosed)
        {
            // Only enabled custom entries qualify. The counter advances after that check, so a
            // disabled entry consumes no periods, but it advances even if the show below is then
            // refused. With period 3 the counts 0,1,2,3,… show on the 1st, 4th and 7th qualifying
            // calls.
            var prop = FindScreenAdProperties(interstitialCode);
            if (!prop.HasValue || !prop.Value.isEnabled || !prop.Value.scrAd_isCustom)
                return false;

            var properties = prop.Value;
            int customPeriod = properties.scrAd_Custom_period;
            int showNumCurrent = IncShowNumForInterstitial(interstitialCode);
            if (customPeriod <= 0 || showNumCurrent % customPeriod == 0)
                return ShowInterstitialWithProps(properties, OnClosed);
            return false;
		}

        /// <summary>
        /// Builds a stack of actions in finalOnClose: index 0 is the final handler, and each later
        /// action opens one network and passes FinalOnCloseIterator as its callback. Called with
        /// false, or in Queue mode, the iterator pops and runs the last action; in One mode a true
        /// argument runs only the final handler and drops the remaining networks. Returns true when
        /// at least one network flag was set.
        /// </summary>
        private static bool ShowInterstitialWithProps(AdServerProperty prop, System.Action onClose)
        {
            if (isInterstitialOpened || isMoreAppsOpened)
            {
                LogWarning_E("Intertitial already opened. New interstitial canceled");
                return false;
            }
            var interstitialType = prop.scrAd_InterstitialType;
            var showType = prop.scrAd_StartShowType;

            System.Collections.Generic.List<Action> finalOnClose = new System.Collections.Generic.List<Action>();
            finalOnClose.Add(() =>
            {
                isInterstitialOpened = false;
                EVENT("AdServer_OnInterstitialClosed");
                if (onClose != null) onClose();
            });
            // Example, type 3 in One mode: the list becomes [final, X, Y], with X and Y the two
            // networks in random order. The first call opens Y; a callback with false then opens
            // X, whose callback either way runs final; a callback with true from Y runs final at
            // once.
            Action<bool> FinalOnCloseIterator = (b) =>
            {
                if (showType == AdServerShowType.Queue || !b) // открытие следующего интерстишиала (последним - конечный обработчик)
                {
                    if (finalOnClose.Count > 0)
                    {
                        var tempAct = finalOnClose[finalOnClose.Count - 1];
                        finalOnClose.RemoveAt(finalOnClose.Count - 1);
                        tempAct();
                    }
                }
                else if (finalOnClose.Count > 0)
                {
                    var tempAct = finalOnClose[0];
                    finalOnClose.Clear(); // запускаем только конечный обработчик, остальные очищаем
                    tempAct();
                }
            };
            #region Create list interstitials
            // Checked after the handlers are built but before anything opens; with no connectivity
            // onClose is called directly, so AdServer_OnInterstitialClosed is not sent.
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                isInterstitialOpened = false;
                LogWarning_E("Internet not reachable. Interstitial canceled");
                if (onClose != null) onClose();
                return false;
            }
            var tempRefTypes = new System.Collections.Generic.List<AdServerInterstitialType>();
            var tempRefTypes2 = new System.Collections.Generic.List<AdServerInterstitialType>();
            // Collects every enum member whose bit is set in the type; with no known bit both
            // lists stay empty, the first iterator call below runs the final handler immediately,
            // and the method returns false.
            var allTypesVars = Enum.GetValues(typeof(AdServerInterstitialType));
            for (int i = 0; i < allTypesVars.Length; i++)
            {
                AdServerInterstitialType curType = (AdServerInterstitialType)allTypesVars.GetValue(i);
                if ((interstitialType & curType) == curType) // add to list type of interstitials
                {
                    tempRefTypes.Add(curType);
                    tempRefTypes2.Add(curType);
                }
            }
            // One mode draws the remaining flagged types at random, so each try order is a random
            // permutation.
            if (showType == AdServerShowType.One)
            {
                while (tempRefTypes2.Count > 0)
                {
                    int randomInex = UnityEngine.Random.Range(0, tempRefTypes2.Count);
                    switch (tempRefTypes2[randomInex])
                    {
                        case AdServerInterstitialType.Chartboost:
                            finalOnClose.Add(() => 
                            { 
                                isInterstitialOpened = true; 
                                AdBuddizChartboostInterstitialDummy.ChartBoostHelper.OpenInterstitial(FinalOnCloseIterator); 
                            });
                            break;
                        case AdServerInterstitialType.AdBuddiz:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AdBuddizChartboostInterstitialDummy.AdBuddizHelper.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                        case AdServerInterstitialType.AppSponsor:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AppSponsorDummy.AppSponsorPlugin.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                        case AdServerInterstitialType.AdMob:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AdMobDummy.AdMobPlugin.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                    }
                    tempRefTypes2.RemoveAt(randomInex);
                }
            }
            else
            {
                // Queue mode pushes in reverse enum order so that popping from the end opens them
                // in declaration order, 0x1 first and 0x8 last.
                for (int i = tempRefTypes.Count - 1; i > -1; i--)
                {
                    switch (tempRefTypes[i])
                    {
                        case AdServerInterstitialType.Chartboost:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AdBuddizChartboostInterstitialDummy.ChartBoostHelper.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                        case AdServerInterstitialType.AdBuddiz:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AdBuddizChartboostInterstitialDummy.AdBuddizHelper.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                        case AdServerInterstitialType.AppSponsor:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AppSponsorDummy.AppSponsorPlugin.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                        case AdServerInterstitialType.AdMob:
                            finalOnClose.Add(() =>
                            {
                                isInterstitialOpened = true;
                                AdMobDummy.AdMobPlugin.OpenInterstitial(FinalOnCloseIterator);
                            });
                            break;
                    }
                }
            }
            // Starts the chain: false makes the iterator pop the last pushed action, which opens
            // the first network, or runs the final handler when none were pushed.
            FinalOnCloseIterator(false);
            #endregion
            if (tempRefTypes.Count > 0)
            {
                EVENT("AdServer_OnInterstitialOpen");
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Opens exactly one network, chosen by weight from the entry's info, and calls onClose
        /// from that network's callback whatever bool it receives. Unlike ShowInterstitialWithProps
        /// it sets isInterstitialOpened itself before opening and returns nothing; the already-open
        /// check returns without calling onClose.
        /// </summary>
        private static void ShowIntervalInterstitialWithProps(AdServerProperty prop, System.Action onClose)
        {
            if (isInterstitialOpened || isMoreAppsOpened)
            {
                LogWarning_E("Intertitial already opened. New interstitial canceled");
                return;
            }

            #region Internet check
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                isInterstitialOpened = false;
                LogWarning_E("Internet not reachable. Interstitial canceled");
                if (onClose != null) onClose();
                return;
            }
            #endregion

            #region Build variables
            // Weighted draw: with weights 0x1=10, 0x2=30, 0x4=0 and 0x8=60 the sum is 100;
            // Random.value 0.25 gives 25, which is not below 10, so 15 remains, which is within 30
            // and picks the 0x2 network. If every weight is 0 the draw is 0, and the second test
            // (0 <= 0) picks that same network.
            var summaryChance = prop.scrAd_Interval_Chance(AdServerInterstitialType.AdBuddiz) 
                + prop.scrAd_Interval_Chance(AdServerInterstitialType.Chartboost)
                + prop.scrAd_Interval_Chance(AdServerInterstitialType.AppSponsor)
                + prop.scrAd_Interval_Chance(AdServerInterstitialType.AdMob);
            var randomValue = UnityEngine.Random.value * summaryChance;
            #endregion

            #region Create finalAction to close
            Action<bool> FinalOnClose = (b) =>
            {
                isInterstitialOpened = false;
                EVENT("AdServer_OnIntervalInterstitialClose");
                if (onClose != null) onClose();
            };
            #endregion
            isInterstitialOpened = true;
            EVENT("AdServer_OnIntervalInterstitialOpen");
            #region Show interstitial
            // The first test is strict while the later ones use <=, so a draw exactly equal to the
            // first weight goes to the second network, while a draw on a later boundary stays with
            // the earlier network.
            if (randomValue < prop.scrAd_Interval_Chance(AdServerInterstitialType.Chartboost))
                AdBuddizChartboostInterstitialDummy.ChartBoostHelper.OpenInterstitial(FinalOnClose);
            else
            {
                randomValue -= prop.scrAd_Interval_Chance(AdServerInterstitialType.Chartboost);
                if (randomValue <= prop.scrAd_Interval_Chance(AdServerInterstitialType.AdBuddiz))
                    AdBuddizChartboostInterstitialDummy.AdBuddizHelper.OpenInterstitial(FinalOnClose);
                else
                {
                    randomValue -= prop.scrAd_Interval_Chance(AdServerInterstitialType.AdBuddiz);
                    if(randomValue <= prop.scrAd_Interval_Chance(AdServerInterstitialType.AppSponsor))
                        AppSponsorDummy.AppSponsorPlugin.OpenInterstitial(FinalOnClose);
                    else
                    {
                        randomValue -= prop.scrAd_Interval_Chance(AdServerInterstitialType.AppSponsor);
                        if(randomValue <= prop.scrAd_Interval_Chance(AdServerInterstitialType.AdMob))
                            AdMobDummy.AdMobPlugin.OpenInterstitial(FinalOnClose);
                        else
                        {
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the count before incrementing, so the first call for a code returns 0; counts
        /// last for the whole process and Init does not reset them.
        /// </summary>
        static int IncShowNumForInterstitial(string interstitialCode)
        {
            if (!InterstitialShowNums.ContainsKey(interstitialCode))
                InterstitialShowNums.Add(interstitialCode, 0);
            int currentNum = InterstitialShowNums[interstitialCode];
            InterstitialShowNums[interstitialCode] = currentNum + 1;
            return currentNum;
        }

        /// <summary>
        /// Метод определяет отображать ли интерстишиал после закрытия приложения.
        /// Внутри доступна рекламная сеть Chartboost
        /// </summary>
        /// <returns>true - приложении может закрыться, false - интерстишиал запущен, приложении закрыться не может</returns>
		public static bool OnCloseInterstitial()
		{
            // Returns true (the app may close) when not inited, when offline, or when the end
            // entry is missing or disabled, and false while an interstitial is open. Otherwise,
            // the first time CanCloseMoreApps returns false, it opens the more-apps screen and
            // returns false; after that it returns true for the rest of the run. Only the end
            // entry's enabled flag is read, not its type or info.
            if (isInited)
            {
                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                    return true;
                #region System close interstitial
                var closeProps = FindScreenAdProperties(SYSTEM_NAME_CLOSE_INTERSTITIAL);
                if (!closeProps.HasValue || !closeProps.Value.isEnabled)
                    return true;
                #endregion
                if (isInterstitialOpened)
                    return false;
                if (!AdBuddizChartboostInterstitialDummy.ChartBoostHelper.CanCloseMoreApps() && !onCloseInterstitialOpened) // если Chartboost вернул что нельзя закрывать и еще не показывали рекламу на данной сессии
                {
                    isMoreAppsOpened = true;
                    AdBuddizChartboostInterstitialDummy.ChartBoostHelper.OpenMoreApps(() => isMoreAppsOpened = false);
                    onCloseInterstitialOpened = true;
                    return false;
                }
            }
			return true;
		}
        #endregion

        #region Intertitials
        static void ShowStartupInterstitial()
        {
            if (startupInterstitialAlreadyOpened)
                return;
            // Only starts the coroutine; the once-only flag is set inside it after the delay, not
            // here.
            customManager.StartCoroutine(ShowStartupInterstitialCoroutine());
        }

        /// <summary>
        /// Waits scrAd_StartDelay seconds, then rechecks the flag because UpdatePlugin or the
        /// startup timeout may have started several of these coroutines. It sets the flag before
        /// showing, so a refused show (offline, another ad open) is never retried. A missing or
        /// disabled start entry exits without setting the flag.
        /// </summary>
        static IEnumerator ShowStartupInterstitialCoroutine()
        {
            #region Check properties
            var StatupAdProp = FindScreenAdProperties(SYSTEM_NAME_START_INTERSTITIAL);
            bool enabled = StatupAdProp.HasValue && StatupAdProp.Value.isEnabled;
            if (!enabled)
                yield break;
            var prop = StatupAdProp.Value;
            #endregion

            yield return new WaitForSeconds(prop.scrAd_StartDelay);

            if (startupInterstitialAlreadyOpened)
                yield break;
            startupInterstitialAlreadyOpened = true;

            #region Show
            ShowInterstitialWithProps(prop, () =>
            {
                EVENT("AdServer_OnStartupInterstitialClosed");
            });
            #endregion
        }

        /// <summary>
        /// Read by the time and tap updaters respectively; when false, the matching updater returns
        /// before touching its counter.
        /// </summary>
        public static bool EnableShowTimePeriodicInterstitial { get; set; }
        public static bool EnableShowTapPeriodicInterstitial { get; set; }
        /// <summary>
        /// Включает или отключает интерстишиалы по тапам и по времени
        /// </summary>
        public static bool EnableShowPeriodicInterstitial
        {
            // Write-only switch that sets both periodic flags at once; Init sets it to true.
            set
            {
                EnableShowTapPeriodicInterstitial = value;
                EnableShowTimePeriodicInterstitial = value;
            }
        }
        #endregion

        #region Helpers
        #region AdServerCustomManager
        /// <summary>
        /// Creates the host through PluginsManager on first use and names it AdServerCM; a later
        /// call only logs a warning and keeps the existing host.
        /// </summary>
        static void CreateCustomManager()
        {
            if (customManager == null)
            {
                customManager = PluginsManager.Instance.AddCustomManager<AdServerCustomManager>();
                customManager.name = "AdServerCM";
            }
            else
                LogWarning("Duplicate creating custom manager for AdServer. Check that.");
        }
        #endregion

        #region Requests
        /// <summary>
        /// Factory method for generate request to service API
        /// </summary>
        /// <param name="dev">true - load dev info; false - load app info</param>
        internal static string GetAPIURLForApplication(string address, int appCode, bool dev)
        {
            // Produces {address}/service.php?m=1&app={appCode}&dev=0, or dev=1 when dev is true;
            // address is inserted as given before "/service.php".
            return string.Format("{0}/service.php?m={1}&app={2}&dev={3}", 
                address, API_METHOD_GET_ALL_INFO, appCode, dev ? "1":"0");
        }

        internal static string GetAdminURLForApplication(string address, int appcode)
        {
            // Admin page URL of the form {address}/admin/?page=appmanager&app={appcode}.
            return string.Format("{0}/admin/?page=appmanager&app={1}", address, appcode);
        }

        /// <summary>
        /// The editor's synchronous load: the server's reply for the app, or null when it fails the
        /// tag check or does not come.
        /// </summary>
        static string LoadCheckedPropertiesFromServer(string address, int appCode)
        {
            // Always requests the non-dev configuration and spins on isDone until the request
            // completes, so the calling thread is blocked for the whole download.
            string url = GetAPIURLForApplication(address, appCode, false);
            WWW www = new WWW(url);
            while (!www.isDone) { }
            if (!string.IsNullOrEmpty(www.error))
            {
                LogError("Error receive data: " + www.error);
                return null;
            }
            return ParseReceivedPropertiesWithoutErrors(www.text, url) ? www.text : null;
        }

        /// <summary>
        /// A reply is valid when it has no "error" key and all of app, banner_ads and screen_ads
        /// are present. An error reply logs the server's message; any other rejection logs an
        /// unsupported-format error.
        /// </summary>
        static bool ParseReceivedPropertiesWithoutErrors(string receive, string url)
        {
            Hashtable json = receive.hashtableFromJson();
            if(json.ContainsKey(RECEIVE_TAG_ERROR)
                || !json.ContainsKey(RECEIVE_TAG_APP)
                || !json.ContainsKey(RECEIVE_TAG_BANNER_ADS)
                || !json.ContainsKey(RECEIVE_TAG_SCREEN_ADS))
            {
                if (json.ContainsKey(RECEIVE_TAG_ERROR))
                    LogError("Error recieve data: " + json[RECEIVE_TAG_ERROR]);
                else
                {
                    LogError("Error receive data: unsupported format");
                    LogError_E("Recieve from - " + url);
                    LogError_E("Received format\n"+receive);
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Sends eventName through Unity's SendMessage on the host's GameObject, so any component
        /// there with a method of that name receives it; DontRequireReceiver keeps a missing
        /// receiver from logging an error. Does nothing before the host exists.
        /// </summary>
        static void EVENT(string eventName)
        {
            if (customManager != null)
                customManager.SendMessage(eventName, SendMessageOptions.DontRequireReceiver);
        }
        #endregion

        #region Finder
        /// <summary>
        /// Linear search by name that returns a copy of the first match, so later duplicates are
        /// never seen; null when nothing is parsed yet or no name matches.
        /// </summary>
        public static AdServerProperty? FindScreenAdProperties(string adName)
        {
            if (ScreenAdsProperties == null)
                return null;
            for (int i = 0; i < ScreenAdsProperties.Length; i++)
            {
                if (ScreenAdsProperties[i].scrAd_Custom_name.Equals(adName))
                {
                    return ScreenAdsProperties[i];
                }
            }
            LogWarning_E("Properties for screenAd '" + adName + "' not founded");
            return null;
        }

        /// <summary>
        /// Banner counterpart of FindScreenAdProperties, matching on ban_Custom_name.
        /// </summary>
        public static AdServerProperty? FindBannerAdProperties(string adName)
        {
            if (BannersProperties == null)
                return null;
            for (int i = 0; i < BannersProperties.Length; i++)
            {
                if (BannersProperties[i].ban_Custom_name.Equals(adName))
                {
                    return BannersProperties[i];
                }
            }
            LogWarning_E("Properties for bannerAd '" + adName + "' not founded");
            return null;
        }

        #region Temp
        /// <summary>
        /// Replaces the shared configuration with empty arrays and a default AdServerProperty whose
        /// getters all return their defaults; arrays handed out earlier keep their contents.
        /// Interval state set by ParseProperties is left unchanged.
        /// </summary>
        static void ClearTemp()
        {
            ScreenAdsProperties = new AdServerProperty[] { };
            BannersProperties = new AdServerProperty[] { };
            AppProperties = new AdServerProperty();
        }
        #endregion
        #endregion

        #region LocalData
        internal static void GeneratePackedFile(string address, int appCode)
        {
            // Editor step that stores the validated server reply as DefaultProps.bytes under
            // Assets/Resources/AdServer, where LoadPropertesFromLocal later finds it through
            // Resources.Load as a TextAsset when no cache file exists.
            string content = LoadCheckedPropertiesFromServer(address, appCode);
            if (content == null)
                return;
            if (!Directory.Exists(PACKED_FILE_DIRECTORY)) Directory.CreateDirectory(PACKED_FILE_DIRECTORY);
            File.WriteAllText(PACKED_FILE_PATH, content);
            LogInfo("Packed file generated: " + PACKED_FILE_PATH);
        }
        #endregion

        #region Properties and default data
        /// <summary>
        /// Three forms of one location: the asset file written by GeneratePackedFile, the
        /// extension-less path Resources.Load expects relative to a Resources folder, and the
        /// folder to create.
        /// </summary>
        internal const string PACKED_FILE_PATH = "Assets/Resources/AdServer/DefaultProps.bytes";
        internal const string PACKED_FILE_RESOURCE = "AdServer/DefaultProps";
        internal const string PACKED_FILE_DIRECTORY = "Assets/Resources/AdServer/";

        /// <summary>
        /// Startup sequence on the host: local load, then isInited, then a wait for connectivity
        /// that sends the loaded-parameters event once if offline, then the server load, then the
        /// event if still unsent, then DataLoadedFromServer. Each yield return on StartCoroutine
        /// waits for that nested coroutine to finish.
        /// </summary>
        static IEnumerator LoadProperties()
        {
            LogInfo_E("Load local properties");
            yield return customManager.StartCoroutine(LoadPropertesFromLocal());
            isInited = true;

            LogInfo_E("Wait internet connection");
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (!ActualPropertiesLoadedEvented)
                {
                    ActualPropertiesLoadedEvented = true;
                    EVENT("AdServer_OnLoadActualParameters");
                }
                yield return null;
            }

            LogInfo_E("Load properties from server");
            yield return customManager.StartCoroutine(LoadPropertiesFromServer());

            LogInfo_E("AdServer complete load properties");
            if (!ActualPropertiesLoadedEvented)
            {
                ActualPropertiesLoadedEvented = true;
                EVENT("AdServer_OnLoadActualParameters");
            }
            DataLoadedFromServer = true;
        }

        /// <summary>
        /// While waiting for the reply, and only once PluginIsWorked is true, counts down four
        /// seconds of frame time; on expiry it sends the loaded event and shows the startup
        /// interstitial from the properties already loaded. An accepted reply is written to the
        /// cache and parsed again through LoadPropertesFromLocal; a rejected or failed one leaves
        /// the current properties in place.
        /// </summary>
        static IEnumerator LoadPropertiesFromServer()
        {
            string url = GetAPIURLForApplication(ServerAddress, ApplicationCode, DevMode);
            var TimeoutForStatupInterstitial = TIMEOUT_FOR_STATUP_INTERSTITIAL;
            WWW www = new WWW(url);
            while (!www.isDone)
            {
                if (PluginIsWorked && TimeoutForStatupInterstitial>0f)
                {
                    TimeoutForStatupInterstitial -= Time.deltaTime;
                    if (TimeoutForStatupInterstitial <= 0f)
                    {
                        if (!ActualPropertiesLoadedEvented)
                        {
                            ActualPropertiesLoadedEvented = true;
                            EVENT("AdServer_OnLoadActualParameters");
                        }
                        TimeoutForStatupInterstitial = 0f;
                        ShowStartupInterstitial();
                    }
                }
                yield return null;
            }
            // A transport error and an empty body both fall to the log branch; a reply tagged
            // "error" is instead rejected inside the parse check.
            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                if (ParseReceivedPropertiesWithoutErrors(www.text, url))
                {
                    // Saving before parsing means the next run starts from this reply even if it
                    // is offline.
                    File.WriteAllText(localFile, www.text);
                    yield return customManager.StartCoroutine(LoadPropertesFromLocal());
                }
                else
                {
                    yield break;
                }
            }
            else
            {
                Debug.LogError("Error receive data: " + www.error);
            }
        }

        /// <summary>
        /// Seeds the cache from the packed resource when no cache exists, then reads the cache
        /// through WWW with a file URL and parses it. With neither cache nor resource it logs and
        /// returns without parsing anything.
        /// </summary>
        static IEnumerator LoadPropertesFromLocal()
        {
            if (!File.Exists(localFile))
            {
                var packedFile = Resources.Load<TextAsset>(PACKED_FILE_RESOURCE);
                if (packedFile == null)
                {
                    LogError("Can't find packed file with default server settings. Generate packed file in editor.");
                    yield break;
                }
                // Copies the packed text into the cache file, so from here on only the cache is
                // read.
                File.WriteAllText(localFile, packedFile.text);
            }

            WWW www = new WWW("file://" + (Application.platform == RuntimePlatform.WindowsEditor ? "/" : string.Empty) + localFile);
            while (!www.isDone)
            {
                yield return null;
            }
            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                ParseProperties(www.text);
            }
            else
            {
                Debug.LogError("Error load local data. " + www.error);
            }
        }

        /// <summary>
        /// Replaces the shared configuration from a JSON string. A missing app object gives a
        /// default AdServerProperty, but a missing screen_ads or banner_ads leaves jsonArr null and
        /// Count throws; server replies pass the tag check before reaching here. Afterwards it
        /// re-resolves the interval and tap entries and zeroes their counters, so every reload
        /// restarts both counts.
        /// </summary>
        static void ParseProperties(string content)
        {
            Hashtable json = content.hashtableFromJson();
            #region Application
            AppProperties = new AdServerProperty((Hashtable)json[RECEIVE_TAG_APP]);
            #endregion
            #region ScreenAds
            ArrayList jsonArr = (ArrayList)json[RECEIVE_TAG_SCREEN_ADS];
            ScreenAdsProperties = new AdServerProperty[jsonArr.Count];
            for (int i = 0; i < jsonArr.Count; i++)
            {
                ScreenAdsProperties[i] = new AdServerProperty((Hashtable)jsonArr[i]);
            }
            #endregion
            #region BannerAds
            jsonArr = (ArrayList)json[RECEIVE_TAG_BANNER_ADS];
            BannersProperties = new AdServerProperty[jsonArr.Count];
            for (int i = 0; i < jsonArr.Count; i++)
            {
                BannersProperties[i] = new AdServerProperty((Hashtable)jsonArr[i]);
            }
            #endregion
            #region Add non-api interstitial
            #region Add Time interval interstitial
            // Presence of the entry sets _enabled; the entry's own enable value is checked at each
            // update, so a present but disabled entry just keeps the timer at zero. When the entry
            // is absent, the previously stored props stay but are ignored.
            var timeIntervalInterstitial = FindScreenAdProperties(SYSTEM_NAME_TIME_INTERVAL_INTERSTITIAL);
            if (timeIntervalInterstitial.HasValue)
            {
                timeIntervalInterstitial_enabled = true;
                timeIntervalInterstitial_props = timeIntervalInterstitial.Value;
                timeIntervalInterstitial_timer = 0f;
            }
            else
            {
                timeIntervalInterstitial_enabled = false;
                timeIntervalInterstitial_timer = 0f;
            }
            #endregion
            #region Add Tap interval interstitial
            var tapIntervalInterstitial = FindScreenAdProperties(SYSTEM_NAME_TAP_INTERVAL_INTERSTITIAL);
            if (tapIntervalInterstitial.HasValue)
            {
                tapIntervalInterstitial_enabled = true;
                tapIntervalInterstitial_props = tapIntervalInterstitial.Value;
                tapIntervalInterstitial_taps = 0;
            }
            else
            {
                tapIntervalInterstitial_enabled = false;
                tapIntervalInterstitial_taps = 0;
            }
            #endregion
            #endregion
        }
        #endregion

        #region Send Properties
        #region DirectPost
        /// <summary>
        /// Editor registration flow: a blocking fetch and parse supply the current entries, getProp
        /// decides between update and add, and getJson's body is POSTed to service.php (WWW with a
        /// byte body) with the chosen method code. The call spins until done, ClearTemp resets the
        /// shared fields, and a transport or server error is logged. Unlike the fetch URL, this one
        /// carries no dev parameter.
        /// </summary>
        static void RegistarteOnServer(string address, int appcode, Func<AdServerProperty?> getProp, Func<string> getJson, Func<bool, int> getActionCode)
        {
            string content = LoadCheckedPropertiesFromServer(address, appcode);
            if (content == null)
                return;
            ParseProperties(content);
            // getProp runs first: getJson reads the entry that it found.
            bool isUpdate = getProp().HasValue;
            string url = string.Format("{0}/service.php?m={1}&app={2}", address, getActionCode(isUpdate), appcode);
            WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(getJson()));
            while (!www.isDone) { }
            ClearTemp();
            Hashtable reply = www.text.hashtableFromJson();
            if (!string.IsNullOrEmpty(www.error))
                LogError("Error send data: " + www.error);
            else if (reply.ContainsKey(RECEIVE_TAG_ERROR))
                LogError("Error send data: " + reply[RECEIVE_TAG_ERROR]);
        }

        /// <summary>
        /// Registers a screen ad by name, saving (2) over an existing entry or adding (3) a new
        /// one. The JSON sends type 3, which flags both the 0x1 and 0x2 networks, sets enable, and
        /// sends info as the string "0"; since that is not an object, the nested getters for such
        /// an entry return their defaults.
        /// </summary>
        internal static void RegistareInterstitialOnServer(string InterstitialCode, string address, int appcode)
		{
            AdServerProperty? interstitialProperty = null;
            RegistarteOnServer(address, appcode,
                () => { return (interstitialProperty = FindScreenAdProperties(InterstitialCode)); },
                () => 
                {
                    return "{" 
                        + (interstitialProperty.HasValue ? "\"id\":" + interstitialProperty.Value.ID.ToString() + "," : string.Empty)
                        + "\"app\":" + appcode + ",\"name\":\"" + InterstitialCode + "\",\"type\":3,\"enable\":1,\"info\":\"0\",\"dev_type\":3,\"dev_enable\":1,\"dev_info\":\"0\"}"; 
                },
                (isUpdate)=> { return isUpdate ? ADMIN_API_METHOD_SAVE_SCREEN_AD : ADMIN_API_METHOD_ADD_SCREEN_AD; });
		}
        #endregion
        #endregion

        #region Logs
        static void LogInfo(string text)
        {
			// Writes through Debug.Log with the [AdServer] prefix from LOG_FORMAT.
			Debug.Log(string.Format(LOG_FORMAT, text));
        }

        static void LogInfo_E(string text)
        {
        }

        static void LogError(string error)
        {
			// Errors and warnings go through Debug.LogError and Debug.LogWarning, with the
			// severity word inserted by LOG_EW_FORMAT.
			Debug.LogError(string.Format(LOG_EW_FORMAT, "ERROR", error));
        }

        static void LogError_E(string error)
        {
        }

        static void LogWarning(string error)
        {
			Debug.LogWarning(string.Format(LOG_EW_FORMAT, "WARNING", error));
        }

        static void LogWarning_E(string error)
        {
        }
        #endregion
        #endregion
    }
}
