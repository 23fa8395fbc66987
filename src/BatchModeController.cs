/*
 * Decides at startup between the graphical app and a headless server mode, and in headless mode
 * checks the environment and license before starting the server. Start reads the command-line
 * flags, looks for another running instance and asks a remote endpoint whether this version is
 * still supported; in GUI mode it only picks which scene to load. In batch mode it logs system
 * details, may send tracking, then runs the license, terms and port checks in a fixed order and
 * quits with code 1 on the first failure. After activation the server runs on its own thread,
 * while repeating invocations recheck the license, flush tracking and recheck the terms. Quitting
 * deactivates a license that passed validation.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Altom.AltTester.Server;
using AltTesterDesktop.Networking;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Threading;
using AltWebSocketSharp;
using System.Text;

public class BatchModeController : MonoBehaviour
{
    /// <summary>
    /// These flags and strings are set only by getCommandLineArguments, which Start calls before
    /// any branch reads them.
    /// </summary>
    bool removeActivation;
    bool batchmode = false;
    bool isLicenseFlagPresent;
    bool tacAccepted;
    bool getVersion;
    /// <summary>
    /// Kept as the raw argument; portValidation parses it at startup, and recheckSubscription
    /// parses it again with int.Parse when it restarts the server.
    /// </summary>
    string localPort = "";
    string license = "";
    string certificatePath = "";
    string certificatePassword = "";
    /// <summary>
    /// Assigned on the server thread in startAltServerInBatchMode and cleared by stopServer; null
    /// means no server is running, which recheckSubscription uses to decide on a restart.
    /// </summary>
    public AltServer Server = null;
    /// <summary>
    /// Highest app and driver connection counts seen so far; a tracker event is sent only when a
    /// new count is above the stored one.
    /// </summary>
    private int maxNoOfApps = 0;
    private int maxNoOfDrivers = 0;

    private Tracker tracker;
    /// <summary>
    /// Set only after activation succeeds and the license is not community; OnApplicationQuit
    /// deactivates only when this is true.
    /// </summary>
    private bool isValidationSuccessful = false;

    protected async void Start()
    {
        // Subscribed before the mode split, so a terms withdrawal reported later ends the process
        // in either mode; OnDestroy removes it.
        UiEvents.Instance.TermsAndConditionsAccepted += termsAndConditionChangedStatus;
        getCommandLineArguments();
        bool isDesktopOpen = checkForDesktopOpenInstance(Process.GetCurrentProcess(), Process.GetProcesses());
        string mode = batchmode ? "batchmode" : "GUI";
        this.tracker = Tracker.Instance;
        this.tracker.Config(AltTesterDesktopController.GetTrackingInstanceId());
        this.tracker.AddTracker(TrackerCategory.DESKTOP, new Details("details=" + mode));
        this.tracker.AddTracker(TrackerCategory.VERSION, new Details("details=" + Application.version));
        // The version check runs in both modes; with no connection it reports unsupported with the
        // text "No internet connection.", which the GUI branch tells apart by exact comparison.
        var isUnsupportedVersion = await this.isDesktopVersionUnsupported();
        if (!batchmode)
        {
            try
            {
                if (isDesktopOpen)
                {
                    // The quit scene reads this static text, so it has to be set before LoadScene.
                    QuitApplicationController.QUIT_APPLICATION_TEXT = QuitApplicationController.MULTIPLE_DESKTOP_OPEN_DETECTED;
                    SceneManager.LoadScene("QuitApplicationScene");
                }
                else if (isUnsupportedVersion.Item1)
                {
                    if (isUnsupportedVersion.Item2.Equals("No internet connection."))
                    {
                        QuitApplicationController.QUIT_APPLICATION_TEXT = QuitApplicationController.NO_INTERNET_CONNECTION;
                    }
                    else
                    {
                        QuitApplicationController.QUIT_APPLICATION_TEXT = QuitApplicationController.UNSUPPORTED_DESKTOP_VERSION;
                    }
                    SceneManager.LoadScene("QuitApplicationScene");
                }
                else
                {
                    SceneManager.LoadScene("NewMainScene");
                }
            }
            catch (Exception exception)
            {
                LogsUtils.Log(LogType.Error, exception.Message, "");
                Application.Quit(1);
            }
            // The GUI path ends here; everything below runs only with -batchmode.
            return;
        }

        this.getInfo();
        await this.checkIfWeNeedToSendTracking();
        // Each branch below ends the process with code 1, so -version takes precedence over the
        // instance check, which takes precedence over the version check.
        if (getVersion)
        {
            LogsUtils.Log(LogType.Log, "AltTester(R) Desktop version: " + Application.version, "");
            Application.Quit(1);
        }
        else if (isDesktopOpen)
        {
            LogsUtils.Log(LogType.Log, "Another instance of AltTester(R) Desktop is already running. Closing this instance.", "");
            Application.Quit(1);
        }
        else if (isUnsupportedVersion.Item1)
        {
            LogsUtils.Log(LogType.Log, "Unsupported AltTester(R) Desktop version. Please update the application to the latest version.", "");
            Application.Quit(1);
        }
        else
        {
            // The result is not checked here, so batch mode continues whatever this reports.
            await NetworkController.CheckForInternetConnection(true);

            SubscriptionController subscriptionController = new SubscriptionController();

            showAsciiLogo();

            // Limits the main loop to five frames per second; the server runs on its own thread
            // and the timers below fire by game time.
            Application.targetFrameRate = 5;

            if (removeActivation)
            {
                // -removeActivation only deactivates and quits, with exit code 0 on success and 1
                // on failure; no server is started.
                var (success, message) = await subscriptionController.DeactivateLicense();
                Application.Quit(success ? 0 : 1);
                LogsUtils.Log(LogType.Log, message, "");
            }
            else
            {
                // Retrieve the license key, check if it is outdated and activate it if needed ----------
                if (isLicenseFlagPresent && license.IsNullOrEmpty())
                {
                    LogsUtils.Log(LogType.Log, "License key added after -license is invalid, please add -license argument followed by a valid license", "");
                    Application.Quit(1);
                    return;
                }
                if (!isLicenseFlagPresent)
                {
                    // Without the flag the stored key is used; an empty result is rejected just
                    // below.
                    license = subscriptionController.GetLicenseKey();
                }
                if (license.IsNullOrEmpty())
                {
                    LogsUtils.Log(LogType.Log, "No license key found, please add -license argument followed by a valid license", "");
                    Application.Quit(1);
                    return;
                }

                await TermsAndConditionsController.CheckTAC(false, false);

                // Terms not yet accepted pass only if -termsAndConditionsAccepted was given, which
                // also records the acceptance and saves it.
                if (!TermsAndConditionsController.TermsAndConditionsAccepted)
                {
                    if (tacAccepted)
                    {
                        this.tracker.AddTracker(TrackerCategory.T_AND_C, new Details("details=accepted_bm"));
                        this.tracker.SendTracker();
                        TermsAndConditionsController.SaveTACParamsToRegistry();
                    }
                    else
                    {
                        LogsUtils.Log(LogType.Log, "You have not accepted our Terms and Conditions: https://vendor.example/terms-and-conditions/. Please add -termsAndConditionsAccepted argument to continue", "");
                        Application.Quit(1);
                        return;
                    }
                }

                // The port is checked before activation, so a bad port quits before any license is
                // activated.
                if (!portValidation(localPort, out int port))
                {
                    Application.Quit(1);
                    return;
                }

                var (licenseActivated, activateLicenseMessage) = await subscriptionController.ActivateLicense(license);
                if (!licenseActivated)
                {
                    LogsUtils.Log(LogType.Error, activationErrorMessage(activateLicenseMessage), "");
                    Application.Quit(1);
                    return;
                }
                // Activation can succeed with a community license, but batch mode still refuses to
                // start the server with it.
                if (SubscriptionController.GetCapabilities().LicenseType == LicenseType.COMMUNITY)
                {
                    LogsUtils.Log(LogType.Error, "Use a Pro or Enterprise license to run the server in batchmode", "");
                    Application.Quit(1);
                    return;
                }

                isValidationSuccessful = true;

                // A key of 40 characters or fewer only logs a warning and still goes on to start
                // the server.
                if (license.Length <= 40)
                {
                    LogsUtils.Log(LogType.Warning, "Your current version of LicenseKey is outdated. Please log into your account to update your license before the end of 2024", "");
                }

                await SubscriptionController.GetSupportedSdkVersions();

                // Returns at once because the server starts on its own thread; the timers below
                // name their methods by string, so renaming recheckSubscription,
                // sendTrackerPeriodically or checkTAC stops them from running.
                startAltServerInBatchMode(port);

                // Schedule license recheck process
                InvokeRepeating("recheckSubscription", 300f, 300f);

                // Schedule tracker to send data every 2 minutes
                InvokeRepeating("sendTrackerPeriodically", 2 * 60, 2 * 60);

                //Schedule recheck for TAC
                InvokeRepeating("checkTAC", 86400f, 86400f);
            }
        }

    }

    /// <summary>
    /// Builds one multi-line log entry of hardware details from Unity's SystemInfo; Start calls it
    /// only in batch mode, before the license steps.
    /// </summary>
    private void getInfo()
    {
        StringBuilder systemInfo = new StringBuilder();

        systemInfo.AppendLine("System Information:");
        systemInfo.AppendLine("Operating System: " + SystemInfo.operatingSystem);
        systemInfo.AppendLine("Device Model: " + SystemInfo.deviceModel);
        systemInfo.AppendLine($"Device Type: {SystemInfo.deviceType}");
        systemInfo.AppendLine("CPU Info:");
        systemInfo.AppendLine("Processor Name: " + SystemInfo.processorType);
        systemInfo.AppendLine($"Processor Frequency: {SystemInfo.processorFrequency} MHz");
        systemInfo.AppendLine($"Number of Cores: {SystemInfo.processorCount}");
        systemInfo.AppendLine("RAM Info:");
        systemInfo.AppendLine($"Total RAM: {SystemInfo.systemMemorySize} MB");
        systemInfo.AppendLine("GPU Info:");
        systemInfo.AppendLine("GPU Name: " + SystemInfo.graphicsDeviceName);
        systemInfo.AppendLine($"GPU VRAM: {SystemInfo.graphicsMemorySize} MB");

        LogsUtils.Log(LogType.Log, systemInfo.ToString(), "");
    }

    /// <summary>
    /// Flushes any queued tracker data and unsubscribes from the shared event so it no longer calls
    /// into this destroyed object.
    /// </summary>
    protected void OnDestroy()
    {
        this.tracker.SendTracker();
        UiEvents.Instance.TermsAndConditionsAccepted -= termsAndConditionChangedStatus;
    }

    /// <summary>
    /// Runs once a day through InvokeRepeating, which cannot await it, hence async void; if the
    /// terms are withdrawn, termsAndConditionChangedStatus handles the event.
    /// </summary>
    private async void checkTAC()
    {
        await TermsAndConditionsController.CheckTAC(true, false);
    }

    /// <summary>
    /// Acceptance is ignored; a withdrawal ends the process with code 1 whichever mode is running.
    /// </summary>
    private void termsAndConditionChangedStatus(bool tacAccepted)
    {
        if (!tacAccepted)
        {
            LogsUtils.Log(LogType.Error, "The Terms and Conditions have been updated. Please accept them again using the following parameter: -termsAndConditionsAccepted.", "");
            Application.Quit(1);
        }
    }

    /// <summary>
    /// Looks for a plain text marker in the response body; only its presence turns tracking on and
    /// sends queued data, while a failed status or a missing marker changes nothing.
    /// </summary>
    private async Task checkIfWeNeedToSendTracking()
    {
        HttpResponseMessage response = await NetworkController.Get(NetworkController.ALTTESTERDOTCOM + "/alttester-desktop-versions");
        if (response.IsSuccessStatusCode)
        {
            string responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent.Contains("AltDesktopTracking:true"))
            {
                UiEvents.Instance.OnTrackingStatusChanged(true, false);
                this.tracker.SendTracker();
            }
        }
    }
    /// <summary>
    /// Deactivation is waited on synchronously for at most 10 seconds because the process is
    /// exiting; after the timeout quitting goes on.
    /// </summary>
    public void OnApplicationQuit()
    {
        // Deactivate license only if it was activated
        if (batchmode && isValidationSuccessful)
        {
            new SubscriptionController().DeactivateLicense().Wait(10000);
        }
    }

    /// <summary>
    /// Runs every five minutes; without a connection the server is stopped but the process keeps
    /// running, so a later run can start it again once the license checks out.
    /// </summary>
    private async void recheckSubscription()
    {
        if(!await NetworkController.CheckForInternetConnection(printLogError: false))
        {
            LogsUtils.Log(LogType.Error, "No internet connection available, please check your network.", "");
            stopServer();
            return;
        }

        SubscriptionController subscriptionController = new SubscriptionController();

        var (isLicenseActive, licenseCheckIsError) = await subscriptionController.CheckLicense();
        if (isLicenseActive)
        {
            // A server stopped by an earlier network loss is started again.
            if (Server == null)
            {
                startAltServerInBatchMode(int.Parse(localPort));
            }
            return;
        }

        // An inactive license gets one activation attempt with the key from startup; failure ends
        // the process, success restarts a stopped server.
        var (success, message) = await subscriptionController.ActivateLicense(license);

        if (!success)
        {
            LogsUtils.Log(LogType.Error, "Failed to check your license, please verify your subscription", "");
            Application.Quit(1);
        }
        else
        {
            if (Server == null)
            {
                startAltServerInBatchMode(int.Parse(localPort));
            }
        }
    }

    /// <summary>
    /// Setting the field to null is what makes recheckSubscription start a new server later.
    /// </summary>
    private void stopServer()
    {
        if (Server != null)
        {
            Server.Stop();
            Server = null;
        }
    }

    /// <summary>
    /// Returns true with the parsed port for 1..65535; empty, non-numeric, overflowing or
    /// out-of-range input logs an error and returns false with 13000, which Start never uses
    /// because it quits. Example: "8080" gives true and 8080, while "0" or "70000" give false.
    /// </summary>
    bool portValidation(string portArgument, out int port)
    {
        if (portArgument.IsNullOrEmpty())
        {
            LogsUtils.Log(LogType.Error, "\"-port\" argument and a valid value for the port is required for starting AltTester(R) Server", "");
            port = 13000;
            return false;
        }
        try
        {
            port = int.Parse(portArgument);
            if (port < 1 || port > 65535)
            {
                // Range failures are thrown into the same catch as parse failures, so both produce
                // one message.
                throw new Exception();
            }
        }
        catch (Exception)
        {
            LogsUtils.Log(LogType.Error, "Port must be a number between 1 and 65535", "");
            port = 13000;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scans every argument once; flags that take a value consume the next argument by advancing i,
    /// a flag given last gets no value, unknown arguments are ignored and a repeated flag keeps its
    /// last value. Example: "-port 13000 -license" sets localPort to "13000" and leaves license
    /// empty with isLicenseFlagPresent true.
    /// </summary>
    private void getCommandLineArguments()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-batchmode":
                case "--batchmode":
                    batchmode = true;
                    break;
                case "-removeActivation":
                    removeActivation = true;
                    break;
                case "-termsAndConditionsAccepted":
                    tacAccepted = true;
                    break;
                case "-version":
                    getVersion = true;
                    break;
                case "-port":
                    if (i + 1 < args.Length)
                    {
                        localPort = args[++i];
                    }
                    break;
                case "-license":
                    // The flag is recorded even without a value so Start can tell an empty
                    // -license from no -license at all.
                    isLicenseFlagPresent = true;
                    if (i + 1 < args.Length)
                    {
                        license = args[++i];
                    }
                    break;
                case "-certificatePath":
                    if (i + 1 < args.Length)
                    {
                        certificatePath = args[++i];
                    }
                    break;
                case "-certificatePassword":
                    if (i + 1 < args.Length)
                    {
                        certificatePassword = args[++i];
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Converts the one activation message that carries rich-text markup into plain text for the
    /// console; any other message is returned unchanged.
    /// </summary>
    private string activationErrorMessage(string activateLicenseMessage)
    {
        if (activateLicenseMessage.Equals(
            "This license key cannot be activated. Your subscription does not have any available seats."
                + " <u><b><link=\"https://vendor.example/cart/\">"
                + "You can buy more from here"
                + "</link></b></u>"))
        {
            return "This license key cannot be activated. Your subscription does not have any available seats. You can buy more from here: https://vendor.example/cart/";
        }
        return activateLicenseMessage;
    }

    private void startAltServerInBatchMode(int port)
    {
        // Capabilities are read on the calling thread before the server thread starts, and the
        // lambda captures these locals.
        LicenseCapabilities capabilities = SubscriptionController.GetCapabilities();
        LicenseType licenseType = capabilities.LicenseType;
        Altom.AltTester.Server.GameEngine gameEngine = capabilities.GameEngine;
        int noOfAppConnections = capabilities.NoOfAppConnection;
        int noOfDriverConnections = capabilities.NoOfDriverConnection;
        string[] capabilityTags = capabilities.CapabilityTags;
        int noOfMCPDriverConnections = capabilities.NoOfMCPDriverConnection;
        int noOfCLIDriverConnections = capabilities.NoOfCLIDriverConnection;

        // Secure mode is on only when the certificate check passes; the path and password are
        // handed to the server either way.
        bool secureMode = CertificateValidator.IsCertificateValid(certificatePath, certificatePassword, out string _);

        // The server is built and started on a new thread, so exceptions there are logged on that
        // thread and never reach Start.
        var serverThread = new Thread(() =>
        {
            try
            {
                Server = new AltServer(
                    "0.0.0.0",
                    port,
                    UnityEngine.Debug.Log,
                    licenseType,
                    gameEngine,
                    noOfAppConnections,
                    noOfDriverConnections,
                    capabilityTags,
                    noOfMCPDriverConnections,
                    noOfCLIDriverConnections,
                    secureMode,
                    certificatePath,
                    certificatePassword);

                // Only a new highest count is tracked: driver counts 1, 2, 1, 2, 3 send events for
                // 1, 2 and 3.
                Server.DriverConnectedHandler += delegate (int count)
                {
                    if (maxNoOfDrivers < count)
                    {
                        maxNoOfDrivers = count;
                        this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS, new Details($"usage={count}", "action=driver_connected"));
                        this.tracker.SendTracker();
                    }
                };

                Server.AppConnectedHandler += delegate (int count)
                {
                    if (maxNoOfApps < count)
                    {
                        maxNoOfApps = count;
                        this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS, new Details($"usage={count}", "action=app_connected"));
                        this.tracker.SendTracker();
                    }
                };

                Server.ConnectionLimitExceededHandler += delegate ()
                {
                    this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS, new Details("action=number_of_apps_exceeded"));
                    this.tracker.SendTracker();
                };

                Server.DriverConnectionLimitExceededHandler += delegate ()
                {
                    this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS, new Details("action=number_of_drivers_exceeded"));
                    this.tracker.SendTracker();
                };

                // Each command name becomes one tracker entry with its usage count, and all of
                // them are sent together after the loop.
                Server.CommandTrackingHandler += delegate (Dictionary<string, Int32> commands)
                {
                    foreach (KeyValuePair<string, Int32> command in commands)
                    {
                        this.tracker.AddTracker(TrackerCategory.COMMANDS, new Details("command=" + command.Key, $"usage={command.Value}"));
                    }
                    this.tracker.SendTracker();
                };
                Server.OnPlatformConnected += delegate (string appId, string platform, string gameEngineName)
                {
                    this.tracker.AddTracker(TrackerCategory.CONNECTION, new Details("platform=" + platform, "gameEngine=" + gameEngineName));
                    this.tracker.SendTracker();
                };

                Server.Start();
                // The running message is logged only when Start returns without throwing.
                LogsUtils.Log(LogType.Log, $"AltTester(R) Server is running on port {port}.", "");
            }
            catch (ThreadAbortException)
            {
                LogsUtils.Log(LogType.Log, "AltTester(R) Server starting aborted.", "");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        });

        serverThread.Start();
    }

    /// <summary>
    /// Returns true when another instance appears to be running, or when this process's name
    /// matches none of the expected names for its platform; any platform not listed returns false.
    /// </summary>
    private bool checkForDesktopOpenInstance(Process currentProcess, Process[] allProcesses)
    {
        string currentProcessName = currentProcess.ProcessName;

        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
                string windowsAltTesterDesktopProcessName = "AltTesterDesktop";
                string windowsAltTesterDesktopWithParentheseProcessName = "AltTester(R) Desktop";
                Process[] windowsAltTesterDesktopProcesses = Process.GetProcessesByName(windowsAltTesterDesktopProcessName);
                Process[] windowsAltTesterDesktopWithParentheseProcesses = Process.GetProcessesByName(windowsAltTesterDesktopWithParentheseProcessName);
                // More than one process under either name means this one plus another; for
                // example, one under each name makes 2 and returns true.
                if (windowsAltTesterDesktopProcesses.Length + windowsAltTesterDesktopWithParentheseProcesses.Length > 1)
                {
                    return true;
                }
                // With at most one match, a current process whose name is not one of the two still
                // counts as a duplicate.
                return !currentProcessName.Equals(windowsAltTesterDesktopProcessName) &&
                       !currentProcessName.Equals(windowsAltTesterDesktopWithParentheseProcessName);
            case RuntimePlatform.OSXPlayer:
                string macOSXAltTesterDesktopProcessName = "AltTester(R) Desktop";
                string macOSXAltTesterDesktopWithoutParentheseProcessName = "AltTester Desktop";
                string macOSXAltTesterDesktopWithoutSpacesProcessName = "AltTesterDesktop";
                Process[] macOSXAltTesterDesktopProcesses = Process.GetProcessesByName(macOSXAltTesterDesktopProcessName);
                Process[] macOSXAltTesterDesktopWithoutParentheseProcesses = Process.GetProcessesByName(macOSXAltTesterDesktopWithoutParentheseProcessName);
                Process[] macOSXAltTesterDesktopWithoutSpacesProcesses = Process.GetProcessesByName(macOSXAltTesterDesktopWithoutSpacesProcessName);

                if (macOSXAltTesterDesktopProcesses.Length + macOSXAltTesterDesktopWithoutParentheseProcesses.Length
                    + macOSXAltTesterDesktopWithoutSpacesProcesses.Length > 1)
                {
                    return true;
                }
                return !currentProcessName.Equals(macOSXAltTesterDesktopProcessName) &&
                        !currentProcessName.Equals(macOSXAltTesterDesktopWithoutParentheseProcessName) &&
                        !currentProcessName.Equals(macOSXAltTesterDesktopWithoutSpacesProcessName);
            case RuntimePlatform.LinuxPlayer:
                string linuxAltTesterDesktopProcessName = "AltTesterDesktop.x86_64";
                string linuxAltTesterDesktopWithParentheseProcessName = "AltTester(R) Desktop.x86_64";
                // Takes the part after the last '/' in case the reported name includes a path.
                string[] parts = currentProcessName.Split('/');
                string unityProcessName = parts[parts.Length - 1];
                var targetLength = linuxAltTesterDesktopProcessName.Length;
                // The name is cut to the length of the short name before comparing, so longer
                // variants can still match the first one; a name starting with the parenthesized one matches too.
                currentProcessName = unityProcessName.Substring(0, Math.Min(targetLength, unityProcessName.Length));
                int howManyTimes = 0;
                // Only on Linux is the snapshot from Start searched, and with Contains, so names
                // with extra text around the expected ones also count; the second match returns
                // true.
                foreach (Process process in allProcesses)
                {
                    string name; try { name = process.ProcessName; } catch (InvalidOperationException) { continue; } // exited meanwhile
                    if (name.Contains(linuxAltTesterDesktopProcessName) ||
                        name.Contains(linuxAltTesterDesktopWithParentheseProcessName))
                    {
                        howManyTimes++;
                        if (howManyTimes > 1)
                        {
                            return true;
                        }
                    }
                }
                // Example: "AltTesterDesktop.x86_64" cut to its own 23 characters equals the short
                // name, so the result is false.
                return !currentProcessName.Equals(linuxAltTesterDesktopProcessName) &&
                       !unityProcessName.StartsWith(linuxAltTesterDesktopWithParentheseProcessName);
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns (unsupported, message). Only no connection, status 211, and status 212 with the
    /// error text count as unsupported; status 210, a timeout and any other status let the app
    /// continue.
    /// </summary>
    private async Task<Tuple<bool, string>> isDesktopVersionUnsupported()
    {
        if (!await NetworkController.CheckForInternetConnection(printLogError: false))
        {
            return new Tuple<bool, string>(true, "No internet connection.");
        }

        string desktopVersion = Application.version;
        var formData = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("desktopVersion", desktopVersion)
        });

        HttpResponseMessage response = await NetworkController.Post(NetworkController.LICENSE_MIDDLEWARE_URL + "/check-version", formData, 3, 50000);

        switch ((int)response.StatusCode)
        {
            case 210:
                return new Tuple<bool, string>(false, string.Empty);
            case 211:
                return new Tuple<bool, string>(true, "Unsupported Version");
            case 212:
                string responseContent = await response.Content.ReadAsStringAsync();
                if (responseContent.Contains("An error occurred while sending the request. Please try again."))
                {
                    LogsUtils.Log(LogType.Error, "An error occurred while sending the version check request.", "");
                    return new Tuple<bool, string>(true, "An error occurred while sending the request.");
                }
                return new Tuple<bool, string>(false, string.Empty);
            case 408:
                LogsUtils.Log(LogType.Error, "The version check request took too long.", "");
                return new Tuple<bool, string>(false, string.Empty);
            default:
                LogsUtils.Log(LogType.Error, $"The version check request ended with status code {(int)response.StatusCode}.", "");
                return new Tuple<bool, string>(false, string.Empty);
        }
    }

    /// <summary>
    /// Runs every two minutes from InvokeRepeating to flush queued tracking data.
    /// </summary>
    private void sendTrackerPeriodically()
    {
        this.tracker.SendTracker();
    }

    /// <summary>
    /// Prints a fixed text banner to the Unity log once at batch-mode startup.
    /// </summary>
    private static void showAsciiLogo()
    {
        UnityEngine.Debug.Log(@"
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@%@@@@@@%%@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@%@@@@@@@@@@@@@%@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@%%%%%%%@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@(((@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@&(((((((((((((((((@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/((((((((((((((((((((((((((((*@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/*******(((((((((((((((,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/*************(((,,,,,,,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/**************,,,,,,,,,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/**************,,,,,,,,,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@/**************,,,,,,,,,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@**********,,,,,,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@#****,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@,,%@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@(((,,/((&@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@((((((((,,/((((((((@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@((((((((((((((,,/((((((((((((((@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@%(((((((((((((((((((,,/(((((((((((((((((((@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@((((((((((((((((((((((///,,*///((((((((((((((((((((((@@@@@@@@@@@@@
@@@@@@@@((((((((((((((((((((((((((/////,,*/////(((((((((((((((((((((((((@@@@@@@@
@@@@@**(((((((((((((((((((((((((((,///////////,(((((((((((((((((((((((((((,*@@@@
@@@@@@*****/((((((((((((((((((((((((((,,,,,((((((((((((((((((((((((((,,,,,,@@@@@
@@@@@@@@@@******(((((((((((((((((((((((((((((((((((((((((((((((((,,,,,/@@@@@@@@@
@@@@@@@@@@@@@@(*****((((((((((((((((((((((((((((((((((((((((/,,,,,@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@*****/(((((((((((((((((((((((((((((((,,,,,,@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@******(((((((((((((((((((((((,,,,,,@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@******((((((((((((((*,,,,,#@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@&*****/(((((,,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@****,,,,,@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@,@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@
");
    }
}
