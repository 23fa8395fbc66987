/*
 * Activates, deactivates and checks desktop licenses by sending form-encoded POST requests to a
 * license service. The resulting limits are kept in the static CurrentCapabilities, which other
 * code reads through GetCapabilities. Each request method checks connectivity, takes the key,
 * product id and instance id from its arguments or from PlayerPrefs, posts the request, and maps
 * the response's status code (custom codes 210–212 plus standard HTTP codes) to a ResponseStatus
 * or a message. A successful activation parses the JSON body into CurrentCapabilities, stores the
 * key and product id in PlayerPrefs, and recomputes the supported SDK version string, which
 * depends on the activated game engine. Failed status checks and successful deactivations reset
 * capabilities to defaults.
 */
using Altom.AltTester.Server;
using AltTesterDesktop.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// A default instance leaves LicenseType at its enum default, sets GameEngine to UNKNOWN, allows
/// one connection of each kind and has no tags; resetCapabilities installs exactly this state.
/// </summary>
public class LicenseCapabilities
{
    public LicenseType LicenseType;
    public GameEngine GameEngine = GameEngine.UNKNOWN;
    public int NoOfAppConnection = 1;
    public int NoOfDriverConnection = 1;
    public int ProductID = 1;
    public string[] CapabilityTags = new string[] { };
    public int NoOfMCPDriverConnection = 1;
    public int NoOfCLIDriverConnection = 1;

    public LicenseCapabilities() {}

    /// <summary>
    /// Used to snapshot capabilities before an offline reset; the CapabilityTags array reference is
    /// shared with the source instance rather than duplicated.
    /// </summary>
    public LicenseCapabilities(LicenseCapabilities capabilities)
    {
        LicenseType = capabilities.LicenseType;
        GameEngine = capabilities.GameEngine;
        NoOfAppConnection = capabilities.NoOfAppConnection;
        NoOfDriverConnection = capabilities.NoOfDriverConnection;
        ProductID = capabilities.ProductID;
        CapabilityTags = capabilities.CapabilityTags;
        NoOfMCPDriverConnection = capabilities.NoOfMCPDriverConnection;
        NoOfCLIDriverConnection = capabilities.NoOfCLIDriverConnection;
    }

    /// <summary>
    /// Assigns each field from its argument; the MCP and CLI driver limits default to 1 when
    /// omitted.
    /// </summary>
    public LicenseCapabilities(LicenseType licenseType, GameEngine gameEngine, int noOfAppConnection, int noOfDriverConnection, int productID, string[] capabilityTags, int noOfMCPDriverConnection = 1, int noOfCLIDriverConnection = 1, bool trackingDisabled = false)
    {
        LicenseType = licenseType;
        GameEngine = gameEngine;
        NoOfAppConnection = noOfAppConnection;
        NoOfDriverConnection = noOfDriverConnection;
        ProductID = productID;
        CapabilityTags = capabilityTags;
        NoOfMCPDriverConnection = noOfMCPDriverConnection;
        NoOfCLIDriverConnection = noOfCLIDriverConnection;
    }

    public override string ToString()
    {
        return string.Format("LicenseCapabilities(Type/GameEngine/NoOfApp/NoOfDriver/NoOfMCPDriver/NoOfCLIDriver): {0} {1} {2} {3} {4} {5}",
            LicenseType, GameEngine, NoOfAppConnection, NoOfDriverConnection, NoOfMCPDriverConnection, NoOfCLIDriverConnection);
    }
}
/// <summary>
/// Request methods are instance methods because they log through the Tracker captured in the
/// constructor, but all license state is static, so every instance reads and replaces the same
/// CurrentCapabilities.
/// </summary>
public class SubscriptionController
{
    private const string ERROR_FAILED_RETRIEVE_KEY = "Failed to retrieve license key.";
    private const string ERROR_FAILED_LICENSE_DEACTIVATION = "The license key could not be deactivated. Check your account for more information regarding your subscription and activations.";
    /// <summary>
    /// EncryptLicenseKey pads or truncates this to 32 bytes to form the AES key.
    /// </summary>
    private const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
    /// <summary>
    /// EncryptLicenseKey pads or truncates this to 16 bytes to form the AES IV.
    /// </summary>
    private const string ENCRYPTION_IV = "ENCRYPTION_IV_PLACEHOLDER";

    public const string ERROR_CHECK_INVALID_KEY = "The license key is invalid.";
    public const string ERROR_SERVER_PROBLEM = "Problem with the server, please try again later. If the problems still persist please contact us.";
    public const string ERROR_WEBREQUEST_TIMEOUT = "The request took too long. Please try again.";
    public const string ERROR_HTTP_REQUEST_EXCEPTION = "An error occurred while sending the request. Please try again.";
    public const string ERROR_REQUEST_FORBIDDEN = "The request was a legal request, but the server is refusing to respond to it.";
    public const string ERROR_TOO_MANY_REQUESTS = "We're experiencing high traffic at the moment. Please wait a moment and try your request again later.";
    public const string ERROR_ACTIVATE_INACTIVE_KEY = "This license key cannot be activated. Check your account for more information regarding your subscription and remaining activations";
    public const string ERROR_NO_INTERNET_CONNECTION = "No internet connection.";
    /// <summary>
    /// The rich-text tags render a clickable link in TextMeshPro text; the _BATCHMODE constant
    /// below carries the same message as plain text.
    /// </summary>
    public const string ERROR_NO_MORE_AVAILABLE_SEATS = "This license key cannot be activated. Your subscription does not have any available seats. <u><b><link=\"https://vendor.example/cart/\">You can buy more from here</link></b></u>";
    public const string ERROR_NO_MORE_AVAILABLE_SEATS_BATCHMODE = "This license key cannot be activated. Your subscription does not have any available seats. You can buy more from here: https://vendor.example/cart/";
    /// <summary>
    /// PlayerPrefs key names under which the activated license key and product id are stored.
    /// </summary>
    public const string LICENSEKEYPREF = "TrialKey";
    public const string PRODUCTIDPREF = "ProductId";

    /// <summary>
    /// Fetched from the network at most once per process, then reused for every recomputation of
    /// the version string.
    /// </summary>
    private static SdkVersions sdkVersions;
    /// <summary>
    /// On first read the getter blocks on GetSupportedSdkVersions. When the engine is UNKNOWN the
    /// computed value stays null, so every later read repeats the recomputation, although the
    /// network fetch is not repeated because sdkVersions is cached.
    /// </summary>
    public static string SupportedSdkVersion
    {
        get
        {
            if (supportedSdkVersion == null)
            {
                GetSupportedSdkVersions().Wait();
            }
            return supportedSdkVersion;
        }
        private set
        {
            supportedSdkVersion = value;
        }
    }
    /// <summary>
    /// setSDKVersions runs outside the null check so that the string is rebuilt even when versions
    /// are cached, because the game engine can change after a new activation.
    /// </summary>
    public static async Task GetSupportedSdkVersions()
    {
        if(sdkVersions == null)
        {
            sdkVersions = await NetworkController.GetSupportedSDKVersions();
        }
        setSDKVersions(sdkVersions);

    }

    private static void setSDKVersions(SdkVersions sdkVersions)
    {
        // The result depends on CurrentCapabilities, so this must run after capabilities are
        // parsed, which is why ActivateLicense calls GetSupportedSdkVersions only after
        // getSubscriptionCapabilities succeeds.
        var engine = GetCapabilities().GameEngine;
        string sdks;
        switch (engine)
        {
            case GameEngine.UNITY:
                sdks = sdkVersions.SupportedUnitySdk;
                break;
            case GameEngine.UNREAL:
                sdks = sdkVersions.SupportedUnrealSdk;
                break;
            case GameEngine.ALL:
                // For example, a Unity list "A" and an Unreal list "B" produce "A, B".
                sdks = sdkVersions.SupportedUnitySdk + ", " + sdkVersions.SupportedUnrealSdk;
                break;
            default:
                sdks = null;
                break;
        }
        SupportedSdkVersion = sdks;
    }

    private readonly Tracker TRACKER;

    public SubscriptionController()
    {
        TRACKER = Tracker.Instance;
    }

    /// <summary>
    /// Shared static state that resetCapabilities replaces with a new object rather than clearing,
    /// so code that kept the old reference still sees the old values.
    /// </summary>
    public static LicenseCapabilities CurrentCapabilities = new LicenseCapabilities();
    /// <summary>
    /// Assigned only when an offline CheckLicense finds a non-COMMUNITY license.
    /// </summary>
    public static LicenseCapabilities CapabilitiesBeforeNoInternetWasThrown;
    private static string supportedSdkVersion;

    public static LicenseCapabilities GetCapabilities()
    {
        return CurrentCapabilities;
    }

    /// <summary>
    /// Returns (true, product id reported by the server) on success and (false, message) otherwise.
    /// An empty productID means the stored product id is used.
    /// </summary>
    public async Task<(bool,string)> ActivateLicense(string licenseKey,string productID = "", bool saveToPlayerPref = true)
    {
        bool connectionOk = await NetworkController.CheckForInternetConnection(false);
        if (!connectionOk)
        {
            return (false, ERROR_NO_INTERNET_CONNECTION);
        }

        if (string.IsNullOrEmpty(licenseKey))
        {
            return (false, "No license found");
        }

        // Overwrites the stored LicenseInstanceId before the request is sent, whatever the outcome
        // of the activation.
        var newInstanceID = CreateNewLicenseInstanceID(licenseKey);
        LogsUtils.Log(LogType.Log, "This computer Instance ID is: " + newInstanceID);
        var productId = productID == "" ? GetProductId() : productID;
        // If the device name is empty, the instance id is sent as the computer name.
        var computerName = string.IsNullOrEmpty(SystemInfo.deviceName) ? newInstanceID : SystemInfo.deviceName;
        var content = this.createRequestBody(licenseKey, newInstanceID, productId, LicenseRequestAction.ACTIVATE, computerName);
        HttpResponseMessage response;
        if (string.IsNullOrEmpty(productId))
        {
            LogsUtils.Log(LogType.Log, "Sending license activation request for productId: unknown");
            response = await NetworkController.Post(NetworkController.LICENSE_MIDDLEWARE_URL, content, 1, 100000);
        }
        else
        {
            LogsUtils.Log(LogType.Log, "Sending license activation request for productId: '" + productId + "'");
            response = await NetworkController.Post(NetworkController.LICENSE_MIDDLEWARE_URL, content, 3, 50000);
        }

        // The body is read for every status because code 212 is resolved by matching text inside
        // it.
        var body = await response.Content.ReadAsStringAsync();
        ResponseStatus responseStatus = this.checkActivateResponse(response, body);

        if (responseStatus == ResponseStatus.SUCCESS)
        {
            // The server's product id can differ from the requested one. The server's value is the
            // one stored and returned, and a mismatch is only logged.
            var activatedProductId = this.getActivatedProductId(body);
            if (!string.IsNullOrEmpty(productId) && productId != activatedProductId)
            {
                LogsUtils.Log(LogType.Log, "Failed activation with productId: " + productId + ". The license was activated with productId: " + activatedProductId);
            }

            // Fields are written in place on the shared CurrentCapabilities. If parsing throws
            // partway through, the fields assigned before the failure keep their new values.
            var (getSubscriptionSuccess, message) = this.getSubscriptionCapabilities(body, ref CurrentCapabilities);
            if (!getSubscriptionSuccess)
            {
                return (getSubscriptionSuccess, message);
            }

            // PlayerPrefs are written only after the capabilities parsed, so a body that cannot be
            // parsed leaves the stored key unchanged.
            if (saveToPlayerPref)
            {
                this.setPlayerPrefWithValidLicense(licenseKey, activatedProductId);
            }
            await GetSupportedSdkVersions();
            // The tracker receives the encrypted, base64-encoded form of the key, never the plain
            // key.
            TRACKER.AddTracker(TrackerCategory.LICENSE, new Details(new string[] { "status=activated" , "details=" + EncryptLicenseKey(licenseKey) }));
            return (true, activatedProductId);
        }

        var msg = this.getErrorMessage(responseStatus);
        return (false, msg);
    }

    /// <summary>
    /// 210 means success and 211 means failure. For 212 the body texts are tested in order and the
    /// first match wins; an unmatched 212 body is logged and treated as a retrieval error. Any
    /// other code, including plain 200, falls to ERROR_STOP_SERVER.
    /// </summary>
    private ResponseStatus checkActivateResponse(HttpResponseMessage response, string body)
    {
        switch ((int)response.StatusCode)
        {
            case 210: //OK
                LogsUtils.Log(LogType.Log, "Successful license activation!");
                return ResponseStatus.SUCCESS;
            case 211: //NOK
                LogsUtils.Log(LogType.Log, "Failed license activation!");
                return ResponseStatus.FAILED;
            case 212: //Key Problem
                // ERROR_KEY is shown by getErrorMessage with the same no-more-seats text as the
                // explicit seats case below.
                if (body.Contains("Cannot activate API Key. No API resources available."))
                {
                    return ResponseStatus.ERROR_KEY;
                }
                if (body.Contains("A customer account does not exist for this API Key."))
                {
                    return ResponseStatus.ERROR_ACTIVATE_INACTIVE_KEY;
                }
                if (body.Contains(ERROR_HTTP_REQUEST_EXCEPTION))
                {
                    return ResponseStatus.HTTP_REQUEST_EXCEPTION;
                }
                if (body.Contains("Cannot activate API Key. No more seats available."))
                {
                    return ResponseStatus.ERROR_NO_MORE_AVAILABLE_SEATS;
                }
                if (body.Contains("Failed to activate license."))
                {
                    return ResponseStatus.ERROR_ACTIVATE_INACTIVE_KEY;
                }

                LogsUtils.Log(LogType.Error, body);
                return ResponseStatus.ERROR_STOP_RETRIEVING_KEY;
            case 408: //RequestTimeout
                return ResponseStatus.ERROR_REQUEST_TIMEOUT;
            case 403: //RequestForbidden
                return ResponseStatus.HTTP_REQUEST_FORBIDDEN;
            case 429:  //TooMnyRequests
                return ResponseStatus.ERROR_TOO_MANY_REQUESTS;
            default:
                return ResponseStatus.ERROR_STOP_SERVER;
        }
    }

    /// <summary>
    /// Needs a stored key, instance id and product id. On success it optionally clears the stored
    /// key and product id, logs the event and resets capabilities. The message is empty on success.
    /// </summary>
    public async Task<(bool, string)> DeactivateLicense(bool removePlayerPrefs = true, bool checkForInternetConnection = true)
    {
        // Callers can pass false to skip the connectivity probe, for example when it was already
        // done.
        if (checkForInternetConnection && !await NetworkController.CheckForInternetConnection(false))
        {
            return (false, ERROR_NO_INTERNET_CONNECTION);
        }

        var licenseKey = GetLicenseKey();
        var productID = GetProductId();
        var instanceID = GetLicenseInstanceId();
        if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(instanceID) || string.IsNullOrEmpty(productID))
        {
            return (false, "No license found");
        }

        LogsUtils.Log(LogType.Log, "Sending license deactivation request for productId: " + productID);
        var content = this.createRequestBody(licenseKey, instanceID, productID, LicenseRequestAction.DEACTIVATE);
        var response = await NetworkController.Post(NetworkController.LICENSE_MIDDLEWARE_URL, content, 1, 50000);
        var body = await response.Content.ReadAsStringAsync();
        var responseStatus = this.checkDeactivateResponse(response, body);

        if (responseStatus == ResponseStatus.SUCCESS)
        {
            if (removePlayerPrefs)
            {
                this.removePlayerPrefabData();
            }
            TRACKER.AddTracker(TrackerCategory.LICENSE, new Details(new string[] { "status=deactivated", "details=" + EncryptLicenseKey(licenseKey) }));
            // Capabilities are reset even when removePlayerPrefs is false, so the stored key
            // survives but the session drops to default limits.
            resetCapabilities();
        }

        var msg = this.getErrorMessage(responseStatus);
        return (responseStatus == ResponseStatus.SUCCESS, msg);
    }

    /// <summary>
    /// Same status scheme as activation, but with different 212 body texts and a different mapping
    /// for a missing customer account (invalid key instead of inactive key).
    /// </summary>
    private ResponseStatus checkDeactivateResponse(HttpResponseMessage response, string body)
    {
        switch ((int)response.StatusCode)
        {
            case 210: //OK
                LogsUtils.Log(LogType.Log, "Successful license deactivation!");
                return ResponseStatus.SUCCESS;
            case 211: //NOK
                LogsUtils.Log(LogType.Log, "Failed license deactivation!");
                return ResponseStatus.FAILED;
            case 212: //Key Problem
                if (body.Contains("The API Key could not be deactivated."))
                {
                    return ResponseStatus.ERROR_FAILED_DEACTIVATION;
                }
                if (body.Contains("A customer account does not exist for this API Key."))
                {
                    return ResponseStatus.ERROR_STOP_INVALID_KEY;
                }
                if (body.Contains(ERROR_HTTP_REQUEST_EXCEPTION))
                {
                    return ResponseStatus.HTTP_REQUEST_EXCEPTION;
                }
                LogsUtils.Log(LogType.Error, body);
                return ResponseStatus.ERROR_STOP_RETRIEVING_KEY;
            case 408: //RequestTimeout
                return ResponseStatus.ERROR_REQUEST_TIMEOUT;
            case 403: //RequestForbidden
                return ResponseStatus.HTTP_REQUEST_FORBIDDEN;
            case 429:  //TooMnyRequests
                return ResponseStatus.ERROR_TOO_MANY_REQUESTS;
            default:
                return ResponseStatus.ERROR_STOP_SERVER;
        }
    }

    /// <summary>
    /// On success this does not refresh CurrentCapabilities; it only resets them on failure or when
    /// data is missing. The success message is the stored product id.
    /// </summary>
    public async Task<(bool, string)> CheckLicense(string licenseKey = "", string instanceID = "")
    {
        bool connectionOk = await NetworkController.CheckForInternetConnection(false);
        if (!connectionOk)
        {
            // A COMMUNITY license is not snapshotted, so an earlier snapshot from a paid license
            // is kept.
            if (CurrentCapabilities.LicenseType != LicenseType.COMMUNITY)
            {
                CapabilitiesBeforeNoInternetWasThrown = new LicenseCapabilities(CurrentCapabilities);
            }
            resetCapabilities();
            return (false, ERROR_NO_INTERNET_CONNECTION);
        }

        // Only an empty string triggers the PlayerPrefs fallback. A null argument skips the
        // fallback and is caught by the emptiness check below, which resets capabilities.
        if (licenseKey == "")
        {
            licenseKey = GetLicenseKey();
        }
        if (instanceID == "")
        {
            instanceID = GetLicenseInstanceId();
        }

        // The product id always comes from PlayerPrefs; no argument overrides it.
        var productId = GetProductId();
        if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(instanceID) || string.IsNullOrEmpty(productId))
        {
            resetCapabilities();
            return (false, string.Empty);
        }

        LogsUtils.Log(LogType.Log, "Sending license check request for productId: " + productId);
        var content = this.createRequestBody(licenseKey, instanceID, productId, LicenseRequestAction.STATUS);
        HttpResponseMessage response = await NetworkController.Post(NetworkController.LICENSE_MIDDLEWARE_URL, content, 3, 50000);
        var body = await response.Content.ReadAsStringAsync();
        (bool isSuccess, string returnMsg) = this.checkStatusResponse(response, body);
        LogsUtils.Log(LogType.Log, string.Format("Response is: {0} : {1}", isSuccess, returnMsg));
        if (!isSuccess)
        {
            resetCapabilities();
        }
        return (isSuccess, returnMsg);
    }

    /// <summary>
    /// 210 returns the stored product id as the message. Unlisted codes below 500, including 211,
    /// return the status enum's text; for example, 404 gives "NotFound", and 211, which has no enum
    /// name, gives "211".
    /// </summary>
    private (bool, string) checkStatusResponse(HttpResponseMessage response, string body)
    {
        switch ((int)response.StatusCode)
        {
            case 210: //OK
                LogsUtils.Log(LogType.Log, "Successful license validation!");
                return (true, GetProductId());
            case 212: //Key Problem
                if (body.Contains(ERROR_HTTP_REQUEST_EXCEPTION))
                {
                    return (false, ERROR_HTTP_REQUEST_EXCEPTION);
                }
                LogsUtils.Log(LogType.Error, body);
                return (false, ERROR_FAILED_RETRIEVE_KEY);
            case 408: //RequestTimeout
                return (false, ERROR_WEBREQUEST_TIMEOUT);
            case 403: //RequestForbidden
                return (false, ERROR_REQUEST_FORBIDDEN);
            case 429:  //TooMnyRequests
                return (false, ERROR_TOO_MANY_REQUESTS);
            default:
                if ((int)response.StatusCode >= 500)
                {
                    return (false, ERROR_SERVER_PROBLEM);
                }
                return (false, response.StatusCode.ToString());
        }
    }

    /// <summary>
    /// FAILED is reported with the inactive-key text and ERROR_KEY with the no-more-seats text. Any
    /// status without a case here returns an empty message.
    /// </summary>
    private string getErrorMessage(ResponseStatus responseStatus)
    {
        switch (responseStatus)
        {
            case ResponseStatus.ERROR_STOP_SERVER:
                return ERROR_SERVER_PROBLEM;
            case ResponseStatus.SUCCESS:
                return string.Empty;
            case ResponseStatus.ERROR_STOP_RETRIEVING_KEY:
                return ERROR_FAILED_RETRIEVE_KEY;
            case ResponseStatus.ERROR_STOP_INVALID_KEY:
                return ERROR_CHECK_INVALID_KEY;
            case ResponseStatus.ERROR_ACTIVATE_INACTIVE_KEY:
                return ERROR_ACTIVATE_INACTIVE_KEY;
            case ResponseStatus.ERROR_KEY:
                return ERROR_NO_MORE_AVAILABLE_SEATS;
            case ResponseStatus.ERROR_FAILED_DEACTIVATION:
                return ERROR_FAILED_LICENSE_DEACTIVATION;
            case ResponseStatus.FAILED:
                return ERROR_ACTIVATE_INACTIVE_KEY;
            case ResponseStatus.ERROR_REQUEST_TIMEOUT:
                return ERROR_WEBREQUEST_TIMEOUT;
            case ResponseStatus.HTTP_REQUEST_EXCEPTION:
                return ERROR_HTTP_REQUEST_EXCEPTION;
            case ResponseStatus.HTTP_REQUEST_FORBIDDEN:
                return ERROR_REQUEST_FORBIDDEN;
            case ResponseStatus.ERROR_TOO_MANY_REQUESTS:
                return ERROR_TOO_MANY_REQUESTS;
            case ResponseStatus.ERROR_NO_MORE_AVAILABLE_SEATS:
                return ERROR_NO_MORE_AVAILABLE_SEATS;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The action name is lowercased, so DEACTIVATE is sent as "deactivate". licenseType is always
    /// "desktop", and computerName is empty unless the caller supplies it, which only activation
    /// does.
    /// </summary>
    private FormUrlEncodedContent createRequestBody(string licenseKey, string instanceID, string productId, LicenseRequestAction action, string computerName = "")
    {
        return new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("licenseType", "desktop"),
            new KeyValuePair<string, string>("action", action.ToString().ToLowerInvariant()),
            new KeyValuePair<string, string>("apiKey", licenseKey),
            new KeyValuePair<string, string>("instance", instanceID),
            new KeyValuePair<string, string>("productId", productId),
            new KeyValuePair<string, string>("computerName", computerName)
        });
    }

    /// <summary>
    /// Three-field variant without the action, licenseType or computerName fields.
    /// </summary>
    private FormUrlEncodedContent createRequestBody(string licenseKey, string instanceID, string productId)
    {
        return new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("apiKey", licenseKey),
            new KeyValuePair<string, string>("instance", instanceID),
            new KeyValuePair<string, string>("productId", productId)
        });
    }

    /// <summary>
    /// The device identifier followed by the base64 ciphertext of the key. Because the AES key and
    /// IV are fixed, the same device and license key always produce the same id.
    /// </summary>
    public string CreateNewLicenseInstanceID(string licenseKey)
    {
        var newInstanceID = SystemInfo.deviceUniqueIdentifier + EncryptLicenseKey(licenseKey);
        PlayerPrefs.SetString("LicenseInstanceId", newInstanceID);
        return newInstanceID;
    }

    public string GetLicenseInstanceId()
    {
        var currentId = PlayerPrefs.GetString("LicenseInstanceId", "");
        // A legacy "InstanceId" equal to the bare device identifier is migrated to the new format
        // using the stored key. Any other legacy value, including an empty one, is returned
        // unchanged.
        if(string.IsNullOrEmpty(currentId)) //For old users
        {
            var instanceId = PlayerPrefs.GetString("InstanceId", "");
            if (instanceId.Equals(SystemInfo.deviceUniqueIdentifier))
            {
                return CreateNewLicenseInstanceID(GetLicenseKey());
            }
            return instanceId;
        }
        return currentId;
    }

    public string GetProductId()
    {
        return PlayerPrefs.GetString(PRODUCTIDPREF, string.Empty);
    }

    public string GetLicenseKey()
    {
        return PlayerPrefs.GetString(LICENSEKEYPREF, "");
    }

    private void setPlayerPrefWithValidLicense(string licenseKey, string productId = "")
    {
        PlayerPrefs.SetString(LICENSEKEYPREF, licenseKey);
        PlayerPrefs.SetString(PRODUCTIDPREF, productId);
    }

    /// <summary>
    /// Only the key and product id are deleted; LicenseInstanceId stays in PlayerPrefs.
    /// </summary>
    private void removePlayerPrefabData()
    {
        PlayerPrefs.DeleteKey(LICENSEKEYPREF);
        PlayerPrefs.DeleteKey(PRODUCTIDPREF);
    }

    /// <summary>
    /// Returns the "encryptedLicensekey" field. A body that is not JSON, or that lacks the field,
    /// throws inside the try block and yields an empty string.
    /// </summary>
    private string getActivatedProductIdAndLicenseKey(string responseContent)
    {
        try
        {
            JObject data = JObject.Parse(responseContent);
            return data["encryptedLicensekey"].ToString();
        }
        catch (Exception)
        {
            LogsUtils.Log(LogType.Warning, "The productId or licenseKey could not be retrieve from response.");
            return string.Empty;
        }
    }

    /// <summary>
    /// A missing "productID" field makes the indexer return null, and the ToString call then throws
    /// into the catch block, giving an empty string.
    /// </summary>
    private string getActivatedProductId(string responseContent)
    {
        try
        {
            JObject data = JObject.Parse(responseContent);
            return data["productID"].ToString();
        }
        catch (Exception)
        {
            LogsUtils.Log(LogType.Warning, "The productId could not be retrieve from response.");
            return string.Empty;
        }
    }

    /// <summary>
    /// Every field except noOfCLIDrivers is required, and a missing or non-numeric one sends
    /// control to the outer catch. noOfCLIDrivers falls back to 0, not the constructor default of
    /// 1. The licenseCapabilities argument is replaced only when it is null.
    /// </summary>
    private (bool, string) getSubscriptionCapabilities(string responseContent, ref LicenseCapabilities licenseCapabilities)
    {
        try
        {
            JObject data = JObject.Parse(responseContent);
            if(licenseCapabilities == null)
            {
                licenseCapabilities = new LicenseCapabilities();
            }
            licenseCapabilities.NoOfAppConnection = (int)data["noOfAppConnections"];
            licenseCapabilities.NoOfDriverConnection = (int)data["noOfDriverConnections"];
            licenseCapabilities.ProductID = (int)data["productID"];
            // The JSON array token is serialized back to text and parsed into string[].
            licenseCapabilities.CapabilityTags = JsonConvert.DeserializeObject<string[]>(data["capabilityTags"].ToString());
            licenseCapabilities.NoOfMCPDriverConnection = (int)data["noOfMCPDrivers"];
            try
            {
                licenseCapabilities.NoOfCLIDriverConnection = (int)data["noOfCLIDrivers"];
            } catch (Exception)
            {
                licenseCapabilities.NoOfCLIDriverConnection = 0;
            }
            // The tracking event fires before licenseType and gameEngine are read, so it has
            // already been raised even if those later lookups throw.
            UiEvents.Instance.OnTrackingStatusChanged(licenseCapabilities.CapabilityTags.Contains("TRACKING_DISABLED"), true);
            var tmpLicenseType = data["licenseType"].ToString();
            // The server name "PREMIUM" maps to PRO, and any unrecognised name falls back to
            // COMMUNITY.
            licenseCapabilities.LicenseType = tmpLicenseType switch
            {
                "ENTERPRISE" => LicenseType.ENTERPRISE,
                "PREMIUM" => LicenseType.PRO,
                _ => LicenseType.COMMUNITY,
            };

            var tmpGameEngine = data["gameEngine"].ToString();
            licenseCapabilities.GameEngine = tmpGameEngine switch
            {
                "UNITY" => GameEngine.UNITY,
                "UNREAL" => GameEngine.UNREAL,
                "ALL" => GameEngine.ALL,
                _ => GameEngine.UNKNOWN,
            };

            return (true, string.Empty);
        }
        catch (Exception)
        {
            return (false, "The capabilities could not be retrieved from response.");
        }
    }

    /// <summary>
    /// Installs a fresh default object and reports tracking as not disabled, matching the empty tag
    /// list of the defaults.
    /// </summary>
    private void resetCapabilities()
    {
        CurrentCapabilities = new LicenseCapabilities();
        UiEvents.Instance.OnTrackingStatusChanged(false, true);
    }

    /// <summary>
    /// AES-256-CBC with PKCS7 padding, a fixed key and a fixed IV, returned as base64. A license
    /// key of 10 UTF-8 bytes pads to one 16-byte block, giving 24 base64 characters. A 16-byte key
    /// gains a full padding block, giving 32 bytes and 44 characters.
    /// </summary>
    public string EncryptLicenseKey(string licenseKey)
    {
        AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
        AES.KeySize = 256;
        AES.BlockSize = 128;
        AES.Mode = CipherMode.CBC;
        AES.Padding = PaddingMode.PKCS7;
        var message = Encoding.UTF8.GetBytes(licenseKey);

        // PadRight counts characters, not bytes, so the result is at least 32 bytes. Multi-byte
        // characters can make it longer, which the truncation below handles.
        byte[] key = Encoding.UTF8.GetBytes(ENCRYPTION_KEY.PadRight(32, '\0'));
        if (key.Length > 32)
        {
            byte[] copy = new byte[32];
            Buffer.BlockCopy(key, 0, copy, 0, 32);
            key = copy;
        }
        // Same padding and truncation as the key, sized to the 16-byte AES block.
        byte[] iv = Encoding.UTF8.GetBytes(ENCRYPTION_IV.PadRight(16, '\0'));
        if (iv.Length > 16)
        {
            byte[] copy = new byte[16];
            Buffer.BlockCopy(iv, 0, copy, 0, 16);
            iv = copy;
        }

        AES.Key = key;
        AES.IV = iv;

        var encryptedText = AES.CreateEncryptor().TransformFinalBlock(message, 0, message.Length);
        return Convert.ToBase64String(encryptedText);
    }
}
