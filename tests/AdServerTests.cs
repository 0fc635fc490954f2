/*
 * Runs each AdServer job end to end against AdConfigServer. xUnit builds a new instance per test,
 * so each test takes a data folder and a working folder from Example.NewFolder. Each test also
 * gets a copy of 7.json served on a loopback port. Run passes the working folder, the address, app
 * code 7 and the commands to Example.Run. The tests check the output it returns and the files left
 * behind, which are the cache and the edited data file. Dispose stops the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// AdServer's jobs, each run from the example against the server stand-in, started here on a free
/// port with a copy of the sample data (app 7).
/// </summary>
public class AdServerTests : IDisposable
{
    readonly string data = Example.NewFolder();
    readonly string folder = Example.NewFolder();
    readonly string address;
    readonly HttpListener server;

    public AdServerTests()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "7.json"), DataFile);
        // Binding port 0 lets the system pick a free port; the socket is released at once so
        // AdConfigServer can listen on it.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        address = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        server = AdConfigServer.Start(address + "/", data);
    }

    public void Dispose()
    {
        server.Stop();
    }

    string DataFile
    {
        get { return Path.Combine(data, "7.json"); }
    }

    string Cache
    {
        // The cache for app 7 is expected in a persistent folder inside the working folder, at
        // 7d/_p.
        get { return Path.Combine(folder, "persistent", "7d", "_p"); }
    }

    string Run(params string[] commands)
    {
        return Example.Run(folder, address, 7, commands);
    }

    void AddScreenAd(string json)
    {
        // Inserts the given ads at the head of screen_ads by text replacement. It depends on the
        // data file spelling "screen_ads": [ exactly, and the trailing comma needs at least one ad
        // already in the list.
        File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("\"screen_ads\": [", "\"screen_ads\": [" + json + ","));
    }

    [Fact]
    public void LoadCachesTheServerReplyThenReadsTheCacheOffline()
    {
        // In the first run no packed default file exists, so the plugin loads from the server
        // once, and its cache must equal the served file.
        var online = Run("wait 0.2", "app");
        Assert.Contains("Can't find packed file", online);
        Assert.Equal(1, Example.Count(online, "AdServer_OnLoadActualParameters"));
        Assert.Contains("app 7 'Zombie' group 1", online);
        Assert.Equal(File.ReadAllText(DataFile), File.ReadAllText(Cache));

        // With the server stopped and reachability off, the second run can only read the cache
        // written above.
        server.Stop();
        var offline = Run("offline", "wait 0.5", "app");
        Assert.Equal(1, Example.Count(offline, "AdServer_OnLoadActualParameters"));
        Assert.Contains("app 7 'Zombie' group 1", offline);
        Assert.DoesNotContain("Error", offline);
    }

    [Fact]
    public void RefusedRepliesMakeOrChangeNoCache()
    {
        // App code 8 has no data file, so the server answers with an error and no 8d cache may
        // appear.
        var unknown = Example.Run(folder, address, 8, "wait 0.2", "app");
        Assert.Contains("[AdServer] ERROR: Error recieve data: unknown application 8", unknown);
        Assert.False(File.Exists(Path.Combine(folder, "persistent", "8d", "_p")));

        Run("wait 0.2");
        var cached = File.ReadAllText(Cache);
        // Replaces the served data with a reply the plugin rejects; the earlier cache must stay
        // unchanged and still yield the Zombie app.
        File.WriteAllText(DataFile, "{\"app\":{\"name\":\"Other\"},\"screen_ads\":[]}");
        var unsupported = Run("wait 0.2", "app");
        Assert.Contains("Error receive data: unsupported format", unsupported);
        Assert.Contains("app 7 'Zombie'", unsupported);
        Assert.Equal(cached, File.ReadAllText(Cache));
    }

    [Fact]
    public void StartupInterstitialShowsOnceAfterEnableAndItsDelay()
    {
        var output = Run("wait 2", "app", "enable", "wait 0.5", "app", "wait 2");
        // The startup interstitial shows only after enable and the following half second, then
        // never again in the next two seconds.
        Example.InOrder(output, "app 7", "app 7", "AdBuddiz: interstitial shown", "AdServer_OnStartupInterstitialClosed");
        Assert.Equal(1, Example.Count(output, "interstitial shown"));
    }

    [Fact]
    public void CustomInterstitialShowsEveryPeriodInItsNetworksOrder()
    {
        AddScreenAd("{\"id\":6,\"name\":\"off\",\"type\":1,\"enable\":0},{\"id\":7,\"name\":\"one\",\"type\":12,\"enable\":1}");
        var output = Run("wait 0.2", "show bonus", "show bonus", "show bonus", "show bonus", "show start", "show off", "show one");
        // The bonus ad shows on the first and fourth calls and refuses the two between. start and
        // the disabled off ad return False. Each closed line precedes the True it belongs to,
        // since the networks here close at once.
        Example.InOrder(output, "Chartboost: interstitial shown", "AdBuddiz: interstitial shown", "AppSponsor: interstitial shown",
            "AdMob: interstitial shown", "AdServer_OnInterstitialClosed", "closed bonus", "show bonus: True",
            "show bonus: False", "show bonus: False", "closed bonus", "show bonus: True",
            "show start: False", "show off: False", "closed one", "show one: True");
        Assert.Equal(2, Example.Count(output, "Chartboost: interstitial shown"));
        // One mode: one of the two networks, and the first success closes.
        Assert.Equal(5, Example.Count(output, "AppSponsor: interstitial shown") + Example.Count(output, "AdMob: interstitial shown"));
    }

    [Fact]
    public void TimeIntervalInterstitialShowsEveryInterval()
    {
        var output = Run("wait 0.2", "enable", "wait 9.5", "app", "wait 1", "app", "wait 10", "app");
        // The first interval show falls between the app lines after 9.5 s and 1 s more, and the
        // second within the next 10 s: two in all.
        Example.InOrder(output, "app 7", "AdServer_OnIntervalInterstitialOpen", "AppSponsor: interstitial shown",
            "AdServer_OnIntervalInterstitialClose", "app 7", "AppSponsor: interstitial shown", "app 7");
        Assert.Equal(2, Example.Count(output, "AppSponsor: interstitial shown"));
    }

    [Fact]
    public void TapIntervalInterstitialShowsOnTheSixteenthTap()
    {
        var taps = new string[15];
        Array.Fill(taps, "tap");
        var output = Run(["wait 0.2", "enable", "wait 1.5", "app", .. taps, "app", "tap", "app"]);
        // Fifteen taps bring no show before the second app line; the sixteenth tap opens the
        // interstitial, and only once.
        Example.InOrder(output, "app 7", "app 7", "AdServer_OnIntervalInterstitialOpen", "AdBuddiz: interstitial shown", "app 7");
        Assert.Equal(1, Example.Count(output, "AdServer_OnIntervalInterstitialOpen"));
    }

    [Fact]
    public void BackOpensMoreAppsOnceWhenOnline()
    {
        var output = Run("wait 0.2", "offline", "back", "online", "back", "back", "show bonus");
        // Offline, back answers True and opens nothing. Online, the first back opens more apps and
        // answers False, the next answers True, and a custom show still works afterwards.
        Example.InOrder(output, "back: may close True", "Chartboost: more apps shown", "back: may close False", "back: may close True",
            "show bonus: True");
        Assert.Equal(1, Example.Count(output, "more apps shown"));
    }

    [Fact]
    public void FindersAndHotLinkReadTheLoadedSettings()
    {
        var output = Run("wait 0.2", "screen bonus", "screen nope", "banner bottom", "hotlink");
        Example.InOrder(output, "screen bonus id 5 enabled True type 15 showtype Queue custom True", "screen nope not found",
            "banner bottom id 1 enabled True pivot Bottom offset 0,10", "open URL market://details?id=com.example.zombie");
    }

    [Fact]
    public void GeneratedPackedFileServesAnOfflineFirstRun()
    {
        // generate writes the served data to Assets/Resources/AdServer/DefaultProps.bytes in the
        // working folder. With the cache deleted, the offline run has to start from that packed
        // file.
        Run("generate");
        Assert.Equal(File.ReadAllText(DataFile), File.ReadAllText(Path.Combine(folder, "Assets/Resources/AdServer/DefaultProps.bytes")));
        Directory.Delete(Path.Combine(folder, "persistent"), true);

        var offline = Run("offline", "wait 0.2", "app");
        Assert.DoesNotContain("Can't find packed file", offline);
        Assert.Contains("app 7 'Zombie'", offline);
    }

    [Fact]
    public void EditorReadsActualParametersAndRegistersAds()
    {
        var output = Run("actual", "register-interstitial extra", "register-banner top", "actual",
            "register-interstitial extra", "register-interstitial bonus", "register-banner bottom", "actual");
        // New names get the next free ids: extra becomes 6 and top becomes 2. Registering existing
        // names adds no ids, but their saved entries change, giving bonus type 3 and bottom pivot
        // 4.
        Example.InOrder(output,
            "actual app 'Zombie' screen ads start#1 end#2 interval#3 tap#4 bonus#5 banner ads bottom#1\n",
            "actual app 'Zombie' screen ads start#1 end#2 interval#3 tap#4 bonus#5 extra#6 banner ads bottom#1 top#2\n",
            "actual app 'Zombie' screen ads start#1 end#2 interval#3 tap#4 bonus#5 extra#6 banner ads bottom#1 top#2\n");
        var saved = JsonNode.Parse(File.ReadAllText(DataFile));
        Assert.Equal(3, (int)saved["screen_ads"][4]["type"]);
        Assert.Equal(4, (int)saved["banner_ads"][0]["pivot"]);
        Assert.DoesNotContain("Error send data", output);
    }
}
