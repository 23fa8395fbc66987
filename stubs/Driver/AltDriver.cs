// Stand-in for the test-driver SDK's AltDriver: a WebSocket client connected through the server to one
// instrumented app, sending JSON commands {"commandName", "messageId", params...} and waiting for the
// app's answer {"messageId", "data", "error": {"type", "message"}}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AltTester.AltTesterSDK.Driver
{
    public class AltDriver
    {
        public static readonly string VERSION = "2.2.0";
        public static int CommandTimeoutSeconds = 20;

        /// <summary>Close code and reason, raised on a socket thread when the connection ends other than by Stop.</summary>
        public event Action<int, string> ConnectionClosed;

        private readonly Link link;
        private readonly ManualResetEventSlim accepted = new ManualResetEventSlim();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();
        private volatile bool stopped;

        /// <summary>
        /// Connects to ws(s)://host:port/altws as a driver for the app with these tags. ConnectionTimeoutException when
        /// nothing answers within connectTimeout seconds; ConnectionException with the server's reason when refused.
        /// </summary>
        public AltDriver(string host, int port, string appName, string appId, bool secureMode, int connectTimeout = 60)
        {
            var url = (secureMode ? "wss" : "ws") + "://" + host + ":" + port + "/altws"
                + Link.Query("appName", appName, "appId", appId, "driverType", "DESKTOP");
            var deadline = DateTime.Now.AddSeconds(connectTimeout);
            link = Link.Open(url, deadline, onText, onClose) ?? throw new ConnectionTimeoutException();
            // The server accepts with a first message, or refuses by closing with a reason.
            while (!accepted.Wait(100))
            {
                if (!link.IsAlive) throw new ConnectionException(string.IsNullOrEmpty(link.CloseReason) ? "Connection closed by the server" : link.CloseReason);
                if (DateTime.Now >= deadline)
                {
                    Stop();
                    throw new ConnectionTimeoutException();
                }
            }
        }

        public bool IsAlive => !stopped && link.IsAlive;

        public void Stop()
        {
            stopped = true;
            link.Close();
        }

        private void onText(string data)
        {
            var message = JObject.Parse(data);
            var id = (string)message["messageId"];
            if (id == "connected") accepted.Set();
            else if (id != null && pending.TryRemove(id, out var answer)) answer.SetResult(message);
        }

        private void onClose(ushort code, string reason)
        {
            if (!stopped) ConnectionClosed?.Invoke(code, reason);
        }

        private T command<T>(string name, object parameters = null)
        {
            var message = parameters == null ? new JObject() : JObject.FromObject(parameters);
            var id = Guid.NewGuid().ToString();
            message["commandName"] = name;
            message["messageId"] = id;
            var answer = new TaskCompletionSource<JObject>();
            pending[id] = answer;
            link.Send(message.ToString(Formatting.None));
            if (!answer.Task.Wait(TimeSpan.FromSeconds(CommandTimeoutSeconds)))
            {
                pending.TryRemove(id, out _);
                throw new CommandResponseTimeoutException();
            }
            var response = answer.Task.Result;
            var error = response["error"];
            if (error != null && error.Type != JTokenType.Null)
            {
                var text = (string)error["message"];
                throw (string)error["type"] == "notFound" ? new NotFoundException(text) : new AltException(text);
            }
            var data = response["data"];
            return data == null ? default : data.ToObject<T>();
        }

        public string GetServerVersion() => command<string>("getServerVersion");

        /// <summary>Depth-first: each loaded scene (negative id) followed by its objects.</summary>
        public List<AltObjectLight> GetAllLoadedScenesAndObjects() => command<List<AltObjectLight>>("getAllLoadedScenesAndObjects");

        public List<string> GetAllLoadedScenes() => command<List<string>>("getAllLoadedScenes");

        public AltTextureInformation GetScreenshot(AltVector2 size, int screenShotQuality = 100) =>
            command<AltTextureInformation>("getScreenshot", new { size, quality = screenShotQuality });

        public AltTextureInformation GetScreenshot(int id, AltColor color, float width, AltVector2 size, int screenShotQuality = 100) =>
            command<AltTextureInformation>("getScreenshot", new { id, color, width, size, quality = screenShotQuality });

        public AltObject FindObject(By by, string value) => command<AltObject>("findObject", new { by = by.ToString(), value });

        public List<AltComponent> GetAllComponents(AltObject altObject) => command<List<AltComponent>>("getAllComponents", new { altObject.id });

        /// <summary>Null when the object has no text component.</summary>
        public string GetText(AltObject altObject) => command<string>("getText", new { altObject.id });

        public AltObject SetText(AltObject altObject, string text, bool submit = false) =>
            command<AltObject>("setText", new { altObject.id, text, submit });

        public void LoadScene(string scene, bool loadSingle = true) => command<object>("loadScene", new { scene, loadSingle });

        public void UnloadScene(string scene) => command<object>("unloadScene", new { scene });
    }
}
