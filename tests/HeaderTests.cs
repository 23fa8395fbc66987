/*
 * Checks the header and quit screen on hierarchies built by InspectorScene. Each test wires its
 * parts, calls Go to run their first frame, then raises UiEvents or clicks with the shared Left
 * event and reads which objects are active and how buttons are tinted. Shown turns a set of
 * GameObjects into a string of 1s and 0s, so "0001" means only the last of four is active.
 */
using System.Linq;
using System.Threading.Tasks;
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;
using Xunit;
using static InspectorScene;

[Collection("Program")]
public class HeaderTests
{
    static string Shown(params GameObject[] objects) => string.Concat(objects.Select(o => o.activeSelf ? 1 : 0));

    [Fact]
    public void QuitScreenShowsItsTextOpensItsLinkAndQuits()
    {
        var s = new InspectorScene();
        // Both objects sit directly under Root, which is where the quit controller's scene finds
        // them.
        var text = Add<TextMeshProUGUI>(s.Root, "QuitApplicationText");
        var quit = Child(s.Root, "QuitApplicationPanel").AddComponent<QuitApplicationController>();
        // Set before Go, so the first frame already shows this text.
        QuitApplicationController.QUIT_APPLICATION_TEXT = QuitApplicationController.UNSUPPORTED_DESKTOP_VERSION;
        s.Go();
        Assert.Equal(QuitApplicationController.UNSUPPORTED_DESKTOP_VERSION, text.text);
        // The mouse position is set before the click; the test expects this click to open the
        // downloads page, recorded in Application.LastOpenedURL.
        Input.mousePosition = new Vector3(49, 0);
        quit.OnPointerClick(Left);
        Assert.Equal("https://vendor.example/downloads/", Application.LastOpenedURL);
        quit.OnQuitButtonPressed();
        // Run on another task with a 5-second limit, so a loop that quitting fails to end fails
        // the test rather than hanging it.
        Assert.True(Task.Run(() => EngineLoop.Run()).Wait(5000));
    }

    [Fact]
    public void HeaderFollowsTheConnectionAndSwitchesPanels()
    {
        var s = new InspectorScene().WithHeader();
        s.Go();
        var h = s.Header;
        var theme = s.Desktop.ThemeData;
        var versions = s.Versions;
        GameObject[] bar = { h.InspectButton.gameObject, h.RecordButton.gameObject, h.ConnectionStatusButton.gameObject, h.ConnectionTitle };
        // Before connecting only the title shows. Once connected, with the connection page hidden,
        // the three buttons show and the title hides.
        Assert.Equal("0001", Shown(bar));
        Assert.Equal("AltDriver v." + AltDriver.VERSION, versions.DriverVersionInputFieldText.text);
        UiEvents.Instance.OnConnectionPageDisplayed(false);
        UiEvents.Instance.OnConnected();
        UiEvents.Instance.OnServerVersionReceived("2.2.0");
        Assert.Equal(("1110", "App SDK v.2.2.0"), (Shown(bar), versions.ServerVersionInputFieldText.text));

        h.RecordButton.OnPointerClick(Left);
        var recorder = s.Root.AddComponent<RecorderController>();
        recorder.MainHeaderController = h;
        recorder.StartRecording();
        // Recording shows the recorder panel and the in-progress marker. The record button takes
        // ButtonColor and inspect takes the accent.
        Assert.Equal(("011", theme.ButtonColor, theme.AccentedColor), (Shown(s.Panels.InspectorPanel, s.Panels.RecorderPanel, h.RecordingInProgress), Tint(h.RecordButton), Tint(h.InspectButton)));

        // The settings panel must open from both the header button and ElementInfoHeaderView.
        var settings = s.Get<CanvasPanelController>("CanvasSettingsPanel/SettingsPanel").gameObject;
        settings.SetActive(false);
        h.SettingsButton.OnPointerClick(Left);
        Assert.True(settings.activeSelf);
        settings.SetActive(false);
        s.Root.AddComponent<ElementInfoHeaderView>().OnSettingsButtonPressed();
        Assert.True(settings.activeSelf);

        // The status button disconnects: inspector panel back, only inspect and record shown,
        // version cleared, tints swapped back.
        AltTesterDesktopController.IsConnected = true;
        h.ConnectionStatusButton.OnPointerClick(Left);
        Assert.Equal((false, "10", "1100", ""), (AltTesterDesktopController.IsConnected, Shown(s.Panels.InspectorPanel, s.Panels.RecorderPanel), Shown(bar), versions.ServerVersionInputFieldText.text));
        Assert.Equal((theme.AccentedColor, theme.ButtonColor), (Tint(h.RecordButton), Tint(h.InspectButton)));
    }

    [Fact]
    public void HelpAndProfileAreExclusiveAndTheFreeLicenceLocksSettings()
    {
        var s = new InspectorScene().WithHeader();
        s.Go();
        var h = s.Header;
        GameObject[] panels = { h.OverlayHelpController.gameObject, h.SubscriptionPanel };
        // The subscription panel starts shown.
        Assert.Equal("01", Shown(panels));
        h.HelpButton.OnPointerClick(Left);
        Assert.Equal("10", Shown(panels));
        h.ProfileButton.OnPointerClick(Left);
        Assert.Equal("01", Shown(panels));
        h.HelpButton.OnPointerClick(Left);
        // Help pressed twice hides it again, leaving neither panel shown.
        h.HelpButton.OnPointerClick(Left);
        Assert.Equal("00", Shown(panels));

        // A community licence shows the lock on settings, and a Pro one hides it.
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.COMMUNITY);
        Assert.True(h.SettingLockedFeature.activeSelf);
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.PRO);
        Assert.False(h.SettingLockedFeature.activeSelf);
    }
}
