/*
 * Runs a Unity settings panel that loads each option from SettingsData into its widget, attaches a
 * listener, and writes every later edit back to SettingsData. Most options follow one pattern: a
 * widget listener calls a shared handler with isFree false, and that handler updates the widget
 * without re-notifying, stores the value, and also stores a separate Pro copy when isFree is
 * false. SetValuesDependingOnLicense, raised by UiEvents, calls the same handlers. For a community
 * license it passes fixed defaults with isFree true, so the Pro copies survive; for any other
 * license it restores the Pro copies. The tests folder and the server certificate fields are
 * validated on end of edit and are tinted and locked while invalid.
 */
using System.Collections;
using System.Collections.Generic;
using AltTester.AltTesterSDK.Driver;
using Altom.AltTester.Server;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AdvancedColorPicker;
using Debug = UnityEngine.Debug;
using System;

public class SettingsView : MonoBehaviour
{
    /// <summary>
    /// Dropdown index maps to the stored frame rate through this array, so index 2 is 60; the same
    /// index is forced for community licenses.
    /// </summary>
    private readonly int[] MAX_FRAMERATE_OPTIONS = {15, 30, 60, 120, -1};
    /// <summary>
    /// Theme dropdown index 0 is Dark and index 1 is Light; OnThemeChanged indexes this array
    /// directly.
    /// </summary>
    private readonly UITheme[] THEME_OPTIONS = { UITheme.Dark, UITheme.Light};
    /// <summary>
    /// TextMeshPro rich text shown in the certificate error box; the link id "contactus" is what a
    /// link handler would receive.
    /// </summary>
    private static readonly string licenseDoesntSupportSecureFeatureMessage = "Your current license does not support secure WebSocket connections. Please <u><b><link=\"contactus\">upgrade</link></b></u> your license to use this feature.";

    private Slider highlightWidthSlider;
    private TMP_InputField highlightWidthInputField;
    private Toggle zoomInWhenLiveUpdateToggle;
    private ColorPicker colorPicker;
    private Toggle colorPanelToggle;
    private TMP_Dropdown maxFrameRateDropDown;
    private Toggle backgroundLiveUpdateToggle;
    private Toggle showDisabledObjectsToggle;
    private Toggle collapseHierarchyAtRefreshToggle;
    private TMP_Dropdown uiThemeDropdown;

    /// <summary>
    /// Image quality dropdown index maps to the stored percentage, so index 1 stores 75.
    /// </summary>
    private readonly int[] IMAGE_QUALITY_OPTIONS = { 100, 75, 50, 25 };

    public TMP_Dropdown ImageQualityDropDown;
    public SettingsData SettingsData;
    public ThemeData ThemeData;
    public CanvasPanelController SettingsPanelCanvas;
    private Tracker tracker;
    public Image HighlightColorPreviewImage;
    private Slider liveUpdateFrameRateSlider;
    private Toggle liveUpdateFramerateAutoAdjustToggle;
    private TMP_InputField liveUpdateFrameRateInputField;
    private Image pathInputFieldImage;
    private Image certificatePathInputFieldImage;
    private Image certificatePasswordInputFieldImage;
    private ImageThemeColorController pathInputFieldThemeController;
    private ImageThemeColorController certificatePathInputFieldThemeController;
    private ImageThemeColorController certificatePasswordTextFieldThemeController;
    private ImageThemeColorController certificateErrorMessageThemeController;
    private Button altTesterBrowseButton;
    private TMP_InputField pathTextField;
    private TMP_InputField certificatePathTextField;
    private TMP_InputField certificatePasswordTextField;
    private GameObject certificateErrorMessage;
    private GameObject certificateTextError;
    private GameObject showPasswordObject;
    private Button showPasswordButton;
    private Button downloadCLIButton;

    /// <summary>
    /// Every init step must run before the license subscription below, because
    /// SetValuesDependingOnLicense touches the widgets those steps look up.
    /// </summary>
    protected void Start()
    {
        tracker = Tracker.Instance;

        initUITheme();

        initColorPicker();

        initHighlightWidth();

        initMaxFrameRate();

        initBackgroundLiveUpdate();

        initShowDisabledObjects();

        initCollapseHierarchyAtRefresh();

        initImageQuality();

        initZoomInWhenLiveUpdate();

        initBackButton();

        initLiveUpdateFrameRate();

        initLiveUpdateFramerateAutoAdjust();

        initTestsPath();

        initCLIDownloadAndConfiguration();

        initSecureWebSocket();

        // Looked up only after all init steps and hidden at once, so the panel starts closed with
        // its widgets already loaded.
        SettingsPanelCanvas = GetComponentInChildren<CanvasPanelController>();
        SettingsPanelCanvas.Hide();

        // Handlers are removed again in OnDestroy, so each subscription here needs a matching
        // unsubscription there.
        UiEvents.Instance.SubscriptionStatusChanged += SetValuesDependingOnLicense;
        UiEvents.Instance.LiveUpdateFrameRateChanged += UpdateLiveUpdateFramerate;
    }

    /// <summary>
    /// Wires the tests folder field. The browse button stays disabled and the field stays tinted
    /// until a path is entered that exists and can be written.
    /// </summary>
    private void initTestsPath()
    {
        altTesterBrowseButton = GameObject.Find("TestsAreSavedAt/Browse").GetComponent<Button>();
        altTesterBrowseButton.onClick.AddListener(() => {
            StartCoroutine(showLoadDialogCoroutine());
        });

        pathTextField = GameObject.Find("TestsAreSavedAt/Path").GetComponent<TMP_InputField>();
        pathInputFieldImage = pathTextField.GetComponent<Image>();
        pathInputFieldThemeController = pathTextField.GetComponent<ImageThemeColorController>();

        pathTextField.text = SettingsData.TestsPath;

        moveTextToEndInInputField(pathTextField);
        // The stored path is checked at startup too, so a folder that has become missing or
        // read-only is flagged before any edit. Directory.Exists runs first, so the write probe
        // only runs on an existing folder.
        if (!System.IO.Directory.Exists(SettingsData.TestsPath) || !isPathWritable(SettingsData.TestsPath))
        {
            handleInvalidDirectory();
            Debug.LogError($"Access to the path \"{SettingsData.TestsPath}\" is denied. This will affect logs, CLI download, and other file operations. Grant write permissions to the folder or change the path in Settings.");
		}

        // SettingsData.TestsPath changes only on the valid branch; an invalid entry leaves the
        // last good path stored while the field shows the bad text.
        pathTextField.onEndEdit.AddListener((string text) =>
        {
			if (!String.IsNullOrEmpty(text))
			{
				// Strips whitespace, then double quotes, then single quotes, in that order. For
				// example, "  \"C:\\Tests\" " becomes C:\Tests. A space inside the quotes stays,
				// so "\" C:\\x\"" becomes " C:\x".
				text = text.Trim().Trim('"').Trim('\'');
				pathTextField.text = text; // makes sure text is included in input field
			}

			// An empty or null text fails Directory.Exists and takes the invalid branch, so a
			// cleared field is never saved.
			if (!System.IO.Directory.Exists(text) || !isPathWritable(text))
			{
				handleInvalidDirectory();
				if (!System.IO.Directory.Exists(text))
				{
                    Debug.LogError($"The path \"{text}\" does not exist.");
				} 
                else
				{
					Debug.LogError($"Access to the path \"{text}\" is denied. This will affect logs, CLI download, and other file operations. Grant write permissions to the folder or change the path in Settings.");
				}
			}
            else {
				// Reverses handleInvalidDirectory: the button is re-enabled and the themed color
				// is restored before the path is saved and announced.
				altTesterBrowseButton.interactable = true;
				pathInputFieldThemeController.CustomImageColor = false;
				pathInputFieldThemeController.ThemeChanged();
				pathTextField.text = text; // makes sure text is included in input field
				SettingsData.TestsPath = text;
				UiEvents.Instance.OnAltTesterFilesPathChanged();
				moveTextToEndInInputField(pathTextField);
            }
        });
    }
    /// <summary>
    /// Wires the certificate path and password fields. Both end-of-edit handlers go through
    /// handleServerCertificate, and only a passing check saves both values and raises
    /// OnServerCertificateChanged.
    /// </summary>
    private void initSecureWebSocket()
    {
        showPasswordObject = GameObject.Find("SecureWebSocket/Password/ShowPasswordButton");
        showPasswordButton = showPasswordObject.GetComponent<Button>();
        showPasswordButton.onClick.AddListener(() =>
        {
            // The label is picked from the content type before it is switched, so each glyph pairs
            // with the state the field is about to leave.
            showPasswordButton.GetComponentInChildren<TMP_Text>().text =
            certificatePasswordTextField.contentType == TMP_InputField.ContentType.Standard ? "\uF06E" : "\uF070";
            certificatePasswordTextField.contentType = certificatePasswordTextField.contentType == TMP_InputField.ContentType.Standard ?
            TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            // Forces the field to redraw its text in the new masked or plain form without waiting
            // for another edit.
            certificatePasswordTextField.ForceLabelUpdate();
        });
        // Hidden at start and shown again only by the password value listener below.
        showPasswordObject.SetActive(false);

        certificatePathTextField = GameObject.Find("SecureWebSocket/Path").GetComponent<TMP_InputField>();
        certificatePasswordTextField = GameObject.Find("SecureWebSocket/Password").GetComponent<TMP_InputField>();
        certificateTextError = GameObject.Find("SecureWebSocket/ErrorMessage/TextError");
        certificateErrorMessage = GameObject.Find("SecureWebSocket/ErrorMessage");
        certificateErrorMessageThemeController = certificateErrorMessage.GetComponent<ImageThemeColorController>();
        // The error box starts hidden; handleInvalidCertificate is the only place that shows it.
        certificateErrorMessage.SetActive(false);

        certificatePathInputFieldImage = certificatePathTextField.GetComponent<Image>();
        certificatePathInputFieldThemeController = certificatePathTextField.GetComponent<ImageThemeColorController>();

        certificatePasswordInputFieldImage = certificatePasswordTextField.GetComponent<Image>();
        certificatePasswordTextFieldThemeController = certificatePasswordTextField.GetComponent<ImageThemeColorController>();

        certificatePathTextField.text = SettingsData.ServerCertificatePath;
        certificatePasswordTextField.text = SettingsData.ServerCertificatePassword;

        moveTextToEndInInputField(certificatePathTextField);

        certificatePathTextField.onEndEdit.AddListener((string text) =>
        {
            // An empty path skips validation and is saved as empty, and the code treats an empty
            // path as no secure connection.
            if (!String.IsNullOrEmpty(text))
            {
                text = text.Trim().Trim('"').Trim('\'');
                certificatePathTextField.text = text; // makes sure text is included in input field

                // On failure, nothing is saved and the field keeps the rejected text alongside the
                // error message.
                if (!handleServerCertificate(text, certificatePasswordTextField.text))
                {
                    return;
                }
            }

            certificateErrorMessage.SetActive(false);
            certificatePathInputFieldThemeController.CustomImageColor = false;
            certificatePasswordTextFieldThemeController.CustomImageColor = false;
            certificatePathInputFieldThemeController.ThemeChanged();
            certificatePasswordTextFieldThemeController.ThemeChanged();
            certificatePathTextField.text = text; // makes sure text is included in input field
            SettingsData.ServerCertificatePath = text;
            SettingsData.ServerCertificatePassword = certificatePasswordTextField.text;
            UiEvents.Instance.OnServerCertificateChanged();
            moveTextToEndInInputField(certificatePathTextField);
        });

        // The show-password button appears only while both the password and the certificate path
        // hold text. Clearing the password hides it, but clearing the path alone leaves its
        // current state.
        certificatePasswordTextField.onValueChanged.AddListener((string text) =>
        {
            if (String.IsNullOrEmpty(text))
            {
                showPasswordObject.SetActive(false);
                return;
            }

            if (!String.IsNullOrEmpty(certificatePathTextField.text))
            {
                showPasswordObject.SetActive(true);
            }
        });

        certificatePasswordTextField.onEndEdit.AddListener((string text) =>
        {
            // Validates with the path currently in the field, so an empty path always passes and
            // the password is stored unchecked.
            if (!handleServerCertificate(certificatePathTextField.text, text))
            {
                return;
            }

            certificateErrorMessage.SetActive(false);
            certificatePathInputFieldThemeController.CustomImageColor = false;
            certificatePasswordTextFieldThemeController.CustomImageColor = false;
            certificatePathInputFieldThemeController.ThemeChanged();
            certificatePasswordTextFieldThemeController.ThemeChanged();
            certificatePasswordTextField.text = text; // makes sure text is included in input field
            SettingsData.ServerCertificatePath = certificatePathTextField.text;
            SettingsData.ServerCertificatePassword = text;
            UiEvents.Instance.OnServerCertificateChanged();
            moveTextToEndInInputField(certificatePasswordTextField);
        });
    }

    /// <summary>
    /// Canvases are rebuilt before moving the caret so the field has laid out its new text, and
    /// again afterwards so the scrolled view shows the end of a long path.
    /// </summary>
    private void moveTextToEndInInputField(TMP_InputField inputField)
    {
        Canvas.ForceUpdateCanvases();
        inputField.MoveTextEnd(false);
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Waits one frame and re-checks the field's folder. Its open step uses the stored TestsPath
    /// instead, which the field may not match after an invalid edit.
    /// </summary>
    IEnumerator showLoadDialogCoroutine()
    {
        yield return null;
        if (!System.IO.Directory.Exists(pathTextField.text))
        {
            handleInvalidDirectory();
        }

        if (Application.platform == RuntimePlatform.WindowsEditor || // use explorer to open the tests folder
            Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // With shell execute and the open verb, Windows hands the folder to its default file
            // browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = SettingsData.TestsPath,
                UseShellExecute = true,
                Verb = "open"
            });
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || // use finder to open the tests folder
        Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Quotes are added so that a path with spaces reaches the open command as one
            // argument. Platforms other than Windows and macOS get no action.
            System.Diagnostics.Process.Start("open", "\"" + SettingsData.TestsPath + "\"");
        }
    }

    /// <summary>
    /// Returns true and clears every error tint when the path is empty, or when the license has the
    /// SECURE_SERVER tag and the certificate passes validation. Otherwise it shows the matching
    /// message and returns false. The caller decides whether to save.
    /// </summary>
    private bool handleServerCertificate(string path, string password)
    {
        if (!String.IsNullOrEmpty(path)) // if path is empty not secure ws will be used
        {
            string[] capabilities = SubscriptionController.GetCapabilities().CapabilityTags;
            // A null tag list counts as no capability, so the license check runs before the
            // certificate file is opened.
            if (capabilities == null || !Array.Exists(capabilities, element => element == "SECURE_SERVER"))
            {
                handleInvalidCertificate(licenseDoesntSupportSecureFeatureMessage);
                return false;
            }

            if (!CertificateValidator.IsCertificateValid(path, password, out string errorMessage))
            {
                handleInvalidCertificate(errorMessage);
                return false;
            }
        }

        certificateErrorMessage.SetActive(false);
        certificatePathInputFieldThemeController.CustomImageColor = false;
        certificatePasswordTextFieldThemeController.CustomImageColor = false;
        certificatePathInputFieldThemeController.ThemeChanged();
        certificatePasswordTextFieldThemeController.ThemeChanged();
        return true;
    }

    /// <summary>
    /// Writes and then deletes a probe file in the folder. Only UnauthorizedAccessException and
    /// IOException turn into false; any other exception type propagates to the caller.
    /// </summary>
    private static bool isPathWritable(string path)
    {
        try
        {
            var testFile = System.IO.Path.Combine(path, ".alttester_write_test");
            System.IO.File.WriteAllText(testFile, "test");
            System.IO.File.Delete(testFile);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (System.IO.IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// CustomImageColor is set first so the theme controller leaves the manual tint alone until the
    /// valid branch clears it and calls ThemeChanged.
    /// </summary>
    private void handleInvalidDirectory()
    {
        altTesterBrowseButton.interactable = false;
        pathInputFieldThemeController.CustomImageColor = true;
        pathInputFieldImage.color = new Color32(128, 89, 89, 255);
    }

    /// <summary>
    /// Tints both certificate fields and the error box with one fixed color, and marks all three as
    /// custom so a theme change leaves the tint alone. The message text is set before the box is
    /// shown.
    /// </summary>
    private void handleInvalidCertificate(string errorMsg)
    {
        certificatePathInputFieldThemeController.CustomImageColor = true;
        certificatePathInputFieldImage.color = new Color32(128, 89, 89, 255);
        certificatePasswordTextFieldThemeController.CustomImageColor = true;
        certificatePasswordInputFieldImage.color = new Color32(128, 89, 89, 255);
        certificateErrorMessageThemeController.CustomImageColor = true;
        
        certificateTextError.GetComponent<TMP_Text>().text = errorMsg;
        certificateErrorMessage.SetActive(true);
        certificateErrorMessage.GetComponent<Image>().color = new Color32(128, 89, 89, 255);
    }

    void initCLIDownloadAndConfiguration()
    {
        downloadCLIButton = GameObject.Find("DownloadCLIButton").GetComponent<Button>();
        downloadCLIButton.onClick.AddListener(() =>
        {
            StartCoroutine(showCanvasConfigureAIExtensionPanel());
        });
    }

    /// <summary>
    /// The panel is looked up by name each click. A missing object only logs an error, and a
    /// missing controller component is skipped silently through the null-conditional call.
    /// </summary>
    IEnumerator showCanvasConfigureAIExtensionPanel()
    {
        GameObject canvasConfigureAIExtensionPanel = GameObject.Find("CanvasConfigureAIExtensionPanel");
        if (canvasConfigureAIExtensionPanel != null)
        {

            Debug.Log("Showing CanvasConfigureAIExtensionPanel");
            var comp = canvasConfigureAIExtensionPanel.GetComponent<ConfigureAIExtensionController>();
            comp?.Show();
        }
        else
        {
            Debug.LogError("CanvasConfigureAIExtensionPanel not found");
        }

        yield return null;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.SubscriptionStatusChanged -= SetValuesDependingOnLicense;
        UiEvents.Instance.LiveUpdateFrameRateChanged -= UpdateLiveUpdateFramerate;
    }

    /// <summary>
    /// The slider range is 1 to 30, matching the clamp in OnLiveUpdateFramerateValueChanged.
    /// </summary>
    void initLiveUpdateFrameRate() {
        liveUpdateFrameRateSlider = GameObject.Find("LiveUpdateFrameRateSettings/Slider").GetComponent<Slider>();
        liveUpdateFrameRateInputField = GameObject.Find("LiveUpdateFrameRateSettings/InputField (TMP)").GetComponent<TMP_InputField>();

        liveUpdateFrameRateSlider.value = SettingsData.LiveUpdateFrameRate;
        liveUpdateFrameRateSlider.minValue = 1;
        liveUpdateFrameRateSlider.maxValue = 30;
        liveUpdateFrameRateInputField.text = SettingsData.LiveUpdateFrameRate.ToString(System.Globalization.CultureInfo.InvariantCulture);

        liveUpdateFrameRateSlider.onValueChanged.AddListener(OnLiveUpdateFramerateValueChangedListener);
        // Applied by hand so the stored value goes through the same clamp and save path and the
        // driver picks it up at startup; isFree true leaves the Pro copy as stored.
        OnLiveUpdateFramerateValueChanged(SettingsData.LiveUpdateFrameRate, true);
    }

    public void OnLiveUpdateFramerateValueChangedListener(float value) {
        OnLiveUpdateFramerateValueChanged(value, false);
    }

    /// <summary>
    /// Clamps to 1..30 and truncates to an int. For example, 45 stores 30, 0.5 stores 1, and 12.7
    /// stores 12. The slider gets the raw value, and the text field gets the truncated one.
    /// </summary>
    public void OnLiveUpdateFramerateValueChanged(float value, bool isFree) {
        int intValue = (int)Math.Clamp(value, 1, 30);

        liveUpdateFrameRateSlider.SetValueWithoutNotify(value);
        liveUpdateFrameRateInputField.text = intValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

        if(!isFree) {
            SettingsData.LiveUpdateFrameRatePro = intValue;
        }
        SettingsData.LiveUpdateFrameRate = intValue;

        // The new rate goes to the live update driver only while it is alive; otherwise it is just
        // stored.
        if(AltTesterDesktopController.Instance.AltDriverController.LiveUpdateDriver.IsAlive) {
            AltTesterDesktopController.Instance.AltDriverController.LiveUpdateDriver.UpdateFrameRate(intValue);
        }
    }

    /// <summary>
    /// Handles LiveUpdateFrameRateChanged, raised elsewhere after SettingsData changes. It only
    /// redraws the widgets, without notifying and without storing anything.
    /// </summary>
    public void UpdateLiveUpdateFramerate() {
        liveUpdateFrameRateSlider.SetValueWithoutNotify(SettingsData.LiveUpdateFrameRate);
        liveUpdateFrameRateInputField.text = SettingsData.LiveUpdateFrameRate.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// For COMMUNITY: Dark theme, dropdown index 2 (60), red highlight, width 1.05, live update at
    /// 5, and every toggle off, all stored with isFree true so the Pro fields keep the paid
    /// choices. For other licenses, each Pro field is copied back into the active value.
    /// </summary>
    public void SetValuesDependingOnLicense(LicenseType licenseType) {
        bool isFree = licenseType == LicenseType.COMMUNITY;
        OnThemeChanged(isFree ? (int)UITheme.Dark : (int)SettingsData.UITheme, isFree);
        // The Pro frame rate is turned back into a dropdown index, because OnMaxFrameRateChanged
        // takes an index and not a rate.
        OnMaxFrameRateChanged(isFree ? 2 : Array.IndexOf(MAX_FRAMERATE_OPTIONS, SettingsData.MaxFrameRatePro), isFree);
        OnBackgroundLiveUpdateChanged(!isFree && SettingsData.BackgroundLiveUpdatePro, isFree);
        OnColorPickerColorChangedFromLicenseModification(isFree ? Color.red : new Color(SettingsData.HighlightColorPro.r, SettingsData.HighlightColorPro.g, SettingsData.HighlightColorPro.b), isFree);
        OnShowDisabledObjectsChanged(!isFree && SettingsData.ShowDisabledObjectsPro, isFree);
        OnZoomInWhenLiveUpdateChanged(!isFree && SettingsData.ZoomInWhenLiveUpdatePro, isFree);
        OnHighlightWidthValueChanged(isFree ? 1.05f : SettingsData.HighlightWidthPro, isFree);
        OnCollapseHierarchyAtRefreshChanged(!isFree && SettingsData.CollapseHierarchyAtRefreshPro, isFree);
        OnLiveUpdateFramerateValueChanged(isFree ? 5 : SettingsData.LiveUpdateFrameRatePro, isFree);
        OnLiveUpdateFrameRateAutoAdjust(!isFree && SettingsData.LiveUpdateFrameRateAutoAdjustPro, isFree);

        // Re-checks the saved certificate against the new license, so a downgrade shows the
        // upgrade message; the result is not used and nothing is saved here.
        handleServerCertificate(certificatePathTextField.text, certificatePasswordTextField.text);
    }

    void initBackButton()
    {
        Button backButton = GameObject.Find("SettingsPanel/Header/BackButton").GetComponent<Button>();
        backButton.onClick.AddListener(OnBackButtonPressed);
    }

    void initImageQuality()
    {
        // The stored percentage is turned into a dropdown index, for example 50 becomes 2.
        ImageQualityDropDown.value = Array.IndexOf(IMAGE_QUALITY_OPTIONS, SettingsData.ImageQuality);
        ImageQualityDropDown.onValueChanged.AddListener(OnImageQualityChanged);
    }

    void initUITheme() {
        uiThemeDropdown = GameObject.Find("ThemeSettings/Dropdown").GetComponent<TMP_Dropdown>();
        // The stored theme is turned into an index, so Light selects 1.
        uiThemeDropdown.value = Array.IndexOf(THEME_OPTIONS, SettingsData.UITheme);
        uiThemeDropdown.onValueChanged.AddListener(OnThemeChangedListener);
    }

    void initCollapseHierarchyAtRefresh()
    {
        collapseHierarchyAtRefreshToggle = GameObject.Find("CollapseHierarchyAtRefreshSettings/Toggle").GetComponent<Toggle>();
        collapseHierarchyAtRefreshToggle.isOn = SettingsData.CollapseHierarchyAtRefresh;
        collapseHierarchyAtRefreshToggle.onValueChanged.AddListener(OnCollapseHierarchyAtRefreshChangedListener);
    }

    void initLiveUpdateFramerateAutoAdjust() {
        liveUpdateFramerateAutoAdjustToggle = GameObject.Find("LiveUpdateFramerateAutoAdjustSettings/Toggle").GetComponent<Toggle>();
        liveUpdateFramerateAutoAdjustToggle.isOn = SettingsData.LiveUpdateFrameRateAutoAdjust;
        liveUpdateFramerateAutoAdjustToggle.onValueChanged.AddListener(OnLiveUpdateFrameRateAutoAdjustListener);
    }

    void initShowDisabledObjects() {
        showDisabledObjectsToggle = GameObject.Find("ShowDisabledObjectsAtSettings/Toggle").GetComponent<Toggle>();
        showDisabledObjectsToggle.isOn = SettingsData.ShowDisabledObjects;
        showDisabledObjectsToggle.onValueChanged.AddListener(OnShowDisabledObjectsChangedListener);
    }

    void initBackgroundLiveUpdate()
    {
        backgroundLiveUpdateToggle = GameObject.Find("RunLiveUpdateInBackgroundSettings/Toggle").GetComponent<Toggle>();
        backgroundLiveUpdateToggle.isOn = SettingsData.BackgroundLiveUpdate;
        backgroundLiveUpdateToggle.onValueChanged.AddListener(OnBackgroundLiveUpdateChangedListener);
    }
    void initMaxFrameRate()
    {
        maxFrameRateDropDown = GameObject.Find("MaxFramerateSettings/Dropdown").GetComponent<TMP_Dropdown>();
        maxFrameRateDropDown.value = Array.IndexOf(MAX_FRAMERATE_OPTIONS, SettingsData.MaxFrameRate);
        maxFrameRateDropDown.onValueChanged.AddListener(OnMaxFrameRateChangedListener);
    }

    void initHighlightWidth()
    {
        highlightWidthSlider = GameObject.Find("HighlightWidthSettings/Slider").GetComponent<Slider>();
        highlightWidthInputField = GameObject.Find("HighlightWidthSettings/InputField (TMP)").GetComponent<TMP_InputField>();
        highlightWidthSlider.value = SettingsData.HighlightWidth;
        highlightWidthInputField.text = SettingsData.HighlightWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The listener is attached after the slider value is set, so that assignment does not
        // store a Pro value.
        highlightWidthSlider.onValueChanged.AddListener(OnHighlightWidthValueChangedListener);
        // Applied so the text field matches the stored width at startup. isFree true leaves the Pro
        // copy as stored, as the stored width may be a free default.
        OnHighlightWidthValueChanged(SettingsData.HighlightWidth, true);
    }

    void initColorPicker()
    {
        // The Header toggle is kept so OnBackButtonPressed can collapse the picker when the panel
        // closes.
        colorPicker = GameObject.Find("HighlightColorSettings/ColorPicker").GetComponent<ColorPicker>();
        colorPanelToggle = GameObject.Find("HighlightColorSettings/ColorPicker/Header").GetComponent<Toggle>();
        HighlightColorPreviewImage = GameObject.Find("HighlightColorSettings/ColorPicker/Header/PreviewImage").GetComponent<Image>();
        Color highlightColor = new Color(SettingsData.HighlightColor.r, SettingsData.HighlightColor.g, SettingsData.HighlightColor.b);
        HighlightColorPreviewImage.color = highlightColor;
        colorPicker.CurrentColor = highlightColor;
        colorPicker.OnColorChanged.AddListener(OnColorPickerColorChangedListener);
        // Also pushes the stored color through AltColor conversion and into the preview image.
        OnColorPickerColorChanged(highlightColor, true); // keeps the Pro copy as stored
    }

    void initZoomInWhenLiveUpdate()
    {
        zoomInWhenLiveUpdateToggle = GameObject.Find("ZoomInWhenLiveUpdateSettings/Toggle").GetComponent<Toggle>();
        // The listener is attached before isOn is set, so the assignment runs the listener
        // whenever it changes the toggle's state, and that stores the value in both the active and
        // Pro fields.
        zoomInWhenLiveUpdateToggle.onValueChanged.AddListener(OnZoomInWhenLiveUpdateChangedListener);
        zoomInWhenLiveUpdateToggle.isOn = SettingsData.ZoomInWhenLiveUpdate;
    }

    protected void OnZoomInWhenLiveUpdateChangedListener(bool value)
    {
        OnZoomInWhenLiveUpdateChanged(value, false);
    }

    /// <summary>
    /// Shares the isFree rule of the other handlers: the active value is always written, and the
    /// Pro copy only when isFree is false.
    /// </summary>
    public void OnZoomInWhenLiveUpdateChanged(bool value, bool isFree)
    {
        zoomInWhenLiveUpdateToggle.SetIsOnWithoutNotify(value);
        if(!isFree) {
            SettingsData.ZoomInWhenLiveUpdatePro = value;
        }
        SettingsData.ZoomInWhenLiveUpdate = value;
    }

    protected void OnColorPickerColorChangedListener(Color color) {
        OnColorPickerColorChanged(color, false);
    }

    /// <summary>
    /// Runtime listeners are removed while CurrentColor is set, so the picker's own change event
    /// cannot run the user path and overwrite the Pro color; the listener is then added back.
    /// </summary>
    protected void OnColorPickerColorChangedFromLicenseModification(Color color, bool isFree) {
        colorPicker.OnColorChanged.RemoveAllListeners();
        colorPicker.CurrentColor = color;
        colorPicker.OnColorChanged.AddListener(OnColorPickerColorChangedListener);

        OnColorPickerColorChanged(color, isFree);
    }

    /// <summary>
    /// Alpha is dropped: only red, green and blue go into AltColor, for both the active and Pro
    /// copies.
    /// </summary>
    public void OnColorPickerColorChanged(Color color, bool isFree)
    {
        HighlightColorPreviewImage.color = color;
        AltColor altColor = new AltColor(color.r, color.g, color.b);

        if (!isFree)
        {
            SettingsData.HighlightColorPro = altColor;
        }
        SettingsData.HighlightColor = altColor;
    }

    protected void OnHighlightWidthValueChangedListener(float value)
    {
        OnHighlightWidthValueChanged(value, false);
    }

    /// <summary>
    /// The "#.##" format keeps up to two decimals and drops trailing zeros, so 1.05 shows "1.05",
    /// 2.50 shows "2.5", 1.0 shows "1", and 0.5 shows ".5".
    /// </summary>
    public void OnHighlightWidthValueChanged(float value, bool isFree)
    {
        highlightWidthSlider.SetValueWithoutNotify(value);
        highlightWidthInputField.text = value.ToString("#.##");

        if (!isFree)
        {
            SettingsData.HighlightWidthPro = value;
        }
        SettingsData.HighlightWidth = value;
    }

    protected void OnMaxFrameRateChangedListener(int value)
    {
        OnMaxFrameRateChanged(value, false);
    }

    /// <summary>
    /// Takes a dropdown index and not a rate. With isFree true, the dropdown and Pro field are left
    /// as they are while the active rate changes, and the event is raised in both cases.
    /// </summary>
    public void OnMaxFrameRateChanged(int value, bool isFree)
    {
        if(!isFree) {
        	maxFrameRateDropDown.SetValueWithoutNotify(value);
            SettingsData.MaxFrameRatePro = MAX_FRAMERATE_OPTIONS[value];
        }

        SettingsData.MaxFrameRate = MAX_FRAMERATE_OPTIONS[value];
        UiEvents.Instance.OnMaxFramerateChanged();
    }

    protected void OnBackgroundLiveUpdateChangedListener(bool value)
    {
        OnBackgroundLiveUpdateChanged(value, false);
    }

    public void OnBackgroundLiveUpdateChanged(bool value, bool isFree)
    {
        backgroundLiveUpdateToggle.SetIsOnWithoutNotify(value);

        if(!isFree) {
            SettingsData.BackgroundLiveUpdatePro = value;
        }
        SettingsData.BackgroundLiveUpdate = value;
    }

    public void OnShowDisabledObjectsChangedListener(bool value) {
        OnShowDisabledObjectsChanged(value, false);
    }

    /// <summary>
    /// A change to this setting re-requests the hierarchy when a connection is open, so the list
    /// matches the new setting at once.
    /// </summary>
    public void OnShowDisabledObjectsChanged(bool value, bool isFree) {
        showDisabledObjectsToggle.SetIsOnWithoutNotify(value);

        if(!isFree) {
            SettingsData.ShowDisabledObjectsPro = value;
        }
        SettingsData.ShowDisabledObjects = value;

        if (AltTesterDesktopController.IsConnected)
        {
            AltTesterDesktopController.Instance.OnRefresh();
        }
    }


    protected void OnCollapseHierarchyAtRefreshChangedListener(bool value)
    {
        OnCollapseHierarchyAtRefreshChanged(value, false);
    }

    /// <summary>
    /// A change also re-requests the hierarchy when a connection is open, which is how the new
    /// collapse behavior shows up without waiting for a manual refresh.
    /// </summary>
    public void OnCollapseHierarchyAtRefreshChanged(bool value, bool isFree)
    {
        collapseHierarchyAtRefreshToggle.SetIsOnWithoutNotify(value);

        if(!isFree) {
            SettingsData.CollapseHierarchyAtRefreshPro = value;
        }
        SettingsData.CollapseHierarchyAtRefresh = value;

        if (AltTesterDesktopController.IsConnected)
        {
            AltTesterDesktopController.Instance.OnRefresh();
        }
    }

    protected void OnLiveUpdateFrameRateAutoAdjustListener(bool value)
    {
        OnLiveUpdateFrameRateAutoAdjust(value, false);
    }

    /// <summary>
    /// Auto adjust locks the frame rate slider, so a manual rate can be set only while this is off.
    /// </summary>
    public void OnLiveUpdateFrameRateAutoAdjust(bool value, bool isFree)
    {
        liveUpdateFramerateAutoAdjustToggle.SetIsOnWithoutNotify(value);
        liveUpdateFrameRateSlider.interactable = !value;

        if (!isFree)
        {
            SettingsData.LiveUpdateFrameRateAutoAdjustPro = value;
        }
        SettingsData.LiveUpdateFrameRateAutoAdjust = value;
    }

    public void OnThemeChangedListener(int value) {
        OnThemeChanged(value, false);
    }

    /// <summary>
    /// Colors are applied and the event raised in every case. The dropdown and stored theme change
    /// only when isFree is false, so a community license forces Dark without losing the saved
    /// preference.
    /// </summary>
    protected void OnThemeChanged(int value, bool isFree) {
        ThemeData.SetThemeColors(THEME_OPTIONS[value]);
        UiEvents.Instance.OnThemeChanged();
        
        if(!isFree) {
            uiThemeDropdown.SetValueWithoutNotify(value);
            SettingsData.UITheme = THEME_OPTIONS[value];
        }
    }

    /// <summary>
    /// The quality is always stored, but a new screenshot is requested only when connected and not
    /// live screenshotting. For example, index 1 stores 75 and records "details=75%".
    /// </summary>
    public void OnImageQualityChanged(int value)
    {
        SettingsData.ImageQuality = IMAGE_QUALITY_OPTIONS[value];
        if (!AltTesterDesktopController.IsConnected || AltTesterDesktopController.Instance.LiveScreenShooting)
        {
            return;
        }
        tracker.AddTracker(TrackerCategory.INSPECTOR, new Details("action=image_quality_changed", $"details={IMAGE_QUALITY_OPTIONS[value]}%"));
        // With an object selected, the screenshot request passes that object's id; otherwise it
        // calls the overload without one.
        if (AltTesterDesktopController.Instance.SelectedObject != null)
        {
            AltTesterDesktopController.Instance.OnGetScreenshot(AltTesterDesktopController.Instance.SelectedObject.id);
        }
        else
        {
            AltTesterDesktopController.Instance.OnGetScreenshot();
        }
    }

    /// <summary>
    /// The highlight color event is raised only here, on closing the panel, so changes in the
    /// picker reach listeners when the panel is left.
    /// </summary>
    public void OnBackButtonPressed()
    {
        colorPanelToggle.isOn = false;
        SettingsPanelCanvas.Hide();
        UiEvents.Instance.OnHighlightColorChanged();
    }

}
