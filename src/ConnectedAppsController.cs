/*
 * Keeps a Unity list of apps reported by a server over a websocket link, rebuilding one UI item
 * per app each time the server sends its list. Socket callbacks and the connecting worker thread
 * hand their UI work to altResponseQueue, and Update runs that work on the main thread each frame.
 * GetAppConnectedToTheServer reuses a live link by sending a new request. Otherwise it aborts any
 * earlier worker and starts a thread that closes the old link, connects and sends. Failed connects
 * and some close events loop back into GetAppConnectedToTheServer unless the local connection mode
 * is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AltTester.AltTesterSDK.Driver;
using AltTester.AltTesterSDK.Driver.Communication;
using AltTester.AltTesterSDK.Driver.Logging;
using AltWebSocketSharp;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Thread=System.Threading.Thread;
using ThreadStart=System.Threading.ThreadStart;
using ThreadAbortException=System.Threading.ThreadAbortException;

public class ConnectedAppsController : MonoBehaviour
{
    public const string LOADING = "Loading...";
    public const string NO_APPS_FOUND = "No applications found";
    public const string NO_CONNECTION = "No connection to server. Make sure you have the correct connection data set.";
    public const string ERROR_RECEIVING_DATA = "Data received was in wrong format. Make sure you have the correct connection data set.";

    public GameObject AppItemPrefab;
    public Transform AppListContent;

    /// <summary>
    /// Worker started by the last GetAppConnectedToTheServer call; it is aborted before a new one
    /// starts, so only the newest connect attempt keeps running.
    /// </summary>
    public Thread CurrentThread;

    private List<AppHolderController> appItems;
    public List<AppHolderController> AppItems { get => appItems; set => appItems = value; }

    private GetConnectedAppDriver getConnectedAppDriver;
    // Set while CloseGetConnectedAppDriver's thread closes the link, so the link is not reused meanwhile.
    private volatile bool closing;

    public TMP_Text Loading;

    private string currentHost;
    public string CurrentHost
    {
        get => currentHost; set => currentHost = value;
    }
    private int currentPort;
    public int CurrentPort
    {
        get => currentPort; set => currentPort = value;
    }

    public UnityEngine.Events.UnityAction OnConnectButtonClicked;
    ToggleGroup toggleGroup;

    /// <summary>
    /// Filled with closures from socket and worker threads and drained by Update, which moves every
    /// UI change onto the Unity main thread.
    /// </summary>
    AltResponseQueue altResponseQueue = new AltResponseQueue();

    /// <summary>
    /// Shows the Loading label from the start and creates the driver object, which stays
    /// unconnected until GetAppConnectedToTheServer is called.
    /// </summary>
    public void Awake()
    {
        AppItems = new List<AppHolderController>();
        Loading = GameObject.Find("Loading").GetComponent<TMP_Text>();
        Loading.gameObject.SetActive(true);
        toggleGroup = GetComponent<ToggleGroup>();

        InitConnectedAppDriver();
    }

    public void Update()
    {
        // Without this call, no app list, message or error closure would ever reach the UI.
        altResponseQueue.Cycle();
    }

    public void InitConnectedAppDriver()
    {
        DriverLogManager.StopLogging();

        getConnectedAppDriver = new GetConnectedAppDriver("/altws/connected-app");
        getConnectedAppDriver.OnMessageData += (object sender, string data) =>
        {
            altResponseQueue.ScheduleResponse(() =>
            {
                handleAppData(data);
            });
        };
        getConnectedAppDriver.OnCloseEvent += (object sender, CloseEventArgs data) =>
        {
            // This runs on the socket's thread. A reconnect happens only for an exception while
            // receiving, or for code 1001 with an empty reason; it targets the last host and port
            // that connected, and in local mode NO_CONNECTION is shown instead.
            if (data.Reason.Equals("An exception has occurred while receiving.") ||
            (data.Reason.Equals("") && data.Code == 1001))
            {
                if (!ConnectionController.IsLocalActive)
                {
                    GetAppConnectedToTheServer(CurrentHost, CurrentPort);
                }
                else
                {
                    SetMessage(NO_CONNECTION);
                }
            }
        };
    }

    /// <summary>
    /// Expects a JSON array of app tags. The app whose AppId matches AppHolderController.Instance
    /// goes first, then the rest in server order. An item is disabled only when two or more apps
    /// have OlderVersion set and it is one of them: with one older app it stays enabled, and with
    /// two both are disabled.
    /// </summary>
    void handleAppData(string data)
    {
        var reader = new JsonTextReader(new StringReader(data));
        var serializer = new JsonSerializer();
        try
        {
            // Read before DestroyAppData, while the current holder still reports its id.
            var latestConnectionAppId = AppHolderController.Instance?.AppId;
            var appInfos = serializer.Deserialize<List<ConnectedAppTags>>(reader);
            // Runs only after parsing succeeds, so bad JSON leaves the previous items on screen.
            DestroyAppData();
            var olderVersions = appInfos.Count(appTag => appTag.OlderVersion);

            if (appInfos.Exists(appTag => appTag.AppId == latestConnectionAppId))
            {
                var appInfo = appInfos.FirstOrDefault(appTag => appTag.AppId == latestConnectionAppId);
                if (appInfo != null)
                {
                    createConnectedAppHolder(appInfo, olderVersions >= 2 && appInfo.OlderVersion);
                    appInfos.Remove(appInfo);
                }
            }

            foreach (var app in appInfos)
            {
                createConnectedAppHolder(app, olderVersions >= 2 && app.OlderVersion);
            }

            if (AppItems.Count == 0)
            {
                Loading.text = NO_APPS_FOUND;
            }
        }
        catch (JsonException)
        {
            altResponseQueue.ScheduleResponse(() =>
                {
                    Loading.text = ERROR_RECEIVING_DATA;
                });
            Debug.LogWarning("Data that was set was: " + data);
        }
    }

    /// <summary>
    /// The label is reset to LOADING and shown only when items existed; createConnectedAppHolder
    /// hides it again. DestroyImmediate removes the old objects before handleAppData instantiates
    /// the new ones.
    /// </summary>
    public void DestroyAppData()
    {
        if (AppItems.Count != 0)
        {
            Loading.text = LOADING;
            Loading.gameObject.SetActive(true);
        }

        foreach (var appItem in AppItems)
            DestroyImmediate(appItem.gameObject);

        AppItems.Clear();
    }

    /// <summary>
    /// Queued so it can be called from any thread; the text is compared first so an unchanged
    /// message is not reassigned.
    /// </summary>
    public void SetMessage(string message)
    {
        altResponseQueue.ScheduleResponse(() =>
        {
            if (!Loading.text.Equals(message))
            {
                Loading.text = message;
            }
        });
    }

    public void GetAppConnectedToTheServer(string host, int port, bool changedTextToLoading = true)
    {
        // In this path only a new list request is sent, and the host and port arguments are
        // ignored.
        if (getConnectedAppDriver != null && getConnectedAppDriver.IsAlive && !closing)
        {
            getConnectedAppDriver.Send();
            return;
        }

        // The aborted worker catches ThreadAbortException below and only logs it.
        CurrentThread?.Abort();

        ThreadStart runGetConnectedApps = delegate
        {
            // Closes any live link first; this also queues clearing of the current list.
            CloseGetConnectedAppDriver();
            if (changedTextToLoading)
            {
                altResponseQueue.ScheduleResponse(() =>
                {
                    Loading.text = LOADING;
                });
            }
            try
            {
                bool secureMode = false;
                if (ConnectionController.IsLocalActive)
                {
                    secureMode = ConnectionController.IsLocalServerSecure;
                }
                else
                {
                    secureMode = ConnectionController.IsDesktopDriverSecure;
                }
                getConnectedAppDriver.Connect(host, port, 5, "__default__", "unknown", "unknown", "unknown", "unknown", "unknown", secureMode);

                // Host and port are stored only after Connect returns, so the close handler's
                // reconnect aims at the last server that accepted. Clearing closing lets later
                // calls take the send-only path again.
                CurrentHost = host;
                CurrentPort = port;
                closing = false;

                getConnectedAppDriver.Send();
            }
            catch (ThreadAbortException)
            {
                Debug.Log("Thread Aborted");
            }
            catch (ConnectionException)
            {
                failedToConnectToServerToGetApps(host, port);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                failedToConnectToServerToGetApps(host, port);
            }
        };

        CurrentThread = new Thread(runGetConnectedApps);
        CurrentThread.Start();
    }

    /// <summary>
    /// Runs on the main thread through the queue. In non-local mode it retries at once with
    /// changedTextToLoading false, so NO_CONNECTION stays visible while retries go on.
    /// </summary>
    private void failedToConnectToServerToGetApps(string host, int port)
    {
        altResponseQueue.ScheduleResponse(() =>
        {
            if (Loading.text != NO_CONNECTION)
            {
                Loading.text = NO_CONNECTION;
            }

            if (!ConnectionController.IsLocalActive)
            {
                GetAppConnectedToTheServer(host, port, false);
            }
        });
    }

    /// <summary>
    /// Close runs on its own thread so the caller is not blocked. closing stays true until a later
    /// connect succeeds. Clearing the list is queued whether or not a link was alive.
    /// </summary>
    public void CloseGetConnectedAppDriver()
    {
        if (getConnectedAppDriver != null && getConnectedAppDriver.IsAlive)
        {
            Debug.Log("Closing previous Driver Connected");
            closing = true;
            var thread = new Thread(() =>
            {
                getConnectedAppDriver.Close();
            });
            thread.Start();
        }
        altResponseQueue.ScheduleResponse(() =>
        {
            DestroyAppData();
        });
    }

    void createConnectedAppHolder(ConnectedAppTags appTags, bool disable)
    {
        Loading.gameObject.SetActive(false);
        GameObject obj = Instantiate(AppItemPrefab, AppListContent);
        var appHolder = obj.GetComponent<AppHolderController>();
        // The holder gets the negated disable flag, so older-version items are created
        // non-interactable.
        appHolder.Init(appTags, OnConnectButtonClicked, !disable, SubscriptionController.GetCapabilities().LicenseType);
        AppItems.Add(appHolder);
    }

    public void SetAllAppInteractability(bool interactable)
    {
        foreach (AppHolderController appHolderController in AppItems)
        {
            appHolderController.SetConnectionButtonInteractability(interactable);
        }
        // Only the current holder's button text changes, and AppHolderController.Instance must be
        // non-null here.
        AppHolderController.Instance.SetTextForConnectionButton(interactable ? "Connect" : "Connecting");
    }

    /// <summary>
    /// Queued for the main thread; every item whose AppId matches is updated, including duplicates.
    /// </summary>
    public void UpdateAppGameEngine(string appId, Altom.AltTester.Server.GameEngine gameEngine)
    {
        altResponseQueue.ScheduleResponse(() =>
        {
            foreach (var appItem in AppItems)
            {
                if (string.Equals(appItem.AppId, appId))
                {
                    appItem.GameEngine = gameEngine;
                    appItem.UpdateStatusText();
                }
            }
        });
    }
}

/// <summary>
/// handleAppData fills one of these per array element through Newtonsoft's default member mapping,
/// so the field names must match the JSON keys.
/// </summary>
public class ConnectedAppTags
{

    public string Name;

    public string Platform;

    public string PlatformVersion;

    public string GameEngine;

    public string DeviceInstanceId;

    public string AppId;

    public bool OlderVersion;

    public bool IsInBackground;
}
