// Stand-in for the ad configuration server (service.php). GET m=1 answers the app's settings from
// <data folder>/<app>.json; POST m=3 and m=6 add the screen or banner ad of the body with the next
// free id, m=2 and m=5 replace the one with its id; the file is written back.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public static class AdConfigServer
{
    static readonly object fileLock = new object();

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: AdConfigServer <prefix, as http://127.0.0.1:8090/> <data folder>");
            return 1;
        }
        Start(args[0], args[1]);
        Console.WriteLine("serving " + args[1] + " at " + args[0]);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    public static HttpListener Start(string prefix, string dataFolder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                Answer(context, dataFolder);
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, string dataFolder)
    {
        var request = context.Request;
        string reply;
        try
        {
            string body = new StreamReader(request.InputStream).ReadToEnd();
            lock (fileLock)
                reply = request.Url.AbsolutePath != "/service.php" ? Error("unknown page")
                    : Reply(request.QueryString["m"], request.QueryString["app"], body, dataFolder);
        }
        catch (Exception e) when (e is JsonException || e is InvalidOperationException)
        {
            reply = Error("bad request: " + e.Message);
        }
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static string Reply(string method, string app, string body, string dataFolder)
    {
        int appCode;
        string file = Path.Combine(dataFolder, (int.TryParse(app, out appCode) ? appCode.ToString() : "-") + ".json");
        if (!File.Exists(file))
            return Error("unknown application " + app);
        if (method == "1")
            return File.ReadAllText(file);
        string list = method == "2" || method == "3" ? "screen_ads" : method == "5" || method == "6" ? "banner_ads" : null;
        if (list == null)
            return Error("unknown method " + method);
        var data = JsonNode.Parse(File.ReadAllText(file));
        var ads = data[list].AsArray();
        var ad = JsonNode.Parse(body).AsObject();
        if (method == "3" || method == "6")
        {
            ad["id"] = ads.Select(a => (int)a["id"]).DefaultIfEmpty(0).Max() + 1;
            ads.Add(ad);
        }
        else
        {
            var saved = ads.FirstOrDefault(a => ad["id"] != null && (int)a["id"] == (int)ad["id"]);
            if (saved == null)
                return Error("no ad with id " + ad["id"]);
            ads[ads.IndexOf(saved)] = ad;
        }
        File.WriteAllText(file, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return "{\"id\":" + ad["id"] + "}";
    }

    static string Error(string message)
    {
        return new JsonObject { ["error"] = message }.ToJsonString();
    }
}
