// Stand-in for the test-driver SDK's WebSocket server (the one built into the desktop program): apps connect
// at /altws/app with their tags in the query, drivers at /altws naming the app; it counts both against the
// licence's numbers, pairs each driver with its app and relays messages both ways, and lists the connected
// apps on /altws/connected-app. Refusals close the socket with code 4001 and a reason; when an app leaves,
// its drivers are closed with code 4002.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Altom.AltTester.Server
{
    public enum LicenseType { COMMUNITY, PRO, ENTERPRISE }

    public enum GameEngine { UNKNOWN, UNITY, UNREAL, GENERIC, ALL }

    public class AltServer
    {
        private const string NO_APP = "No app connected that has the given tags";
        private const string WELCOME = "{\"messageId\":\"connected\"}";

        public event Action<int> DriverConnectedHandler;
        public event Action<int> AppConnectedHandler;
        public event Action ConnectionLimitExceededHandler;
        public event Action DriverConnectionLimitExceededHandler;
        /// <summary>Commands counted by name, raised (then reset) when a driver disconnects.</summary>
        public event Action<Dictionary<string, int>> CommandTrackingHandler;
        /// <summary>appId, platform, gameEngine of each app that connects.</summary>
        public event Action<string, string, string> OnPlatformConnected;
        public static event Action<string> EngineVersionConnectedHandler;
        public static event Action<string> TypeOfSDKConnectedHandler;
        public static event Action MCPDriverConnectionLimitExceededHandler;
        public static event Action CLIDriverConnectionLimitExceededHandler;

        private readonly WebSocketServer server;
        private readonly string host;
        private readonly int port;
        private readonly Action<string> log;
        private readonly int noOfAppConnections, noOfDriverConnections, noOfMCPDriverConnections, noOfCLIDriverConnections;
        private readonly string[] allowedDriverTypes;
        private readonly object gate = new object();
        private readonly List<Session> apps = new List<Session>();
        private readonly List<Session> drivers = new List<Session>();
        private readonly Dictionary<string, int> commands = new Dictionary<string, int>();

        public AltServer(string host, int port, Action<string> log, LicenseType licenseType, GameEngine gameEngine,
            int noOfAppConnections, int noOfDriverConnections, string[] capabilityTags, int noOfMCPDriverConnections,
            int noOfCLIDriverConnections, bool secureMode, string certificatePath, string certificatePassword,
            string[] allowedDriverTypes = null)
        {
            this.host = host;
            this.port = port;
            this.log = log ?? (s => { });
            this.noOfAppConnections = noOfAppConnections;
            this.noOfDriverConnections = noOfDriverConnections;
            this.noOfMCPDriverConnections = noOfMCPDriverConnections;
            this.noOfCLIDriverConnections = noOfCLIDriverConnections;
            this.allowedDriverTypes = allowedDriverTypes;
            server = new WebSocketServer(IPAddress.Parse(host), port, secureMode);
            if (secureMode)
            {
                server.SslConfiguration.ServerCertificate = new X509Certificate2(certificatePath, certificatePassword);
                server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            }
            server.Log.Output = (data, file) => this.log("Server: " + data.Message);
            server.AddWebSocketService<Session>("/altws/app", s => s.Init(this, Kind.App));
            server.AddWebSocketService<Session>("/altws", s => s.Init(this, Kind.Driver));
            server.AddWebSocketService<Session>("/altws/connected-app", s => s.Init(this, Kind.List));
            this.log($"Server for a {licenseType} licence ({gameEngine}): {noOfAppConnections} app(s), {noOfDriverConnections} driver(s)");
        }

        public bool IsSecure => server.IsSecure;

        /// <summary>Listens on host:port; throws when the port is taken.</summary>
        public void Start()
        {
            var probe = new TcpListener(IPAddress.Parse(host), port);
            probe.Start();
            probe.Stop();
            server.Start();
            log($"Server listening on {(IsSecure ? "wss" : "ws")}://{host}:{port}");
        }

        public void Stop()
        {
            if (server.IsListening) server.Stop(CloseStatusCode.Away, "");
            lock (gate)
            {
                apps.Clear();
                drivers.Clear();
            }
            log("Server stopped");
        }

        private void opened(Session s)
        {
            var q = s.Context.QueryString;
            if (s.Kind == Kind.List) return;
            string refusal = null;
            Action exceeded = null;
            int count = 0;
            if (s.Kind == Kind.App)
            {
                s.Tags = new AppTags
                {
                    Name = q["appName"], AppId = q["appId"], Platform = q["platform"], PlatformVersion = q["platformVersion"],
                    DeviceInstanceId = q["deviceInstanceId"], GameEngine = q["gameEngine"],
                    IsInBackground = "true".Equals(q["isInBackground"], StringComparison.OrdinalIgnoreCase),
                    OlderVersion = "true".Equals(q["olderVersion"], StringComparison.OrdinalIgnoreCase)
                };
                lock (gate)
                {
                    if (apps.Count >= noOfAppConnections)
                    {
                        refusal = "The licence allows at most " + noOfAppConnections + " connected app(s)";
                        exceeded = () => ConnectionLimitExceededHandler?.Invoke();
                    }
                    else
                    {
                        apps.Add(s);
                        count = apps.Count;
                    }
                }
            }
            else
            {
                var name = q["appName"];
                var id = q["appId"];
                s.DriverType = (q["driverType"] ?? "").ToUpperInvariant();
                lock (gate)
                {
                    s.App = apps.FirstOrDefault(a => (string.IsNullOrEmpty(name) || name == "__default__" || a.Tags.Name == name)
                        && (string.IsNullOrEmpty(id) || a.Tags.AppId == id));
                    var limit = s.DriverType == "MCP" ? noOfMCPDriverConnections : s.DriverType == "CLI" ? noOfCLIDriverConnections : noOfDriverConnections;
                    count = drivers.Count(d => pool(d) == pool(s));
                    if (allowedDriverTypes != null && !allowedDriverTypes.Contains(s.DriverType, StringComparer.OrdinalIgnoreCase))
                        refusal = "Driver type " + s.DriverType + " is not allowed";
                    else if (s.App == null)
                        refusal = NO_APP;
                    else if (count >= limit)
                    {
                        refusal = "The licence allows at most " + limit + " connected driver(s)" + (pool(s) == "" ? "" : " of type " + s.DriverType);
                        exceeded = s.DriverType == "MCP" ? () => MCPDriverConnectionLimitExceededHandler?.Invoke()
                            : s.DriverType == "CLI" ? () => CLIDriverConnectionLimitExceededHandler?.Invoke()
                            : (Action)(() => DriverConnectionLimitExceededHandler?.Invoke());
                    }
                    else
                    {
                        drivers.Add(s);
                        s.App.Drivers.Add(s);
                        count++;
                    }
                }
            }
            if (refusal != null)
            {
                log($"Refused {s.Kind} {q["appName"]} ({q["appId"]}): {refusal}");
                s.Context.WebSocket.Close(4001, refusal);
                exceeded?.Invoke();
                return;
            }
            s.Deliver(WELCOME);
            if (s.Kind == Kind.Driver)
            {
                log($"Driver {s.DriverType} connected to app {s.App.Tags.Name} ({s.App.Tags.AppId})");
                DriverConnectedHandler?.Invoke(count);
                return;
            }
            log($"App {s.Tags.Name} ({s.Tags.AppId}) connected: {s.Tags.Platform} {s.Tags.GameEngine}");
            AppConnectedHandler?.Invoke(count);
            OnPlatformConnected?.Invoke(s.Tags.AppId, s.Tags.Platform, s.Tags.GameEngine);
            EngineVersionConnectedHandler?.Invoke(q["gameEngineVersion"]);
            TypeOfSDKConnectedHandler?.Invoke(q["sdkType"]);
            broadcastApps();
        }

        private static string pool(Session driver) => driver.DriverType == "MCP" || driver.DriverType == "CLI" ? driver.DriverType : "";

        private void received(Session s, string data)
        {
            if (s.Kind == Kind.List)
            {
                s.Deliver(appList());
                return;
            }
            if (s.Kind == Kind.App)
            {
                Session[] paired;
                lock (gate) paired = s.Drivers.ToArray();
                foreach (var driver in paired) driver.Deliver(data);
                return;
            }
            var name = JObject.Parse(data)["commandName"]?.ToString() ?? "";
            lock (gate) commands[name] = commands.TryGetValue(name, out var n) ? n + 1 : 1;
            s.App.Deliver(data);
        }

        private void closed(Session s)
        {
            Session[] paired = null;
            Dictionary<string, int> counted = null;
            lock (gate)
            {
                if (s.Kind == Kind.App && apps.Remove(s))
                    paired = s.Drivers.ToArray();
                else if (s.Kind == Kind.Driver && drivers.Remove(s))
                {
                    s.App.Drivers.Remove(s);
                    counted = new Dictionary<string, int>(commands);
                    commands.Clear();
                }
            }
            if (paired != null)
            {
                log($"App {s.Tags.Name} ({s.Tags.AppId}) disconnected");
                foreach (var driver in paired) driver.Context.WebSocket.Close(4002, "The app disconnected");
                broadcastApps();
            }
            if (counted != null)
            {
                log($"Driver {s.DriverType} disconnected");
                if (counted.Count > 0) CommandTrackingHandler?.Invoke(counted);
            }
        }

        private string appList()
        {
            lock (gate) return JsonConvert.SerializeObject(apps.Select(a => a.Tags).ToList());
        }

        private void broadcastApps() => server.WebSocketServices["/altws/connected-app"].Sessions.Broadcast(appList());

        private enum Kind { App, Driver, List }

        /// <summary>The tags that /altws/connected-app lists for each app.</summary>
        private class AppTags
        {
            public string Name, Platform, PlatformVersion, GameEngine, DeviceInstanceId, AppId;
            public bool OlderVersion, IsInBackground;
        }

        private class Session : WebSocketBehavior
        {
            internal AltServer Server;
            internal Kind Kind;
            internal AppTags Tags;
            internal string DriverType;
            internal Session App;
            internal readonly List<Session> Drivers = new List<Session>();

            internal void Init(AltServer server, Kind kind)
            {
                Server = server;
                Kind = kind;
            }

            internal void Deliver(string data)
            {
                if (State == WebSocketState.Open) Send(data);
            }

            protected override void OnOpen() => Server.opened(this);
            protected override void OnMessage(MessageEventArgs e) => Server.received(this, e.Data);
            protected override void OnClose(CloseEventArgs e) => Server.closed(this);
        }
    }
}
