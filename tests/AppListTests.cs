/*
 * Checks the connection screen's app list: each test starts apps, or a remote server, and reads
 * the rows, their order and status texts, and the loading label. LocalScreen builds a local screen
 * on a free port, unlocks it and returns only once the label shows NO_APPS_FOUND. Tests then add
 * apps with App and read scene.Rows. RemoteScreen stores the remote host and port in PlayerPrefs
 * before building a non-local scene, and each remote test runs against an OtherServer that its
 * using block disposes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Program")]
public class AppListTests : ConnectionTestBase
{
    private ConnectionScene LocalScreen(out int port)
    {
        port = StandIns.FreePort();
        var scene = ConnectionScene.Build(localPort: port);
        ConnectionScene.Unlock();
        // Waiting for NO_APPS_FOUND means every test adds its apps to a list known to be empty,
        // with the loading label still shown.
        Until(() => scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        return scene;
    }

    private static ConnectionScene RemoteScreen(OtherServer server)
    {
        PlayerPrefs.SetString("remoteHost", "127.0.0.1");
        PlayerPrefs.SetString("remotePort", server.Port.ToString());
        return ConnectionScene.Build(local: false);
    }

    [Fact]
    public void ListShowsTheAppsOfTheServer()
    {
        var scene = LocalScreen(out int port);
        Assert.True(scene.Loading.gameObject.activeSelf);
        // The command line sets platform, platform version and device id. The expected row shows
        // the app id as the name followed by "-id" and the status "Ok".
        var app = App(port, "Shop", "--platform Android --platformVersion 14 --deviceId phone7", scene);
        var row = scene.Rows.Single();
        Assert.Equal(new[] { "Shop", "Android", "14", "phone7", "Shop-id", "Ok" },
            new[] { row.AppNameText, row.PlatformText, row.PlatformVersionText, row.DeviceIdText, row.AppIdText, row.StatusText }.Select(f => f.text));
        Assert.True(row.ConnectButton.interactable);
        Assert.False(row.LockedFeature.activeSelf);
        Assert.Same(scene.Apps.AppListContent, row.transform.parent);
        Assert.False(scene.Loading.gameObject.activeSelf);

        // Stopping the app must both empty the list and bring the NO_APPS_FOUND label back into
        // view.
        StandIns.Stop(app);
        Until(() => scene.Rows.Count == 0 && scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
        Assert.True(scene.Loading.gameObject.activeSelf);
    }

    [Fact]
    public void RowStatusFollowsEngineBackgroundAndOlderSdk()
    {
        var scene = LocalScreen(out int port);
        App(port, "Unknown", "--engine FOO", scene);
        App(port, "Behind", "--background true", scene);
        App(port, "Old", "--olderVersion true", scene);
        // Rows are compared in the order the apps were added. Of the three statuses, only the
        // older-SDK warning leaves Connect usable.
        Assert.Equal(new[]
        {
            "<#C50000>Error: Unknown game engine. Please wait!</color> False",
            "<#C50000>Error! Application is not running in foreground!</color> False",
            "<#C1AD00>Warning! App uses older sdk!</color> True",
        }, scene.Rows.Select(r => r.StatusText.text + " " + r.ConnectButton.interactable));
        // A second app with an older SDK turns rows three and four (Old and Older) into the
        // one-at-a-time error with Connect disabled. The first two rows are left as they were.
        App(port, "Older", "--olderVersion true", scene);
        Assert.All(scene.Rows.Skip(2), r => Assert.Equal("<#C50000>Error! Only one application with SDK lower than 2.1.0 can be inspected at a time!</color> False",
            r.StatusText.text + " " + r.ConnectButton.interactable));
    }

    [Fact]
    public void SelectedAppStaysFirst()
    {
        var scene = LocalScreen(out int port);
        App(port, "Alpha", scene: scene);
        App(port, "Beta", scene: scene);
        // Selecting the second row (Beta) moves it to the top. Gamma, added afterwards, goes below
        // Alpha rather than above it.
        scene.Rows[1].SelectThisApp();
        App(port, "Gamma", scene: scene);
        Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, scene.Rows.Select(r => r.Name));
    }

    [Fact]
    public void WrongDataShowsItsMessage()
    {
        using (var server = new OtherServer())
        {
            // No List is set on this server, and the screen must end on ERROR_RECEIVING_DATA.
            var scene = RemoteScreen(server);
            Until(() => scene.Loading.text == ConnectedAppsController.ERROR_RECEIVING_DATA);
        }
    }

    [Theory]
    [InlineData(1001, "", true)]
    [InlineData(1000, "An exception has occurred while receiving.", true)]
    [InlineData(1000, "", false)]
    [InlineData(1001, "Bye", false)]
    [InlineData(4001, "Refused", false)]
    public void LostRemoteServerIsAskedAgainOnlyWhenItWentAwayOrReceivingFailed(int code, string reason, bool again)
    {
        using (var server = new OtherServer { List = "[]" })
        {
            var scene = RemoteScreen(server);
            Until(() => scene.Loading.text == ConnectedAppsController.NO_APPS_FOUND);
            server.CloseLists((ushort)code, reason);
            // Only a close with code 1001 and no reason, or code 1000 with the receiving-exception
            // reason, should make the screen open a second list connection. A reason such as
            // "Bye", or a code such as 4001, should not.
            Assert.Equal(again, EngineLoop.RunUntil(() => server.ListConnections == 2, 1));
        }
    }
}
