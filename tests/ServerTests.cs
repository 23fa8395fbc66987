/*
 * Exercises the server the desktop starts: the batch-mode one, and the local one driven from the
 * connection screen. It also checks that connections beyond the licence limits reach the tracker.
 * App, Until, Tracked, Listening and Certificate are inherited from ConnectionTestBase.
 * Capabilities are set directly where a licence is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AltTester.AltTesterSDK.Driver;
using Altom.AltTester.Server;
using UnityEngine;
using WebSocketSharp;
using Xunit;

[Collection("Program")]
public class ServerTests : ConnectionTestBase
{
    [Fact]
    public void BatchModeServerBehindTheGateRunsSecureAndTracksConnections()
    {
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities(LicenseType.PRO, Altom.AltTester.Server.GameEngine.ALL, 1, 1, 1, new string[0]);
        int port = StandIns.FreePort();
        // Held inactive: its Start reads this process's command line, which is no batch-mode one; the
        // tracker and certificate it would have set from there are set here.
        var holder = new GameObject("BatchMode");
        holder.SetActive(false);
        var batch = holder.AddComponent<BatchModeController>();
        // The tracker and the certificate path and password go into private fields before the
        // private start method is invoked with the port.
        foreach (var (field, value) in new[] { ("tracker", (object)Tracker.Instance), ("certificatePath", Certificate()), ("certificatePassword", "secret") })
            typeof(BatchModeController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(batch, value);
        typeof(BatchModeController).GetMethod("startAltServerInBatchMode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(batch, new object[] { port });
        try
        {
            // Waits until the port accepts connections before checking that the server runs
            // secure.
            StandIns.WaitForPort(port);
            Assert.True(batch.Server.IsSecure);
            App(port, "First", "--secure");
            Until(() => Tracked("usage=1", "action=app_connected") && Tracked("platform=Linux", "gameEngine=UNITY"));
            App(port, "Second", "--secure");
            Until(() => Tracked("action=number_of_apps_exceeded"));
            var driver = new AltDriver("127.0.0.1", port, "First", "First-id", true, 5);
            Until(() => Tracked("usage=1", "action=driver_connected"));
            try
            {
                // A second driver for the same app goes over the limit. Its ConnectionException is
                // swallowed because only the tracker event is under test.
                new AltDriver("127.0.0.1", port, "First", "First-id", true, 5).Stop();
            }
            catch (ConnectionException)
            {
            }
            Until(() => Tracked("action=number_of_drivers_exceeded"));
            driver.Stop();
        }
        finally
        {
            // The null-conditional covers a server that never started.
            batch.Server?.Stop();
        }
    }

    [Fact]
    public void LocalServerRunsStopsMovesBecomesSecureAndReportsATakenOrEmptyPort()
    {
        int port = StandIns.FreePort(), other = StandIns.FreePort();
        var scene = ConnectionScene.Build(localPort: port);
        Assert.Equal("not running", scene.Status.text);
        // Until Unlock runs the server stays "not running". After it, the server starts and finds
        // no apps.
        ConnectionScene.Unlock();
        Until(() => scene.Status.text == "running" && scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        Assert.True(Listening(port));
        // SecureStatus shows one glyph while the server has no certificate and a different one
        // once it has.
        Assert.Contains("\uF071", scene.SecureStatus.text);

        // SwitchServerStatus toggles: the first call stops the server and frees the port, the
        // second starts it again.
        scene.Connection.SwitchServerStatus();
        Until(() => scene.Status.text == "not running" && scene.Loading.text == ConnectedAppsController.NO_CONNECTION);
        Assert.False(Listening(port));
        scene.Connection.SwitchServerStatus();
        Until(() => scene.Status.text == "running" && scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        Assert.True(Listening(port));

        // Each restart ends by asking the new server for its apps: the list is shown again.
        void Restart(Action change)
        {
            // Loading is cleared first, so the wait is satisfied only by the list fetched from the
            // restarted server.
            scene.Loading.text = "";
            change();
            Until(() => scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        }
        Restart(() =>
        {
            scene.Port.text = other.ToString();
            // onEndEdit is invoked by hand, as it would fire when the user finishes editing.
            // Moving to the other port frees the old one.
            scene.Port.onEndEdit.Invoke(scene.Port.text);
        });
        Assert.True(Listening(other) && !Listening(port));
        Restart(() =>
        {
            AltTesterDesktopController.Instance.SettingsData.ServerCertificatePath = Certificate();
            AltTesterDesktopController.Instance.SettingsData.ServerCertificatePassword = "secret";
            // The certificate change restarts the server as a secure one.
            UiEvents.Instance.OnServerCertificateChanged();
        });
        Assert.True(scene.SecureStatus.text.Contains("\uF023") && ConnectionController.IsLocalServerSecure);

        // Another listener holds the port, so moving back fails with the port message and the
        // server stays stopped.
        var taken = new TcpListener(IPAddress.Any, port);
        taken.Start();
        try
        {
            scene.Port.text = port.ToString();
            scene.Port.onEndEdit.Invoke(scene.Port.text);
            Until(() => scene.Error.text == "AltTester® Server couldn't be started. Please check if another process is listening on port " + port);
            Assert.Equal("not running", scene.Status.text);
        }
        finally
        {
            taken.Stop();
        }

        // An empty port fails number parsing, and that message is shown.
        scene.Port.text = "";
        scene.Port.onEndEdit.Invoke(scene.Port.text);
        Until(() => scene.Error.text == "AltTester® Server couldn't be started. Input string was not in a correct format.");
        Assert.Equal("not running", scene.Status.text);
    }

    /// <summary>
    /// Each run holds back one of four conditions and applies the rest. The server must not appear
    /// within 0.5, and must start once the held-back condition is applied.
    /// </summary>
    [Theory]
    [InlineData("terms")]
    [InlineData("tab")]
    [InlineData("check")]
    [InlineData("added")]
    public void LocalServerStartsOnlyWithTermsLocalTabLicenceCheckAndLicence(string last)
    {
        // The first argument is false only in the "tab" case.
        var scene = ConnectionScene.Build(last != "tab", StandIns.FreePort());
        TermsAndConditionsController.TermsAndConditionsAccepted = true;
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities(LicenseType.PRO, Altom.AltTester.Server.GameEngine.ALL, 1, 1, 1, new string[0]);
        var conditions = new Dictionary<string, Action>
        {
            ["terms"] = () => UiEvents.Instance.OnTermsAndConditionsAccepted(true),
            ["tab"] = () => scene.LocalTab.onClick.Invoke(),
            ["check"] = () => UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.PRO),
            ["added"] = () => UiEvents.Instance.OnLicenseAdded(true),
        };
        foreach (var condition in conditions.Where(c => c.Key != last))
            condition.Value();
        Assert.False(EngineLoop.RunUntil(() => ConnectionController.Server != null, 0.5f));
        conditions[last]();
        Until(() => scene.Status.text == "running");
    }

    [Fact]
    public void LicenceLimitsReachTheTracker()
    {
        int port = StandIns.FreePort();
        var scene = ConnectionScene.Build(localPort: port);
        // Limits of one app, one driver, and zero MCP and zero CLI drivers.
        ConnectionScene.Unlock(apps: 1, drivers: 1, mcp: 0, cli: 0);
        Until(() => scene.Status.text == "running");
        App(port, "First", scene: scene);
        Assert.True(Tracked("usage=1", "action=app_connected", "details=Pro"));
        App(port, "Second");
        Until(() => Tracked("action=number_of_apps_exceeded"));
        // ToList forces the four connections in order. CSHARP is counted as connected, PYTHON goes
        // over the driver limit, and MCP and CLI go over their zero limits.
        var drivers = new[] { "CSHARP", "PYTHON", "MCP", "CLI" }.Select(type =>
        {
            var driver = new WebSocket($"ws://127.0.0.1:{port}/altws?appName=First&appId=First-id&driverType={type}");
            // Discards websocket-sharp's own log output.
            driver.Log.Output = (data, file) => { };
            driver.Connect();
            return driver;
        }).ToList();
        Until(() => Tracked("usage=1", "action=driver_connected") && Tracked("action=number_of_drivers_exceeded")
            && Tracked("action=number_of_mcp_drivers_exceeded") && Tracked("action=number_of_cli_drivers_exceeded"));
        drivers.ForEach(driver => driver.Close());
    }
}
