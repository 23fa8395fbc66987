// Stand-in for the test-driver SDK's WebSocket client side: the connection to the server (retried until
// a deadline), the log switch, the client of the server's connected-app list, and the SDK's bundled
// WebSocket types (CloseEventArgs, string.IsNullOrEmpty()).
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp;

namespace AltTester.AltTesterSDK.Driver.Logging
{
    public static class DriverLogManager
    {
        internal static bool IsLogging = true;

        /// <summary>Silences the driver's sockets (connection errors are no longer written to the console).</summary>
        public static void StopLogging() => IsLogging = false;
    }
}

namespace AltTester.AltTesterSDK.Driver
{
    /// <summary>One WebSocket client connection; closes are reported only once the handshake has succeeded.</summary>
    internal class Link
    {
        private readonly WebSocket ws;
        private bool opened;
        internal string CloseReason;

        private Link(string url, Action<string> onText, Action<ushort, string> onClose)
        {
            ws = new WebSocket(url);
            if (ws.IsSecure)
            {
                // The server's certificate is the user's own (often self-signed): any is accepted.
                ws.SslConfiguration.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            }
            if (!Logging.DriverLogManager.IsLogging) ws.Log.Output = (d, f) => { };
            ws.OnOpen += (s, e) => opened = true;
            ws.OnMessage += (s, e) => { if (e.IsText) onText(e.Data); };
            ws.OnClose += (s, e) =>
            {
                CloseReason = e.Reason;
                if (opened) onClose(e.Code, e.Reason);
            };
        }

        /// <summary>Connects to url, trying again until the deadline; null when no attempt succeeded.</summary>
        internal static Link Open(string url, DateTime deadline, Action<string> onText, Action<ushort, string> onClose)
        {
            while (true)
            {
                var link = new Link(url, onText, onClose);
                link.ws.Connect();
                if (link.opened) return link;
                if (DateTime.Now >= deadline) return null;
                Thread.Sleep(200);
            }
        }

        internal static string Query(params string[] pairs) =>
            "?" + string.Join("&", Enumerable.Range(0, pairs.Length / 2)
                .Select(i => pairs[2 * i] + "=" + Uri.EscapeDataString(pairs[2 * i + 1] ?? "")));

        internal bool IsAlive => ws.ReadyState == WebSocketState.Open;
        internal void Send(string data) => ws.Send(data);
        internal void Close() => ws.Close();
    }
}

namespace AltTester.AltTesterSDK.Driver.Communication
{
    /// <summary>Client of the server's connected-app endpoint: each Send is answered with the JSON list of apps.</summary>
    public class GetConnectedAppDriver
    {
        private readonly string path;
        private Link link;

        public event EventHandler<string> OnMessageData;
        public event EventHandler<AltWebSocketSharp.CloseEventArgs> OnCloseEvent;

        public GetConnectedAppDriver(string path) { this.path = path; }

        public bool IsAlive => link != null && link.IsAlive;

        /// <summary>Blocks until connected to ws(s)://host:port{path}; ConnectionException after connectTimeout seconds.</summary>
        public void Connect(string host, int port, int connectTimeout, string appName, string platform, string platformVersion,
            string deviceInstanceId, string appId, string driverType, bool secureMode)
        {
            var url = (secureMode ? "wss" : "ws") + "://" + host + ":" + port + path + Link.Query("appName", appName,
                "platform", platform, "platformVersion", platformVersion, "deviceInstanceId", deviceInstanceId,
                "appId", appId, "driverType", driverType);
            link = Link.Open(url, DateTime.Now.AddSeconds(connectTimeout),
                data => OnMessageData?.Invoke(this, data),
                (code, reason) => OnCloseEvent?.Invoke(this, new AltWebSocketSharp.CloseEventArgs(code, reason)))
                ?? throw new AltTester.AltTesterSDK.Driver.ConnectionException("Could not connect to " + url);
        }

        public void Send() => link.Send("{\"commandName\":\"getConnectedApps\"}");

        public void Close() => link?.Close();
    }
}

namespace AltWebSocketSharp
{
    public class CloseEventArgs : EventArgs
    {
        public ushort Code { get; }
        public string Reason { get; }

        public CloseEventArgs(ushort code, string reason) { Code = code; Reason = reason; }
    }

    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
