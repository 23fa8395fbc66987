/*
 * Runs the connection page: on the local tab it hosts a built-in AltServer, and on the remote tab
 * it targets a server at a user-given host and port. From either tab it connects the driver to the
 * app chosen in ConnectedAppsController. Server start-up and driver connection each run on their
 * own Thread, and those threads never touch the UI directly. They set fields and raise flags
 * (connectionStatusChanged, altServerStatusChanged, secureModeStatusChanged), and Update applies
 * these on the main thread. The server starts only after terms acceptance, a license check and an
 * added license have all arrived through UiEvents, and only while the local tab is active. Once a
 * license is added, news is polled hourly, queued, and typed into a banner by coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Altom.AltTester;
using Altom.AltTester.Server;
using AltTesterDesktop.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FormatException = AltTester.AltTesterSDK.Driver.FormatException;

/// <summary>
/// Awake must run before Start because Start uses hostInputField and portInputField, which Awake
/// looks up by scene path.
/// </summary>
public class ConnectionController : MonoBehaviour
{
    public TMP_Text MessageText;
    public TMP_Text DesktopMessageText;
    public TMP_Text AltServerErrorMessageText;
    public CanvasPanelController ConnectionCanvasPanelController;
    /// <summary>
    /// Static, so IsLocalServerSecure and other classes can reach the running server; each start of
    /// the local server replaces it.
    /// </summary>
    public static AltServer Server;
    public bool ShowLostConnectionMessage;

    private TMP_InputField hostInputField;
    private TMP_InputField portInputField;
    /// <summary>
    /// Passed as the last argument to every AltServer constructed in startAltServer.
    /// </summary>
    private readonly string[] ALLOWEDDRIVERTYPES = new string[] { "DESKTOP", "MCP", "CLI", "CSHARP", "JAVA", "PYTHON", "ROBOT", "SDK" };
    private Tracker tracker;
    /// <summary>
    /// Static and written from the server thread; read by setServerStatus, SwitchServerStatus and
    /// startAltServer, which skips building a server while this is true.
    /// </summary>
    public static bool AltServerIsOn = false;
    /// <summary>
    /// Persisted by ChangeActiveTabColor and read back in Awake; selects which secure flag connect
    /// uses and whether startAltServer may run.
    /// </summary>
    public static bool IsLocalActive = false;
    private ImageThemeColorController localTabThemeController;
    private ImageThemeColorController remoteTabThemeController;
    private string altServerMessageText;
    private string altDesktopMessageText;
    private string altDesktopMessageTextRemoteTab;
    private string altServerConnectionError = "";
    /// <summary>
    /// Holds the last port that validatePort accepted; starts at 13000, which matches the default
    /// stored port used when no preference is saved.
    /// </summary>
    private int currentAltServerPort = 13000;

    private LicenseType licenseType;
    private Altom.AltTester.Server.GameEngine gameEngine;
    private GameObject ipInputFields;
    private GameObject statusInputFields;
    private GameObject serverStatusOn;
    private GameObject serverStatusOff;
    private GameObject secureModeStatusContainer;
    private GameObject secureModeStatusOn;
    private GameObject secureModeStatusOff;
    public GameObject BannerNews { get; private set; }
    public TMP_Text BannerNewsText { get; private set; }
    public GameObject BannerNewsCloseButton { get; private set; }
    private TMP_Text bannerText;
    private TMP_InputField statusInputField;
    private TMP_Text statusSecureMode;
    private TextThemeController statusTextThemeController;
    private Button serverOnButton;
    private const string SECURE_MODE_ON_TOOLTIP_MESSAGE = "Secure mode is active - all communication is encrypted via SSL/TLS.";
    private const string SECURE_MODE_OFF_TOOLTIP_MESSAGE = "Secure mode is disabled - communication is not encrypted.";
    private string localTabMessage = "Keep this app open and the built-in server on while running your tests";
    private string remoteTabMessage = "Connect AltTester® Desktop to your app using an AltTester® Server running outside of the AltTester® Desktop.";
    private const string PORT_VALIDATION_ERROR = "Port must be a number between 1 and 65535";
    public static Dictionary<string, string> LinkDictionary = new Dictionary<string, string>();
    private const string NEWSNUMBERPREF = "NEWSNUMBER";
    public static readonly string ALTTESTER_CART_URL = "https://vendor.example/cart/";
    private static readonly string CONTACT_US_LINK = "https://vendor.example/contact-us/";

    /// <summary>
    /// licenseCheckDone, tacAccepted and licenseAdded are the three event-driven gates that
    /// startAltServer checks together with IsLocalActive.
    /// </summary>
    private bool licenseCheckDone;
    private bool tacAccepted;
    private bool licenseAdded;
    private ConnectedAppsController connectedAppsController;
    /// <summary>
    /// High-water marks of reported app and driver counts; they are never reset, so after a restart
    /// a count is tracked only once it beats the earlier peak.
    /// </summary>
    private int maxNoOfApps;
    private int maxNoOfDrivers;
    /// <summary>
    /// Cleared after every server start so the first platform connection to each new server also
    /// records whether it is secure.
    /// </summary>
    private bool serverTrackingFlagInvoked;
    private string errorMessage;

    private Thread altDriverConnectingThread;
    private Thread altServerThread;

    /// <summary>
    /// These flags let worker threads request UI work; Update consumes each flag and clears it on
    /// the main thread.
    /// </summary>
    private bool connectionStatusChanged;
    private bool altServerStatusChanged;
    /// <summary>
    /// Static, so the static AltServer event handlers are added once per process even if this
    /// component is created again.
    /// </summary>
    private static bool staticServerHandlersAdded;
    private bool secureModeStatusChanged;
    private Status connectionStatusValue;
    /// <summary>
    /// Writing the status only raises connectionStatusChanged; the UI reacts on the next Update
    /// through onChangeStatus, which is why the connect thread can write it.
    /// </summary>
    private Status connectionStatus
    {
        get
        {
            return this.connectionStatusValue;
        }
        set
        {
            this.connectionStatusValue = value;
            this.connectionStatusChanged = true;
        }
    }

    private Button localTabButton;
    private Button remoteTabButton;
    /// <summary>
    /// Callbacks scheduled here from the connect thread are run when Update calls Cycle each frame.
    /// </summary>
    private AltTester.AltTesterSDK.Driver.AltResponseQueue altResponseQueue = new AltTester.AltTesterSDK.Driver.AltResponseQueue();

    /// <summary>
    /// News texts waiting to be typed into the banner; isProcessingQueue is true while
    /// processBannerQueueCoroutine drains it, so only one drain runs at a time.
    /// </summary>
    private Queue<BannerRequest> bannerQueue = new Queue<BannerRequest>();
    private bool isProcessingQueue = false;
    public int NewNumber { get; private set; }

    /// <summary>
    /// Secure flag for remote connections only: toggled by SwitchSecureModeStatus, loaded in
    /// setLastRemoteConnectionData and saved only after a successful remote connect.
    /// </summary>
    private static bool desktopDriverSecureMode = false;

    public static bool IsLocalServerSecure => Server != null && Server.IsSecure;
    public static bool IsDesktopDriverSecure => desktopDriverSecureMode;

    /// <summary>
    /// Async void: the awaited fetch of supported SDK versions runs last, after all UI lookups and
    /// event subscriptions are in place.
    /// </summary>
    protected async void Awake()
    {
        // ChangeActiveTabColor stores bool.ToString output, i.e. "True" or "False", and bool.Parse
        // reads it case-insensitively; the default is "true", so a first launch opens the local
        // tab.
        IsLocalActive = bool.Parse(PlayerPrefs.GetString("isLocalActive", "true"));

        ConnectionCanvasPanelController.Show();
         UiEvents.Instance.OnConnectionPageDisplayed(true);
      
        // Every GameObject.Find path below must exist in the scene; a missing object makes
        // GetComponent run on null and Awake throws.
        AltServerErrorMessageText = GameObject.Find("Container/ServerInputFieldsHolder/ErrorMessage").GetComponent<TMP_Text>();
        AltServerErrorMessageText.text = "";
        MessageText = GameObject.Find("Container/ServerInputFieldsHolder/TabMessage").GetComponent<TMP_Text>();
        DesktopMessageText = GameObject.Find("Container/DesktopInputFieldsHolder/TabMessage").GetComponent<TMP_Text>();
        connectionStatusChanged = false;
        altServerStatusChanged = false;
        secureModeStatusChanged = false;
        portInputField = GameObject.Find("Port/Port").GetComponent<TMP_InputField>();
        hostInputField = GameObject.Find("IP/IP").GetComponent<TMP_InputField>();
        ipInputFields = GameObject.Find("Container/ServerInputFieldsHolder/IP");
        statusInputFields = GameObject.Find("Container/ServerInputFieldsHolder/Status");
        statusInputField = GameObject.Find("Container/ServerInputFieldsHolder/Status/StatusValue").GetComponent<TMP_InputField>();
        statusSecureMode = GameObject.Find("Container/ServerInputFieldsHolder/Status/StatusValue/SecureStatus").GetComponent<TMP_Text>();
        statusTextThemeController = GameObject.Find("Container/ServerInputFieldsHolder/Status/StatusValue/Text Area/Text").GetComponent<TextThemeController>();
        serverStatusOff = GameObject.Find("Container/ServerInputFieldsHolder/Status/ServerOff");
        serverStatusOn = GameObject.Find("Container/ServerInputFieldsHolder/Status/ServerOn");
        secureModeStatusContainer = GameObject.Find("Container/ServerInputFieldsHolder/SecureMode");
        secureModeStatusOff = GameObject.Find("Container/ServerInputFieldsHolder/SecureMode/SecureModeOff");
        secureModeStatusOn = GameObject.Find("Container/ServerInputFieldsHolder/SecureMode/SecureModeOn");
        serverOnButton = this.serverStatusOn.GetComponent<Button>();

        BannerNews = GameObject.Find("BannerNews");
        // The banner's first Button child is taken as its close button and its first TMP_Text as
        // the news text.
        BannerNewsCloseButton = BannerNews.GetComponentInChildren<Button>().gameObject;
        BannerNewsText = BannerNews.GetComponentInChildren<TMP_Text>();
        BannerNews.SetActive(false);
        // Each subscription made here is removed in OnDestroy, which keeps a destroyed component
        // from receiving UiEvents.
        UiEvents.Instance.ConnectionLost += onDisconnect;
        MessageText.text = "Your app instrumented with AltTester® SDK should be running and connected to AltTester® Server.";
        altDesktopMessageText = "Start your app instrumented with AltTester® SDK and make sure it's connected to AltTester® Server to see it in the list.";
        altDesktopMessageTextRemoteTab = altDesktopMessageText;
        DesktopMessageText.text = altDesktopMessageText;
        UiEvents.Instance.SubscriptionStatusChanged += setLicenseStatus;
        UiEvents.Instance.ServerCertificateChanged += restartAltServer;
        UiEvents.Instance.TermsAndConditionsAccepted += termsAndConditionChangedStatus;
        UiEvents.Instance.LicenseAdded += licenseAddedEvent;
        connectedAppsController = GetComponent<ConnectedAppsController>();
        // The apps list's connect button calls back into ConnectionButtonPressed, which either
        // starts or aborts a connection.
        connectedAppsController.OnConnectButtonClicked = ConnectionButtonPressed;
        
        // The awaited call that follows makes this method return to Unity before it finishes.
        isProcessingQueue = false;
        await SubscriptionController.GetSupportedSdkVersions();
    }


    /// <summary>
    /// Unsubscribes the same five handlers that Awake added and stops the local server if one
    /// exists.
    /// </summary>
    protected void OnDestroy()
    {
        UiEvents.Instance.ConnectionLost -= onDisconnect;
        UiEvents.Instance.SubscriptionStatusChanged -= setLicenseStatus;
        UiEvents.Instance.TermsAndConditionsAccepted -= termsAndConditionChangedStatus;
        UiEvents.Instance.LicenseAdded -= licenseAddedEvent;
        UiEvents.Instance.ServerCertificateChanged -= restartAltServer;

        if (Server != null)
        {
            Server.Stop();

            AltServerIsOn = false;
        }
        // Clearing the queue drops any news not yet shown.
        if (isProcessingQueue)
        {
            StopAllCoroutines();
            bannerQueue.Clear();
        }
    }

    /// <summary>
    /// Runs after Awake, so the input fields already exist. It adds the edit listeners and tab
    /// click handlers and then opens the tab remembered from the last session.
    /// </summary>
    protected void Start()
    {
        tracker = Tracker.Instance;
        hostInputField.onEndEdit.AddListener(OnHostChanged);
        portInputField.onEndEdit.AddListener(OnPortChanged);

        GameObject localTab = GameObject.Find("LocalButton");
        GameObject remoteTab = GameObject.Find("RemoteButton");

        localTabThemeController = localTab.GetComponent<ImageThemeColorController>();
        remoteTabThemeController = remoteTab.GetComponent<ImageThemeColorController>();

        localTabButton = localTab.GetComponent<Button>();
        localTabButton.onClick.AddListener(ShowLocalTab);
        remoteTabButton = remoteTab.GetComponent<Button>();
        remoteTabButton.onClick.AddListener(ShowRemoteTab);

        if (IsLocalActive)
        {
            ShowLocalTab();
        }
        else
        {
            ShowRemoteTab();
        }
    }

    /// <summary>
    /// Called through InvokeRepeating by name (see licenseAddedEvent), so the method name must stay
    /// as it is. It posts the license key, instance id and product id to the news endpoint.
    /// </summary>
    public async void GetLatestNews()
    {
        SubscriptionController subscriptionController = new SubscriptionController();
        string licenseKey = subscriptionController.GetLicenseKey();
        string productId = subscriptionController.GetProductId();
        string instanceId = subscriptionController.GetLicenseInstanceId();

        FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("apiKey", licenseKey),
            new KeyValuePair<string, string>("instance", instanceId),
            new KeyValuePair<string, string>("productId", productId),
        });
        HttpResponseMessage response = await NetworkController.Post(NetworkController.GET_LATEST_NEWS_URL, content, 1, 50000);
        string responseContent = await response.Content.ReadAsStringAsync();
        // Only status code 210 counts as new news; every other status, including a plain success,
        // is logged as a failure and nothing is shown.
        bool containsNewNews = response.StatusCode == (System.Net.HttpStatusCode)210;
        if (!containsNewNews)
        {
            Debug.LogError($"Failed to get the latest news. Error message: {responseContent}");
            return;
        }

        this.HandleNewMessage(responseContent);
    }

    /// <summary>
    /// Takes the JSON "message" string and gives every link tag a short key, storing the real
    /// target in LinkDictionary. For example, "&lt;link=A&gt;x&lt;/link&gt;
    /// &lt;link=B&gt;y&lt;/link&gt;" becomes "&lt;link=link1&gt;x&lt;/link&gt;
    /// &lt;link=link2&gt;y&lt;/link&gt;", with link1→A and link2→B. The rewritten text is then
    /// queued for the banner unless the banner already shows exactly that text.
    /// </summary>
    public void HandleNewMessage(string message)
    {
        string textCheck = JObject.Parse(message)["message"]?.ToString();
        string linkPattern = @"<link=([^>]+)>";
        MatchCollection matches = Regex.Matches(textCheck, linkPattern);
        // LinkDictionary is static and rebuilt on each message, so keys from an earlier message no
        // longer resolve.
        LinkDictionary.Clear();
        int linkCounter = 1;
        string newText = textCheck;
        foreach (Match m in matches)
        {
            string uniqueKey = string.Format("link{0}", linkCounter);
            string originalLink = m.Groups[1].Value;
            LinkDictionary[uniqueKey] = originalLink;
            // The whole tag is replaced, so the same URL in the visible text or a longer URL that
            // starts with it is left as it is.
            newText = newText.Replace(m.Value, "<link=" + uniqueKey + ">");
            linkCounter++;
        }
        // This compares against the banner's current text. While a message is still being typed,
        // that text is only a prefix, so the same message can be queued again.
        if (String.Equals(this.BannerNewsText.text, newText))
        {
            Debug.Log("No new news available.");
            return;
        }
        bannerQueue.Enqueue(new BannerRequest(newText));

        if (!isProcessingQueue)
        {
            // The coroutine runs on AltTesterDesktopController.Instance rather than on this
            // component.
            AltTesterDesktopController.Instance.StartCoroutine(processBannerQueueCoroutine());
        }
    }

    /// <summary>
    /// Shows the banner with its close button hidden, marks news as loaded, and then waits until
    /// typeText has finished typing the message.
    /// </summary>
    IEnumerator displayBannerWithNewsCoroutine(string updatedText)
    {
        BannerNewsCloseButton.SetActive(false);
        BannerNews.SetActive(true);
        AltTesterDesktopController.Instance.NewsLoaded = true;
        UiEvents.Instance.OnNewsStatusUpdated();
        yield return typeText(updatedText, this.BannerNewsText, new List<GameObject> { this.BannerNewsCloseButton });
    }

    /// <summary>
    /// Shows queued messages one after another; each message is fully typed before the next one is
    /// dequeued.
    /// </summary>
    IEnumerator processBannerQueueCoroutine()
    {
        isProcessingQueue = true;

        while (bannerQueue.Count > 0)
        {
            BannerRequest currentRequest = bannerQueue.Dequeue();

            yield return displayBannerWithNewsCoroutine(currentRequest.UpdatedText);
        }

        isProcessingQueue = false;
    }

    /// <summary>
    /// Reveals fullText over totalTime seconds, counting only characters outside tags. For each new
    /// target it rebuilds the shown string from the start, copying every tag whole and copying
    /// visible characters up to the target, so closing tags are always present. For example, with
    /// 40 visible characters and totalTime 4, one second in gives fraction 0.25 and a target of 10
    /// characters.
    /// </summary>
    IEnumerator typeText(string fullText, TMP_Text textComponent, List<GameObject> gameObjectsToActivate, float totalTime = 4f)
    {
        // Hide the close button
        setActiveStateForGameObjects(gameObjectsToActivate, false);

        // clear existing text
        textComponent.text = "";

        // remove tags so we count only visible chars
        string visibleTextOnly = Regex.Replace(fullText, "<.*?>", string.Empty);

        // Text made only of tags, or an empty string, has no characters to reveal, so it is shown
        // at once and the hidden objects are reactivated.
        int totalVisibleChars = visibleTextOnly.Length;
        if (totalVisibleChars <= 0)
        {
            textComponent.text = fullText;
            setActiveStateForGameObjects(gameObjectsToActivate, true);
            yield break;
        }

        // Progress comes from time since start, not from frame count, so slow frames reveal
        // several characters at once and the total duration stays near totalTime.
        float startTime = Time.time;
        int visibleCharsTyped = 0;

        while (visibleCharsTyped < totalVisibleChars)
        {
            float elapsed = Time.time - startTime;
            float fraction = elapsed / totalTime;
            int newCharTarget = Mathf.FloorToInt(totalVisibleChars * fraction);
            // After totalTime seconds the fraction passes 1; the clamp caps the target at
            // totalVisibleChars, which ends the loop.
            newCharTarget = Mathf.Clamp(newCharTarget, 0, totalVisibleChars);

            if (newCharTarget <= visibleCharsTyped)
            {
                // no new chars available, wait a frame
                yield return null;
                continue;
            }

            int visibleCounter = 0;
            string displayed = "";

            // The capturing group keeps the tags as separate items in the split result; empty
            // items appear between adjacent tags and are skipped below.
            string[] parts = Regex.Split(fullText, "(<.*?>)");
            foreach (var part in parts)
            {
                // skip empty strings from splitting
                if (string.IsNullOrEmpty(part))
                    continue;

                // if it's an HTML tag, just append it directly
                if (part.StartsWith("<") && part.EndsWith(">"))
                {
                    displayed += part;
                }
                else
                {
                    // For normal visible text, count 1 char at a time
                    foreach (char c in part)
                    {
                        if (visibleCounter < newCharTarget)
                        {
                            displayed += c;
                            visibleCounter++;
                        }
                    }
                }
            }

            textComponent.text = displayed;
            visibleCharsTyped = visibleCounter;
            if (visibleCounter >= newCharTarget)
            {
                yield return null;
            }
        }
        // The final assignment writes the untouched original text, so the end result does not
        // depend on the incremental rebuild.
        textComponent.text = fullText;
        setActiveStateForGameObjects(gameObjectsToActivate, true);
    }
    /// <summary>
    /// Sets every object in the list to the same active state; typeText uses it to hide the close
    /// button while typing and show it afterwards.
    /// </summary>
    private static void setActiveStateForGameObjects(List<GameObject> gameObjectsToActivate, bool activate)
    {
        foreach (var gameObject in gameObjectsToActivate)
        {
            gameObject.SetActive(activate);
        }
    }

    /// <summary>
    /// Stores NewNumber under the news preference key and clears the news-loaded flag, so listeners
    /// can update their news indicator.
    /// </summary>
    public void OnNewsClosed()
    {
        PlayerPrefs.SetInt(NEWSNUMBERPREF, this.NewNumber);
        AltTesterDesktopController.Instance.NewsLoaded = false;
        UiEvents.Instance.OnNewsStatusUpdated();
    }

    /// <summary>
    /// The single main-thread point where state set by worker threads reaches the UI. Each flag is
    /// cleared as its work runs, so one change leads to one refresh.
    /// </summary>
    protected void Update()
    {
        altResponseQueue.Cycle();

        if (connectionStatusChanged)
        {
            onChangeStatus(connectionStatus);
        }
        if (altServerStatusChanged)
        {
            AltServerErrorMessageText.text = altServerConnectionError;
            MessageText.text = altServerMessageText;
            DesktopMessageText.text = altDesktopMessageText;

            // The flag is cleared before setServerStatus runs, so a worker that sets it again
            // during the refresh triggers another pass on the next frame.
            altServerStatusChanged = false;

            setServerStatus();
        }
        if (secureModeStatusChanged)
        {
            setSecureModeStatus();

            secureModeStatusChanged = false;
        }
    }

    public void ShowLocalTab()
    {
        this.secureModeStatusContainer.SetActive(false);
        localTabButton.enabled = false;
        remoteTabButton.enabled = true;

        connectedAppsController.CloseGetConnectedAppDriver();
        AltServerErrorMessageText.text = "";
        IsLocalActive = true;

        ChangeActiveTabColor();

        setLastLocalConnectionData();
        hostInputField.interactable = false;

        ipInputFields.SetActive(false);
        statusInputFields.SetActive(true);
        // This checks the static acceptance flag; startAltServer also checks the instance
        // tacAccepted flag set through UiEvents, and it needs both to be true.
        if (!TermsAndConditionsController.TermsAndConditionsAccepted)
        {
            AltServerIsOn = false;
        }
        else
        {
            startAltServer();
        }
        
        setServerStatus();
    }

    /// <summary>
    /// Switches to an external server. It stops the local server thread, loads the saved remote
    /// host, port and secure flag, and starts polling that address for connected apps.
    /// </summary>
    public void ShowRemoteTab()
    {
        this.secureModeStatusContainer.SetActive(true);


        localTabButton.enabled = true;
        remoteTabButton.enabled = false;
        connectedAppsController.CloseGetConnectedAppDriver();

        // Stop AltTester Server
        stopAltServerThread();


        MessageText.text = remoteTabMessage;
        altServerMessageText = remoteTabMessage;
        DesktopMessageText.text = altDesktopMessageTextRemoteTab;
        AltServerErrorMessageText.text = "";
        IsLocalActive = false;

        setLastRemoteConnectionData();
        hostInputField.interactable = true;

        ipInputFields.SetActive(true);
        statusInputFields.SetActive(false);

        ChangeActiveTabColor();

        // Uses currentAltServerPort as set by validatePort inside setLastRemoteConnectionData, so
        // an invalid saved port leaves the previous value in use.
        connectedAppsController.GetAppConnectedToTheServer(hostInputField.text, currentAltServerPort, true);
        setSecureModeStatus();
    }

    /// <summary>
    /// Restarts app polling against the new host, keeping the current port.
    /// </summary>
    public void OnHostChanged(string host)
    {
        connectedAppsController.CloseGetConnectedAppDriver();

        connectedAppsController.GetAppConnectedToTheServer(host, currentAltServerPort, true);
    }

    /// <summary>
    /// On the remote tab it only re-polls. On the local tab it restarts the server, and
    /// startAltServer reads portInputField.text itself, so an invalid port is reported again by the
    /// server thread.
    /// </summary>
    public void OnPortChanged(string port)
    {
        validatePort(port);

        connectedAppsController.CloseGetConnectedAppDriver();

        if (!IsLocalActive)
        {
            connectedAppsController.GetAppConnectedToTheServer(hostInputField.text, currentAltServerPort, true);
            return;
        }

        stopAltServerThread();

        startAltServer();
        altServerStatusChanged = true;
    }

    /// <summary>
    /// Persists the active tab using invariant-culture text so Awake can parse it back, then gives
    /// the active tab the accent color and the other tab the background color.
    /// </summary>
    public void ChangeActiveTabColor()
    {
        PlayerPrefs.SetString("isLocalActive", IsLocalActive.ToString(CultureInfo.InvariantCulture));

        localTabThemeController.ImageColorOption = IsLocalActive ? ImageColorOptions.accent : ImageColorOptions.background;
        remoteTabThemeController.ImageColorOption = IsLocalActive ? ImageColorOptions.background : ImageColorOptions.accent;

        localTabThemeController.ThemeChanged();
        remoteTabThemeController.ThemeChanged();
    }

    /// <summary>
    /// Acts as a toggle. A press while connecting aborts the live connect thread and sets Aborted;
    /// if that thread has already ended, the press does nothing. Any other press clears the
    /// lost-connection notice and starts connecting to the selected app.
    /// </summary>
    public void ConnectionButtonPressed()
    {
        if (connectionStatus == Status.Connecting)
        {
            if (altDriverConnectingThread != null && altDriverConnectingThread.IsAlive)
            {
                altDriverConnectingThread.Abort();
                this.connectionStatus = Status.Aborted;
            }
            return;
        }

        ShowLostConnectionMessage = false;

        connectionStatus = Status.Connecting;
        connect(AppHolderController.Instance);
    }

    /// <summary>
    /// The port argument is compared but the value is parsed from portInputField.text. On a parse
    /// or range error, currentAltServerPort keeps its old value and the error is shown.
    /// </summary>
    private void validatePort(string port)
    {
        try
        {
            // The field is parsed, not the argument. Text like "abc" throws
            // System.FormatException, and "70000" fails the range check; both messages end up in
            // showMessage through the catch below.
            int portNumber = int.Parse(portInputField.text);
            if (portNumber < 1 || portNumber > 65535)
            {
                throw new FormatException(PORT_VALIDATION_ERROR);
            }
            if (currentAltServerPort.Equals(port))
            {
                return;
            }
            currentAltServerPort = portNumber;
        }
        catch (Exception ex)
        {
            showMessage(ex.Message);
        }
    }

    /// <summary>
    /// Turns the local server off if it is on, or tries to start it, and always requests a status
    /// refresh; the start still needs all gates in startAltServer to be open.
    /// </summary>
    public void SwitchServerStatus()
    {
        Debug.Log("SwitchServerStatus");
        if (AltServerIsOn)
        {
            stopAltServerThread();
        }
        else
        {
            startAltServer();
        }
        altServerStatusChanged = true;
    }
    /// <summary>
    /// Flips the remote secure flag and reconnects polling so the app list reflects the new mode;
    /// the flag is persisted only when a later remote connect succeeds.
    /// </summary>
    public void SwitchSecureModeStatus()
    {
        desktopDriverSecureMode = !desktopDriverSecureMode;
        secureModeStatusChanged = true;
        connectedAppsController.CloseGetConnectedAppDriver();
        connectedAppsController.GetAppConnectedToTheServer(
            hostInputField.text, currentAltServerPort, true
        );
    }

    /// <summary>
    /// Used when the certificate changes or a license arrives while the server runs. Stopping first
    /// clears AltServerIsOn, which startAltServer needs before it will build a new server.
    /// </summary>
    private void restartAltServer()
    {
        Debug.Log("Restarting AltTester® Server");
        stopAltServerThread();
        startAltServer();
    }

    /// <summary>
    /// Does nothing until a server thread has been started at least once, even if Server is set.
    /// Otherwise it stops the server and clears AltServerIsOn before aborting the thread.
    /// </summary>
    private void stopAltServerThread()
    {
        if (altServerThread == null)
            return;

        if (Server != null)
        {
            Server.Stop();
            AltServerIsOn = false;
        }
        altServerThread.Abort();

    }
    /// <summary>
    /// Called from Update when connectionStatus changes. It clears the flag first and then sets
    /// control states and the message for the new status.
    /// </summary>
    private void onChangeStatus(Status status)
    {
        connectionStatusChanged = false;
        switch (status)
        {
            case Status.NotActive:
                setCommonSettings(true, ShowLostConnectionMessage ? "Connection with your game was lost. Please check your game." : "", "Inspect App");
                break;
            case Status.Connecting:
                // Passing false ties the host field to isButtonInteractable, so while connecting
                // the host is locked on both tabs.
                setCommonSettings(false, ShowLostConnectionMessage ? "Connection with your game was lost. Please check your game." : "Connecting...", "Stop connection", false);
                break;
            case Status.Aborted:
                setCommonSettings(true, "Aborted", "Inspect App");
                break;
            case Status.Failed:
                setCommonSettings(true, errorMessage, "Inspect App");
                break;
            // Only a successful connect saves the host, port and secure data for the active tab.
            // It then hides the connection page and announces the app's game engine.
            case Status.Connected:
                setCommonSettings(false, "", "Inspect App");
                serverOnButton.interactable = true;

                AltTesterDesktopController.Instance.OnConnect();
                if (IsLocalActive)
                {
                    saveLastLocalConnectionData();
                }
                else
                {
                    saveLastRemoteConnectionData();
                }

                ConnectionCanvasPanelController.Hide();
                UiEvents.Instance.OnConnectionPageDisplayed(false);
                UiEvents.Instance.OnGameEngineReceived(AppHolderController.Instance.GameEngine);
                tracker.AddTracker(TrackerCategory.CONNECTION, new Details("status=connected"));
                break;
        }
    }

    /// <summary>
    /// With dependOfIsLocalActive true, the host field is editable only on the remote tab whatever
    /// the button state; the port field, server button and both tabs follow isButtonInteractable.
    /// </summary>
    private void setCommonSettings(bool isButtonInteractable, string message, string connectButtonText, bool dependOfIsLocalActive = true)
    {
        serverOnButton.interactable = isButtonInteractable;
        hostInputField.interactable = dependOfIsLocalActive ? !IsLocalActive : isButtonInteractable;
        portInputField.interactable = isButtonInteractable;
        localTabButton.interactable = isButtonInteractable;
        remoteTabButton.interactable = isButtonInteractable;


        showMessage(message);
    }

    /// <summary>
    /// Every known reason sets NotActive and shows the connection page again. Only server-side or
    /// background losses set ShowLostConnectionMessage, so onChangeStatus shows the lost-connection
    /// text.
    /// </summary>
    private void onDisconnect(ConnectionLostReason reason)
    {
        switch (reason)
        {
            case ConnectionLostReason.AltServerAborted:
            case ConnectionLostReason.GameInBackground:
            case ConnectionLostReason.Other:
                connectionStatus = Status.NotActive;
                ShowLostConnectionMessage = true;
                break;
            case ConnectionLostReason.AltTesterDesktopDestroyed:
            case ConnectionLostReason.UserDisconnect:
                connectionStatus = Status.NotActive;
                MessageText.enabled = true;
                break;
            default:
                // A reason outside the listed cases throws, and the page is not shown again.
                throw new Exception("Invalid ConnectionLostReason " + reason);
        }
        tracker.AddTracker(TrackerCategory.CONNECTION, new Details("status=disconnected", $"details={reason}"));

        ConnectionCanvasPanelController.Show();
        UiEvents.Instance.OnConnectionPageDisplayed(true);
    }

    /// <summary>
    /// Disables the app list and runs the connect loop on altDriverConnectingThread. Because the
    /// thread reads hostInputField.text and shared fields directly, UI changes made while it runs
    /// can affect which host it uses.
    /// </summary>
    private void connect(AppHolderController appSelected)
    {
        connectedAppsController.SetAllAppInteractability(false);

        ThreadStart job = delegate
        {
            try
            {
                tracker.AddTracker(TrackerCategory.CONNECTION, new Details("server_type=" + (IsLocalActive ? "local" : "remote")));
                tracker.SendTracker();

                // The host is read once, so retries after a timeout keep using the same host;
                // currentAltServerPort is read again on each attempt.
                string hostToConnect = hostInputField.text;
                bool tryToConnectAgain = false;
                // Timeouts set tryToConnectAgain and loop again without limit. The loop ends only
                // on success, an abort or another exception.
                while ((connectionStatus != Status.Connected) || tryToConnectAgain)
                {
                    try
                    {
                        var connectionAltSecureMode = false;

                        // The local tab uses the built-in server's real secure state; the remote
                        // tab uses the user's toggle.
                        if (IsLocalActive)
                        {
                            connectionAltSecureMode = IsLocalServerSecure;
                        }
                        else
                        {
                            connectionAltSecureMode = IsDesktopDriverSecure;
                        }
                        AltTesterDesktopController.Instance.AltDriverController.Connect(
                            hostToConnect, currentAltServerPort,
                            appSelected.Name, appSelected.AppId,
                            connectionAltSecureMode
                        );
                        tryToConnectAgain = false;

                        connectionStatus = Status.Connected;

                        connectedAppsController.GetAppConnectedToTheServer(hostToConnect, currentAltServerPort, true);
                    }
                    catch (AltTester.AltTesterSDK.Driver.ConnectionTimeoutException)
                    {
                        tryToConnectAgain = true;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                errorMessage = "Connection aborted.";
                connectionStatus = Status.Aborted;
            }
            catch (Exception ex) when (ex is SocketException || ex is AltTester.AltTesterSDK.Driver.ConnectionException)
            {
                errorMessage = ex.Message.Equals("No app connected that has the given tags") ? "App is no longer available, please connect to another app" : ex.Message;
                connectionStatus = Status.Failed;
            }
            catch (System.FormatException)
            {
                errorMessage = "The connection timed out. Make sure the AltServer Port matches the instrumented game's port.";

                connectionStatus = Status.Failed;
            }
            catch (Exception ex)
            {
                tracker.AddTracker(TrackerCategory.CONNECTION, new Details("status=failed", "details=" + ex.Message));
                errorMessage = ex.Message.Contains("Exception of type 'AltTester.AltTesterSDK.Driver.CommandResponseTimeoutException' was thrown.") ? "Could not communicate with the app, check if the app is running" : ex.Message;
                Debug.LogException(ex);
                connectionStatus = Status.Failed;
            }
            finally
            {
                // Cleanup runs on every path. Only Failed or Aborted stop the driver and log a
                // hashed error, and in all cases re-enabling the app list is queued for Update to
                // run.
                if (connectionStatus == Status.Failed || connectionStatus == Status.Aborted)
                {
                    AltTesterDesktopController.Instance.AltDriverController.Stop(ConnectionLostReason.Other);
                    var errorMsg = this.hashErrorMessage(errorMessage);

                    Debug.LogError(errorMsg);
                    tracker.AddTracker(TrackerCategory.CONNECTION, new Details("status=failed", "details=" + errorMsg));
                }
                altResponseQueue.ScheduleResponse(new AltTester.AltTesterSDK.Driver.SendResponse(() => { connectedAppsController.SetAllAppInteractability(true); }));
            }
        };
        altDriverConnectingThread = new Thread(job);
        altDriverConnectingThread.Start();
    }

    /// <summary>
    /// Messages containing "app connected." are assumed to hold an app name between the first and
    /// last single quote. That quoted part, quotes included, is replaced by its hash code, so "No
    /// 'x' app connected." logs as "No 'N' app connected.", where N is that hash code; other
    /// messages pass through unchanged.
    /// </summary>
    private string hashErrorMessage(string errorMessage)
    {
        if (!errorMessage.Contains("app connected."))
        {
            return errorMessage;
        }
        var startIndex = errorMessage.IndexOf("'");
        var endIndex = errorMessage.LastIndexOf("'");
        return string.Format("No '{0}' app connected.", errorMessage.Substring(startIndex, endIndex - startIndex + 1).GetHashCode());
    }

    /// <summary>
    /// Acceptance stores the flag and tries a start. Refusal stops the server thread and requests a
    /// status refresh.
    /// </summary>
    private void termsAndConditionChangedStatus(bool tacAccepted)
    {
        this.tacAccepted = tacAccepted;
        if (tacAccepted)
        {
            startAltServer();
        }
        else
        {
            stopAltServerThread();
            altServerStatusChanged = true;
        }
    }
    /// <summary>
    /// One queued banner item; the text constructor sets StatusCode to 0 and the status constructor
    /// sets the text to empty.
    /// </summary>
    readonly struct BannerRequest
    {
        public string UpdatedText { get; }
        public int StatusCode { get; }
        public BannerRequest(string updatedText)
        {
            this.UpdatedText = updatedText;
            this.StatusCode = 0;
        }
        public BannerRequest(int statusCode)
        {
            this.StatusCode = statusCode;
            this.UpdatedText = string.Empty;
        }
    }

    private enum Status
    {
        NotActive = 0,
        Connecting = 1,
        Aborted = 2,
        Failed = 3,
        Connected = 4,
        Retry = 5,
    }

    /// <summary>
    /// A license turns on hourly news polling, starting immediately, and tries to start the server;
    /// losing it cancels polling and stops the server. Both paths request a status refresh.
    /// </summary>
    private void licenseAddedEvent(bool added)
    {
        this.licenseAdded = added;
        this.altServerStatusChanged = true;
        if (licenseAdded)
        {
            // display the latest news
            InvokeRepeating("GetLatestNews", 0.0f, 3600.0f);
            // start the alt server if needed
            startAltServer();
        }
        else
        {
            this.CancelInvoke("GetLatestNews");
            stopAltServerThread();
        }
    }

    /// <summary>
    /// Returns unless terms are accepted, the local tab is active, the license check is done and a
    /// license is added. Otherwise it builds and starts the server on altServerThread.
    /// </summary>
    private void startAltServer()
    {
        if (!tacAccepted || !IsLocalActive || !licenseCheckDone || !licenseAdded)
        {
            return;
        }

        ThreadStart job = delegate
        {
            try
            {
                // The port is re-parsed from the field on the worker thread, so a bad value is
                // reported through the catches below as a server error message.
                var portNumber = int.Parse(portInputField.text);
                if (portNumber < 1 || portNumber > 65535)
                {
                    throw new FormatException(PORT_VALIDATION_ERROR);
                }

                string certificatePath = AltTesterDesktopController.Instance.SettingsData.ServerCertificatePath;
                string certificatePassword = AltTesterDesktopController.Instance.SettingsData.ServerCertificatePassword;
                // Secure mode follows certificate validity alone: a valid certificate at the
                // configured path gives an SSL/TLS server, and anything else gives a plain one.
                bool secureMode = CertificateValidator.IsCertificateValid(certificatePath, certificatePassword, out _);
                // When a server is already marked on, the thread does nothing, so callers stop the
                // old one first to apply a new port or certificate.
                if (!AltServerIsOn)
                {
                    LicenseCapabilities licenseCapabilities = SubscriptionController.GetCapabilities();
                    if (secureMode)
                    {
                        // secure mode is on
                        Server = new AltServer("0.0.0.0", portNumber, Debug.Log,
                            licenseCapabilities.LicenseType, licenseCapabilities.GameEngine,
                            licenseCapabilities.NoOfAppConnection,
                            licenseCapabilities.NoOfDriverConnection,
                            licenseCapabilities.CapabilityTags,
                            licenseCapabilities.NoOfMCPDriverConnection, licenseCapabilities.NoOfCLIDriverConnection,
                            true, certificatePath, certificatePassword, ALLOWEDDRIVERTYPES
                        );
                    }
                    else
                    {
                        // secure mode is off
                        Server = new AltServer("0.0.0.0", portNumber, Debug.Log,
                            licenseCapabilities.LicenseType, licenseCapabilities.GameEngine,
                            licenseCapabilities.NoOfAppConnection,
                            licenseCapabilities.NoOfDriverConnection,
                            licenseCapabilities.CapabilityTags,
                            licenseCapabilities.NoOfMCPDriverConnection, licenseCapabilities.NoOfCLIDriverConnection,
                            false, null, null, ALLOWEDDRIVERTYPES
                        );
                    }

                    Debug.Log("Server started and licenseActivation is: " + SubscriptionPanelController.GetLicenseName(licenseType));

                    // These handlers attach to the new Server instance, so each rebuilt server
                    // gets exactly one set of them.
                    Server.DriverConnectedHandler += delegate (int count)
                    {
                        // Only a new peak is tracked; for example, counts 1, 2, 1, 3 record usage
                        // 1, 2 and 3.
                        if (maxNoOfDrivers < count)
                        {
                            maxNoOfDrivers = count;
                            this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                new Details($"usage={count}",
                                    "action=driver_connected",
                                    "details=" + SubscriptionPanelController.GetLicenseName(licenseType)));
                        }
                    };

                    Server.AppConnectedHandler += delegate (int count)
                    {
                        if (maxNoOfApps < count)
                        {
                            maxNoOfApps = count;
                            this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                new Details($"usage={count}",
                                    "action=app_connected",
                                    "details=" + SubscriptionPanelController.GetLicenseName(licenseType)));
                        }
                    };

                    Server.ConnectionLimitExceededHandler += delegate
                    {
                        this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                new Details("action=number_of_apps_exceeded"));
                    };

                    Server.DriverConnectionLimitExceededHandler += delegate
                    {
                        this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                new Details("action=number_of_drivers_exceeded"));
                    };

                    Server.CommandTrackingHandler += delegate (Dictionary<string, int> commands)
                    {
                        foreach (KeyValuePair<string, int> command in commands)
                        {
                            tracker.AddTracker(TrackerCategory.COMMANDS, new Details($"command={command.Key}", $"usage={command.Value}"));
                        }
                    };

                    // Engine names are matched case-insensitively; anything other than UNREAL or
                    // UNITY maps to GENERIC.
                    Server.OnPlatformConnected += delegate (String appId, String platform, String gameEngine)
                    {
                        Altom.AltTester.Server.GameEngine gameEngineAltom;

                        if (gameEngine.Equals("UNREAL", StringComparison.CurrentCultureIgnoreCase))
                        {
                            gameEngineAltom = Altom.AltTester.Server.GameEngine.UNREAL;
                        }
                        else if (gameEngine.Equals("UNITY", StringComparison.CurrentCultureIgnoreCase))
                        {
                            gameEngineAltom = Altom.AltTester.Server.GameEngine.UNITY;
                        }
                        else
                        {
                            gameEngineAltom = Altom.AltTester.Server.GameEngine.GENERIC;
                        }

                        connectedAppsController.UpdateAppGameEngine(appId, gameEngineAltom);
                        tracker.AddTracker(TrackerCategory.CONNECTION, new Details("platform=" + platform, "gameEngine=" + gameEngine));

                        if (!serverTrackingFlagInvoked)
                        {
                            Debug.LogWarning("Server tracking flag invoked for the first time.");
                            serverTrackingFlagInvoked = true;
                            string secureModeStatus = secureMode ? "secure" : "not_secure";
                            tracker.AddTracker(TrackerCategory.CONNECTION, new Details("status=" + secureModeStatus));
                        }
                    };

                    // These are static AltServer events, so their handlers are added on the first
                    // start only; restarts would track each event once more per start.
                    if (!staticServerHandlersAdded)
                    {
                        staticServerHandlersAdded = true;
                        AltServer.EngineVersionConnectedHandler += (engineVersion) =>
                        {
                            engineVersion = engineVersion.Replace("\"", "");
                            tracker.AddTracker(TrackerCategory.ENGINE_VERSIONS, new Details("status=" + engineVersion));
                        };

                        AltServer.TypeOfSDKConnectedHandler += (engineType) =>
                        {
                            tracker.AddTracker(TrackerCategory.SDK_TYPES, new Details("status=" + engineType));
                        };

                        AltServer.MCPDriverConnectionLimitExceededHandler += delegate
                        {
                            this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                    new Details("action=number_of_mcp_drivers_exceeded"));
                        };

                        AltServer.CLIDriverConnectionLimitExceededHandler += delegate
                        {
                            this.tracker.AddTracker(TrackerCategory.NUMBER_OF_CONNECTIONS,
                                    new Details("action=number_of_cli_drivers_exceeded"));
                        };
                    }

                    // start the server
                    Server.Start();
                    // Reset right after Start, so the next platform connection reports this
                    // server's secure status.
                    serverTrackingFlagInvoked = false;

                    AltServerIsOn = true;
                    altServerConnectionError = "";
                    // Update copies these texts into the labels after altServerStatusChanged is
                    // raised.
                    altServerMessageText = localTabMessage + " on 127.0.0.1:" + portNumber.ToString();
                    this.altServerStatusChanged = true;
                    String subscriptionName = SubscriptionPanelController.GetLicenseName(licenseType);
                    altDesktopMessageText = "Start your app instrumented with AltTester® SDK and make sure it's connected to AltTester® Server to see it in the list.\n\n" +
                        "Your " + subscriptionName + " subscription allows you to connect max. " + SubscriptionController.GetCapabilities().NoOfAppConnection.ToString() + " apps / games at the same time." +
                        "\n" +
                        $"<u><b><link=\"{CONTACT_US_LINK}\">Contact us for more connections</link></b></u>";
                    connectedAppsController.GetAppConnectedToTheServer("127.0.0.1", portNumber, true);
                }
            }
            catch (ThreadAbortException)
            {
                Debug.Log("AltTester® Server starting aborted.");
                commonExceptionSettings("AltTester® Server starting aborted.");
            }
            catch (Exception ex) when (ex is FormatException || ex is System.FormatException)
            {
                commonExceptionSettings("AltTester® Server couldn't be started. " + ex.Message);
            }
            catch (OverflowException)
            {
                commonExceptionSettings(PORT_VALIDATION_ERROR);
            }
            catch (Exception ex)
            {
                // The port-in-use message is shown only when Server is not null. If construction
                // itself threw, the exception's message is shown.
                Debug.LogException(ex);
                
                if (Server != null)
                {
                    Server.Stop();
                    connectedAppsController.CloseGetConnectedAppDriver();

                    AltServerIsOn = false;
                    altServerMessageText = localTabMessage;
                    altServerConnectionError = "AltTester® Server couldn't be started. Please check if another process is listening on port " + portInputField.text;
                    this.altServerStatusChanged = true;

                    connectedAppsController.SetMessage("No connection to server. Make sure you have the correct connection data set.");
                }
                else
                {
                    commonExceptionSettings("AltTester® Server couldn't be started. " + ex.Message);
                }
            }
        };
        altServerThread = new Thread(job);
        altServerThread.Start();
        // Requests a status refresh right away, before the worker finishes, so the UI is redrawn
        // once now and again when the thread sets the flag.
        this.altServerStatusChanged = true;
    }

    /// <summary>
    /// Shared error path for the server thread: it stores the error and the plain local message,
    /// marks the server off and asks Update to refresh.
    /// </summary>
    private void commonExceptionSettings(string errorMessage)
    {
        altServerConnectionError = errorMessage;
        altServerMessageText = localTabMessage;
        this.altServerStatusChanged = true;
        AltServerIsOn = false;
    }

    /// <summary>
    /// Errors go to the server error label under the input fields.
    /// </summary>
    private void showMessage(string message)
    {
        AltServerErrorMessageText.text = message;
    }

    /// <summary>
    /// The local host is fixed, and the port comes from the saved preference with 13000 as the
    /// default.
    /// </summary>
    private void setLastLocalConnectionData()
    {
        hostInputField.text = "127.0.0.1";
        portInputField.text = PlayerPrefs.GetString("localPort", "13000");
        validatePort(portInputField.text);
    }

    /// <summary>
    /// Defaults are localhost, 13000 and secure mode off when nothing is saved.
    /// </summary>
    private void setLastRemoteConnectionData()
    {
        hostInputField.text = PlayerPrefs.GetString("remoteHost", "localhost");
        portInputField.text = PlayerPrefs.GetString("remotePort", "13000");
        desktopDriverSecureMode = PlayerPrefs.GetInt("remoteSecureMode", 0) == 1;
        validatePort(portInputField.text);
    }

    /// <summary>
    /// Called only after a successful remote connect, so failed attempts never overwrite the saved
    /// remote data.
    /// </summary>
    private void saveLastRemoteConnectionData()
    {
        PlayerPrefs.SetString("remoteHost", hostInputField.text);
        PlayerPrefs.SetString("remotePort", portInputField.text);
        PlayerPrefs.SetInt("remoteSecureMode", IsDesktopDriverSecure ? 1 : 0);
    }

    /// <summary>
    /// Only the port is stored for the local tab because its host is fixed.
    /// </summary>
    private void saveLastLocalConnectionData()
    {
        PlayerPrefs.SetString("localPort", portInputField.text);
    }

    /// <summary>
    /// Marks the license check as done, which opens one of startAltServer's gates. A running server
    /// is restarted so it picks up the new license capabilities.
    /// </summary>
    private void setLicenseStatus(LicenseType licenseType)
    {
        this.licenseCheckDone = true;
        this.licenseType = licenseType;
        if (AltServerIsOn)
        {
            restartAltServer();
        }
        else
        {
            startAltServer();
        }
    }

    /// <summary>
    /// Shows the on or off icon for the remote secure flag; it does not reflect the built-in
    /// server's state.
    /// </summary>
    private void setSecureModeStatus()
    {
        secureModeStatusOff.SetActive(!IsDesktopDriverSecure);
        secureModeStatusOn.SetActive(IsDesktopDriverSecure);
    }

    /// <summary>
    /// Shows the running or stopped controls. When running it adds a secure or insecure icon whose
    /// link carries the matching tooltip text, then sets the status text and colors from the theme.
    /// </summary>
    private void setServerStatus()
    {
        serverStatusOff.SetActive(!AltServerIsOn);
        serverStatusOn.SetActive(AltServerIsOn);

        if (AltServerIsOn)
        {
            // Server can still hold an earlier instance, so its IsSecure is read only while
            // AltServerIsOn is true.
            bool isServerSecure = Server != null && Server.IsSecure;
            statusSecureMode.text = isServerSecure ?
                "<link=alert:" + SECURE_MODE_ON_TOOLTIP_MESSAGE + "><font=\"Font Awesome 5 Free-Solid-900 SDF\">\uF023</font></link>" :
                "<link=alert:" + SECURE_MODE_OFF_TOOLTIP_MESSAGE + "><font=\"Font Awesome 5 Free-Solid-900 SDF\">\uF071</font></link>";
        }
        else
        {
            statusSecureMode.text = string.Empty;
        }
        this.statusInputField.text = AltServerIsOn ? "running" : "not running";
        this.statusInputField.textComponent.color = AltServerIsOn ?
            AltTesterDesktopController.Instance.ThemeData.ButtonColor :
            AltTesterDesktopController.Instance.ThemeData.TextColor;
        this.statusTextThemeController.CustomFontColor = AltServerIsOn;
        this.statusTextThemeController.ThemeChanged();
    }
}
