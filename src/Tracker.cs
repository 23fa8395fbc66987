using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using AltTesterDesktop.Networking;
using Newtonsoft.Json;

public enum TrackerCategory
{
    DESKTOP,
    VERSION,
    T_AND_C,
    NUMBER_OF_CONNECTIONS,
    COMMANDS,
    CONNECTION,
    ENGINE_VERSIONS,
    SDK_TYPES,
    INSPECTOR,
    LICENSE,
    YELLOWBANNER,
    SDK_VERSION,
    RECORDER
}

/// <summary>
/// The "key=value" parts of one tracked event.
/// </summary>
public class Details
{
    public readonly string[] Values;

    public Details(params string[] details)
    {
        Values = details;
    }
}

/// <summary>
/// Queues usage events and posts them to the vendor site's tracking endpoint. Sending is on once the
/// versions page carries its tracking marker, and off while the licence has TRACKING_DISABLED.
/// </summary>
public class Tracker
{
    public static Tracker Instance { get; } = new Tracker();

    private readonly object queueLock = new object();
    private readonly List<KeyValuePair<TrackerCategory, Details>> queue = new List<KeyValuePair<TrackerCategory, Details>>();
    private string instanceId = "";
    private bool enabledByVersionsPage;
    private bool disabledByLicense;

    private Tracker()
    {
        UiEvents.Instance.TrackingStatusChanged += onTrackingStatusChanged;
    }

    public void Config(string instanceId)
    {
        this.instanceId = instanceId;
    }

    public void AddTracker(TrackerCategory category, Details details)
    {
        lock (queueLock)
        {
            queue.Add(new KeyValuePair<TrackerCategory, Details>(category, details));
        }
    }

    /// <summary>
    /// Posts and clears the queue without waiting for the answer; while sending is off the queue is kept.
    /// </summary>
    public void SendTracker()
    {
        object[] events;
        lock (queueLock)
        {
            if (!enabledByVersionsPage || disabledByLicense || queue.Count == 0)
            {
                return;
            }
            events = queue.Select(e => (object)new { category = e.Key.ToString(), details = e.Value.Values }).ToArray();
            queue.Clear();
        }
        string json = JsonConvert.SerializeObject(new { instanceId, events });
        _ = NetworkController.Post(NetworkController.TRACKING_URL, new StringContent(json, Encoding.UTF8, "application/json"), 1, 10000);
    }

    /// <summary>
    /// From the licence the status says whether TRACKING_DISABLED is set; from the versions page it
    /// says whether the page allows tracking.
    /// </summary>
    private void onTrackingStatusChanged(bool status, bool isFromLicenseCapabilities)
    {
        lock (queueLock)
        {
            if (isFromLicenseCapabilities)
            {
                disabledByLicense = status;
            }
            else
            {
                enabledByVersionsPage = status;
            }
        }
    }
}
