using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's command line (B1-B8). Each test runs the start with its own fresh HOME (PlayerPrefs,
/// terms file), so no run sees what another test stored.
/// </summary>
[Collection("Program")]
public class BatchModeTests : IDisposable
{
    const string LICENSE = "-batchmode -license not-a-key ";
    readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

    public BatchModeTests()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", oldHome);
        EngineLoop.Reset();
        Directory.Delete(home, true);
    }

    /// <summary>
    /// Starts the start without -batchmode through host (mono, or a copy of it under another name)
    /// and returns the scene it loads (null if none within 30 s); the run keeps going until stopped.
    /// </summary>
    static (Process process, string scene) StartGui(string host = "mono")
    {
        var process = Process.Start(new ProcessStartInfo(host, "\"" + Path.Combine(StandIns.Bin, "AltTesterDesktop.x86_64.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        var scene = Task.Run(() =>
        {
            for (string line; (line = process.StandardOutput.ReadLine()) != null;)
                if (line.StartsWith("Loading scene: "))
                    return line.Substring(15);
            return null;
        });
        return (process, scene.Wait(30000) ? scene.Result : null);
    }

    static string GuiScene()
    {
        var (process, scene) = StartGui();
        StandIns.Stop(process);
        return scene;
    }

    static void AssertQuits(string arguments, string message, string exe = "AltTesterDesktop.x86_64.exe")
    {
        var (code, output) = StandIns.RunDesktop(arguments, 30000, exe);
        Assert.True(output.Contains(message) && code == 1, code + ": " + output.Substring(output.LastIndexOf("GPU VRAM")));
    }

    [Fact]
    public void VersionPrintsTheVersionAndQuitsWithOne()
    {
        AssertQuits("-batchmode -version", "AltTester(R) Desktop version: 2.3.0");
    }

    [Fact]
    public void NoLicenseKeyQuits()
    {
        AssertQuits("-batchmode", "No license key found, please add -license argument");
        AssertQuits("-batchmode -license", "License key added after -license is invalid");
    }

    [Fact]
    public void TermsFlagIsStoredForLaterRuns()
    {
        AssertQuits(LICENSE, "You have not accepted our Terms and Conditions");
        AssertQuits(LICENSE + "-termsAndConditionsAccepted", "\"-port\" argument and a valid value");
        Assert.Contains("<size=24><b>Terms and Conditions", File.ReadAllText(Path.Combine(home, ".alttester", "TermsAndConditions.txt")));
        AssertQuits(LICENSE, "\"-port\" argument and a valid value");
    }

    [Theory]
    [InlineData("", "\"-port\" argument and a valid value for the port is required")]
    [InlineData("-port x", "Port must be a number between 1 and 65535")]
    [InlineData("-port 0", "Port must be a number between 1 and 65535")]
    [InlineData("-port 65536", "Port must be a number between 1 and 65535")]
    public void BadPortQuits(string port, string message)
    {
        AssertQuits(LICENSE + "-termsAndConditionsAccepted " + port, message);
    }

    [Fact]
    public void RefusedActivationQuits()
    {
        AssertQuits(LICENSE + "-termsAndConditionsAccepted -port 65535", "Error: " + SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY);
    }

    [Fact]
    public void RemoveActivationIsRefused()
    {
        AssertQuits("-batchmode -removeActivation", "No license found");
        PlayerPrefs.SetString(SubscriptionController.LICENSEKEYPREF, "not-a-key");
        PlayerPrefs.SetString(SubscriptionController.PRODUCTIDPREF, "1");
        PlayerPrefs.SetString("LicenseInstanceId", "this-machine");
        AssertQuits("-batchmode -removeActivation", "The license key could not be deactivated.");
    }

    [Fact]
    public void SecondInstanceIsRefused()
    {
        // Mono names other processes after their executable, so the first instance runs on a copy
        // of mono that carries the desktop's name.
        string host = Path.Combine(home, "AltTesterDesktop.x86_64");
        File.Copy(Process.GetCurrentProcess().MainModule.FileName, host);
        var (first, scene) = StartGui(host);
        try
        {
            Assert.Equal("NewMainScene", scene);
            AssertQuits("-batchmode", "Another instance of AltTester(R) Desktop is already running.");
            Assert.Equal("QuitApplicationScene", GuiScene());
        }
        finally
        {
            StandIns.Stop(first);
        }
    }

    /// <summary>
    /// Mono names the process after the exe's file name: a name shorter than the player's, or the
    /// player's name with "(R)", starts as the player does.
    /// </summary>
    [Theory]
    [InlineData("Alt", "-batchmode -version", "AltTester(R) Desktop version: 2.3.0")]
    [InlineData("AltTester(R) Desktop.x86_64", "-batchmode", "No license key found")]
    public void OtherProcessNamesStart(string name, string arguments, string message)
    {
        string exe = Path.Combine(StandIns.Bin, name + ".exe");
        File.Copy(Path.Combine(StandIns.Bin, "AltTesterDesktop.x86_64.exe"), exe, true);
        try
        {
            AssertQuits(arguments, message, exe);
        }
        finally
        {
            File.Delete(exe);
        }
    }

    [Fact]
    public void UnsupportedVersionOrNoConnectionQuits()
    {
        const string UNSUPPORTED = "Unsupported AltTester(R) Desktop version.";
        using (TermsTests.SiteFile("minimum-desktop-version.txt", "2.3.1"))
        {
            AssertQuits("-batchmode", UNSUPPORTED);
            Assert.Equal("QuitApplicationScene", GuiScene());
        }
        string vendor = Environment.GetEnvironmentVariable("VENDOR_URL");
        Environment.SetEnvironmentVariable("VENDOR_URL", "http://127.0.0.1:" + StandIns.FreePort());
        try
        {
            var (code, output) = StandIns.RunDesktop("-batchmode");
            Assert.Contains(UNSUPPORTED, output);
            // No connection is told apart from a failed version check (the GUI picks its quit text by it).
            Assert.DoesNotContain("version check request", output);
            Assert.Equal(1, code);
            Assert.Equal("QuitApplicationScene", GuiScene());
        }
        finally
        {
            Environment.SetEnvironmentVariable("VENDOR_URL", vendor);
        }
    }

    [Fact]
    public void GuiStartLoadsTheMainScene()
    {
        Assert.Equal("NewMainScene", GuiScene());
    }
}
