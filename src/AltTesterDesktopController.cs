using System;
using System.Linq;
using AltTester.AltTesterSDK.Driver;
using UnityEngine;

/// <summary>
/// The app-wide controller: holds the theme and settings, and takes the inspector's requests
/// through AltDriverController to the connected app, answering with UiEvents. Work from the
/// driver's threads comes back to the main thread through a queue cycled in Update.
/// </summary>
public class AltTesterDesktopController : MonoBehaviour
{
    private const string TRACKING_INSTANCE_ID_PREF = "TrackingInstanceId";
    public static AltTesterDesktopController Instance;
    public static bool IsConnected;
    public ThemeData ThemeData;
    public SettingsData SettingsData;
    public SceneData SceneData = new SceneData();
    public AltDriverController AltDriverController;
    public bool NewsLoaded;
    public bool LiveScreenShooting;
    public AltObject SelectedObject;
    private readonly AltResponseQueue responseQueue = new AltResponseQueue();

    protected void Awake()
    {
        Instance = this;
        ThemeData = ThemeData ?? new ThemeData();
        SettingsData = SettingsData ?? new SettingsData();
        AltDriverController = new AltDriverController();
        AltDriverController.ConnectionLost += reason => responseQueue.ScheduleResponse(() => OnDisconnect(reason));
        UiEvents.Instance.MaxFramerateChanged += applyMaxFrameRate;
    }

    /// <summary>
    /// The settings' maximum frame rate caps the program's own frame rate (-1: no cap).
    /// </summary>
    private void applyMaxFrameRate()
    {
        Application.targetFrameRate = SettingsData.MaxFrameRate;
    }

    /// <summary>
    /// The licence is checked again every 300 s, as batch mode does.
    /// </summary>
    protected void Start()
    {
        InvokeRepeating(nameof(reCheckLicense), 300f, 300f);
    }

    private void reCheckLicense()
    {
        UiEvents.Instance.OnReCheckLicense();
    }

    protected void Update()
    {
        responseQueue.Cycle();
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.MaxFramerateChanged -= applyMaxFrameRate;
        if (IsConnected)
        {
            OnDisconnect(ConnectionLostReason.AltTesterDesktopDestroyed);
        }
    }

    /// <summary>
    /// Made once and kept in PlayerPrefs, so every run reports the same id.
    /// </summary>
    public static string GetTrackingInstanceId()
    {
        var instanceId = PlayerPrefs.GetString(TRACKING_INSTANCE_ID_PREF, "");
        if (string.IsNullOrEmpty(instanceId))
        {
            instanceId = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(TRACKING_INSTANCE_ID_PREF, instanceId);
        }
        return instanceId;
    }

    public void OnConnect()
    {
        IsConnected = true;
        UiEvents.Instance.OnConnected();
        UiEvents.Instance.OnServerVersionReceived(AltDriverController.GetServerVersion());
        OnRefresh();
        OnGetScreenshot();
    }

    public void OnDisconnect(ConnectionLostReason reason)
    {
        AltDriverController.Stop(reason);
        SelectedObject = null;
        IsConnected = false;
        UiEvents.Instance.OnConnectionLost(reason);
    }

    public void OnRefresh()
    {
        var elements = AltDriverController.GetAllElements();
        SceneData.loadedScenesCount = elements.Count(element => element.id < 0);
        UiEvents.Instance.OnAllElementsChanged(elements);
    }

    public void OnGetScreenshot()
    {
        UiEvents.Instance.OnScreenshotChanged(AltDriverController.GetScreenshot(SettingsData.ImageQuality));
    }

    /// <summary>
    /// The object is drawn highlighted with the settings' colour and width.
    /// </summary>
    public void OnGetScreenshot(int id)
    {
        UiEvents.Instance.OnScreenshotChanged(AltDriverController.GetScreenshot(id, SettingsData.HighlightColor, SettingsData.HighlightWidth, SettingsData.ImageQuality));
    }

    public void OnSelectInHierarchy(HierarchyElement element)
    {
        SelectedObject = AltDriverController.FindObjectById(element.Id);
        UiEvents.Instance.OnSelectedElementChanged(SelectedObject, true);
        UiEvents.Instance.OnObjectComponentsChanged(AltDriverController.GetComponents(SelectedObject));
        var text = AltDriverController.GetText(SelectedObject);
        UiEvents.Instance.OnGetText(text != null, text);
        OnGetScreenshot(SelectedObject.id);
    }

    public void OnElementExpandToggled(int id)
    {
        UiEvents.Instance.OnElementExpandToggle(id);
    }

    public void OnUnloadScene(string sceneName)
    {
        AltDriverController.UnloadScene(sceneName);
        OnRefresh();
    }

    public void OnLoadScene(string sceneName, bool loadSingle)
    {
        AltDriverController.LoadScene(sceneName, loadSingle);
        OnRefresh();
    }
}
