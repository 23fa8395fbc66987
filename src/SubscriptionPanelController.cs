/*
 * Drives the license panel. Awake looks up every UI element by its scene path. Start wires the
 * events and starts a session by activating the stored license key. The blur overlay stays up
 * unless that succeeds and a trial key is stored. The activate, deactivate and re-check paths all
 * go through the shared SubscriptionController. Each path ends in either setToActivatedLicense or
 * setNoActiveLicense, which switch the panels through setCommonElementInPanel. Quitting the
 * application starts a deactivation of the session.
 */
using System;
using System.Collections.Generic;
using Altom.AltTester.Server;
using AltWebSocketSharp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubscriptionPanelController : MonoBehaviour
{
    public bool CheckForActivation = true;
    public TMP_Text CurrentPlanText;
    public TMP_Text ActivateErrorMessage;
    public TMP_Text DeactivateErrorMessage;
    public TMP_Text ProfileButtonText;
    public TMP_Text ActivateButtonText;
    public TMP_Text DeactivateButtonText;
    public TMP_Text ActivatedText;
    public TMP_Text GetLicenseKeyText;

    public Button DeactivateButton;

    public Button CloseButton;
    public Button ActivateLicenseKey;
    public GameObject SubscriptionPanel;

    public GameObject ActivatedLicensePanel;

    public GameObject ActivateLicensePanel;


    public GameObject ActivateLoadingCircle;

    public GameObject DeactivateLoadingCircle;

    public OverlayHelpController OverlaySubscriptionController;
    public TMP_InputField LicenseKeyInputField;
    public TMP_InputField LicenseText;
    public TMP_InputField AltTesterDesktopVersionText;
    public ImageThemeColorController LicenseButtonImageThemeColorController;

    public GameObject BlurPanel;

    private const string FAILED_TO_CREATE_SESSION_LOG = "Failed to create a new session:";

    private const string SESSION_CLOSED_LOG = "Session closed.";
    /// <summary>
    /// Messages from activation or checking are compared against this list by exact text. When one
    /// matches, the stored key is written back into the input field so the user can retry without
    /// retyping it.
    /// </summary>
    private readonly List<string> LICENSE_FLOW_ERRORS = new List<string>
    {
        "Problem with the server, please try again later. If the problems still persist please contact us.",
        "The request took too long. Please try again.",
        "An error occurred while sending the request. Please try again.",
        "The request was a legal request, but the server is refusing to respond to it.",
        "We're experiencing high traffic at the moment. Please wait a moment and try your request again later.",
        "This license key cannot be activated. Your subscription does not have any available seats. <u><b><link=\"https://vendor.example/cart/\">You can buy more from here</link></b></u>",
        "This license key cannot be activated. Check your account for more information regarding your subscription and remaining activations",
        "The license key is invalid."
    };

    private SubscriptionController subscriptionController;
    private MainHeaderController mainHeaderController;

    /// <summary>
    /// Shown as a warning whenever an activated key is 40 characters or shorter.
    /// </summary>
    public const string OLD_LICENSE_WARNING = "Your current version of LicenseKey is outdated. Please log into your account to update your license before the end of 2024";

    private string getLicenseKeyURL = "<u><b><link=\"https://vendor.example/#pricing\">Don't have a license?</link></b></u> ";

    /// <summary>
    /// These lookups replace any values assigned in the inspector. GameObject.Find only finds
    /// active objects, so the lookups must run here, before Start deactivates the panels. A renamed
    /// or moved object makes its lookup fail.
    /// </summary>
    protected void Awake()
    {
        this.CurrentPlanText = GameObject.Find("CurrentPlanText").GetComponent<TMP_Text>();
        this.LicenseText = GameObject.Find("LicenseText").GetComponent<TMP_InputField>();
        this.AltTesterDesktopVersionText = GameObject.Find("AltTesterDesktopVersion/TextMeshPro - InputField").GetComponent<TMP_InputField>();
        this.DeactivateButton = GameObject.Find("DeactivateButton").GetComponent<Button>();
        this.CloseButton = GameObject.Find("SubscriptionInfoCloseButton").GetComponent<Button>();
        this.ActivateLicenseKey = GameObject.Find("ActivateLicenseKey").GetComponent<Button>();
        this.DeactivateErrorMessage = GameObject.Find("DeactivateErrorMessage").GetComponent<TMP_Text>();
        this.ActivateErrorMessage = GameObject.Find("ActivateErrorMessage").GetComponent<TMP_Text>();
        this.SubscriptionPanel = GameObject.Find("SubscriptionInfoPanel");
        this.ProfileButtonText = GameObject.Find("Header/RightButtons/ProfileButton/Text (TMP)").GetComponent<TMP_Text>();
        this.ActivatedLicensePanel = GameObject.Find("SubscriptionDetails/ActivatedLicense");
        this.ActivateLicensePanel = GameObject.Find("SubscriptionDetails/ActivateLicense");
        this.LicenseButtonImageThemeColorController = GameObject.Find("Header/RightButtons/ProfileButton").GetComponent<ImageThemeColorController>();
        this.LicenseKeyInputField = GameObject.Find("LicenseKeyInputField").GetComponent<TMP_InputField>();
        // Both button labels are read from the buttons' children, so the button lookups above must
        // run first.
        this.ActivateButtonText = this.ActivateLicenseKey.GetComponentInChildren<TMP_Text>();
        this.ActivateLoadingCircle = GameObject.Find("ActivateLoadingCircle");
        this.DeactivateButtonText = this.DeactivateButton.GetComponentInChildren<TMP_Text>();
        DeactivateLoadingCircle = GameObject.Find("DeactivateLoadingCircle");
        this.GetLicenseKeyText = GameObject.Find("GetLicenseKeyText").GetComponent<TMP_Text>();
        this.ActivatedText = GameObject.Find("ActivatedText").GetComponent<TMP_Text>();
        this.BlurPanel = GameObject.Find("BlurPanel");
        this.subscriptionController = new SubscriptionController();
        this.mainHeaderController = GameObject.Find("CanvasMainPanels/Header").GetComponent<MainHeaderController>();
    }

    /// <summary>
    /// Unity runs Start after Awake, so every field looked up there is already set. The event
    /// subscriptions made here are undone in OnDestroy.
    /// </summary>
    protected async void Start()
    {
        this.ActivateLoadingCircle.SetActive(false);
        this.DeactivateLoadingCircle.SetActive(false);

        UiEvents.Instance.ReCheckLicense += this.checkLicenseIfIsStillActive;
        UiEvents.Instance.LicenseActivated += this.onSubscriptionStatusChanged;
        this.DeactivateButton.onClick.AddListener(this.DeactivateButtonPressed);
        this.CloseButton.onClick.AddListener(this.CloseButtonPressed);
        this.ActivateLicenseKey.onClick.AddListener(this.ActivateLicenseKeyButtonPressed);

        // All panels start hidden. startSession then reveals the right one through
        // setNoActiveLicense or setToActivatedLicense.
        this.SubscriptionPanel.SetActive(false);
        this.ActivatedLicensePanel.SetActive(false);
        this.ActivateLicensePanel.SetActive(false);
        GetLicenseKeyText.text = getLicenseKeyURL;
        var sessionStarted = await this.startSession();
        // The blur is lifted only when the session started and a non-empty trial key is stored. A
        // started session without a stored trial key still leaves the app blurred.
        var trialString = PlayerPrefs.GetString("TrialKey", "");
        if (!sessionStarted || trialString.IsNullOrEmpty())
        {
            BlurPanel.SetActive(true);
        }
        else
        {
            BlurPanel.SetActive(false);
            UiEvents.Instance.OnLicenseAdded(true);
        }
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ReCheckLicense -= this.checkLicenseIfIsStillActive;
        UiEvents.Instance.LicenseActivated -= this.onSubscriptionStatusChanged;
    }

    /// <summary>
    /// Closes the session with the stored key; the outcome is only logged.
    /// </summary>
    protected async void OnApplicationQuit()
    {
        await this.stopSession();
    }

    /// <summary>
    /// Handles LicenseActivated, which ActivateLicenseKeyButtonPressed raises after a successful
    /// activation. It redraws the panel with the key the subscription controller now holds.
    /// </summary>
    private void onSubscriptionStatusChanged(LicenseType type)
    {
        this.setToActivatedLicense(subscriptionController.GetLicenseKey(), type);
    }

    /// <summary>
    /// Starts from the no-license state with the loading spinner on, so a failed activation leaves
    /// the subscription panel open and blurred. On success the panel is switched to the activated
    /// state, the old-key warning is checked, and a tracking event is added. Returns whether
    /// activation succeeded.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> startSession()
    {
        if (PlayerPrefs.HasKey("TrialKey"))
        {
            this.LicenseKeyInputField.text = PlayerPrefs.GetString("TrialKey", "");
        }
        // setNoActiveLicense opens the subscription panel and raises OnLicenseAdded(false);
        // success later overrides both.
        this.setNoActiveLicense();
        this.mainHeaderController.ShowProfile();
        this.BlurPanel.SetActive(true);
        this.handleLoading(true);
        var licenseKey = this.subscriptionController.GetLicenseKey();
        var productId = this.subscriptionController.GetProductId();

        // The key and product id come from the subscription controller's store, not from the input
        // field prefilled above.
        var (checkLicenseResults, message) = await this.subscriptionController.ActivateLicense(licenseKey, productId, false);
        if (!checkLicenseResults)
        {
            this.handleUnsuccessfulActivation(message);
            this.handleLoading(false);
            return false;
        }

        this.setToActivatedLicense(this.subscriptionController.GetLicenseKey(), SubscriptionController.GetCapabilities().LicenseType);
        // This must come after setToActivatedLicense, because that method clears the message
        // label. For example, a 36-character key gets the warning, while a 64-character key does
        // not.
        if (licenseKey.Length <= 40)
        {
            this.showSubscriptionInfoErrorMessage(OLD_LICENSE_WARNING, isWarning: true);
            this.SubscriptionPanel.SetActive(true);
        }
        Tracker.Instance.AddTracker(TrackerCategory.LICENSE, new Details("status=licenseCheck", "details=" + this.subscriptionController.EncryptLicenseKey(this.subscriptionController.GetLicenseKey())));
        this.handleLoading(false);
        return true;
    }

    /// <summary>
    /// Shows or hides the activate spinner and locks the activate button and key field while a
    /// request runs.
    /// </summary>
    private void handleLoading(bool isStarting)
    {
        this.activateLoading(isStarting);
        this.ActivateLicenseKey.enabled = !isStarting;
        this.LicenseKeyInputField.interactable = !isStarting;
    }

    /// <summary>
    /// "No license found" is logged at info level; every other message is logged as an error. A
    /// known flow error keeps the message and refills the key field. "No internet connection." is
    /// passed on so setNoActiveLicense can refill the trial key. Any other message passes an empty
    /// text, which clears the activate error label.
    /// </summary>
    private void handleUnsuccessfulActivation(string message)
    {
        if (string.Equals(message, "No license found"))
        {
            Debug.Log(FAILED_TO_CREATE_SESSION_LOG + " " + message);
        }
        else
        {
            Debug.LogError(FAILED_TO_CREATE_SESSION_LOG + " " + message);
        }

        // This writes the general panel label, while setNoActiveLicense below writes the activate
        // error label.
        this.showSubscriptionInfoErrorMessage(message);
        if (LICENSE_FLOW_ERRORS.Contains(message))
        {
            this.setNoActiveLicense(message);
            this.LicenseKeyInputField.text = this.subscriptionController.GetLicenseKey();
        }
        else
        {
            this.setNoActiveLicense(message.Equals("No internet connection.")? message: string.Empty);
        }
    }

    /// <summary>
    /// Both flags passed to DeactivateLicense are false here, unlike the button path, which uses
    /// the defaults.
    /// </summary>
    private async System.Threading.Tasks.Task stopSession()
    {
        var (sessionClosed, _) = await this.subscriptionController.DeactivateLicense(false, false);
        if (sessionClosed)
        {
            Debug.Log(SESSION_CLOSED_LOG);
        }
    }

    /// <summary>
    /// Handles ReCheckLicense. A failed check triggers one reactivation attempt with the stored key
    /// and an empty product id. The panel changes only when both calls fail; a passing check leaves
    /// the UI untouched.
    /// </summary>
    private async void checkLicenseIfIsStillActive()
    {
        var (response, responseMessage) = await this.subscriptionController.CheckLicense();
        LogsUtils.Log(LogType.Log, string.Format("License check: {0}: {1}", response, responseMessage));
        if (!response)
        {
            var licenseKey = this.subscriptionController.GetLicenseKey();
            (response, responseMessage) = await this.subscriptionController.ActivateLicense(licenseKey, productID:"");
            if (!response)
            {
                this.setPanelAfterCheckLicenseResults((response, responseMessage));
            }
        }
    }

    /// <summary>
    /// On success, redraws the activated state and adds a tracking event. On failure, it applies
    /// the same message handling as handleUnsuccessfulActivation, without the logging split.
    /// </summary>
    private void setPanelAfterCheckLicenseResults((bool response, string responseMessage) response)
    {
        if (response.response)
        {
            // A COMMUNITY license type at this point is replaced by the capabilities saved in
            // CapabilitiesBeforeNoInternetWasThrown before the panel is drawn.
            if (SubscriptionController.CurrentCapabilities.LicenseType == LicenseType.COMMUNITY)
            {
                SubscriptionController.CurrentCapabilities = SubscriptionController.CapabilitiesBeforeNoInternetWasThrown;
            }
            this.setToActivatedLicense(this.subscriptionController.GetLicenseKey(), SubscriptionController.CurrentCapabilities.LicenseType);
            Tracker.Instance.AddTracker(TrackerCategory.LICENSE, new Details("status=licenseCheck", "details=" + this.subscriptionController.GetLicenseKey()));
        }
        else
        {
            this.showSubscriptionInfoErrorMessage(response.responseMessage);
            if (LICENSE_FLOW_ERRORS.Contains(response.responseMessage))
            {
                this.setNoActiveLicense(response.responseMessage);
                this.LicenseKeyInputField.text = this.subscriptionController.GetLicenseKey();
            }
            else
            {
                this.setNoActiveLicense(response.responseMessage.Equals("No internet connection.") ? response.responseMessage : string.Empty);
            }
        }
    }

    /// <summary>
    /// The button is disabled while the request runs and re-enabled afterwards, whether or not the
    /// request succeeded. Errors go to the general panel label.
    /// </summary>
    public async void DeactivateButtonPressed()
    {
        this.DeactivateButton.enabled = false;
        this.deactivateLoading(true);
        this.clearSubscriptionInfoErrorMessage();

        var (deactivateLicenseResult, deactivateLicenseError) = await this.subscriptionController.DeactivateLicense();
        if (deactivateLicenseResult)
        {
            this.setNoActiveLicense();
            // After a successful deactivation, the server is stopped and the flag is cleared so
            // the rest of the app sees it as off.
            ConnectionController.Server.Stop();
            ConnectionController.AltServerIsOn = false;
        }
        else
        {
            this.showSubscriptionInfoErrorMessage(deactivateLicenseError);
        }

        this.DeactivateButton.enabled = true;
        this.deactivateLoading(false);
    }

    public void CloseButtonPressed()
    {
        this.SubscriptionPanel.SetActive(false);
    }

    /// <summary>
    /// Trims the typed key and rejects it when empty. Otherwise the key is activated. On success,
    /// LicenseActivated makes onSubscriptionStatusChanged redraw the panel, and the old-key warning
    /// is shown after that redraw so it is not cleared.
    /// </summary>
    public async void ActivateLicenseKeyButtonPressed()
    {
        this.clearActivateErrorMessage();
        this.clearSubscriptionInfoErrorMessage();
        var licenseKey = this.LicenseKeyInputField.text;
        licenseKey = licenseKey.Trim();
        if (licenseKey.IsNullOrEmpty())
        {
            this.showActivateError("License key must not be empty");
        }
        else
        {
            this.ActivateLicenseKey.enabled = false;
            this.activateLoading(true);

            // Shortcut: when the typed key equals the stored trial key and a plain license check
            // passes, no activation call is made. A failed check falls through to a normal
            // activation.
            if (PlayerPrefs.HasKey("TrialKey"))
            {
                if (licenseKey.Equals(PlayerPrefs.GetString("TrialKey", "")))
                {
                    var (res, resMess) = await this.subscriptionController.CheckLicense();
                    if (res)
                    {
                        this.setPanelAfterCheckLicenseResults((res, resMess));
                        this.activateLoading(false);
                        UiEvents.Instance.OnLicenseAdded(true);
                        return;
                    }
                }
            }
            // The product id is passed as an empty string here, while startSession passes the
            // stored one.
            var (activateLicenseResult, activateLicenseError) = await this.subscriptionController.ActivateLicense(licenseKey, productID:"");
            if (activateLicenseResult)
            {
                var licenseType = SubscriptionController.GetCapabilities().LicenseType;
                UiEvents.Instance.OnLicenseActivated(licenseType);
                if (licenseKey.Length <= 40)
                {
                    this.showSubscriptionInfoErrorMessage(OLD_LICENSE_WARNING, isWarning:true);

                }
                UiEvents.Instance.OnLicenseAdded(true);
            }
            else
            {
                this.showActivateError(activateLicenseError);
            }

            this.activateLoading(false);
            this.ActivateLicenseKey.enabled = true;
        }

    }

    private void clearSubscriptionInfoErrorMessage()
    {
        this.DeactivateErrorMessage.text = "";
    }

    /// <summary>
    /// Colours the general panel label with the theme's warning or error colour. It logs at the
    /// matching level, then sets the text. It serves any panel message, not only deactivation
    /// errors.
    /// </summary>
    private void showSubscriptionInfoErrorMessage(string errorMessage, bool isWarning = false)
    {
        if(isWarning){
            this.DeactivateErrorMessage.color = AltTesterDesktopController.Instance.ThemeData.WarningColor;
            Debug.LogWarning(errorMessage);
        }
        else{
            this.DeactivateErrorMessage.color = AltTesterDesktopController.Instance.ThemeData.ErrorColor;
            Debug.LogError(errorMessage);
        }
        this.DeactivateErrorMessage.text = errorMessage;
    }

    private void showActivateError(string errorMessage, bool isWarning = false)
    {
        if(isWarning){
            this.ActivateErrorMessage.color = AltTesterDesktopController.Instance.ThemeData.WarningColor;
            Debug.LogWarning(errorMessage);
        }
        else{
            this.ActivateErrorMessage.color = AltTesterDesktopController.Instance.ThemeData.ErrorColor;
            Debug.LogError(errorMessage);
        }
        this.ActivateErrorMessage.text = errorMessage;
    }

    private void clearActivateErrorMessage()
    {
        this.ActivateErrorMessage.text = "";
    }

    /// <summary>
    /// The label is blanked while the spinner shows and set back to content when loading ends; the
    /// two wrappers below supply "Activate" or "Deactivate".
    /// </summary>
    private void handleLoading(bool startLoading, GameObject loadingCircle, TMP_Text text, string content = "")
    {
        text.text = content;
        loadingCircle.SetActive(startLoading);
    }

    private void activateLoading(bool startLoading)
    {
        this.handleLoading(startLoading, this.ActivateLoadingCircle, this.ActivateButtonText, startLoading ? "" : "Activate");
    }

    private void deactivateLoading(bool startLoading)
    {
        this.handleLoading(startLoading, this.DeactivateLoadingCircle, this.DeactivateButtonText, startLoading ? "" : "Deactivate");
    }

    /// <summary>
    /// Builds the plan text from the license name and the app limit in the current capabilities.
    /// For example, PRO with a limit of 5 reads "Current subscription: AltTester® Pro" with "(max.
    /// 5 apps / games)" on the next line. It then shows the licensed panels and raises
    /// OnSubscriptionStatusChanged.
    /// </summary>
    private void setToActivatedLicense(string licenseKey, LicenseType licenseType = LicenseType.PRO)
    {
        var licenseName = GetLicenseName(licenseType);
        var numberOfAppsForLicense = SubscriptionController.GetCapabilities().NoOfAppConnection;
        this.CurrentPlanText.text = $"Current subscription: AltTester® {licenseName}\n(max. {numberOfAppsForLicense} apps / games)";

        this.ActivatedText.text = "You can manage your subscription and find more information" + System.Environment.NewLine +"about your AltTester® " + licenseName + " license in <b><u><link=\"https://vendor.example/my-account\">your account</link></u></b>.";

        this.AltTesterDesktopVersionText.text = "AltTester® Desktop v." + Application.version + " - " + licenseName;
        this.setCommonElementInPanel(hasLicense: true);
        this.LicenseText.text = licenseKey;
        UiEvents.Instance.OnSubscriptionStatusChanged(licenseType);
        // Clears any message shown before this call, so callers add warnings only after it.
        this.DeactivateErrorMessage.text = "";
    }

    /// <summary>
    /// Any license type other than the three listed gives an empty name.
    /// </summary>
    public static string GetLicenseName(LicenseType licenseType)
    {
        string licenseName = "";
        switch (licenseType)
        {
            case LicenseType.COMMUNITY: licenseName = "Community"; break;
            case LicenseType.PRO: licenseName = "Pro"; break;
            case LicenseType.ENTERPRISE: licenseName = "Enterprise"; break;
        }
        return licenseName;
    }

    /// <summary>
    /// Shows the unlicensed state, opens the subscription panel and raises OnLicenseAdded(false).
    /// It also disconnects a connected session with reason Other.
    /// </summary>
    private void setNoActiveLicense(string errorMessage="")
    {
        this.CurrentPlanText.text = "No current subscription";
        AltTesterDesktopVersionText.text = "AltTester® Desktop v." + Application.version;
        // Only the no-internet case restores the stored trial key into the key field.
        if (errorMessage.Equals("No internet connection.") && PlayerPrefs.HasKey("TrialKey"))
        {
                this.LicenseKeyInputField.text = PlayerPrefs.GetString("TrialKey", "");
        }
        this.setCommonElementInPanel(hasLicense: false);
        this.ActivateErrorMessage.text = errorMessage;
        this.SubscriptionPanel.SetActive(true);
        UiEvents.Instance.OnLicenseAdded(false);
        if (AltTesterDesktopController.IsConnected)
        {
            AltTesterDesktopController.Instance.OnDisconnect(ConnectionLostReason.Other);
        }
    }

    /// <summary>
    /// The close button and deactivate button appear only with a license, so the unlicensed panel
    /// cannot be dismissed and stays under the blur overlay.
    /// </summary>
    private void setCommonElementInPanel(bool hasLicense)
    {
        this.ProfileButtonText.text = "Manage license";
        this.LicenseButtonImageThemeColorController.ImageColorOption = ImageColorOptions.accent;
        this.LicenseButtonImageThemeColorController.ThemeChanged();
        this.LicenseText.gameObject.SetActive(hasLicense);
        this.DeactivateButton.gameObject.SetActive(hasLicense);
        this.ActivatedLicensePanel.SetActive(hasLicense);
        this.ActivateLicensePanel.SetActive(!hasLicense);
        BlurPanel.SetActive(!hasLicense);
        this.CloseButton.gameObject.SetActive(hasLicense);
    }
}
