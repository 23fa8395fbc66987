// The connection screen as its scene holds it: the GameObjects at the paths that ConnectionController
// and ConnectedAppsController find, their public fields and the app-row prefab, with the app-wide
// AltTesterDesktopController in place. Also the test base that starts stand-in apps and cleans up, and
// another WebSocket server (not the program's) for answers the server stand-in never gives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Altom.AltTester.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

public class ConnectionScene
{
    public ConnectionController Connection;
    public ConnectedAppsController Apps;
    public TMP_InputField Host, Port, Status;
    public TMP_Text Error, SecureStatus, Loading, Banner;
    public GameObject Panel, BannerClose;
    public Button LocalTab, RemoteTab;

    /// <summary>Builds the screen on the tab and local port the user left (PlayerPrefs) and runs its first frame.</summary>
    public static ConnectionScene Build(bool local = true, int localPort = 13000)
    {
        EngineLoop.Reset();
        PlayerPrefs.SetString("isLocalActive", local.ToString());
        PlayerPrefs.SetString("localPort", localPort.ToString());
        new GameObject("AltTesterDesktop").AddComponent<AltTesterDesktopController>();
        var s = new ConnectionScene();
        var root = new GameObject("Canvas");
        root.SetActive(false);
        var screen = Child(root, "ConnectionScreen");
        s.Panel = Child(screen, "ConnectionPanel");
        s.LocalTab = Tab(s.Panel, "LocalButton");
        s.RemoteTab = Tab(s.Panel, "RemoteButton");
        var container = Child(s.Panel, "Container");
        var fields = Child(container, "ServerInputFieldsHolder");
        s.Error = Text(fields, "ErrorMessage");
        Text(fields, "TabMessage");
        s.Host = Child(Child(fields, "IP"), "IP").AddComponent<TMP_InputField>();
        s.Port = Child(Child(fields, "Port"), "Port").AddComponent<TMP_InputField>();
        var status = Child(fields, "Status");
        var value = Child(status, "StatusValue");
        s.Status = value.AddComponent<TMP_InputField>();
        s.SecureStatus = Text(value, "SecureStatus");
        s.Status.textComponent = Text(Child(value, "Text Area"), "Text");
        s.Status.textComponent.gameObject.AddComponent<TextThemeController>();
        Child(status, "ServerOff");
        Child(status, "ServerOn").AddComponent<Button>();
        var secure = Child(fields, "SecureMode");
        Child(secure, "SecureModeOff");
        Child(secure, "SecureModeOn");
        Text(Child(container, "DesktopInputFieldsHolder"), "TabMessage");
        var banner = Child(s.Panel, "BannerNews");
        s.Banner = Text(banner, "Text");
        s.BannerClose = Child(banner, "Close");
        s.BannerClose.AddComponent<Button>();
        s.Loading = Text(s.Panel, "Loading");

        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = Child(prefabs, "AppItem").AddComponent<AppHolderController>();
        row.AppNameText = Field(row, "Name");
        row.PlatformText = Field(row, "Platform");
        row.PlatformVersionText = Field(row, "PlatformVersion");
        row.DeviceIdText = Field(row, "DeviceId");
        row.AppIdText = Field(row, "AppId");
        row.StatusText = Field(row, "Status");
        row.ConnectButton = Tab(row.gameObject, "Connect");
        row.ConnectButtonText = Text(row.ConnectButton.gameObject, "Text");
        row.LockedFeature = Child(row.gameObject, "Locked");

        screen.AddComponent<ToggleGroup>();
        s.Apps = screen.AddComponent<ConnectedAppsController>();
        s.Apps.AppItemPrefab = row.gameObject;
        s.Apps.AppListContent = Child(s.Panel, "Content").transform;
        s.Connection = screen.AddComponent<ConnectionController>();
        s.Connection.ConnectionCanvasPanelController = s.Panel.AddComponent<CanvasPanelController>();
        root.SetActive(true);
        EngineLoop.RunFrames(1);
        return s;
    }

    /// <summary>From behind the licence gate: a Pro licence with these numbers, then what the terms and licence panels raise.</summary>
    public static void Unlock(int apps = 5, int drivers = 1, int mcp = 1, int cli = 1)
    {
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities(LicenseType.PRO, Altom.AltTester.Server.GameEngine.ALL, apps, drivers, 1, new string[0], mcp, cli);
        UiEvents.Instance.OnTermsAndConditionsAccepted(true);
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.PRO);
        UiEvents.Instance.OnLicenseAdded(true);
    }

    public List<AppHolderController> Rows => Apps.AppItems;

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static TMP_Text Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

    static TMP_InputField Field(Component row, string name) => Child(row.gameObject, name).AddComponent<TMP_InputField>();

    static Button Tab(GameObject parent, string name)
    {
        var tab = Child(parent, name);
        tab.AddComponent<Image>();
        tab.AddComponent<ImageThemeColorController>();
        return tab.AddComponent<Button>();
    }
}

/// <summary>Starts stand-in apps, reads what the program gave the tracker, and puts everything back after each test.</summary>
public abstract class ConnectionTestBase : IDisposable
{
    private readonly List<Process> processes = new List<Process>();
    private static readonly object trackerLock = OfTracker("queueLock");
    private static readonly List<KeyValuePair<TrackerCategory, Details>> tracked = (List<KeyValuePair<TrackerCategory, Details>>)OfTracker("queue");
    private static string certificate;

    protected ConnectionTestBase()
    {
        UiEvents.Instance.OnTrackingStatusChanged(false);
        lock (trackerLock) tracked.Clear();
    }

    /// <summary>A stand-in app connected to the server on port; waits until it is listed when a scene is given.</summary>
    protected Process App(int port, string name, string more = "", ConnectionScene scene = null)
    {
        var app = StandIns.StartMono("AltTesterApp.exe", $"--host 127.0.0.1 --port {port} --name {name} --id {name}-id {more}");
        processes.Add(app);
        if (scene != null) Until(() => scene.Rows.Any(r => r && r.AppId == name + "-id"));
        return app;
    }

    protected static void Until(Func<bool> condition, float seconds = 15) => Assert.True(EngineLoop.RunUntil(condition, seconds));

    protected static bool Listening(int port)
    {
        try
        {
            using (new TcpClient("127.0.0.1", port)) return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>Whether one tracked event holds all these details.</summary>
    protected static bool Tracked(params string[] details)
    {
        lock (trackerLock) return tracked.Any(e => details.All(e.Value.Values.Contains));
    }

    // The tracker keeps its events to itself until it sends them (never here: sending is off).
    private static object OfTracker(string field) => typeof(Tracker).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Tracker.Instance);

    /// <summary>A self-signed certificate file with its private key, password "secret".</summary>
    protected static string Certificate()
    {
        if (certificate != null) return certificate;
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
        Run($"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout {folder}/key.pem -out {folder}/cert.pem");
        Run($"pkcs12 -export -legacy -passout pass:secret -inkey {folder}/key.pem -in {folder}/cert.pem -out {folder}/cert.pfx");
        return certificate = folder + "/cert.pfx";
    }

    private static void Run(string arguments)
    {
        using (var openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
        {
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
        }
    }

    public void Dispose()
    {
        foreach (var process in processes)
        {
            try
            {
                StandIns.Stop(process);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // It ended by itself between StandIns.Stop's check and its Kill.
            }
        }
        EngineLoop.Reset();
        ConnectionController.Server = null;
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities();
        TermsAndConditionsController.TermsAndConditionsAccepted = false;
        AppHolderController.Instance = null;
    }
}

/// <summary>
/// A WebSocket server that is not the program's, on a free loopback port: it answers each list request at
/// /altws/connected-app with List (or echoes it when List is null), and closes drivers at /altws with
/// Refusal (or leaves them waiting when it is null).
/// </summary>
public class OtherServer : IDisposable
{
    public readonly int Port = StandIns.FreePort();
    public string List;
    public string Refusal;
    public int ListConnections, DriverConnections;
    private readonly WebSocketServer server;

    public OtherServer()
    {
        server = new WebSocketServer(IPAddress.Loopback, Port, false);
        server.Log.Output = (data, file) => { };
        server.AddWebSocketService<Peer>("/altws/connected-app", p => p.Owner = this);
        server.AddWebSocketService<Peer>("/altws", p => { p.Owner = this; p.Driver = true; });
        server.Start();
    }

    public void CloseLists(ushort code, string reason)
    {
        foreach (var session in server.WebSocketServices["/altws/connected-app"].Sessions.Sessions)
            session.Context.WebSocket.Close(code, reason);
    }

    public void Dispose() => server.Stop();

    private class Peer : WebSocketBehavior
    {
        internal OtherServer Owner;
        internal bool Driver;

        protected override void OnOpen()
        {
            Interlocked.Increment(ref Driver ? ref Owner.DriverConnections : ref Owner.ListConnections);
            if (Driver && Owner.Refusal != null) Context.WebSocket.Close(4001, Owner.Refusal);
        }

        protected override void OnMessage(MessageEventArgs e) => Send(Owner.List ?? e.Data);
    }
}
