/*
 * Runs the header bar: Awake finds its buttons and panels by name, wires their clicks and
 * subscribes to UiEvents for connection, disconnection, connection-page and subscription changes,
 * and OnDestroy removes those subscriptions. Inspect and Record act as a mode switch: each asks
 * AltTesterDesktopPanelsController for its panel and goes through onSelectButton, so the chosen
 * button gets the button colour. Connection state is shown by whether ConnectionStatusButton is
 * visible. The isHelpPanelOpen flag lets the profile actions close the help overlay.
 */
using Altom.AltTester.Server;
using UnityEngine;
using UnityEngine.UI;

public class MainHeaderController : MonoBehaviour
{
    /// <summary>
    /// Only OnHelpButtonPressed sets this to true; the three profile methods read it to decide
    /// whether to hide the help overlay first.
    /// </summary>
    private bool isHelpPanelOpen = false;
    public Button ConnectionStatusButton;
    public Button InspectButton;
    public Button RecordButton;
    public GameObject RecordingInProgress;
    public GameObject ConnectionTitle;
    public Button SettingsButton;
    public Button HelpButton;
    public Button ProfileButton;
    public ImageThemeColorController ImageThemeColorInspectButton;
    public ImageThemeColorController ImageThemeColorRecordButton;
    public ImageThemeColorController ImageThemeColorRunButton;
    private AltTesterDesktopPanelsController altTesterDesktopPanelsController;
    public OverlayHelpController OverlayHelpController;
    public GameObject SettingLockedFeature;
    public GameObject SubscriptionPanel;
    public CanvasPanelController CanvasPanelController;


    public void Awake()
    {
        // GameObject.Find only returns active objects, so each named object must exist and be
        // active when Awake runs, or the chained GetComponent calls throw.
        ConnectionStatusButton = GameObject.Find("ConnectionStatusButton").GetComponent<Button>();
        InspectButton = GameObject.Find("InspectButton").GetComponent<Button>();
        RecordButton = GameObject.Find("RecordButton").GetComponent<Button>();
        RecordingInProgress = GameObject.Find("RecordingInProgress");
        ConnectionTitle = GameObject.Find("ConnectionTitle");
        SettingsButton = GameObject.Find("SettingsButton").GetComponent<Button>();
        HelpButton = GameObject.Find("RightButtons/ShowHelpPanelButton").GetComponent<Button>();
        ProfileButton = GameObject.Find("ProfileButton").GetComponent<Button>();
        OverlayHelpController = GameObject.Find("Help").GetComponent<OverlayHelpController>();
        // Passing true lets GetComponentInChildren search inactive children too, so the settings
        // panel component is found while the panel is hidden.
        CanvasPanelController = GameObject.Find("CanvasSettingsPanel").GetComponentInChildren<CanvasPanelController>(true);
        SubscriptionPanel = GameObject.Find("SubscriptionInfoPanel");
        ConnectionStatusButton.onClick.AddListener(() => OnConnectionStatusButtonPressed());
        InspectButton.onClick.AddListener(() => OnInspectButtonPressed());
        RecordButton.onClick.AddListener(() => OnRecordButtonPressed());
        SettingsButton.onClick.AddListener(() => OnSettingsButtonPressed());
        HelpButton.onClick.AddListener(() => OnHelpButtonPressed());
        ProfileButton.onClick.AddListener(() => OnProfileButtonPressed());
        UiEvents.Instance.ConnectionPageDisplayed += OnConnectionPageDisplayed;
        UiEvents.Instance.ConnectionLost += onDisconnect;
        UiEvents.Instance.SubscriptionStatusChanged += OnSubscriptionStatusChanged;
        UiEvents.Instance.Connected += onConnect;
        SettingLockedFeature = GameObject.Find("SettingsButtonHolder/LockedGameObject");
        ImageThemeColorInspectButton = InspectButton.GetComponent<ImageThemeColorController>();
        ImageThemeColorRecordButton = RecordButton.GetComponent<ImageThemeColorController>();
        altTesterDesktopPanelsController = GameObject.Find("AltTesterDesktopPanels").GetComponent<AltTesterDesktopPanelsController>();
        // If the connection panel is already visible at wake-up, that state goes out through
        // UiEvents; this comes after the subscriptions above, so if the event is raised here this
        // controller's own OnConnectionPageDisplayed is among its listeners.
        var connectionPanel = GameObject.Find("CanvasConnectionPanel");
        if (connectionPanel && connectionPanel.activeInHierarchy)
            UiEvents.Instance.OnConnectionPageDisplayed(true);
    }
    protected void OnDestroy()
    {
        UiEvents.Instance.ConnectionLost -= onDisconnect;
        UiEvents.Instance.SubscriptionStatusChanged -= OnSubscriptionStatusChanged;
        UiEvents.Instance.Connected -= onConnect;
        UiEvents.Instance.ConnectionPageDisplayed -= OnConnectionPageDisplayed;
    }
    public void Start()
    {
        // The header starts with the help overlay, status button and recording indicator hidden;
        // onConnect or OnConnectionPageDisplayed(false) shows the status button again.
        OverlayHelpController.ChangeVisibilityOfOverlayPanel(false);
        ConnectionStatusButton.gameObject.SetActive(false);
        RecordingInProgress.SetActive(false);
    }

    /// <summary>
    /// Toggles the subscription panel, first closing the help overlay if it was opened; ShowProfile
    /// and HideProfile below force it on or off instead.
    /// </summary>
    public void OnProfileButtonPressed()
    {
        if (isHelpPanelOpen)
            OverlayHelpController.ChangeVisibilityOfOverlayPanel(false);
        SubscriptionPanel.SetActive(!SubscriptionPanel.activeSelf);
    }

    public void ShowProfile()
    {
        if (isHelpPanelOpen)
            OverlayHelpController.ChangeVisibilityOfOverlayPanel(false);
        SubscriptionPanel.SetActive(true);
    }

    public void HideProfile()
    {
        if (isHelpPanelOpen)
            OverlayHelpController.ChangeVisibilityOfOverlayPanel(false);
        SubscriptionPanel.SetActive(false);
    }

    private void onDisconnect(ConnectionLostReason reason)
    {
        // A lost connection sends the header back to inspect mode, the same path as pressing
        // Inspect, and hides the status button.
        OnInspectButtonPressed();
        ConnectionStatusButton.gameObject.SetActive(false);
    }

    private void onConnect()
    {
        ConnectionStatusButton.gameObject.SetActive(true);

    }

    public void OnConnectionPageDisplayed(bool isDisplayed)
    {
        // With isDisplayed true, Inspect, Record and the status button are hidden and
        // ConnectionTitle shown; false reverses all four.
        InspectButton.gameObject.SetActive(!isDisplayed);
        RecordButton.gameObject.SetActive(!isDisplayed);
        ConnectionTitle.SetActive(isDisplayed);
        ConnectionStatusButton.gameObject.SetActive(!isDisplayed);
    }

    public void OnSubscriptionStatusChanged(LicenseType licenseType)
    {
        // The lock marker on the settings button is shown only for the COMMUNITY licence and
        // hidden for every other LicenseType.
        SettingLockedFeature.SetActive(licenseType is LicenseType.COMMUNITY);
    }

    public void OnHelpButtonPressed()
    {
        // The subscription panel is hidden before the help overlay opens, so the two are not shown
        // together.
        SubscriptionPanel.SetActive(false);
        OverlayHelpController.ChangeVisibilityOfOverlayPanel(true);
        isHelpPanelOpen = true;
    }

    public void OnConnectionStatusButtonPressed()
    {
        Debug.Log("ConnectionStatusButton successfully pressed!");
        // Disconnects with UserDisconnect as the reason, the same call OnDisconnectButtonPressed
        // makes.
        AltTesterDesktopController.Instance.OnDisconnect(ConnectionLostReason.UserDisconnect);
    }
    public void OnSettingsButtonPressed()
    {
        CanvasPanelController.Show();
    }
    public void OnDisconnectButtonPressed()
    {
        AltTesterDesktopController.Instance.OnDisconnect(ConnectionLostReason.UserDisconnect);
    }
    public void OnInspectButtonPressed()
    {
        onSelectButton(InspectButton);
        altTesterDesktopPanelsController.AltTesterDesktopChosen();
    }
    public void OnRecordButtonPressed()
    {
        altTesterDesktopPanelsController.RecorderChosen();
        onSelectButton(RecordButton);
    }

    private void onSelectButton(Button selectedButton)
    {
        // The selected button gets ImageColorOptions.button and the other gets accent; after
        // Record is pressed, Record uses button and Inspect uses accent. ThemeChanged then runs on
        // both so each picks up its new option.
        ImageThemeColorInspectButton.ImageColorOption = selectedButton == InspectButton ? ImageColorOptions.button : ImageColorOptions.accent;
        ImageThemeColorRecordButton.ImageColorOption = selectedButton == RecordButton ? ImageColorOptions.button : ImageColorOptions.accent;
        ImageThemeColorInspectButton.ThemeChanged();
        ImageThemeColorRecordButton.ThemeChanged();
    }
    public void OnRecordingStarted(bool isRecording)
    {
        RecordingInProgress.SetActive(isRecording);
    }
}
