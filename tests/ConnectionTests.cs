/*
 * Drives the connection screen end to end. Each test builds it with ConnectionScene.Build, puts
 * AltServer instances, app processes or an OtherServer on free loopback ports, then presses the
 * screen's buttons and polls with Until while EngineLoop runs frames. Connected is the shared
 * route to an inspected app: build on a free local port, unlock a Pro licence, wait for the app's
 * row and press its Connect button. Results are read on screen (error text, row button state,
 * panel visibility) and in the tracker queue through Tracked. The news tests feed HandleNewMessage
 * directly and sample the banner frame by frame.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using AltTester.AltTesterSDK.Driver;
using Altom.AltTester.Server;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, which these need because they share
/// PlayerPrefs, statics such as ConnectionController.Server and the tracker queue.
/// </summary>
[Collection("Program")]
public class ConnectionTests : ConnectionTestBase
{
    /// <summary>
    /// Compared verbatim with the error text once the inspected app's process is killed.
    /// </summary>
    private const string LOST = "Connection with your game was lost. Please check your game.";

    /// <summary>
    /// The panel going inactive is the sign that the screen has handed over to the inspector.
    /// Rows[0] is the only row because one app is started. The process is handed back so a test can
    /// kill it.
    /// </summary>
    private ConnectionScene Connected(out Process app)
    {
        // The built-in server listens on this free port, and the app is pointed at the same port
        // so it lists there.
        int port = StandIns.FreePort();
        var scene = ConnectionScene.Build(localPort: port);
        ConnectionScene.Unlock();
        app = App(port, "Shop", scene: scene);
        scene.Rows[0].ConnectButton.onClick.Invoke();
        Until(() => !scene.Panel.activeSelf);
        return scene;
    }

    [Fact]
    public void RemoteTabStopsTheBuiltInServerAndListsTheAppsAtHostAndPort()
    {
        int local = StandIns.FreePort(), plainPort = StandIns.FreePort(), securePort = StandIns.FreePort();
        // The two servers differ only in the secure flag and in the certificate, whose password is
        // the one Certificate() exported it with.
        var plain = new AltServer("127.0.0.1", plainPort, null, LicenseType.PRO, GameEngine.ALL, 5, 5, new string[0], 1, 1, false, null, null);
        var secure = new AltServer("127.0.0.1", securePort, null, LicenseType.PRO, GameEngine.ALL, 5, 5, new string[0], 1, 1, true, Certificate(), "secret");
        plain.Start();
        secure.Start();
        try
        {
            // No scene is passed, so neither call waits for a listing; the remote tab waits for
            // the rows instead.
            App(plainPort, "Plain");
            App(securePort, "Safe", "--secure");
            // Build reads the remote host and port from PlayerPrefs, so the remote tab opens
            // pointed at the plain server.
            PlayerPrefs.SetString("remoteHost", "127.0.0.1");
            PlayerPrefs.SetString("remotePort", plainPort.ToString());
            var scene = ConnectionScene.Build(localPort: local);
            TermsAndConditionsController.TermsAndConditionsAccepted = true;
            ConnectionScene.Unlock();
            // The built-in server must be running before the switch, or the later Listening check
            // would prove nothing.
            Until(() => scene.Status.text == "running");

            // After the switch, the local port must refuse TCP connections, and the tab choice
            // must be stored as "False".
            scene.RemoteTab.onClick.Invoke();
            Until(() => scene.Rows.Any(r => r && r.Name == "Plain"));
            Assert.False(Listening(local));
            Assert.Equal("False", PlayerPrefs.GetString("isLocalActive"));

            // Setting text alone does not end an edit, so the test raises onEndEdit itself; Safe
            // is expected only with secure mode on and the new port.
            scene.Connection.SwitchSecureModeStatus();
            scene.Port.text = securePort.ToString();
            scene.Port.onEndEdit.Invoke(scene.Port.text);
            Until(() => scene.Rows.Any(r => r && r.Name == "Safe"));

            // Back on local, host and port return to loopback and the local port, and the
            // restarted server reports no apps.
            scene.LocalTab.onClick.Invoke();
            Assert.Equal(("127.0.0.1", local.ToString()), (scene.Host.text, scene.Port.text));
            Until(() => scene.Status.text == "running" && scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        }
        finally
        {
            // Stopped in finally so a failed assertion does not leave ports held for the next
            // test.
            plain.Stop();
            secure.Stop();
        }
    }

    [Fact]
    public void InspectAppConnectsThroughTheServerAndDisconnectBringsThePageBack()
    {
        // The handlers are subscribed before Connected, so the events raised while connecting are
        // caught.
        bool connected = false;
        string version = null;
        List<AltObjectLight> elements = null;
        UiEvents.Instance.Connected += () => connected = true;
        UiEvents.Instance.ServerVersionReceived += received => version = received;
        UiEvents.Instance.AllElementsChanged += all => elements = all;
        var scene = Connected(out _);
        Assert.True(connected && AltTesterDesktopController.IsConnected);
        Assert.Equal("2.2.0", version);
        Assert.Contains(elements, element => element.name == "Main Camera");
        Assert.True(Tracked("status=connected"));

        // A user disconnect brings the page back with Connect usable again and an empty error,
        // unlike a lost connection.
        AltTesterDesktopController.Instance.OnDisconnect(ConnectionLostReason.UserDisconnect);
        Until(() => scene.Panel.activeSelf && scene.Rows[0].ConnectButton.interactable);
        Assert.Equal("", scene.Error.text);
    }

    [Fact]
    public void LostConnectionBringsThePageBackWithItsMessage()
    {
        var scene = Connected(out var app);
        // Killing the app is what makes the connection drop.
        StandIns.Stop(app);
        Until(() => scene.Panel.activeSelf && scene.Error.text == LOST);
        Assert.False(AltTesterDesktopController.IsConnected);
    }

    /// <summary>
    /// refusal is the close reason OtherServer gives the driver; null leaves the driver waiting, so
    /// the test aborts it by pressing the connection button. The last row puts "bad host" into
    /// Host, so the connect fails on the URI before any refusal matters.
    /// </summary>
    [Theory]
    [InlineData("No app connected that has the given tags", "App is no longer available, please connect to another app")]
    [InlineData("No 'Secret' app connected.", "No 'Secret' app connected.")]
    [InlineData(null, "Aborted")]
    [InlineData("x", "An invalid URI string.\nParameter name: url", "bad host")]
    public void ConnectFailuresShowTheirMessages(string refusal, string message, string host = "127.0.0.1")
    {
        // The same list answers every list request, so exactly one row, Secret, appears.
        using (var server = new OtherServer { List = "[{\"Name\":\"Secret\",\"AppId\":\"s1\",\"GameEngine\":\"UNITY\"}]", Refusal = refusal })
        {
            PlayerPrefs.SetString("remoteHost", "127.0.0.1");
            PlayerPrefs.SetString("remotePort", server.Port.ToString());
            var scene = ConnectionScene.Build(local: false);
            Until(() => scene.Rows.Count == 1);
            // Changed after the row is listed, so only the connect attempt uses this host.
            scene.Host.text = host;
            scene.Rows[0].ConnectButton.onClick.Invoke();
            if (refusal == null)
            {
                Until(() => server.DriverConnections == 1 && scene.Error.text == "Connecting...");
                Assert.Equal("Connecting", scene.Rows[0].ConnectButtonText.text);
                scene.Connection.ConnectionButtonPressed();
            }
            Until(() => scene.Error.text == message && scene.Rows[0].ConnectButton.interactable && scene.Rows[0].ConnectButtonText.text == "Connect");
            // The tracker is expected to hold "Connection aborted." where the screen says
            // "Aborted", and to hold the app name only as GetHashCode of its quoted form. For
            // example, row two expects "No '" + hash + "' app connected.".
            var tracked = refusal == null ? "Connection aborted." : message.Replace("Secret", "'Secret'".GetHashCode().ToString());
            Assert.True(Tracked("status=failed", "details=" + tracked));
        }
    }

    [Fact]
    public void NewsBannerIsFetchedTypedInAndClosed()
    {
        // With the key gone, the final check reads 0 rather than the -1 default, which proves that
        // closing wrote it.
        PlayerPrefs.DeleteKey("NEWSNUMBER");
        var scene = ConnectionScene.Build(localPort: StandIns.FreePort());
        ConnectionScene.Unlock();
        // The fetched links appear as link1 and link2 keys, with their targets kept in
        // LinkDictionary.
        Until(() => scene.Banner.text == "New in 2.3: read the <link=link1>release notes</link> or <link=link2>contact us</link>."
            && scene.BannerClose.activeSelf);
        Assert.Equal("https://vendor.example/contact-us/", ConnectionController.LinkDictionary["link2"]);
        Assert.True(AltTesterDesktopController.Instance.NewsLoaded);
        scene.Connection.OnNewsClosed();
        Assert.False(AltTesterDesktopController.Instance.NewsLoaded);
        Assert.Equal(0, PlayerPrefs.GetInt("NEWSNUMBER", -1));
    }

    [Fact]
    public void NewsLinksAreReplacedAndQueuedTextsAreTypedWithWholeTags()
    {
        var scene = ConnectionScene.Build();
        scene.Connection.HandleNewMessage("{\"message\":\"<b>See</b> <link=https://a.example/x>https://a.example/x</link> or <link=https://b.example/>b</link>\"}");
        // Links are numbered from 1 in the order they appear; only the tag targets are replaced,
        // and the visible link text stays.
        Assert.Equal(new Dictionary<string, string> { ["link1"] = "https://a.example/x", ["link2"] = "https://b.example/" }, ConnectionController.LinkDictionary);
        // Queued while the first message is still being typed.
        scene.Connection.HandleNewMessage("{\"message\":\"Bye\"}");
        var seen = new List<string>();
        // Records the banner every frame, with a trailing "|" when the close button shows, until
        // "Bye" is complete with close shown.
        Until(() =>
        {
            seen.Add(scene.Banner.text + (scene.BannerClose.activeSelf ? "|" : ""));
            return seen.Last() == "Bye|";
        });
        // Across the first message's partial states, the text with tags stripped reaches the first
        // link's text, and every state is a prefix of the full text. Each state also keeps all
        // tags whole, so no tag is ever typed half.
        var first = seen.Where(text => text.StartsWith("<b>")).ToList();
        Assert.Contains(first, text => Regex.Replace(text, "<.*?>", "").StartsWith("See https://a.example/x "));
        Assert.All(first, text => Assert.StartsWith(Regex.Replace(text, "<.*?>", ""), "See https://a.example/x or b"));
        Assert.All(first, text => Assert.True(Regex.IsMatch(text, "^<b>[^<]*</b>[^<]*<link=link1>[^<]*</link>[^<]*<link=link2>[^<]*</link>$")));
        // "By" shows that Bye was typed letter by letter.
        Assert.Contains("By", seen);

        // Resent once it is shown, the test expects the message to stay whole after two frames
        // instead of being typed out again.
        scene.Connection.HandleNewMessage("{\"message\":\"Bye\"}");
        EngineLoop.RunFrames(2);
        Assert.Equal("Bye", scene.Banner.text);
        Assert.True(scene.BannerClose.activeSelf);
    }
}
