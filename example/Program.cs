// The example host: plays the engine's and the scene's part. It builds the scene, runs one frame,
// then reads one command a line from standard input (see README.md); frames are 0.05 s.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Velvovex;

// Length of every simulated frame in seconds; wait turns its seconds into frames of this size, and
// it reaches PluginsManager as Time.deltaTime.
const float FRAME = 0.05f;
// Both arguments are needed: the server address is kept as text, and the application code goes
// through int.Parse further down.
if (args.Length < 2)
{
    Console.WriteLine("usage: example <server address> <application code>");
    return 1;
}

var zombieObject = new GameObject("Zombie");
zombieObject.AddComponent<Animation>();
var zombie = zombieObject.AddComponent<Zombie>();
// The zombie's Update reads animator every frame, so it is assigned here, before the first Frame
// call.
zombie.animator = zombieObject.AddComponent<Animator>();
zombie.model = new GameObject("Model");
zombie.model.AddComponent<Animation>();
zombie.Tools = new[] { new GameObject("Coin") };

var music = new GameObject("Music");
music.AddComponent<AudioSource>();
music.AddComponent<MusicController>().effects = new[] { new AudioClip("flagDance") };

// AddComponent runs Awake at once but Start only in the first frame, and Start hands ServerAddress
// and ApplicationCode to AdServer.Init, so both fields are set before Frame(false).
var plugins = new GameObject("PluginsManager").AddComponent<PluginsManager>();
plugins.ServerAddress = args[0];
plugins.ApplicationCode = int.Parse(args[1]);

BasicState shownState = null;
void ShowZombieState()
{
    // Compares object references: SetState builds a new state object on every call, so setting the
    // same id again still prints a line.
    if (zombie.state == shownState) return;
    shownState = zombie.state;
    Console.WriteLine("Zombie: state " + shownState.GetType().Name);
}
void Frame(bool tap)
{
    // A tap makes Input.GetMouseButtonDown(0) true for this one frame, which PluginsManager counts
    // as one tap.
    Application.RunFrame(FRAME, tap);
    ShowZombieState();
}

Frame(false);
string line;
while ((line = Console.ReadLine()) != null)
{
    // At most two parts, the command and the rest of the line with its spaces, so "show a b" gives
    // the command show and the argument "a b".
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string arg = words.Length > 1 ? words[1] : string.Empty;
    switch (words[0])
    {
        case "wait":
            // Runs frames while more than half a frame remains, which absorbs float rounding: 0.2
            // runs four frames, 0.03 runs one and 0.02 runs none.
            for (float t = float.Parse(arg, CultureInfo.InvariantCulture); t > FRAME / 2; t -= FRAME) Frame(false);
            break;
        case "tap": Frame(true); break;
        // Ids 1 to 11 pick their state classes; any other integer gives the idle BasicState.
        case "state": zombie.SetState(int.Parse(arg)); break;
        case "action": zombie.DoAction(arg); break;
        case "animator": zombie.animator.Play(arg); break;
        case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
        case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
        case "enable": AdServer.EnablePluginWork(); break;
        case "show":
            // The callback can run inside ShowInterstitial, so the closed line may be printed
            // before the show line that reports the result.
            Console.WriteLine("show " + arg + ": " + AdServer.ShowInterstitial(arg, () => Console.WriteLine("closed " + arg)));
            break;
        case "back": Console.WriteLine("back: may close " + AdServer.OnCloseInterstitial()); break;
        case "hotlink": AdServer.ExecuteHotLink(); break;
        case "app":
            var app = AdServer.GetApplicationProperties();
            Console.WriteLine("app " + app.AppCode + " '" + app.AppName + "' group " + app.AppGroup + " hotlink " + app.AppAndroidHotLink);
            break;
        case "screen":
            var screen = AdServer.FindScreenAdProperties(arg);
            Console.WriteLine(!screen.HasValue ? "screen " + arg + " not found" : "screen " + arg + " id " + screen.Value.ID
                + " enabled " + screen.Value.isEnabled + " type " + screen.Value.scrAd_InterstitialType
                + " showtype " + screen.Value.scrAd_StartShowType + " custom " + screen.Value.scrAd_isCustom);
            break;
        case "banner":
            var banner = AdServer.FindBannerAdProperties(arg);
            Console.WriteLine(!banner.HasValue ? "banner " + arg + " not found" : "banner " + arg + " id " + banner.Value.ID
                + " enabled " + banner.Value.isEnabled + " pivot " + banner.Value.ban_Pivot
                + " offset " + banner.Value.ban_Xoffset + "," + banner.Value.ban_Yoffset);
            break;
        case "generate": AdServer.GeneratePackedFile(plugins.ServerAddress, plugins.ApplicationCode); break;
        case "actual":
            AdServer.GetActualParameters(plugins.ServerAddress, plugins.ApplicationCode, out var actualApp, out var screenAds, out var bannerAds);
            Console.WriteLine(!actualApp.HasValue ? "actual: none" : "actual app '" + actualApp.Value.AppName
                + "' screen ads" + string.Concat(screenAds.Select(ad => " " + ad.scrAd_Custom_name + "#" + ad.ID))
                + " banner ads" + string.Concat(bannerAds.Select(ad => " " + ad.ban_Custom_name + "#" + ad.ID)));
            break;
        case "register-interstitial": AdServer.RegistareInterstitialOnServer(arg, plugins.ServerAddress, plugins.ApplicationCode); break;
        case "register-banner": AdServer.RegistareBannerOnServer(arg, plugins.ServerAddress, plugins.ApplicationCode); break;
        default: Console.WriteLine("unknown command " + words[0]); break;
    }
    // Commands such as state and action change the state without running a frame, so the state
    // line is checked after every command too.
    ShowZombieState();
}
// Reached when standard input ends; it calls OnApplicationQuit on each behaviour, which makes
// PluginsManager stop AdServer.
Application.Quit();
return 0;
