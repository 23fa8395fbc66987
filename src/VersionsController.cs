/*
 * Fills the version fields. The desktop app and driver versions are set once in Start, and the app
 * SDK version is set whenever a server version arrives. Losing the connection clears the SDK
 * version, except when the desktop app itself is being destroyed.
 */
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;

public class VersionsController : MonoBehaviour
{
 
    public TMP_InputField AltTesterDesktopVersionInputFieldText;
    public TMP_InputField DriverVersionInputFieldText;
    public TMP_InputField ServerVersionInputFieldText;
    private string serverVersion = "";
    Tracker tracker;

    protected void Start()
    {     
        UiEvents.Instance.ServerVersionReceived += SetServerVersion;
        UiEvents.Instance.ConnectionLost += onConnectionLost;
        AltTesterDesktopVersionInputFieldText.text = "AltTester® Desktop v." +  Application.version + " - Community (Free)";
        DriverVersionInputFieldText.text = "AltDriver v." + AltDriver.VERSION;
        ServerVersionInputFieldText.text = "";
        tracker = Tracker.Instance;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ServerVersionReceived -= SetServerVersion;
        UiEvents.Instance.ConnectionLost -= onConnectionLost;
    }

    public void SetServerVersion(string version)
    {
        // A non-empty version becomes "App SDK v." plus the version and is reported to the
        // tracker, while an empty one clears the display. The field is rewritten only when its
        // text differs.
        if (version != "")
        {
            serverVersion = "App SDK v." + version;
            tracker.AddTracker(TrackerCategory.SDK_VERSION, new Details("details=" + version));

        }
        else
        {
            serverVersion = "";
        }

        if (ServerVersionInputFieldText.text != serverVersion)
        {
            ServerVersionInputFieldText.text = serverVersion;
        }
    }

    private void onConnectionLost(ConnectionLostReason reason)
    {
        if (reason != ConnectionLostReason.AltTesterDesktopDestroyed)
        {
            SetServerVersion("");
        }
    }

}
