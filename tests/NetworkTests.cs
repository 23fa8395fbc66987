/*
 * Covers the update popup, the CLI configuration download, and the HTTP, certificate and tracking
 * helpers. Private methods and fields are reached through reflection on instances made without
 * constructors. Network failures are produced locally: a listener that never answers and a port
 * with no listener. The certificates are made by openssl in a temporary folder that is removed
 * afterwards.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AltTesterDesktop.Networking;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The new version popup (P3), the CLI configuration (P7) and the helpers the vendor site's answers
/// go through: NetworkController, CertificateValidator, Tracker.
/// </summary>
[Collection("Program")]
public class NetworkTests
{
    [Fact]
    public void NewVersionPopupReadsTheVersionsPage()
    {
        var root = LicenseTests.Scene("Panel", typeof(CanvasPanelController), "Panel/Description", typeof(TextMeshProUGUI),
            "Popup", typeof(NewVersionUpdateController));
        var popup = root.GetComponentInChildren<NewVersionUpdateController>(true);
        // The fields are wired by hand while the root is still inactive, before the controller
        // wakes.
        popup.UpdatePanel = root.GetComponentInChildren<CanvasPanelController>(true);
        popup.PopupDescription = root.GetComponentInChildren<TMP_Text>(true);
        // The panel starts hidden, so only the popup deciding to show it could make it active.
        popup.UpdatePanel.gameObject.SetActive(false);
        bool tracking = false;
        // Only a page-side "on" status counts; licence-side changes are ignored. Its arrival shows
        // the page was processed.
        UiEvents.TrackingStatusChangedEventHandler onTracking = (on, fromLicense) => tracking |= on && !fromLicense;
        UiEvents.Instance.TrackingStatusChanged += onTracking;
        var console = Console.Out;
        var log = new StringWriter();
        // Console output is captured so the test can check for exception text. The finally block
        // restores the console even on failure.
        Console.SetOut(log);
        try
        {
            root.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => tracking, 10));
            EngineLoop.RunFrames(3);
        }
        finally
        {
            Console.SetOut(console);
            UiEvents.Instance.TrackingStatusChanged -= onTracking;
            EngineLoop.Reset();
        }
        // The page offers 2.3.0, this version: nothing newer to show (and no download for Linux).
        Assert.False(popup.UpdatePanel.gameObject.activeSelf);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Theory]
    [InlineData("2.3.0.exe", "2.3.0", true)]
    [InlineData("2.3.1.dmg", "2.3.0", false)]
    [InlineData("2.2.9", "2.3.0", true)]
    [InlineData("2.10.0", "2.9.0", false)]
    [InlineData("3.0.0", "2.9.9", false)]
    [InlineData("1.9.9", "2.0.0", true)]
    public void ReleasedVersionIsComparedByNumbers(string released, string current, bool equalOrNewer)
    {
        var method = typeof(NewVersionUpdateController).GetMethod("isCurrentVersionEqualOrNewer", BindingFlags.Instance | BindingFlags.NonPublic);
        var popup = FormatterServices.GetUninitializedObject(typeof(NewVersionUpdateController));
        Assert.Equal(equalOrNewer, method.Invoke(popup, new object[] { released, current }));
    }

    [Fact]
    public async Task CliConfigurationIsFetched()
    {
        var configuration = await CLIConfiguration.FetchConfigurationAsync();
        Assert.Equal("1.0.0", configuration.Version);
        Assert.EndsWith("cli-windows-x64.zip", configuration.WindowsX64Url);
        Assert.EndsWith("cli-macos-x64.zip", configuration.MacOSX64Url);
        Assert.EndsWith("cli-macos-arm64.zip", configuration.MacOSARM64Url);
    }

    /// <summary>
    /// Messages are matched by prefix, so the parser may add detail. The last row is truncated
    /// JSON.
    /// </summary>
    [Theory]
    [InlineData("{'CLI_VERSION':'1','WINDOWS_X64_URL':'w','MACOS_X64_URL':'m'}", "CLI configuration is missing macOS ARM64 download URL")]
    [InlineData("{'CLI_VERSION':' ','WINDOWS_X64_URL':'w','MACOS_X64_URL':'m','MACOS_ARM64_URL':'a'}", "CLI configuration is missing Version")]
    [InlineData(" ", "Failed to fetch CLI configuration: empty response")]
    [InlineData("{'CLI_VERSION':", "Unexpected end of content")]
    public async Task BadCliConfigurationIsRefused(string json, string message)
    {
        // The using block scopes the site file that TermsTests.SiteFile provides with this JSON,
        // and disposes it after the fetch.
        using (TermsTests.SiteFile("cli-config.json", json))
        {
            // Stays null if nothing is thrown. StartsWith then fails, so a missing refusal fails
            // the test.
            string error = null;
            try
            {
                await CLIConfiguration.FetchConfigurationAsync();
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }
            Assert.StartsWith(message, error);
        }
    }

    [Fact]
    public async Task PostAnswersTimeOutAndFailedSend()
    {
        // Port 0 lets the system choose. The listener accepts the connection but never replies, so
        // Post has to give up on its own.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var timedOut = await NetworkController.Post("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", new StringContent("x"), 2, 200);
            Assert.Equal(HttpStatusCode.RequestTimeout, timedOut.StatusCode);
            // A timeout comes back as a 408 response whose body is the timeout message, the form
            // the licence checkers consume.
            Assert.Equal(SubscriptionController.ERROR_WEBREQUEST_TIMEOUT, await timedOut.Content.ReadAsStringAsync());
        }
        finally
        {
            silent.Stop();
        }
        // Nothing listens on this port, so the send fails. It is reported as status 212 with the
        // HTTP-exception message as body.
        var failed = await NetworkController.Post("http://127.0.0.1:" + StandIns.FreePort() + "/", new StringContent("x"), 2, 5000);
        Assert.Equal(212, (int)failed.StatusCode);
        Assert.Equal(SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION, await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public void CertificateValidatorOpensOnlyAKeyFileWithItsPassword()
    {
        // A random folder under the temp path, deleted with its contents in the finally block.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        void Openssl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is drained before WaitForExit, so a full pipe cannot block the
                // child process.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
        try
        {
            // A self-signed certificate for localhost, valid one day, with its key written
            // unencrypted.
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=localhost -days 1");
            // Mono reads only the older PKCS#12 algorithms.
            Openssl("pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:secret -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            string pfx = Path.Combine(folder, "cert.pfx");
            Assert.True(CertificateValidator.IsCertificateValid(pfx, "secret", out string good), good);
            Assert.False(CertificateValidator.IsCertificateValid(pfx, "wrong", out string wrong));
            Assert.StartsWith("The certificate could not be opened", wrong);
            // A PEM file with the certificate alone has no private key, so it is refused even
            // though it opens.
            Assert.False(CertificateValidator.IsCertificateValid(Path.Combine(folder, "cert.pem"), "", out string noKey));
            Assert.Equal("The certificate has no private key.", noKey);
            Assert.False(CertificateValidator.IsCertificateValid(Path.Combine(folder, "none.pfx"), "secret", out string missing));
            Assert.StartsWith("The certificate file was not found", missing);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Theory]
    [InlineData(true, false, true)]
    [InlineData(false, false, false)]
    [InlineData(true, true, false)]
    public void TrackerSendsOnlyWhenThePageAllowsAndTheLicenceDoesNot(bool pageAllows, bool licenceDisables, bool sent)
    {
        // The private queue is read from the shared Tracker instance to see whether the event was
        // sent or kept.
        var queue = (IList)typeof(Tracker).GetField("queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Tracker.Instance);
        UiEvents.Instance.OnTrackingStatusChanged(pageAllows, false);
        // The second call sets the licence-side flag (fromLicense true). Sending needs the page
        // flag on and this flag off.
        UiEvents.Instance.OnTrackingStatusChanged(licenceDisables, true);
        Tracker.Instance.AddTracker(TrackerCategory.INSPECTOR, new Details("details=test"));
        Tracker.Instance.SendTracker();
        Assert.Equal(sent, queue.Count == 0);
        // Clears the licence-side flag again, so later tests are not blocked from tracking.
        UiEvents.Instance.OnTrackingStatusChanged(false, true);
    }
}
