/*
 * Drives the inspector's settings panel through its widgets and checks that each change reaches
 * the shared SettingsData, the theme and the engine. Each test builds an InspectorScene and may
 * seed SettingsData before Go, so the panel reads those values when it starts. It then sets
 * dropdowns, sliders, toggles and input fields, and asserts on both the stored data and the
 * visible controls. The licence test switches the subscription status through UiEvents; it expects
 * the plain fields to fall back to defaults while the fields with the Pro suffix keep the user's
 * choices. The file tests use a temporary folder or rewrite the CLI config, and undo this in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AdvancedColorPicker;
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InspectorScene;

[Collection("Program")]
public class SettingsTests
{
    /// <summary>
    /// Object names of the five toggle rows, in the same order as the field names in Switches, so
    /// index i of each list refers to the same setting.
    /// </summary>
    public static readonly string[] Toggles = { "RunLiveUpdateInBackgroundSettings", "ShowDisabledObjectsAtSettings", "CollapseHierarchyAtRefreshSettings", "ZoomInWhenLiveUpdateSettings", "LiveUpdateFramerateAutoAdjustSettings" };

    /// <summary>
    /// Reads the five boolean settings by reflection, appending "Pro" to each name when pro is
    /// true, so one list checks either the active values or the copies kept for the Pro licence; a
    /// field that is not found makes GetField return null and the cast throw.
    /// </summary>
    static bool[] Switches(SettingsData data, bool pro) => new[] { "BackgroundLiveUpdate", "ShowDisabledObjects", "CollapseHierarchyAtRefresh", "ZoomInWhenLiveUpdate", "LiveUpdateFrameRateAutoAdjust" }
        .Select(name => (bool)typeof(SettingsData).GetField(name + (pro ? "Pro" : "")).GetValue(data)).ToArray();

    /// <summary>
    /// Assigning text does not raise onEndEdit, so the event is invoked by hand to run the panel's
    /// handlers the way a user finishing an edit would.
    /// </summary>
    static void Type(TMP_InputField field, string text)
    {
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    [Fact]
    public void SettingsStartFromStoredChoicesAndApplyChanges()
    {
        var s = new InspectorScene().WithSettings();
        var data = s.Desktop.SettingsData;
        // These values are set before Go so the panel reads them on start; the assertion below
        // expects the frame rate to become 30 and both dropdowns to show index 3.
        data.LiveUpdateFrameRate = 50;
        data.MaxFrameRate = 120;
        data.ImageQuality = 25;
        s.Go();
        var panel = s.Get<CanvasPanelController>("SettingsPanel");
        // The panel starts hidden and is opened before its child controls are looked up.
        Assert.False(panel.gameObject.activeSelf);
        panel.Show();
        var rate = s.Get<TMP_InputField>("LiveUpdateFrameRateSettings/InputField (TMP)");
        var maxRate = s.Get<TMP_Dropdown>("MaxFramerateSettings/Dropdown");
        Assert.Equal((30, "30", 3, 3), (data.LiveUpdateFrameRate, rate.text, maxRate.value, s.Settings.ImageQualityDropDown.value));

        // Index 1 of the theme dropdown is expected to select UITheme.Light; a fresh ThemeData set
        // to Light gives the text colour the desktop theme should now have.
        s.Get<TMP_Dropdown>("ThemeSettings/Dropdown").value = 1;
        var light = new ThemeData();
        light.SetThemeColors(UITheme.Light);
        Assert.Equal((UITheme.Light, light.TextColor), (data.UITheme, s.Desktop.ThemeData.TextColor));
        // Dropdown index 1 is expected to mean 30 fps, stored and also applied to
        // Application.targetFrameRate.
        maxRate.value = 1;
        Assert.Equal((30, 30), (data.MaxFrameRate, Application.targetFrameRate));
        // Quality index 1 is expected to store 75.
        s.Settings.ImageQualityDropDown.value = 1;
        Assert.Equal(75, data.ImageQuality);
        // One colour change is expected to update both the stored AltColor and the preview image.
        s.Get<ColorPicker>("ColorPicker").CurrentColor = new Color(0, 1, 0);
        Assert.Equal((new AltColor(0, 1, 0), new Color(0, 1, 0)), (data.HighlightColor, s.Settings.HighlightColorPreviewImage.color));
        // The slider and its input field stay in step: 2.5 on the slider shows as "2.5" in the
        // field, and 12 on the frame-rate slider shows as "12".
        s.Get<Slider>("HighlightWidthSettings/Slider").value = 2.5f;
        Assert.Equal((2.5f, "2.5"), (data.HighlightWidth, s.Get<TMP_InputField>("HighlightWidthSettings/InputField (TMP)").text));
        s.Get<Slider>("LiveUpdateFrameRateSettings/Slider").value = 12;
        Assert.Equal((12, "12"), (data.LiveUpdateFrameRate, rate.text));
        // Clicking each toggle once turns it from off to on, so every value Switches reads without
        // the Pro suffix is expected true; with frame-rate auto-adjust on, the frame-rate slider
        // is expected to be non-interactive.
        foreach (var toggle in Toggles)
        {
            s.Get<Toggle>(toggle + "/Toggle").OnPointerClick(Left);
        }
        Assert.All(Switches(data, false), Assert.True);
        Assert.False(s.Get<Slider>("LiveUpdateFrameRateSettings/Slider").interactable);

        s.Get<Button>("DownloadCLIButton").OnPointerClick(Left);
        // The CLI check finishes later, so the engine loop runs for up to 10 seconds until a
        // message appears; the message says version 1.0.0 has no build for this system, and the
        // download button is disabled.
        Assert.True(EngineLoop.RunUntil(() => s.Cli.MessageText.text != "", 10));
        Assert.Equal("The CLI 1.0.0 is not available for this operating system.", s.Cli.MessageText.text);
        Assert.False(s.Cli.DownloadButton.interactable);

        // The colour picker section is opened first so the back button can be seen closing it as
        // well as hiding the panel; the single False over an OR fails if either is still open.
        var colorPanel = s.Get<Toggle>("ColorPicker/Header");
        colorPanel.isOn = true;
        s.Get<Button>("Header/BackButton").OnPointerClick(Left);
        Assert.False(panel.gameObject.activeSelf || colorPanel.isOn);
    }

    [Fact]
    public void FreeLicenceShowsTheDefaultsAndKeepsTheProChoices()
    {
        var s = new InspectorScene().WithSettings();
        s.Go();
        var data = s.Desktop.SettingsData;
        var theme = s.Get<TMP_Dropdown>("ThemeSettings/Dropdown");
        theme.value = 1;
        // Index 0 here is expected to mean 15 fps, as the Pro values below show.
        s.Get<TMP_Dropdown>("MaxFramerateSettings/Dropdown").value = 0;
        s.Get<ColorPicker>("ColorPicker").CurrentColor = new Color(0, 1, 0);
        s.Get<Slider>("HighlightWidthSettings/Slider").value = 3;
        s.Get<Slider>("LiveUpdateFrameRateSettings/Slider").value = 9;
        foreach (var toggle in Toggles)
        {
            s.Get<Toggle>(toggle + "/Toggle").isOn = true;
        }

        // Switching to COMMUNITY is expected to reset the text colour to a fresh ThemeData's
        // default while the dropdown and UITheme still say Light, reset the plain fields to 60,
        // red, 1.05 and 5, keep 15, green, 3 and 9 in the Pro copies, and show every toggle off.
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.COMMUNITY);
        Assert.Equal((new ThemeData().TextColor, 1, UITheme.Light), (s.Desktop.ThemeData.TextColor, theme.value, data.UITheme));
        Assert.Equal((60, new AltColor(1, 0, 0), 1.05f, 5), (data.MaxFrameRate, data.HighlightColor, data.HighlightWidth, data.LiveUpdateFrameRate));
        Assert.Equal((15, new AltColor(0, 1, 0), 3f, 9), (data.MaxFrameRatePro, data.HighlightColorPro, data.HighlightWidthPro, data.LiveUpdateFrameRatePro));
        Assert.All(Switches(data, false), Assert.False);
        Assert.All(Switches(data, true), Assert.True);
        Assert.All(Toggles, toggle => Assert.False(s.Get<Toggle>(toggle + "/Toggle").isOn));

        // Switching back to PRO is expected to copy the Pro values into the plain fields and apply
        // the chosen theme again.
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.PRO);
        Assert.NotEqual(new ThemeData().TextColor, s.Desktop.ThemeData.TextColor);
        Assert.Equal((15, new AltColor(0, 1, 0), 3f, 9), (data.MaxFrameRate, data.HighlightColor, data.HighlightWidth, data.LiveUpdateFrameRate));
        Assert.All(Switches(data, false), Assert.True);
    }

    [Fact]
    public void TestsFolderAndCertificateAreCheckedBeforeSaving()
    {
        // A folder with a unique name, removed in finally even when an assertion fails.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        try
        {
            var pfx = Path.Combine(dir, "server.pfx");
            // Runs openssl through sh to make a self-signed localhost certificate and pack it with
            // its key into server.pfx under password "pw"; WaitForExit makes sure the file exists
            // before it is used.
            Process.Start(new ProcessStartInfo("sh", "-c 'openssl req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=localhost 2>/dev/null && openssl pkcs12 -export -legacy -out server.pfx -inkey k.pem -in c.pem -passout pass:pw'") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
            var s = new InspectorScene().WithSettings();
            var data = s.Desktop.SettingsData;
            // A subfolder that does not exist, so the panel starts with the field tinted and
            // Browse disabled.
            data.TestsPath = Path.Combine(dir, "missing");
            s.Go();
            s.Get<CanvasPanelController>("SettingsPanel").Show();
            var folder = s.Get<TMP_InputField>("TestsAreSavedAt/Path");
            var browse = s.Get<Button>("TestsAreSavedAt/Browse");
            var tint = folder.GetComponent<ImageThemeColorController>();
            Assert.Equal((false, true), (browse.interactable, tint.CustomImageColor));
            // Surrounding spaces and double quotes are expected to be stripped: the folder is
            // stored and echoed bare, Browse is enabled and the tint cleared.
            Type(folder, " \"" + dir + "\" ");
            Assert.Equal((dir, dir, true, false), (data.TestsPath, folder.text, browse.interactable, tint.CustomImageColor));
            // A file path is not accepted as a folder: the previous folder stays stored while
            // Browse is disabled and the field tinted again.
            Type(folder, pfx);
            Assert.Equal((dir, false, true), (data.TestsPath, browse.interactable, tint.CustomImageColor));

            var path = s.Get<TMP_InputField>("SecureWebSocket/Path");
            var password = s.Get<TMP_InputField>("SecureWebSocket/Password");
            var error = s.Get<TMP_Text>("ErrorMessage/TextError");
            // The password is entered first, and the single quotes around the path are expected to
            // be stripped; under the current licence the error panel reports that secure WebSocket
            // is not supported, and no path is stored.
            Type(password, "pw");
            Type(path, "'" + pfx + "'");
            Assert.Contains("does not support secure WebSocket", error.text);
            Assert.Equal((true, ""), (error.transform.parent.gameObject.activeSelf, data.ServerCertificatePath));
            // A PRO licence tagged SECURE_SERVER lets the certificate be checked: a wrong password
            // is reported, and the right one stores path and password and hides the error panel.
            SubscriptionController.CurrentCapabilities = new LicenseCapabilities { LicenseType = LicenseType.PRO, CapabilityTags = new[] { "SECURE_SERVER" } };
            Type(password, "wrong");
            Assert.Contains("password is wrong", error.text);
            Type(password, "pw");
            Assert.Equal((pfx, "pw", false), (data.ServerCertificatePath, data.ServerCertificatePassword, error.transform.parent.gameObject.activeSelf));
            // After one click the password field is expected to use the Password content type.
            s.Get<Button>("Password/ShowPasswordButton").OnPointerClick(Left);
            Assert.Equal(TMP_InputField.ContentType.Password, password.contentType);
            // An empty path is expected to clear the stored certificate path.
            Type(path, "");
            Assert.Equal("", data.ServerCertificatePath);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void CliPanelTellsWhyTheConfigurationCannotBeUsed()
    {
        // The CLI config in the site folder under StandIns.Bin is read first and written back in
        // finally, so later tests see its original content.
        var file = Path.Combine(StandIns.Bin, "site", "cli-config.json");
        var saved = File.ReadAllText(file);
        try
        {
            // A config with a version but no download URLs; the panel is expected to name the
            // missing Windows URL and leave DownloadUrl null.
            File.WriteAllText(file, "{\"CLI_VERSION\":\"2.0.0\"}");
            var s = new InspectorScene().WithCli();
            s.Go();
            s.Cli.Show();
            Assert.True(EngineLoop.RunUntil(() => s.Cli.MessageText.text != "", 10));
            Assert.Equal("CLI configuration is missing Windows download URL", s.Cli.MessageText.text);
            Assert.Null(s.Cli.DownloadUrl);
        }
        finally
        {
            File.WriteAllText(file, saved);
        }
    }
}
