// Stand-in for the vendor's web services (web site, licence middleware, downloads host): an HTTP
// server on 127.0.0.1:<port> answering from the files in site/ next to the exe. The licence
// endpoints refuse every request.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

static class WebStandIn
{
    const string LICENCE_REFUSAL = "This stand-in for the vendor's licence service accepts no licence.";
    static string site;

    static void Main(string[] args)
    {
        if (args.Length != 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("Usage: mono WebStandIn.exe <port>");
            Environment.Exit(2);
            return;
        }
        site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"Vendor web services stand-in listening on http://127.0.0.1:{port}/ (files: {site})");
        while (true)
        {
            var context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => handle(context));
        }
    }

    static void handle(HttpListenerContext context)
    {
        var request = context.Request;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        NameValueCollection form = HttpUtility.ParseQueryString(body);
        string path = request.Url.AbsolutePath.TrimEnd('/');
        (int status, string text, string type) answer;
        switch (request.HttpMethod + " " + path)
        {
            case "GET ":
                answer = (200, "Vendor web services stand-in", "text/plain");
                break;
            case "GET /terms-and-conditions":
                answer = file("terms.html", "text/html");
                break;
            case "GET /alttester-desktop-versions":
                answer = file("versions.html", "text/html");
                break;
            case "GET /supported-sdk-versions":
                answer = file("sdk-versions.json", "application/json");
                break;
            case "GET /cli/cli-config.json":
                answer = file("cli-config.json", "application/json");
                break;
            case "POST /license-middleware/latest-news":
                string news = Path.Combine(site, "news.json");
                answer = File.Exists(news) ? (210, File.ReadAllText(news), "application/json") : (211, "No news.", "text/plain");
                break;
            case "POST /license-middleware/check-version":
                answer = (isSupported(form["desktopVersion"]) ? 210 : 211, "", "text/plain");
                break;
            case "POST /license-middleware":
                answer = refuseLicence(form["action"]);
                break;
            case "POST /tracking":
                Console.WriteLine("Tracking: " + body);
                answer = (200, "", "text/plain");
                break;
            default:
                answer = (404, "Not found", "text/plain");
                break;
        }
        Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {form["action"]} -> {answer.status}");
        byte[] bytes = Encoding.UTF8.GetBytes(answer.text);
        context.Response.StatusCode = answer.status;
        context.Response.ContentType = answer.type + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static (int, string, string) file(string name, string type)
    {
        string filePath = Path.Combine(site, name);
        return File.Exists(filePath) ? (200, File.ReadAllText(filePath), type) : (404, "Not found", "text/plain");
    }

    /// <summary>
    /// 210 when the posted version is at or above the one in minimum-desktop-version.txt, else 211.
    /// </summary>
    static bool isSupported(string desktopVersion)
    {
        string line = File.ReadAllLines(Path.Combine(site, "minimum-desktop-version.txt")).First(l => l.Trim() != "" && !l.StartsWith("#"));
        var minimum = Version.Parse(line.Trim());
        return Version.TryParse(desktopVersion, out Version version) && version >= minimum;
    }

    /// <summary>
    /// Activation gets 211 (failed), deactivation a 212 whose body reads as not deactivated, status a
    /// 212 that reads as a key problem: each is a refusal for the program, whatever was posted.
    /// </summary>
    static (int, string, string) refuseLicence(string action)
    {
        switch (action)
        {
            case "deactivate":
                return (212, "The API Key could not be deactivated. " + LICENCE_REFUSAL, "text/plain");
            case "status":
                return (212, LICENCE_REFUSAL, "text/plain");
            default:
                return (211, LICENCE_REFUSAL, "text/plain");
        }
    }
}
